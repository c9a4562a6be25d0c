using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>
    /// 受信メッセージ通知デリゲート
    /// </summary>
    /// <param name="eventMsg">受信したメッセージ</param>
    public delegate void CallEventHandler(EventObj eventMsg);

    /// <summary>
    /// リモート通信のサーバ側（.NET Remoting の TCP チャネルで EventObj を受ける）
    /// </summary>
    public class ClsServer : MarshalByRefObject
    {
        #region 定数
        /// <summary>
        /// コントローラが受信に使う既定のポート番号
        /// </summary>
        public const int DEFAULT_PORT_NO = 8970;

        /// <summary>
        /// 公開するオブジェクトの URI（ClsClient が接続先 URL に使う）
        /// </summary>
        public const string OBJECT_URI = "ASM970RemoteTransObject";
        #endregion

        #region メンバ
        /// <summary>
        /// 待ち受けポート番号
        /// </summary>
        private readonly int m_portNo;

        /// <summary>
        /// サーバチャネル（create_server_channel で作成、Delete_server で解放）
        /// </summary>
        private TcpServerChannel m_channel;
        #endregion

        /// <summary>
        /// 受信したメッセージを通知する
        /// </summary>
        public event CallEventHandler SendReceiveMessage;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="portNo">待ち受けポート番号</param>
        public ClsServer(int portNo = DEFAULT_PORT_NO)
        {
            m_portNo = portNo;
        }

        #region 公開メソッド
        /// <summary>
        /// サーバチャネルを作成し、このオブジェクトを公開する（失敗時は例外）
        /// </summary>
        public void create_server_channel()
        {
            IDictionary props = new Hashtable();
            props["name"] = OBJECT_URI + m_portNo.ToString();
            props["port"] = m_portNo;
            m_channel = new TcpServerChannel(props, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(m_channel, false);
            RemotingServices.Marshal(this, OBJECT_URI);
        }

        /// <summary>
        /// 公開を止め、サーバチャネルを閉じる
        /// </summary>
        public void Delete_server()
        {
            RemotingServices.Disconnect(this);
            if (m_channel != null)
            {
                m_channel.StopListening(null);
                ChannelServices.UnregisterChannel(m_channel);
                m_channel = null;
            }
        }

        /// <summary>
        /// クライアントから呼ばれ、受信したメッセージを SendReceiveMessage で通知する
        /// </summary>
        /// <param name="eventMsg">受信したメッセージ</param>
        public void ReceiveMessage(EventObj eventMsg)
        {
            CallEventHandler handler = SendReceiveMessage;
            if (handler != null)
            {
                handler(eventMsg);
            }
        }

        /// <summary>
        /// リース期限を無くす（Delete_server まで公開し続ける）
        /// </summary>
        /// <returns>null（無期限）</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion
    }
}
