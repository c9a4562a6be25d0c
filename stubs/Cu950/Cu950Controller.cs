// Stand-in for the CU950 operator keyboard and its driver. There is no keyboard here: while started, the
// stand-in listens on the loopback TCP port PORT_NO (9092), one connection at a time (e.g. `nc 127.0.0.1 9092`).
// Each line typed there is one key or one joystick move:
//   <key> [number [forward [date time]]]   a key by its Cu950Function name (or value) with the number typed
//                                          before it, e.g. "cu3D_KEY_CAM_SELECT 12", "cu3A_KEY_MON_SELECT 3",
//                                          "cuF3F_KEY_REMOTE_RECV 0 0 2024-05-01 10:00:00"
//   joy <pan> <tilt> <zoom>                a joystick move, e.g. "joy -800 0 0"
// A key raises KeyDownEX, KeyPressEX and KeyUpEX, a move JoystickMove, on the connection's thread. What the
// keyboard would show, each controller status, alarm and error the program gives it, is written back on the
// connection as one line, and so is a line that is neither a key nor a move.

using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950 キーボードの制御
    /// </summary>
    public class Cu950Controller
    {
        #region 定数
        /// <summary>キーボードの代わりの入出力（ループバックの TCP ポート）</summary>
        public const int PORT_NO = 9092;
        /// <summary>通知種別：カメラ選択</summary>
        private const int ST_CAMERA_SELECT = 0x06;
        /// <summary>通知種別：モニター選択</summary>
        private const int ST_MONITOR_SELECT = 0x0C;
        /// <summary>通知種別：録画機選択</summary>
        private const int ST_DVR_SELECT = 0x22;
        #endregion

        #region フィールド
        /// <summary>待ち受け（開始中のみ）</summary>
        private TcpListener m_Listener;
        /// <summary>接続中のキーボード入出力への書き込み（無ければ null）</summary>
        private StreamWriter m_Writer;
        /// <summary>m_Writer の排他</summary>
        private readonly object m_Lock = new object();
        /// <summary>最後に選ばれたものの通知種別（0 はまだ無い）</summary>
        private int m_SelectType;
        /// <summary>最後の制御PC ステータス</summary>
        private Cu950MpuStatus m_MpuStatus;
        #endregion

        #region イベント
        /// <summary>エラー</summary>
        public event EventHandler<Cu950ErrorEventArgs> Error;
        /// <summary>ジョイスティック操作</summary>
        public event EventHandler<Cu950JoystickEventArgs> JoystickMove;
        /// <summary>キー押下</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyDownEX;
        /// <summary>キー入力</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyPressEX;
        /// <summary>キー解放</summary>
        public event EventHandler<Cu950KeyEventArgs> KeyUpEX;
        #endregion

        #region 設定
        /// <summary>自ユニット ID</summary>
        public int localUnitID { get; set; }
        /// <summary>グローバル番号を使う</summary>
        public bool IsGlobal { get; set; }
        /// <summary>コントローラー ID</summary>
        public int MyControllerID { get; set; }
        /// <summary>制御PC のバージョン</summary>
        public string ASC970Version { get; set; }
        #endregion

        #region 状態（制御PC の通知から）
        /// <summary>最後に選ばれたのはモニター</summary>
        public bool IsSelectMonitor
        {
            get { return m_SelectType == ST_MONITOR_SELECT; }
        }

        /// <summary>最後に選ばれたのはカメラ</summary>
        public bool IsSelectCamera
        {
            get { return m_SelectType == ST_CAMERA_SELECT; }
        }

        /// <summary>最後に選ばれたのは録画機</summary>
        public bool IsSelectDvr
        {
            get { return m_SelectType == ST_DVR_SELECT; }
        }

        /// <summary>最後に選ばれたモニター・カメラ・録画機の ID</summary>
        public int CurrentSelID { get; private set; }

        /// <summary>最後に押されたキーとともに入力された番号（モニター・カメラ番号など）</summary>
        public int KeyNumber { get; private set; }

        /// <summary>録画機が再生中</summary>
        public bool IsDvrPlay
        {
            get { return m_MpuStatus != null && m_MpuStatus.DVRPlayStatus != 0; }
        }

        /// <summary>実行中のツアーの種別（制御PC のツアーシーケンス状態）</summary>
        public int CurTourType
        {
            get { return m_MpuStatus == null ? 0 : m_MpuStatus.TourSequenceState; }
        }
        #endregion

        #region 開始・停止
        /// <summary>
        /// キーボードの受付を開始する（ポートを開けなければエラーイベントを起こす）
        /// </summary>
        public void Start()
        {
            if (m_Listener != null)
            {
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, PORT_NO);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Raise(Error, new Cu950ErrorEventArgs("CU950 port " + PORT_NO.ToString() + ": " + ex.Message));
                return;
            }
            m_Listener = listener;
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Name = "CU950";
            thread.Start(listener);
        }

        /// <summary>
        /// キーボードの受付を停止する（接続も切る）
        /// </summary>
        public void Stop()
        {
            if (m_Listener != null)
            {
                m_Listener.Stop();
                m_Listener = null;
            }
            lock (m_Lock)
            {
                if (m_Writer != null)
                {
                    m_Writer.Dispose();
                    m_Writer = null;
                }
            }
        }
        #endregion

        #region 制御PC からの情報
        /// <summary>
        /// 制御PC のステータスを受け取る。モニター・カメラ・録画機の選択は「最後に選ばれたもの」になる。
        /// </summary>
        public void RecvMpuStatus(Cu950MpuStatus info)
        {
            m_MpuStatus = info;
            Write(string.Format(CultureInfo.InvariantCulture, "status type=0x{0:X2} monitor={1} camera={2}/{3} dvr={4}/{5} play={6} tour={7}",
                info.RequestType, info.MonitorID, info.CameraUnitID, info.CameraID, info.DVRUnitID, info.DVRID, info.DVRPlayStatus, info.TourSequenceState));
            switch (info.RequestType)
            {
                case ST_MONITOR_SELECT:
                    CurrentSelID = info.MonitorID;
                    break;
                case ST_CAMERA_SELECT:
                    CurrentSelID = info.CameraID;
                    break;
                case ST_DVR_SELECT:
                    CurrentSelID = info.DVRID;
                    break;
                default:
                    return;
            }
            m_SelectType = info.RequestType;
        }

        /// <summary>
        /// 制御PC のエラーを受け取る
        /// </summary>
        public void RecvMpuError(Cu950MpuError info)
        {
            Write("error code=" + info.ErrorCode.ToString() + " request=" + info.RequestID.ToString() + " type=" + info.RequestType.ToString());
        }

        /// <summary>
        /// 制御PC のアラーム状態を受け取る
        /// </summary>
        public void RecvMpuAlarm(int RequestID, int[] AlarmID, short[] AlarmState)
        {
            StringBuilder line = new StringBuilder("alarm request=" + RequestID.ToString());
            for (int i = 0; i < AlarmID.Length && i < AlarmState.Length; i++)
            {
                line.Append(" " + AlarmID[i].ToString() + "=" + AlarmState[i].ToString());
            }
            Write(line.ToString());
        }
        #endregion

        #region キーボードの代わりの入出力
        /// <summary>
        /// 待ち受けスレッド：停止するまで1接続ずつ受け付け、各行をキー・ジョイスティック操作として起こす
        /// </summary>
        private void Listen(object listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = ((TcpListener)listener).AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;     // 停止した
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        lock (m_Lock)
                        {
                            m_Writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
                            m_Writer.AutoFlush = true;
                        }
                        Write("CU950 controller=" + MyControllerID.ToString() + " unit=" + localUnitID.ToString() + " global=" + IsGlobal.ToString() + " version=" + ASC970Version);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Input(line.Trim());
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    lock (m_Lock)
                    {
                        m_Writer = null;
                    }
                }
            }
        }

        /// <summary>
        /// 1行の入力：キー（番号・方向・検索日時つき）かジョイスティック操作のイベントを起こす。どちらでもなければそう書き返す。
        /// </summary>
        private void Input(string line)
        {
            string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            if (parts[0] == "joy")
            {
                int pan;
                int tilt;
                int zoom;
                if (parts.Length == 4 && int.TryParse(parts[1], out pan) && int.TryParse(parts[2], out tilt) && int.TryParse(parts[3], out zoom))
                {
                    Cu950JoystickEventArgs move = new Cu950JoystickEventArgs();
                    move.Pan = pan;
                    move.Tilt = tilt;
                    move.Zoom = zoom;
                    Raise(JoystickMove, move);
                    return;
                }
            }
            else
            {
                Cu950Function code;
                int number = 0;
                int forward = 0;
                DateTime when = DateTime.MaxValue;
                if (Enum.TryParse(parts[0], true, out code)
                    && (parts.Length < 2 || int.TryParse(parts[1], out number))
                    && (parts.Length < 3 || int.TryParse(parts[2], out forward))
                    && (parts.Length < 4 || DateTime.TryParse(string.Join(" ", parts, 3, parts.Length - 3), CultureInfo.InvariantCulture, DateTimeStyles.None, out when)))
                {
                    Cu950KeyEventArgs key = new Cu950KeyEventArgs();
                    key.Code = code;
                    key.Number = number;
                    key.N_Forward = forward;
                    key.SearchDttm = when;
                    KeyNumber = number;
                    Raise(KeyDownEX, key);
                    Raise(KeyPressEX, key);
                    Raise(KeyUpEX, key);
                    return;
                }
            }
            Write("? " + line + " (<key> [number [forward [date time]]] | joy <pan> <tilt> <zoom>)");
        }

        /// <summary>
        /// キーボードの表示の代わり：接続中ならその接続へ1行書く
        /// </summary>
        private void Write(string line)
        {
            lock (m_Lock)
            {
                if (m_Writer == null)
                {
                    return;
                }
                try
                {
                    m_Writer.WriteLine(line);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// イベントを起こす
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
