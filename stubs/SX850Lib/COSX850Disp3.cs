// Stand-in for the controller server's client SDK (SX850Lib, a COM control in the real system).
// The server commands cameras, monitors and recorders; this stand-in commands no machine. It accepts
// each command, keeps the state the commands set (logged-on user, selected monitor, camera, recorder,
// area and alarm) and answers with the events the program waits for, posted to the thread that created
// it, as the COM control does. DBChanged and Termination come only from a real server.

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SX850Lib
{
    #region イベントの型
    /// <summary>ステータス通知</summary>
    public delegate void SystemStatusEventHandler(COSYS_STATUS3 SysStatus);
    /// <summary>アラーム状態通知</summary>
    public delegate void AlarmStatusEventHandler(int RequestID, ref Array AlarmID, ref Array AlarmState, ref Array SourceType);
    /// <summary>エラー通知</summary>
    public delegate void ErrorStateEventHandler(int ErrorCode, string ErrorDescription, int RequestID, int RequestType, string RequestDescr);
    /// <summary>データベース変更通知</summary>
    public delegate void DBChangedEventHandler(ref Array DBCode, ref Array DBName);
    /// <summary>接続終了通知</summary>
    public delegate void TerminationEventHandler(short ReasonCode, string ReasonDescription);
    #endregion

    /// <summary>
    /// 制御PC接続のインターフェース（一部のコマンド）
    /// </summary>
    public interface ICOSX850Disp3
    {
        /// <summary>アラーム制御</summary>
        short AlarmControl(int ControlCode);
        /// <summary>カメラ選択</summary>
        short CameraSelect(int SelectMode, int UnitID, int CameraID);
    }

    /// <summary>
    /// 制御PC接続の生成クラス（COM の coclass に当たる）
    /// </summary>
    public class COSX850Disp3Class : COSX850Disp3
    {
    }

    /// <summary>
    /// 制御PC接続。コマンドを受け付け、結果をイベントで返す。
    /// </summary>
    public class COSX850Disp3 : ICOSX850Disp3
    {
        #region 定数
        /// <summary>受け付けた</summary>
        private const short RC_OK = 0;
        /// <summary>ログオンしていない、または閉じた</summary>
        private const short RC_NOT_CONNECTED = -1;
        /// <summary>接続できない（エラー通知のコード）</summary>
        private const int ERR_CONNECT = 29;
        /// <summary>アラーム確定解除の制御コード</summary>
        private const int ALARM_DESELECT = 4;
        /// <summary>カメラ ID による録画機選択のモード</summary>
        private const int DVRSELECT_BY_CAMID = 3;
        /// <summary>通知種別：アラーム状態</summary>
        private const int ST_ALARM_STATE = 0x01;
        /// <summary>通知種別：アラーム選択</summary>
        private const int ST_ALARM_SELECT = 0x02;
        /// <summary>通知種別：カメラ選択</summary>
        private const int ST_CAMERA_SELECT = 0x06;
        /// <summary>通知種別：接続</summary>
        private const int ST_CONNECT = 0x0A;
        /// <summary>通知種別：モニター選択</summary>
        private const int ST_MONITOR_SELECT = 0x0C;
        /// <summary>通知種別：エリア変更</summary>
        private const int ST_AREA_SELECT = 0x11;
        /// <summary>通知種別：録画機選択</summary>
        private const int ST_DVR_SELECT = 0x22;
        /// <summary>通知種別：モニター・カメラ・録画機状態</summary>
        private const int ST_MON_CAM_DVR = 0xF000;
        #endregion

        #region フィールド
        /// <summary>イベントを届けるスレッド（生成したスレッド）</summary>
        private readonly SynchronizationContext m_Context;
        /// <summary>現在の状態</summary>
        private readonly COSYS_STATUS3 m_Status = new COSYS_STATUS3();
        /// <summary>モニターごとの表示元 {CameraUnitID, CameraID, DVRUnitID, DVRID}</summary>
        private readonly Dictionary<short, int[]> m_MonitorSources = new Dictionary<short, int[]>();
        /// <summary>最後のリクエスト ID</summary>
        private int m_RequestID;
        /// <summary>ログオン中</summary>
        private bool m_LoggedOn;
        /// <summary>閉じた</summary>
        private bool m_Closed;
        #endregion

        /// <summary>
        /// コンストラクタ。イベントは生成したスレッドへ届ける（無ければスレッドプール）。
        /// </summary>
        public COSX850Disp3()
        {
            m_Context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        #region イベント
        /// <summary>ステータス通知</summary>
        public event SystemStatusEventHandler SystemStatus;
        /// <summary>アラーム状態通知</summary>
        public event AlarmStatusEventHandler AlarmStatus;
        /// <summary>エラー通知</summary>
        public event ErrorStateEventHandler ErrorState;
#pragma warning disable 67 // サーバー側の変更でのみ起きる
        /// <summary>データベース変更通知</summary>
        public event DBChangedEventHandler DBChanged;
        /// <summary>接続終了通知</summary>
        public event TerminationEventHandler Termination;
#pragma warning restore 67
        #endregion

        #region プロパティ
        /// <summary>接続先の制御PC のアドレス</summary>
        public string IPRemoteAddress { get; set; }
        /// <summary>接続に使う自機のアドレス（ログオンで決まる）</summary>
        public string IPLocalAddress { get; private set; }
        /// <summary>コントローラー ID</summary>
        public int ControllerID { get; set; }
        /// <summary>制御PC のバージョン（ログオンで決まる）</summary>
        public string SystemVersion { get; private set; }
        /// <summary>アラーム変化を通知させる</summary>
        public bool NotifyAlmChange { get; set; }
        /// <summary>全画面表示の表示位置</summary>
        public int ScreenPosition { get; set; }
        #endregion

        #region 接続
        /// <summary>
        /// ログオン（閉じた後も新しい接続を始める）。接続できれば接続通知（0x0A）、できなければエラー通知（29）を返す。
        /// 代わりの制御PC はこの PC なので、届くのはこの PC のアドレス（127.0.0.1 など）だけ。
        /// </summary>
        public short LogOn(int UserID, double Password)
        {
            m_Closed = false;
            int requestID = ++m_RequestID;
            IPAddress remote;
            string local = null;
            if (IPAddress.TryParse(IPRemoteAddress, out remote))
            {
                try
                {
                    // UDP の Connect は経路を選ぶだけで何も送らない（ポートは何でもよい）
                    using (Socket s = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                    {
                        s.Connect(new IPEndPoint(remote, 1));
                        local = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                    }
                }
                catch (SocketException)
                {
                    local = null;
                }
            }
            if (local == null || !(IPAddress.IsLoopback(remote) || local == remote.ToString()))
            {
                m_LoggedOn = false;
                RaiseError(ERR_CONNECT, "Cannot connect to " + IPRemoteAddress, requestID, ST_CONNECT, "LogOn");
                return RC_NOT_CONNECTED;
            }

            IPLocalAddress = local;
            SystemVersion = typeof(COSX850Disp3).Assembly.GetName().Version.ToString();
            m_LoggedOn = true;
            m_Status.OperatorID = UserID;
            RaiseStatus(ST_CONNECT, "LogOn");
            return RC_OK;
        }

        /// <summary>
        /// ログオフ
        /// </summary>
        public short LogOff()
        {
            m_LoggedOn = false;
            m_Status.OperatorID = 0;
            return RC_OK;
        }

        /// <summary>
        /// 接続を閉じる。次のログオンまでコマンドは受け付けず、イベントも出さない。
        /// </summary>
        public void Close()
        {
            LogOff();
            m_Closed = true;
        }
        #endregion

        #region 選択（結果を通知する）
        /// <summary>
        /// モニター選択。そのモニターに最後に選ばれたカメラ・録画機とともに通知（0x0C）する。
        /// </summary>
        public short MonitorSelect(int SelectMode, int MonitorID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.MonitorID = (short)MonitorID;
            int[] src;
            if (!m_MonitorSources.TryGetValue(m_Status.MonitorID, out src))
            {
                src = new int[] { -1, -1, -1, -1 };
            }
            m_Status.CameraUnitID = (short)src[0];
            m_Status.CameraID = src[1];
            m_Status.DVRUnitID = (short)src[2];
            m_Status.DVRID = src[3];
            RaiseStatus(ST_MONITOR_SELECT, "Monitor Select");
            return RC_OK;
        }

        /// <summary>
        /// カメラ選択。選択中のモニターに映すカメラとして覚え、通知（0x06）する。
        /// </summary>
        public short CameraSelect(int SelectMode, int UnitID, int CameraID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.CameraUnitID = (short)UnitID;
            m_Status.CameraID = CameraID;
            KeepMonitorSources();
            RaiseStatus(ST_CAMERA_SELECT, "Camera Select");
            return RC_OK;
        }

        /// <summary>
        /// 録画機選択。録画機 ID で選ぶと選択中のモニターの録画機として覚え、通知（0x22）する。
        /// カメラ ID で選ぶときはカメラと録画機の対応を知らないので、録画機はそのまま通知する。
        /// </summary>
        public short DVRSelect(int SelectMode, int UnitID, int DVRID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            if (SelectMode != DVRSELECT_BY_CAMID)
            {
                m_Status.DVRUnitID = (short)UnitID;
                m_Status.DVRID = DVRID;
                KeepMonitorSources();
            }
            RaiseStatus(ST_DVR_SELECT, "DVR Select");
            return RC_OK;
        }

        /// <summary>
        /// エリア選択。通知（0x11）する。
        /// </summary>
        public short AreaSelect(int AreaNumber)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.AreaNumber = (short)AreaNumber;
            RaiseStatus(ST_AREA_SELECT, "Area Select");
            return RC_OK;
        }

        /// <summary>
        /// アラーム選択。通知（0x02）する。
        /// </summary>
        public short AlarmSelect(int SelectMode, int AlarmID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.AlarmID = AlarmID;
            RaiseStatus(ST_ALARM_SELECT, "Alarm Select");
            return RC_OK;
        }

        /// <summary>
        /// アラーム制御。アラーム状態通知（0x01）を返す。確定解除（4）は選択も解く。
        /// </summary>
        public short AlarmControl(int ControlCode)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            string descr = "Alarm Control";
            if (ControlCode == ALARM_DESELECT)
            {
                m_Status.AlarmID = 0;
                descr = "Alarm Deselect";
            }
            RaiseStatus(ST_ALARM_STATE, descr);
            return RC_OK;
        }

        /// <summary>
        /// モニター・カメラ・録画機の状態要求。選択中のモニターの状態を通知（0xF000）する。
        /// </summary>
        public short MonCamDVRRequest(string MonitorMask)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            RaiseStatus(ST_MON_CAM_DVR, "MonCamDVR Request");
            return RC_OK;
        }

        /// <summary>
        /// アラーム状態要求。このスタンドインにはアラームの発生元が無いので、空の一覧を通知する。
        /// </summary>
        public short AlarmStatusRequest(ref Array AlarmID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            int requestID = m_RequestID;
            Post(() =>
            {
                AlarmStatusEventHandler handler = AlarmStatus;
                if (handler != null)
                {
                    Array ids = new int[0];
                    Array states = new short[0];
                    Array sources = new short[0];
                    handler(requestID, ref ids, ref states, ref sources);
                }
            });
            return RC_OK;
        }
        #endregion

        #region 状態を変えるコマンド
        /// <summary>モニターロック</summary>
        public short MonitorLock(bool Lock)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.MonLockState = (short)(Lock ? 1 : 0);
            return RC_OK;
        }

        /// <summary>モニターの OSD 表示</summary>
        public short MonitorControl(bool CameraTitle, bool TextInfo, bool ScreenID, bool TimeDate)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.OSDCamera = CameraTitle;
            m_Status.OSDGeneral = TextInfo;
            m_Status.OSDMonitor = ScreenID;
            m_Status.OSDDateTime = TimeDate;
            return RC_OK;
        }
        #endregion

        #region 受け付けるだけのコマンド（機器を動かす先が無い）
        /// <summary>映像解析の設定</summary>
        public short AVMDControl(bool BeforeDetermined, bool Intruder, bool IntruderTrack, bool ObjectAbandonment, bool FaceDetect) { return AcceptCode(); }
        /// <summary>実行中アラームのカメラ制御</summary>
        public short AlarmCameraControl(int ControlType, int Tilt, int Pan, int Focus, int Zoom, int Iris) { return AcceptCode(); }
        /// <summary>カメラ切替</summary>
        public short CamSwitch(int ControlType, bool ControlCode) { return AcceptCode(); }
        /// <summary>カメラ ABF</summary>
        public short CameraABF(int ControlType, int ControlCode) { return AcceptCode(); }
        /// <summary>カメラ制御（チルト・パン・フォーカス・ズーム・アイリス）</summary>
        public short CameraControl(int ControlType, int Tilt, int Pan, int Focus, int Zoom, int Iris) { return AcceptCode(); }
        /// <summary>ドラッグズーム</summary>
        public short CameraDragZoom(int StartPosX, int StartPosY, int EndPosX, int EndPosY, int ScreenWidth) { return AcceptCode(); }
        /// <summary>カメラ画質設定</summary>
        public short CameraImageSetup(int ControlType, int ControlCode) { return AcceptCode(); }
        /// <summary>カメラメニュー</summary>
        public short CameraMenu(int MenuCode) { return AcceptCode(); }
        /// <summary>ワンショットズーム</summary>
        public short CameraOneShotZoom(int ControlType, int ControlValue, int ExtValue) { return AcceptCode(); }
        /// <summary>プリセット</summary>
        public short CameraPreset(int PresetMode, int PresetNumber, bool PositionSet) { return AcceptCode(); }
        /// <summary>補助機器制御</summary>
        public short CameraRcvrControl(int ControlType, int ControlCode) { return AcceptCode(); }
        /// <summary>クリックセンタリング</summary>
        public short ClickCenter(int PosX, int PosY, int ScreenWidth) { return AcceptCode(); }
        /// <summary>録画機チャンネル選択</summary>
        public short DVRChannelSelect(int ControlCode, int Channel) { return AcceptCode(); }
        /// <summary>録画機制御</summary>
        public short DVRControl(int ControlCode, int ControlData) { return AcceptCode(); }
        /// <summary>録画機の分割画面選択</summary>
        public short DVRMultiscreenSelect(int SelectMode, int Layout) { return AcceptCode(); }
        /// <summary>再生制御</summary>
        public short DVRPlayControl(int ControlCode, int ControlData) { return AcceptCode(); }
        /// <summary>同期再生制御</summary>
        public short DVRPlaySyncControl(int ControlCode, string MonitorMask) { return AcceptCode(); }
        /// <summary>再生日時</summary>
        public short DVRPlayTime(int Year, int Month, int Day, int Hour, int Minute, int Second) { return AcceptCode(); }
        /// <summary>録画機検索</summary>
        public short DVRSearchControl(int ControlCode) { return AcceptCode(); }
        /// <summary>録画機設定メニュー</summary>
        public short DVRSetupMenu(int ControlCode) { return AcceptCode(); }
        /// <summary>録画機ズーム</summary>
        public short DVRZoomControl(int ControlCode) { return AcceptCode(); }
        /// <summary>グループプリセット</summary>
        public short GroupPreset(int GroupPresetID) { return AcceptCode(); }
        /// <summary>モニター分割選択</summary>
        public short MonitorMultiScreenSelect(int MonitorDivID, int DispPattern) { return AcceptCode(); }
        /// <summary>ネットワークカメラ音声</summary>
        public short NWCameraAudio(int ControlCode) { return AcceptCode(); }
        /// <summary>シーケンス制御</summary>
        public short SequenceControl(int SequenceType, int ControlCode) { return AcceptCode(); }
        /// <summary>シーケンス選択</summary>
        public short SequenceSelect(int SequenceType, int SelectMode, int Direction, int AreaNumber, int UnitID, int SequenceID) { return AcceptCode(); }
        /// <summary>システム要求（一括リセット・一括サスペンドなど）</summary>
        public short SystemRequest(int RequestType) { return AcceptCode(); }
        #endregion

        #region 内部処理
        /// <summary>
        /// コマンドを受け付けられるか（ログオン中）。受け付けるとリクエスト ID を進める。
        /// </summary>
        private bool Accept()
        {
            if (!m_LoggedOn || m_Closed)
            {
                return false;
            }
            m_RequestID++;
            return true;
        }

        /// <summary>
        /// 受け付けるだけのコマンドの戻り値
        /// </summary>
        private short AcceptCode()
        {
            return Accept() ? RC_OK : RC_NOT_CONNECTED;
        }

        /// <summary>
        /// 選択中のモニターの表示元を覚える
        /// </summary>
        private void KeepMonitorSources()
        {
            m_MonitorSources[m_Status.MonitorID] = new int[] { m_Status.CameraUnitID, m_Status.CameraID, m_Status.DVRUnitID, m_Status.DVRID };
        }

        /// <summary>
        /// 現在の状態をステータス通知する
        /// </summary>
        private void RaiseStatus(int requestType, string requestDescr)
        {
            COSYS_STATUS3 status = m_Status.Copy();
            status.RequestType = requestType;
            status.RequestID = m_RequestID;
            status.RequestDescr = requestDescr;
            Post(() =>
            {
                SystemStatusEventHandler handler = SystemStatus;
                if (handler != null)
                {
                    handler(status);
                }
            });
        }

        /// <summary>
        /// エラー通知する
        /// </summary>
        private void RaiseError(int errorCode, string description, int requestID, int requestType, string requestDescr)
        {
            Post(() =>
            {
                ErrorStateEventHandler handler = ErrorState;
                if (handler != null)
                {
                    handler(errorCode, description, requestID, requestType, requestDescr);
                }
            });
        }

        /// <summary>
        /// イベントを生成したスレッドへ送る（コマンドが戻ってから届く）。閉じた後は送らない。
        /// </summary>
        private void Post(Action raise)
        {
            m_Context.Post(_ =>
            {
                if (!m_Closed)
                {
                    raise();
                }
            }, null);
        }
        #endregion
    }
}
