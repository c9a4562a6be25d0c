// Stand-in for the controller server's client SDK (SX850Lib, a COM control in the real system).
// The server commands cameras, monitors and recorders; this stand-in commands no machine. It accepts
// each command, keeps the state the commands set (logged-on user, selected monitor with its camera,
// recorder and lock, area, selected alarm, the alarms and their states) and answers with the events
// the program waits for, posted to the thread that created it, as the COM control does.
// The monitors, cameras and recorders that it steps through (select modes 1/2) are the server's own
// configuration: it reads them from the XML settings server at IPRemoteAddress:9090, as the program does.
// What the server would push comes, while logged on, from two loopback inputs that it listens on:
//   port 9091 (LINE_PORT): one typed line each (e.g. nc 127.0.0.1 9091), answered with one line:
//     alarm <ID> [<source type>]   raises the alarm (source type 1, a contact input, when left out)
//     db <code> <name>             the server's database changed (DBChanged)
//     term <code> [<description>]  the server ended the connection (Termination)
//   port 1818 (FIRE_PORT): the controller's fire-alarm port; each 14-byte record that the program's
//     fire-alarm sender sends raises alarm <fire unit> * 1000 + <zone> (restore records raise nothing).

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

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
        /// <summary>入力の行を受けるポート（ループバック）</summary>
        public const int LINE_PORT = 9091;
        /// <summary>火災アラーム電文を受ける制御PC のポート（ループバック）</summary>
        public const int FIRE_PORT = 1818;
        /// <summary>受け付けた</summary>
        private const short RC_OK = 0;
        /// <summary>ログオンしていない、または閉じた</summary>
        private const short RC_NOT_CONNECTED = -1;
        /// <summary>接続できない（エラー通知のコード）</summary>
        private const int ERR_CONNECT = 29;
        /// <summary>アラーム制御コード：確定</summary>
        private const int ALARM_SELECT = 1;
        /// <summary>アラーム制御コード：留保</summary>
        private const int ALARM_SUSPEND = 2;
        /// <summary>アラーム制御コード：動作</summary>
        private const int ALARM_ARMED = 3;
        /// <summary>アラーム確定解除の制御コード</summary>
        private const int ALARM_DESELECT = 4;
        /// <summary>アラーム制御コード：解除</summary>
        private const int ALARM_RELEASE = 5;
        /// <summary>アラーム制御コード：処置</summary>
        private const int ALARM_ACK = 6;
        /// <summary>アラーム制御コード：削除</summary>
        private const int ALARM_DELETE = 7;
        /// <summary>アラーム状態：解除済み（一覧から消える）</summary>
        private const int STATE_RELEASED = 0;
        /// <summary>アラーム状態：発生</summary>
        private const int STATE_OCCURRED = 1;
        /// <summary>アラーム状態：留保中</summary>
        private const int STATE_SUSPENDED = 2;
        /// <summary>アラーム状態：実行中（確定して表示中）</summary>
        private const int STATE_EXECUTED = 3;
        /// <summary>システム要求：一括リセット</summary>
        private const int SYSREQ_RESET_ALL = 1;
        /// <summary>システム要求：一括警戒（留保を解く）</summary>
        private const int SYSREQ_ARM_ALL = 2;
        /// <summary>システム要求：一括留保</summary>
        private const int SYSREQ_DISARM_ALL = 3;
        /// <summary>発生元種別：接点入力</summary>
        private const short SOURCE_CONTACT = 1;
        /// <summary>火災電文から作るアラーム ID：火災受信機 ID × この値 ＋ 区域</summary>
        private const int FIRE_ALARM_PER_UNIT = 1000;
        /// <summary>火災電文の長さ</summary>
        private const int FIRE_RECORD_LENGTH = 14;
        /// <summary>火災電文のメッセージ ID：復旧</summary>
        private const byte FIRE_RESTORE = 0;
        /// <summary>選択モード：次</summary>
        private const int SELECT_NEXT = 1;
        /// <summary>選択モード：前</summary>
        private const int SELECT_PREVIOUS = 2;
        /// <summary>XML 設定サーバのポート</summary>
        private const int XML_PORT = 9090;
        /// <summary>XML 設定サーバの応答待ち（ミリ秒）</summary>
        private const int XML_TIMEOUT = 3000;
        /// <summary>入力の行の書式</summary>
        private const string LINE_USAGE = "usage: alarm <ID> [<source type>] | db <code> <name> | term <code> [<description>]";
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
        /// <summary>モニターごとの表示元とロック {CameraUnitID, CameraID, DVRUnitID, DVRID, MonLockState}</summary>
        private readonly Dictionary<short, int[]> m_MonitorSources = new Dictionary<short, int[]>();
        /// <summary>発生中のアラーム {AlarmID, 状態, 発生元種別}（発生順）</summary>
        private readonly List<int[]> m_Alarms = new List<int[]>();
        /// <summary>最後のリクエスト ID</summary>
        private int m_RequestID;
        /// <summary>ログオン中</summary>
        private bool m_LoggedOn;
        /// <summary>閉じた</summary>
        private bool m_Closed;
        #endregion

        /// <summary>
        /// コンストラクタ。イベントは生成したスレッドへ届ける（無ければスレッドプール）。
        /// サーバーから届くものの入力（LINE_PORT・FIRE_PORT）で待ち始める。
        /// </summary>
        public COSX850Disp3()
        {
            m_Context = SynchronizationContext.Current ?? new SynchronizationContext();
            Listen(LINE_PORT, ReadLines);
            Listen(FIRE_PORT, ReadFireRecords);
        }

        #region イベント
        /// <summary>ステータス通知</summary>
        public event SystemStatusEventHandler SystemStatus;
        /// <summary>アラーム状態通知</summary>
        public event AlarmStatusEventHandler AlarmStatus;
        /// <summary>エラー通知</summary>
        public event ErrorStateEventHandler ErrorState;
        /// <summary>データベース変更通知</summary>
        public event DBChangedEventHandler DBChanged;
        /// <summary>接続終了通知</summary>
        public event TerminationEventHandler Termination;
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
        /// 代わりの制御PC はこの PC なので、届くのはこの PC のアドレスで、そこから設定（serverinfo.xml）が読める場合だけ。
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
            if (local == null || !(IPAddress.IsLoopback(remote) || local == remote.ToString()) || ReadXml("serverinfo.xml") == null)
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
        /// モニター選択（モード 1/2 は構成のモニターで MonitorID の次・前）。
        /// そのモニターに最後に選ばれたカメラ・録画機とロックとともに通知（0x0C）する。
        /// </summary>
        public short MonitorSelect(int SelectMode, int MonitorID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            List<Tuple<short, int>> monitors = ReadDevices(1, "HomeMonitor", "Monitor").Select(m => Tuple.Create((short)0, m.Item2)).Distinct().ToList();
            m_Status.MonitorID = (short)Choose(monitors, SelectMode, 0, MonitorID).Item2;
            int[] src;
            if (!m_MonitorSources.TryGetValue(m_Status.MonitorID, out src))
            {
                src = new int[] { -1, -1, -1, -1, 0 };
            }
            m_Status.CameraUnitID = (short)src[0];
            m_Status.CameraID = src[1];
            m_Status.DVRUnitID = (short)src[2];
            m_Status.DVRID = src[3];
            m_Status.MonLockState = (short)src[4];
            RaiseStatus(ST_MONITOR_SELECT, "Monitor Select");
            return RC_OK;
        }

        /// <summary>
        /// カメラ選択（モード 1/2 は構成のカメラで次・前、ユニット 0 は番号の属するユニット）。
        /// 選択中のモニターに映すカメラとして覚え、通知（0x06）する。
        /// </summary>
        public short CameraSelect(int SelectMode, int UnitID, int CameraID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            Tuple<short, int> camera = Choose(ReadDevices(4, "Camera"), SelectMode, UnitID, CameraID);
            m_Status.CameraUnitID = camera.Item1;
            m_Status.CameraID = camera.Item2;
            KeepMonitorSources();
            RaiseStatus(ST_CAMERA_SELECT, "Camera Select");
            return RC_OK;
        }

        /// <summary>
        /// 録画機選択（モード 1/2 は構成の録画機で次・前、モード 3 はカメラ ID のカメラを録画する録画機）。
        /// 選択中のモニターの録画機として覚え、通知（0x22）する。カメラを録画する録画機が無ければ録画機はそのまま。
        /// </summary>
        public short DVRSelect(int SelectMode, int UnitID, int DVRID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            Tuple<short, int> recorder = null;
            if (SelectMode == DVRSELECT_BY_CAMID)
            {
                recorder = ReadStructures(5).Where(u => UnitID == 0 || u.Key == UnitID)
                    .SelectMany(u => u.Value.Descendants("VideoChnl").Where(c => (int?)c.Attribute("CameraLID") == DVRID)
                        .Select(c => Tuple.Create(u.Key, (int)c.Parent.Attribute("LogicalID"))))
                    .FirstOrDefault();
            }
            else
            {
                recorder = Choose(ReadDevices(5, "Recorder"), SelectMode, UnitID, DVRID);
            }
            if (recorder != null)
            {
                m_Status.DVRUnitID = recorder.Item1;
                m_Status.DVRID = recorder.Item2;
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
        /// アラーム制御。選択中のアラームに制御コードを当て（ControlAlarm）、アラーム状態通知（0x01）を返す。
        /// 確定解除（4）は選択も解く。
        /// </summary>
        public short AlarmControl(int ControlCode)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            string descr = "Alarm Control";
            List<int[]> changed = new List<int[]>();
            int[] alarm = m_Alarms.Find(a => a[0] == m_Status.AlarmID);
            if (alarm != null)
            {
                ControlAlarm(alarm, ControlCode, changed);
            }
            if (ControlCode == ALARM_DESELECT)
            {
                m_Status.AlarmID = 0;
                descr = "Alarm Deselect";
            }
            NotifyAlarms(changed);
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
        /// アラーム状態要求。発生中のアラームをこのリクエストの ID で通知する。
        /// </summary>
        public short AlarmStatusRequest(ref Array AlarmID)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            RaiseAlarms(m_RequestID, m_Alarms);
            return RC_OK;
        }
        #endregion

        #region 状態を変えるコマンド
        /// <summary>選択中のモニターのロック</summary>
        public short MonitorLock(bool Lock)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            m_Status.MonLockState = (short)(Lock ? 1 : 0);
            KeepMonitorSources();
            return RC_OK;
        }

        /// <summary>
        /// システム要求：一括リセット（1）・一括警戒（2）・一括留保（3）を全アラームに当てる
        /// </summary>
        public short SystemRequest(int RequestType)
        {
            if (!Accept())
            {
                return RC_NOT_CONNECTED;
            }
            int code = (RequestType == SYSREQ_RESET_ALL) ? ALARM_RELEASE : (RequestType == SYSREQ_ARM_ALL) ? ALARM_ARMED : (RequestType == SYSREQ_DISARM_ALL) ? ALARM_SUSPEND : 0;
            List<int[]> changed = new List<int[]>();
            foreach (int[] alarm in m_Alarms.ToArray())
            {
                ControlAlarm(alarm, code, changed);
            }
            NotifyAlarms(changed);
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
        /// 選択中のモニターの表示元とロックを覚える
        /// </summary>
        private void KeepMonitorSources()
        {
            m_MonitorSources[m_Status.MonitorID] = new int[] { m_Status.CameraUnitID, m_Status.CameraID, m_Status.DVRUnitID, m_Status.DVRID, m_Status.MonLockState };
        }

        /// <summary>
        /// 現在の状態（選択中のアラームの状態を含む）をステータス通知する
        /// </summary>
        private void RaiseStatus(int requestType, string requestDescr)
        {
            int[] active = m_Alarms.Find(a => a[0] == m_Status.AlarmID);
            m_Status.ActiveAlarmState = (short)((active == null) ? STATE_RELEASED : active[1]);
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
        /// アラームに制御コードを当て、状態が変わったら changed に加える。解除したアラームは一覧から除き、選択も解く。
        /// 確定で実行中、留保で留保中、動作で留保中から発生へ、確定解除で実行中から発生へ、解除・処置・削除で解除済み
        /// </summary>
        private void ControlAlarm(int[] alarm, int controlCode, List<int[]> changed)
        {
            int state = alarm[1];
            switch (controlCode)
            {
                case ALARM_SELECT: state = STATE_EXECUTED; break;
                case ALARM_SUSPEND: state = STATE_SUSPENDED; break;
                case ALARM_ARMED: state = (state == STATE_SUSPENDED) ? STATE_OCCURRED : state; break;
                case ALARM_DESELECT: state = (state == STATE_EXECUTED) ? STATE_OCCURRED : state; break;
                case ALARM_RELEASE:
                case ALARM_ACK:
                case ALARM_DELETE: state = STATE_RELEASED; break;
            }
            if (state == alarm[1])
            {
                return;
            }
            alarm[1] = state;
            changed.Add(alarm);
            if (state == STATE_RELEASED)
            {
                m_Alarms.Remove(alarm);
                if (m_Status.AlarmID == alarm[0])
                {
                    m_Status.AlarmID = 0;
                }
            }
        }

        /// <summary>
        /// 変わったアラームを、アラーム変化を通知させていれば RequestID 0 で通知する
        /// </summary>
        private void NotifyAlarms(List<int[]> changed)
        {
            if (NotifyAlmChange && changed.Count > 0)
            {
                RaiseAlarms(0, changed);
            }
        }

        /// <summary>
        /// アラームの ID・状態・発生元種別をアラーム状態通知する
        /// </summary>
        private void RaiseAlarms(int requestID, List<int[]> alarms)
        {
            int[] ids = alarms.Select(a => a[0]).ToArray();
            short[] states = alarms.Select(a => (short)a[1]).ToArray();
            short[] sources = alarms.Select(a => (short)a[2]).ToArray();
            Post(() =>
            {
                AlarmStatusEventHandler handler = AlarmStatus;
                if (handler != null)
                {
                    Array idArray = ids;
                    Array stateArray = states;
                    Array sourceArray = sources;
                    handler(requestID, ref idArray, ref stateArray, ref sourceArray);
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

        #region 構成（XML 設定サーバの文書）
        /// <summary>
        /// 選ぶ機器。モード 1/2 は一覧で指定の機器の次・前（一覧に無ければ先頭・末尾）、それ以外は指定の機器
        /// （ユニット 0 は番号の属するユニット）。一覧に無い機器はそのまま。
        /// </summary>
        private static Tuple<short, int> Choose(List<Tuple<short, int>> devices, int mode, int unitID, int id)
        {
            int at = devices.FindIndex(d => d.Item2 == id && (unitID == 0 || d.Item1 == unitID));
            if (devices.Count > 0 && mode == SELECT_NEXT)
            {
                return devices[(at + 1) % devices.Count];
            }
            if (devices.Count > 0 && mode == SELECT_PREVIOUS)
            {
                return devices[(Math.Max(at, 0) + devices.Count - 1) % devices.Count];
            }
            return (at < 0) ? Tuple.Create((short)unitID, id) : devices[at];
        }

        /// <summary>
        /// 各ユニットのストラクチャリスト type にある機器（要素名 names、Count があればそこから Count 台）を
        /// ユニット・論理 ID の順に並べる
        /// </summary>
        private List<Tuple<short, int>> ReadDevices(int type, params string[] names)
        {
            List<Tuple<short, int>> devices = new List<Tuple<short, int>>();
            foreach (KeyValuePair<short, XElement> unit in ReadStructures(type))
            {
                foreach (XElement device in unit.Value.Descendants().Where(d => names.Contains(d.Name.LocalName)))
                {
                    int first = (int)device.Attribute("LogicalID");
                    for (int i = 0; i < ((int?)device.Attribute("Count") ?? 1); i++)
                    {
                        devices.Add(Tuple.Create(unit.Key, first + i));
                    }
                }
            }
            return devices.Distinct().OrderBy(d => d.Item1).ThenBy(d => d.Item2).ToList();
        }

        /// <summary>
        /// 自ユニット（serverinfo.xml）のユニット一覧（ストラクチャリスト 0）にある各ユニットのストラクチャリスト type
        /// </summary>
        private List<KeyValuePair<short, XElement>> ReadStructures(int type)
        {
            List<KeyValuePair<short, XElement>> structures = new List<KeyValuePair<short, XElement>>();
            XElement info = ReadXml("serverinfo.xml");
            XElement units = (info == null) ? null : ReadXml((string)info.Attribute("UnitID") + "/structure0.xml");
            if (units != null)
            {
                foreach (XElement unit in units.Descendants("Unit"))
                {
                    XElement structure = ReadXml((string)unit.Attribute("UnitID") + "/structure" + type.ToString() + ".xml");
                    if (structure != null)
                    {
                        structures.Add(new KeyValuePair<short, XElement>((short)(int)unit.Attribute("UnitID"), structure));
                    }
                }
            }
            return structures;
        }

        /// <summary>
        /// XML 設定サーバ（IPRemoteAddress:9090）の文書を読む（読めなければ null）
        /// </summary>
        private XElement ReadXml(string path)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + IPRemoteAddress + ":" + XML_PORT.ToString() + "/" + path);
                req.Timeout = XML_TIMEOUT;
                req.ReadWriteTimeout = XML_TIMEOUT;
                using (WebResponse res = req.GetResponse())
                using (Stream stream = res.GetResponseStream())
                {
                    return XElement.Load(stream);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is XmlException || ex is UriFormatException)
            {
                return null;
            }
        }
        #endregion

        #region サーバーから届くもの（ループバックの入力）
        /// <summary>
        /// ループバックのポートで待ち、つながる度に別スレッドで読む（ポートが使えなければその入力は無い）
        /// </summary>
        private void Listen(int port, Action<Stream> read)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Trace.WriteLine("SX850Lib stand-in: port " + port.ToString() + " is not available: " + ex.Message);
                return;
            }
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        {
                            try
                            {
                                read(client.GetStream());
                            }
                            catch (IOException)
                            {
                                // 相手が切断した
                            }
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "SX850 input " + port.ToString() }.Start();
        }

        /// <summary>
        /// 入力の行を読み、1行ごとに生成したスレッドで行って返答を1行返す
        /// </summary>
        private void ReadLines(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string reply = null;
                m_Context.Send(_ => reply = ApplyLine(words), null);
                writer.WriteLine(reply);
            }
        }

        /// <summary>
        /// 入力の1行（alarm・db・term）を行い、返答を返す。ログオン中でなければ何もしない
        /// </summary>
        private string ApplyLine(string[] words)
        {
            int code;
            short source = SOURCE_CONTACT;
            if (words.Length < 2 || !int.TryParse(words[1], out code))
            {
                return LINE_USAGE;
            }
            if (!m_LoggedOn || m_Closed)
            {
                return "not logged on";
            }
            if (words[0] == "alarm" && words.Length <= 3 && (words.Length == 2 || short.TryParse(words[2], out source)))
            {
                return RaiseAlarm(code, source);
            }
            if (words[0] == "db" && words.Length == 3)
            {
                Array codes = new int[] { code };
                Array names = new string[] { words[2] };
                Post(() =>
                {
                    DBChangedEventHandler handler = DBChanged;
                    if (handler != null)
                    {
                        handler(ref codes, ref names);
                    }
                });
                return "database " + words[2] + " changed";
            }
            if (words[0] == "term")
            {
                string description = string.Join(" ", words.Skip(2));
                Post(() =>
                {
                    TerminationEventHandler handler = Termination;
                    if (handler != null)
                    {
                        handler((short)code, description);
                    }
                });
                m_LoggedOn = false;
                return "connection terminated";
            }
            return LINE_USAGE;
        }

        /// <summary>
        /// アラームを発生させる（一覧に無ければ発生として加えて通知する）。返答を返す
        /// </summary>
        private string RaiseAlarm(int alarmID, short sourceType)
        {
            if (m_Alarms.Exists(a => a[0] == alarmID))
            {
                return "alarm " + alarmID.ToString() + " is already raised";
            }
            int[] alarm = new int[] { alarmID, STATE_OCCURRED, sourceType };
            m_Alarms.Add(alarm);
            NotifyAlarms(new List<int[]> { alarm });
            return "alarm " + alarmID.ToString() + " raised";
        }

        /// <summary>
        /// 火災電文（[1]メッセージ ID、[8..9]火災受信機 ID、[10..11]区域、ビッグエンディアン）を読み、
        /// 復旧でなければ火災受信機 ID × 1000 ＋ 区域のアラームを生成したスレッドで発生させる
        /// </summary>
        private void ReadFireRecords(Stream stream)
        {
            byte[] record = new byte[FIRE_RECORD_LENGTH];
            while (true)
            {
                for (int got = 0; got < record.Length; )
                {
                    int n = stream.Read(record, got, record.Length - got);
                    if (n == 0)
                    {
                        return;
                    }
                    got += n;
                }
                if (record[1] == FIRE_RESTORE)
                {
                    continue;
                }
                int alarmID = ((record[8] << 8) | record[9]) * FIRE_ALARM_PER_UNIT + ((record[10] << 8) | record[11]);
                m_Context.Send(_ =>
                {
                    Trace.WriteLine("SX850Lib stand-in: fire record: " + ((m_LoggedOn && !m_Closed) ? RaiseAlarm(alarmID, SOURCE_CONTACT) : "not logged on"));
                }, null);
            }
        }
        #endregion
    }
}
