/*
 * Sends `EventObj` messages over .NET Remoting TCP to a `ClsServer` listening on this machine. All
 * instances in the process share one client channel, registered by whichever constructor runs
 * first. Each instance holds a proxy for its port until `Delete_Client` drops it.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using ASM970.Lib.WriteLog;

namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>
    /// リモート通信のクライアント側（相手の ClsServer へ EventObj を送る）
    /// </summary>
    public class ClsClient
    {
        #region メンバ
        /// <summary>
        /// プロセスで共有するクライアントチャネルの名前
        /// </summary>
        private const string CLIENT_CHANNEL_NAME = "ASM970RemoteTransClient";

        /// <summary>
        /// クライアントチャネル登録の排他
        /// </summary>
        private static readonly object m_lock = new object();

        /// <summary>
        /// 送信先サーバのプロキシ（Delete_Client で null）
        /// </summary>
        private ClsServer m_server;
        #endregion

        /// <summary>
        /// コンストラクタ（同じPC上で portNo を待ち受けるサーバへ送る）
        /// </summary>
        /// <param name="portNo">送信先のポート番号</param>
        public ClsClient(int portNo)
        {
            // Registration is process-wide and registering the same channel name twice throws, so
            // the check and the register must happen under one lock.
            lock (m_lock)
            {
                if (ChannelServices.GetChannel(CLIENT_CHANNEL_NAME) == null)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel(CLIENT_CHANNEL_NAME, null), false);
                }
            }
            string url = "tcp://localhost:" + portNo.ToString() + "/" + ClsServer.OBJECT_URI;
            // Creates only a proxy and does not contact the server. A missing listener shows up on
            // the first `sendmessage`.
            m_server = (ClsServer)Activator.GetObject(typeof(ClsServer), url);
        }

        #region 公開メソッド
        /// <summary>
        /// メッセージを送信する
        /// </summary>
        /// <param name="eventObj">送信するメッセージ</param>
        /// <returns>true：送信成功、false：失敗（相手が待ち受けていない等）</returns>
        public bool sendmessage(EventObj eventObj)
        {
            try
            {
                // `EventObj` is `[Serializable]`, so the whole message is copied to the server by
                // value.
                m_server.ReceiveMessage(eventObj);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a call after `Delete_Client`, is logged here and reported
                // as `false` rather than thrown.
                ClsWriteLog.ControllerLog.WriteLog("[ERROR]ClsClient sendmessage " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }

        /// <summary>
        /// 送信先との接続を破棄する
        /// </summary>
        public void Delete_Client()
        {
            // Afterwards `sendmessage` fails and returns `false`. A new `ClsClient` is needed to
            // send again.
            m_server = null;
        }
        #endregion
    }
}
