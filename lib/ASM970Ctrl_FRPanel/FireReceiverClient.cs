/*
 * Keeps one TCP connection to a fire receiver on a background thread, and reconnects every
 * RETRY_INTERVAL after a failed connect or a drop until Stop is called. Start clears the alarm
 * list, makes a fresh stop event and starts Run. Run connects, raises ConnectStateChanged and
 * hands the stream to Receive, which reads fixed-length records and passes each parsed one to
 * Apply. Apply updates m_alarms and raises FireAlarmListChanged with a snapshot. The lock on
 * m_alarms also guards m_client, so Stop can close the socket Run is blocked on. Every event is
 * raised on the receive thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ASM970.Lib.FireAlarmPaser;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.FRPanel
{
    /// <summary>
    /// 火災受信機1台との接続（TCP、受信機のIPA:Port へつなぐ）。
    /// 受信機はアラームを FireLorvolinAlarmItem の14バイト電文で送る（区分 254:火災、メッセージID 0:復旧 それ以外:発生）。
    /// 発生中のアラーム一覧を保ち、変わる度に知らせる。切断されたらつなぎ直す。イベントは受信スレッドから
    /// </summary>
    public class FireReceiverClient
    {
        #region 定数
        /// <summary>エラー種別：接続できない</summary>
        public const int ERR_CONNECT = 4;

        /// <summary>接続待ち時間（ミリ秒）</summary>
        private const int CONNECT_TIMEOUT = 3000;

        /// <summary>再接続までの時間（ミリ秒）</summary>
        private const int RETRY_INTERVAL = 5000;

        /// <summary>区分：火災</summary>
        private const byte CATEGORY_FIRE = 254;

        /// <summary>メッセージID：復旧</summary>
        private const byte MES_RESTORE = 0;
        #endregion

        #region メンバ
        /// <summary>いまの受信スレッドへの停止要求（Start の度に作り直す）</summary>
        private ManualResetEvent m_stop = new ManualResetEvent(true);

        /// <summary>発生中のアラーム（fAdded は常に false、接続の排他にも使う）</summary>
        private readonly List<FireAlarmListItem> m_alarms = new List<FireAlarmListItem>();

        /// <summary>接続中（または接続しようとしている）ソケット</summary>
        private TcpClient m_client;

        /// <summary>接続できないことを知らせた（接続できるまで再度は知らせない）</summary>
        private bool m_blnErrorReported;

        /// <summary>ログ</summary>
        private readonly ClsOutputCtrLog m_log = new ClsOutputCtrLog();
        #endregion

        #region イベント
        /// <summary>接続・切断した</summary>
        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        /// <summary>発生中のアラーム一覧が変わった</summary>
        public event EventHandler<FireAlarmListEventArgs> FireAlarmListChanged;

        /// <summary>接続できない（errType = ERR_CONNECT）</summary>
        public event EventHandler<FRSErrorEventArg> ConnectError;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="unitID">火災受信機ID</param>
        /// <param name="ipa">受信機のアドレス</param>
        /// <param name="port">受信機のポート</param>
        public FireReceiverClient(int unitID, string ipa, int port)
        {
            UnitID = unitID;
            IPA = ipa;
            Port = port;
        }

        #region プロパティ
        /// <summary>火災受信機ID</summary>
        public int UnitID { get; private set; }

        /// <summary>受信機のアドレス</summary>
        public string IPA { get; private set; }

        /// <summary>受信機のポート</summary>
        public int Port { get; private set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 接続を始める（アラーム一覧は空から）
        /// </summary>
        public void Start()
        {
            // Clearing under the lock keeps it from interleaving with an Apply that a previous
            // thread may still be running.
            lock (m_alarms)
            {
                m_alarms.Clear();
            }
            m_blnErrorReported = false;
            // Each thread gets its own event as a parameter, so replacing m_stop never revives a
            // thread that an earlier Stop already ended; the initial m_stop is already set, so
            // Stop before any Start only sets it again.
            ManualResetEvent stop = new ManualResetEvent(false);
            m_stop = stop;
            new Thread(() => Run(stop)) { IsBackground = true, Name = "FireReceiver" + UnitID }.Start();
        }

        /// <summary>
        /// 接続をやめる
        /// </summary>
        public void Stop()
        {
            // The event is set before the socket is closed, so when Run's catch sees the resulting
            // failure, stop.WaitOne(0) is true and nothing is logged or reported as an error.
            m_stop.Set();
            lock (m_alarms)
            {
                // m_client is still null until Run's first pass publishes a client.
                if (m_client != null)
                {
                    m_client.Close();
                }
            }
        }

        /// <summary>
        /// 受信スレッド：つないで受信し、切れたら待ってつなぎ直す
        /// </summary>
        /// <param name="stop">このスレッドへの停止要求</param>
        private void Run(ManualResetEvent stop)
        {
            do
            {
                TcpClient client = new TcpClient();
                // Checking stop and publishing m_client under the lock Stop takes means either
                // Stop sees this client and closes it, or Run sees the stop request and quits, so
                // no client is left connecting after Stop.
                lock (m_alarms)
                {
                    if (stop.WaitOne(0))
                    {
                        client.Close();
                        return;
                    }
                    m_client = client;
                }
                bool connected = false;
                try
                {
                    // Wait returns false after CONNECT_TIMEOUT ms without throwing, leaving
                    // connected false so a timeout counts as a failed connect; a refused connect
                    // throws AggregateException, which is why the log uses GetBaseException.
                    if (client.ConnectAsync(IPA, Port).Wait(CONNECT_TIMEOUT))
                    {
                        connected = true;
                        m_blnErrorReported = false;
                        if (ConnectStateChanged != null)
                        {
                            ConnectStateChanged(this, new ConnectStateChangedEventArgs { UnitID = UnitID, Connected = true });
                        }
                        Receive(client.GetStream());
                    }
                }
                catch (Exception ex)
                {
                    // 接続できない・切断された・停止した（接続できないことは知らせる時に一度だけ書く）
                    if (!stop.WaitOne(0) && (connected || !m_blnErrorReported))
                    {
                        // Once ConnectError has set m_blnErrorReported, later failed connects are
                        // not logged again; a dropped live connection is always logged unless
                        // stopping.
                        m_log.OutputLog("[ERROR]FireReceiverClient UnitID=" + UnitID.ToString() + " " + ex.GetBaseException().Message, LogLevel.ERROR);
                    }
                }
                finally
                {
                    // The finally also closes the client after a timeout, while ConnectAsync may
                    // still be pending.
                    client.Close();
                }
                // Disconnected is raised only after Connected was raised, so listeners always see
                // the two in pairs.
                if (connected)
                {
                    if (ConnectStateChanged != null)
                    {
                        ConnectStateChanged(this, new ConnectStateChangedEventArgs { UnitID = UnitID, Connected = false });
                    }
                }
                else if (!m_blnErrorReported && !stop.WaitOne(0))
                {
                    m_blnErrorReported = true;
                    if (ConnectError != null)
                    {
                        ConnectError(this, new FRSErrorEventArg { errType = ERR_CONNECT });
                    }
                }
            }
            while (!stop.WaitOne(RETRY_INTERVAL));
        }

        /// <summary>
        /// 切断されるまで電文を読む（読めない電文は捨てる）
        /// </summary>
        private void Receive(NetworkStream stream)
        {
            // The buffer is reused because every pass refills all RECORD_LENGTH bytes before
            // parsing.
            byte[] record = new byte[FireLorvolinAlarmItem.RECORD_LENGTH];
            while (true)
            {
                // A TCP Read may return part of a record, so it loops until the record is full;
                // e.g. a 14-byte record arriving as 10 then 4 bytes leaves got at 10, then 14.
                for (int got = 0; got < record.Length; )
                {
                    int n = stream.Read(record, got, record.Length - got);
                    // Zero bytes means the receiver closed the connection; returning lets Run
                    // treat it as a disconnect and retry.
                    if (n == 0)
                    {
                        return;
                    }
                    got += n;
                }
                // A record that does not parse is dropped, but its bytes are already consumed, so
                // the next read still starts on a record boundary.
                FireLorvolinAlarmItem alarm = FireLorvolinAlarmItem.Parse(record);
                if (alarm != null)
                {
                    Apply(alarm);
                }
            }
        }

        /// <summary>
        /// 電文を一覧に反映して知らせる（同じ区域・番地のアラームは置き換える）
        /// </summary>
        private void Apply(FireLorvolinAlarmItem alarm)
        {
            FireAlarmListItem added = null;
            List<FireAlarmListItem> list;
            lock (m_alarms)
            {
                // Removing first makes a new occurrence replace the old entry for that zone and
                // address, and makes a restore delete it; a restore for an unknown zone and
                // address changes nothing but still raises the event.
                m_alarms.RemoveAll(a => a.Zone == alarm.Zone && a.Addr == alarm.Addr);
                if (alarm.bMesID != MES_RESTORE)
                {
                    added = new FireAlarmListItem
                    {
                        TimeStamp = alarm.TimeStamp,
                        Zone = alarm.Zone,
                        Addr = alarm.Addr,
                        State = (alarm.bCategory == CATEGORY_FIRE) ? "Fire" : "Category" + alarm.bCategory.ToString(),
                    };
                    m_alarms.Add(added);
                }
                // The snapshot is built inside the lock so handlers get a list apart from
                // m_alarms; true is passed only for the entry just added, and never on a restore.
                list = m_alarms.Select(a => a.Copy(a == added)).ToList();
            }
            // The event is raised after the lock is released, so handlers run without holding the
            // lock that Start and Stop take.
            if (FireAlarmListChanged != null)
            {
                FireAlarmListChanged(this, new FireAlarmListEventArgs { FAUnitID = UnitID, IPA = IPA, FireAlarmList = list });
            }
        }
        #endregion
    }
}
