/*
 * Runs a consumer loop on its own thread that drains a shared queue of fire alarm items and
 * delivers each as one TCP record. Producers must enqueue under the queue's SyncRoot lock and then
 * set NewItemEvent; the loop dequeues under that same lock and sends outside it, so network waits
 * never hold the lock. Each item is tried on the main address, then on the backup, with a new
 * connection per attempt, and is logged and dropped when both fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using ASM970.Lib.FireAlarmPaser;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 火災アラーム送信スレッド：キューの火災アラームを制御PC（主系、だめなら予備系）へTCPで送る
    /// </summary>
    internal class MelbetecAlmSender
    {
        /// <summary>接続待ち時間（ミリ秒）</summary>
        private const int CONNECT_TIMEOUT = 3000;

        /// <summary>送信キュー（SyncRoot で排他）</summary>
        private readonly Queue<FireLorvolinAlarmItem> m_queue;

        /// <summary>追加通知</summary>
        private readonly SyncEvents m_syncEvents;

        /// <summary>ログ</summary>
        private readonly ClsOutputCtrLog m_log = new ClsOutputCtrLog();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="queue">送信キュー</param>
        /// <param name="syncEvents">追加通知</param>
        public MelbetecAlmSender(Queue<FireLorvolinAlarmItem> queue, SyncEvents syncEvents)
        {
            m_queue = queue;
            m_syncEvents = syncEvents;
        }

        /// <summary>
        /// スレッド本体：追加通知の度にキューが空になるまで送る
        /// </summary>
        public void ThreadRun()
        {
            // NewItemEvent auto-resets, so several signals before a wake-up count as one; draining
            // until empty below is what keeps those items from waiting. WaitOne without a timeout
            // only returns true, so the loop never ends by itself.
            while (m_syncEvents.NewItemEvent.WaitOne())
            {
                while (true)
                {
                    FireLorvolinAlarmItem item;
                    lock (((ICollection)m_queue).SyncRoot)
                    {
                        if (m_queue.Count == 0)
                        {
                            // This break leaves only the inner loop and goes back to wait for the
                            // next signal.
                            break;
                        }
                        item = m_queue.Dequeue();
                    }
                    // The backup address is tried only when the main send fails; an empty address
                    // counts as a failure without any connection attempt.
                    if (!send(item.mpuMainIPA, item) && !send(item.mpuBackIPA, item))
                    {
                        m_log.OutputLog("[ERROR]MelbetecAlmSender not sent FireUnitID[" + item.FireUnitID.ToString() + "] Zone[" + item.Zone.ToString() + "] Addr[" + item.Addr.ToString() + "]", LogLevel.ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// 1件を送る
        /// </summary>
        /// <param name="ipa">送信先IPアドレス（空は送らない）</param>
        /// <param name="item">火災アラーム</param>
        /// <returns>送れた場合true</returns>
        private bool send(string ipa, FireLorvolinAlarmItem item)
        {
            if (string.IsNullOrEmpty(ipa))
            {
                return false;
            }
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Wait returns false if the connection is not up within three seconds; a
                    // refused or failed connection instead throws from Wait and is logged by the
                    // catch.
                    if (!client.ConnectAsync(ipa, item.mpuPort).Wait(CONNECT_TIMEOUT))
                    {
                        return false;
                    }
                    byte[] record = item.ToRecord();
                    client.GetStream().Write(record, 0, record.Length);
                }
                m_log.OutputLog("[CALL]MelbetecAlmSender sent IPA[" + ipa + "] FireUnitID[" + item.FireUnitID.ToString() + "]", LogLevel.INFO);
                return true;
            }
            catch (Exception ex)
            {
                m_log.OutputLog("[ERROR]MelbetecAlmSender IPA[" + ipa + "] " + ex.Message, LogLevel.ERROR);
                return false;
            }
        }
    }
}
