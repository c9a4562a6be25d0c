/*
 * Runs the main monitoring window's startup and a repeating health-check pass over every server
 * unit. The constructor reads an optional model code from the network-deployment activation query
 * and creates the logger, device SDK objects, alarm setup, UI, data managers and the empty
 * recorder and camera tables. It then wires panel and worker events and calls LoginCall last.
 * HealthCheckThread loops: each pass waits, clears and rebuilds the recorder tables per unit from
 * XML fetched through m_XMLs, compares device health statuses with the left panel's tables, then
 * refreshes and notifies. A non-empty ls.eventType (logout or exit) makes a pass return early and
 * stops the loop.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using ASM970.control.GUI.CPanel;
using ASM970.control.GUI.ARPanel;
using ASM970.control.GUI.ORPanel;
using ASM970.control.GUI.IPanel;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.SPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.control.GUI.WriteLog;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.ClsPostgreSQL;
using System.Data;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Threading;
using SX850Lib;
using System.Collections.Generic;
using System.Linq;
using ASM970.Lib.Common;
using ASM970.Lib.Alarm;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using ASM970.Lib.XML;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Net.NetworkInformation;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;
using ASM970.Lib.FireAlarmPaser;
using System.Xml.Linq;
using System.Net.Sockets;
using ASM970.Lib.Cu950;
using System.Deployment.Application;
using ASM970.Lib.WriteLog;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OpeLogSearch;

/// <summary>
/// Window1.xaml の相互作用ロジック
/// </summary>
namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// メインウインドウ
    /// </summary>
    public partial class Window1 : Window, IDisposable
    {
        /// <summary>
        /// Created in the constructor; SetupEvent hooks its events through Cu950EventSetup, so it
        /// must exist before SetupEvent runs.
        /// </summary>
        private Cu950Controller m_cu950;
        ClsServer cs;
        ClsAlarm Alm;
        /// <summary>
        /// Server-side XML access used by the health check to read unit lists, device status and
        /// recorder data and to write status back. Every use is guarded by a null check, often
        /// together with _fConnectMPU. If an XmlException stops the constructor, its cache file is
        /// cleared when this is already set.
        /// </summary>
        private XMLServerInfo m_XMLs;
        private double PassWD;
        /// <summary>
        /// ControllerDispデータ管理クラスのインスタンス
        /// </summary>
        private ControllerDisp m_ControllerDisp;

        /// <summary>
        /// ASM970SystemDataデータ管理クラスのインスタンス
        /// </summary>
        public ASM970SystemData m_ASM970SysData;

        /// <summary>
        /// AlarmSettingDataデータ管理クラスのインスタンス
        /// </summary>
        private AlarmSettingData m_AlmSetData;

        /// <summary>
        /// カメラプレビュー動作のステータス
        /// </summary>
        public COSX850Disp3 m_mpu { get; set; }

        /// <summary>
        /// ユーザID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 選択中のアラームID
        /// </summary>
        private int m_selectAlarmID { get; set; }

        /// <summary>
        /// ClsPostgreSQLAccのインスタンス
        /// </summary>
        private ClsPostgreSQLAcc m_PostgreAcc;

        /// <summary>
        /// SetupWindowのインスタンス
        /// </summary>
        private SetupWindow stWindow;

        /// <summary>
        /// AlarmState:アラーム設定値
        /// StartupAreaNumber：起動時初期エリア番号
        /// </summary>
        short AlarmState = 0;
        /// <summary>
        /// AlarmState:アラーム設定値
        /// StartupAreaNumber：起動時初期エリア番号
        /// </summary>
        short StartupAreaNumber = 0;
        /// <summary>
        /// [All Reset] ボタンタイトル文字列
        /// </summary>
        private const string STR_RESET_ALL_ALARMS = "Reset All Alarms";
        /// <summary>
        /// [All Alm ON] ボタンタイトル文字列
        /// </summary>
        private const string STR_ALL_ALARM_ARM = "All Alarm Arm";
        /// <summary>
        /// [All Alm OFF] ボタンタイトル文字列
        /// </summary>
        private const string STR_ALL_ALARM_DISARM = "All Alarm Disarm";

        /// <summary>
        /// ASM970Monitor
        /// </summary>
        private const string STR_ASM970MONITOR = "ASM970.monitor.exe";

        /// <summary>
        /// NDImageConveter
        /// </summary>
        private const string StrNdImageConveter = "NDImageConverter.exe";

        /// <summary>
        /// アラームリスト
        /// </summary>
        private List<AlarmData> m_AlmList;
        /// <summary>
        /// ダウンロード開始時間。
        /// </summary>
        private string m_DownloadStartTime;
        /// <summary>
        /// ダウンロード終了時間
        /// </summary>
        private string m_DownloadStopTime;

        /// <summary>
        /// Ctrlキー・システムキーが押されているか示す値を取得します。
        /// </summary>
        private bool CtrlKeyDown = false;
        /// <summary>
        /// ログアウトウインドウ
        /// </summary>
        LogoutWindow loutw;
        /// <summary>
        /// ログインウインドウ
        /// </summary>
        LoginWindow linw;
        /// <summary>
        /// ログアウトシーケンスオブジェクト
        /// </summary>
        LogoutSequence ls;

        /// <summary>
        /// 顔照合ウィンドウ
        /// </summary>
        private IFaceMatchingBase m_frmFm;
        /// <summary>
        /// 顔登録画面のインスタンス
        /// </summary>
        private UCRegistFaceImage m_frmRfi;
        /// <summary>
        /// 顔ウィンドウフラグ
        /// </summary>
        private bool m_blnFaceWindow = true;

        /// <summary>
        /// コントロール変更待ちタイマー
        /// </summary>
        DispatcherTimer controlUITimer;

        /// <summary>
        /// Created as the constructor's first object after the model check, so later startup steps
        /// can log through it. The XmlException handler also logs through it.
        /// </summary>
        ClsOutputCtrLog OutputLog;
        /// <summary>
        /// ウエイト秒数
        /// </summary>
        private const int WAIT_TIME = 500;
        /// <summary>
        /// ログアウトイベント：異常時タイムアウト用
        /// </summary>
        public const String Logout_Event = "Logout";
        /// <summary>
        /// ASM970終了のイベント
        /// </summary>
        public const String Exit_Event = "Exit";

        /// <summary>
        /// 展開番号
        /// </summary>
        int m_DVRSelectFor = 0;

        /// <summary>
        /// ビデオ制御
        /// </summary>
        short m_PlayControlCode = 0;

        /// <summary>
        /// 再生・停止データ
        /// </summary>
        int m_PlayControlData = 0;

        /// <summary>
        /// 検索画面選択中かどうかを表す
        /// </summary>
        private Boolean isSearchWindow = false;
        /// <summary>
        /// カメラ画像をダブルクリックされたかどうか
        /// </summary>
        private Boolean IsDClicked = false;
        /// <summary>
        /// カメラ制御画面から制御権を要求しているかどうか
        /// (制御権獲得ダイアログを表示する手段を同じにするため）
        /// </summary>
        private Boolean IsLockReq = false;
        /// <summary>
        /// カメラID保存変数
        /// </summary>
        private int C_CameraID;
        /// <summary>
        /// モニタID保存変数
        /// </summary>
        private string current_monid;
        /// <summary>
        /// グループID保存変数
        /// </summary>
        private string current_group;

        /// <summary>
        /// ログ出力フォーマット変更用
        /// </summary>
        private const string strTimeFormatForDebug = "yyyy/MM/dd HH:mm:ss.ffff";
        private string strDayFormat;

        /// <summary>
        /// Help File name (English)
        /// </summary>
        private const string strEngHelpFileName = "WV-ASM970.chm";
        /// <summary>
        /// Help File name (Chiness)
        /// </summary>
        private const string strCHHelpFileName = "WV-ASM970ch.chm";

        /// <summary>
        /// SPanel open 確認 Flg
        /// </summary>
        private Boolean IsOpenSPanel = false;
        /// <summary>
        /// SPanel Logout 用 UnitID
        /// </summary>
        private short S_UnitID;
        //-->20150624 For CameraSelect by CameraID
        /// <summary>
        /// Renewの時の値
        /// </summary>
        private const string CAMERA_ID_FORMAT = "0000000";
        /// <summary>
        /// サーバー二重化の場合のみ、Backup Serverのアドレスを取出し、サーバー切替えの時に使用している。
        /// Backup Serverなしの場合は、「0.0.0.0」
        /// </summary>
        private const string NO_BACKUP_IPA = "0.0.0.0";
        //<--20150624 For CameraSelect by CameraID

        /// <summary>
        /// ASM970.!isStandAloneMonitorクライアント用ポート番号設定
        /// </summary>
        private string[] ClientMonPortNo;
        /// <summary>
        /// 現在使用していないフィールド
        /// </summary>
        private string LocalIPAddress;
        /// <summary>
        /// 現在使用していないフィールド
        /// </summary>
        private string RemoteIPAddress;

        /// <summary>
        /// 自ステーションのユニットID
        /// </summary>
        private int m_LocalUnitID = 0;


        ClsOutputError m_Error;
        /// <summary>
        /// Recommended screen size in pixels: 1280 wide by 1024 high.
        /// </summary>
        private const int Recommended_Res_Height = 1024;
        private const int Recommended_Res_Width = 1280;

        /// <summary>
        /// Stays "E" unless the activation URI of a network deployment carries a model parameter.
        /// The constructor then stores the URL-decoded value here.
        /// </summary>
        private string m_model;

        /// <summary>
        /// 再生日時の夏時間補正の指定（1:夏時間として1時間戻す。playGotoDate で使った後0に戻す）
        /// </summary>
        int dst_Select = 0;

        private const int MAX_SEARCH_ERROR_CAM = 16;

        /// <summary>
        /// ASC970Server状態確認用ThreadのBackgroundWorker
        /// </summary>
        BackgroundWorker ASC970CheckThread;

        /// <summary>
        /// ヘルスチェック用ThreadのBackgroundWorker
        /// </summary>
        BackgroundWorker HealthCheckThread;

        /// <summary>
        /// Monitor全体の起動初期処理プロセス中にデバイス制御処理を行わない為のフラグ
        /// </summary>
        Boolean flgStartMonSelect = false;
        /// <summary>
        /// 各モニタウィンドウのホームモニタID（-1:未設定）
        /// </summary>
        short[] homeMonitorID;
        /// <summary>
        /// 起動時のモニタ選択で、1巡目に選択した画面数（ViewDiv に達すると2巡目へ）
        /// </summary>
        short SelectMonFirst;
        /// <summary>
        /// ０の場合、Select MonitorからのV-Reqであることを判定する為のフラグ。
        /// ０ではない場合、Select MonitorでV-Req後、カメラドラッグにより表示変更が行われ
        /// 再度V-Reqを行う際に、どのMonitorで行っていたか判定するのに使用するフラグ。
        /// </summary>
        int SelectMonSecond = 0;

        /// <summary>
        /// Monitor Index Key
        /// </summary>
        MonitorState lMon;

        /// <summary>
        /// ErrorStateフラグ
        /// </summary>
        bool flgErrorState = false;

        /// <summary>
        /// MapUnitフラグ
        /// </summary>
        bool isMap = false;

        /// <summary>
        /// カメラMap連携ボタンフラグ
        /// </summary>
        bool isCamMapLink = false;

        /// <summary>
        /// 前回選択したMapID
        /// </summary>
        private int m_Local_Default_MapID = -1;

        private int m_DownloadOccer;

        /// <summary>
        /// 自動テスト実行フラグ
        /// </summary>
        private Boolean mBlnAutoLogon = false;
        /// <summary>
        /// 自動テスト実行済みフラグ
        /// </summary>
        private Boolean mExcutedAutoLogon = false;
        /// <summary>
        /// スタートアップファイル名の接頭辞
        /// </summary>
        private const string StartUpFilePrefix = "ASM970_";
        /// <summary>
        /// スタートアップファイル名の拡張子
        /// </summary>
        private const string StartUpFileExtension = ".vbs";

        /// <summary>
        /// alarm log property
        /// </summary>
        private ASM970.Lib.AlarmLog.ClsAlarmlog alarmlog = new ASM970.Lib.AlarmLog.ClsAlarmlog();
        /// <summary>
        /// 選択されているモニタウィンドウの Number（１～MAX_MONITOR_WINDOW）
        /// </summary>
        private int SelectMonitorWindowNumber = 1;
        /// <summary>
        /// 転送元モニタウィンドウの Number（１～MAX_MONITOR_WINDOW）
        /// </summary>
        private int SourceMonitorNumber = 1;

        /// <summary>
        /// 別ステーション起動ボタンフラグ
        /// </summary>
        bool mainIPALogonFlg = false;
        /// <summary>
        /// 別ステーション起動ボタンフラグ
        /// </summary>
        bool backIPALogonFlg = false;
        /// <summary>
        /// 切り出し用クラス
        /// </summary>
        ClsCroppingSettings CroppingSettings = new ClsCroppingSettings();
        /// <summary>
        /// 本リソース以外でV-req中のモニタのMonitorIDを格納させて置き、Logout時に自身がV-req中のモニタかどうかを判定する為のフラグ
        /// </summary>
        short nowSelectedMonitorID;
        /// <summary>
        /// バックグラウンドでSPanel, NPanel, IPanel印非表示状態からSPanel, NPanel, IPanel表示状態に変わった時に、その次のログアウト要求を受け入れ出来るようにするためのフラグ
        /// </summary>
        bool fExecloginOnBackground = false;

        /// <summary>
        /// ResolveHost用タイマー変数
        /// </summary>
        private const int TIMER_RESOLVEHOST_VAL = 5000;

        /// <summary>
        /// Connection flag for the health check. A pass only walks units while it is true, rechecks
        /// it per unit and per device, and breaks out of the unit loop as soon as it is false.
        /// </summary>
        private Boolean _fConnectMPU = false;
        /// <summary>
        /// Health table with columns UnitID, IPA, Port and HlsStatus, built with the invariant
        /// culture in the constructor.
        /// </summary>
        private System.Data.DataTable EncoderHlsDataTable=new System.Data.DataTable();

        private List<string> _HlsIPAPortList = new List<string>();

        /// <summary>
        /// Seconds HealthCheckThread_DoWork sleeps before a pass. The first pass waits 20 s, then
        /// the value is set to _hlsIntValINI, so every later pass waits 30 s.
        /// </summary>
        private int _hlsIntValue = 20;
        private int _hlsIntValINI = 30;

        /// <summary>
        /// データテーブルの宣言
        /// </summary>
        private String savedRecorderHistory = "";
        /// <summary>
        /// The recorder and camera tables below get their columns in the constructor. Each
        /// health-check pass clears all of them and refills them unit by unit before passing them
        /// to the search panel.
        /// </summary>
        private System.Data.DataTable nowBackupRecorder = null;
        private System.Data.DataTable nowLatestRecorder = null;
        private System.Data.DataTable nowRecorderHistory = null;
        private System.Data.DataTable nowASR500Recorder = null;

        private System.Data.DataTable nowVISVRRecorder = null;

        ClsFireLog fireLog = new ClsFireLog();

        //20170425
        Queue<FireLorvolinAlarmItem> _queueFireMelbetecAlarm;
        SyncEvents _syncEventsMelbetecAlm;
        MelbetecAlmSender _sendMelbetecAlm;
        Thread _sendMelbetecAlmTread;
        //20170428_2
        private int CCNumber;

        /// <summary>
        /// モニタウィンドウの最大数
        /// </summary>
        public const int MAX_MONITOR_WINDOW = 4;
        private int MonCount;
        private int EndMonitorCount;
        private int StartMonitorCount;

        private PSAPI_Service ps = new PSAPI_Service();
        private ClsClient[] cc = new ClsClient[MAX_MONITOR_WINDOW];
        private SelectPlay lSelPly = new SelectPlay();
        private FacePopupWindow uc_FacePopupCtrl;

        #region 20201010
        System.Threading.Timer logOnChTm;
        bool allMonitorsStarted = false;
        private SX850Lib.COSYS_STATUS3 SysStatus_MonSel;
        private int retryCount = 0;
        #endregion

        private int monitorServNum = -1;

        /// <summary>
        /// Panels and hosts of the window. SetupEvent reads Cpanel and m_Ipanel, and the health
        /// updates read Lpanel and Mpanel. The constructor calls InitializeComponent before
        /// SetupEvent so these are in place first.
        /// </summary>
        internal System.Windows.Controls.Grid Grid_Main;
        internal System.Windows.Forms.Integration.WindowsFormsHost windowsFormsHost1;
        internal System.Windows.Forms.Label wflabel;
        internal ASM970.control.GUI.IPanel.UserCtrlInfoPart m_Ipanel;
        internal System.Windows.Controls.Grid Grid_Parts;
        internal ASM970.control.GUI.LPanel.MainLeftPanel Lpanel;
        internal ASM970.control.GUI.MsgPanel.MessagePanel MsgPanel;
        internal ASM970.control.GUI.MapCtrl.MainMap Mpanel;
        internal ASM970.control.GUI.SRPanel.SearchResultMain SRpanel;
        internal ASM970.control.GUI.ARPanel.AlarmlogResultMain ARpanel;
        internal ASM970.control.GUI.ORPanel.OperationlogResultMain ORpanel;
        internal ASM970.control.GUI.SPanel.SearchPanel Spanel;
        internal ASM970.control.GUI.PBPanel.PlayBackPanel Ppanel;
        internal ASM970.control.GUI.CPanel.CameraControlPanel Cpanel;
        internal ASM970.control.GUI.RPanel.UsrCtrlRightPanelMain Rpanel;
        internal ASM970.control.GUI.FMPanel.FaceMatching.UCFaceMatchingBase uc_Face;
        internal FireAlarmWindow falm;

        #region Constructors

        //20170710_1
        private int[,,] MonCamDvrStatusCache = new int[MAX_MONITOR_WINDOW, 16, 5];

        /// <summary>
        /// web url open
        /// </summary>
        private ClsOpeLogSearch opelogSearch = new ClsOpeLogSearch();
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Window1()
        {
            // An XmlException anywhere in startup ends the process with exit code 0, after an
            // error dialog if m_XMLs was already set. Any other exception shows its message and
            // exits with -1, so the window never opens half built.
            try
            {
                // Default model. Only a query parameter named model can replace it.
                m_model = "E";
                // The activation URI is read only when the application runs as a network
                // deployment; a local start keeps "E".
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // ActivationUri is null when the deployment does not pass URL parameters. In
                    // that case the default model is kept.
                    if (ApplicationDeployment.CurrentDeployment.ActivationUri != null)
                    {
                        string url = ApplicationDeployment.CurrentDeployment.ActivationUri.AbsoluteUri;
                        Uri uri = new Uri(url);
                        string query = uri.Query;
                        string model = null;
                        // With an empty query, only the local variable becomes "P". m_model keeps
                        // "E", because it is assigned only inside the parameter loop.
                        if (String.IsNullOrEmpty(query))
                        {
                            model = "P";
                        }
                        else
                        {
                            // Example: query "?model=A+B&x=1" splits into "?model=A+B" and "x=1".
                            // The first piece gives name "?model", which becomes "model" once '?'
                            // is removed. Its value is URL-decoded to "A B" and stored in m_model.
                            string[] param = query.Split('&');
                            foreach (string prm in param)
                            {
                                string[] sp_prm = prm.Split('=');
                                // Pieces without exactly one '=' are ignored. For example, "flag"
                                // or "a=b=c" set nothing.
                                if (sp_prm.Length == 2)
                                {
                                    sp_prm[0] = sp_prm[0].Replace("?", "");
                                    // The comparison ignores case, so "Model" or "MODEL" also
                                    // match. If the parameter appears twice, the last one wins.
                                    if (String.Compare(sp_prm[0], "model", true) == 0)
                                    {
                                        model = HttpUtility.UrlDecode(sp_prm[1]);
                                        m_model = model;
                                    }
                                    sp_prm = null;
                                }
                            }
                        }
                    }
                }


                // Logging is set up before anything else that can fail, so the constructor's own
                // trace lines have a target.
                OutputLog = new ClsOutputCtrLog();
                // The controller log directory is copied to the ControllerLogDir registry value
                // only when the logger reports a non-empty directory.
                if (!String.IsNullOrEmpty(OutputLog.getToolLogDir()))
                {
                    ClsRegAccess acc = new ClsRegAccess();
                    acc.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", "ControllerLogDir", OutputLog.getToolLogDir());
                    acc = null;
                }

                #region Cu950Controller
                // The SDK objects are created before SetupAlarm and MPUsdkSetup, which are called
                // next.
                m_mpu = new COSX850Disp3Class();
                m_cu950 = new Cu950Controller();
                #endregion
                OutputLog.OutputLog("[CALL]Window1", LogLevel.INFORMATION);

                SetupAlarm();

                MPUsdkSetup();

                // The window's elements exist only after this call, so the title and all panel
                // wiring come after it.
                InitializeComponent();

                this.Title = Properties.Resources.msg1100;

                // Timer with a 500 ms interval (WAIT_TIME). It is only created and hooked here,
                // not started.
                controlUITimer = new DispatcherTimer();
                controlUITimer.Tick += new EventHandler(controlUITimer_Tick);
                controlUITimer.Interval = TimeSpan.FromMilliseconds(WAIT_TIME);

                // Data managers and the logout window and sequence. They must exist before
                // SetupEvent, which subscribes to ls.onOKClick.
                m_ControllerDisp = new ControllerDisp();
                m_ASM970SysData = new ASM970SystemData();
                m_AlmSetData = new AlarmSettingData();
                loutw = new LogoutWindow();
                ls = new LogoutSequence();
                m_Error = new ClsOutputError();
                m_PostgreAcc = new ClsPostgreSQLAcc();
                // Query results from the PostgreSQL access arrive through these two callbacks, one
                // for record data and one for alarm data.
                m_PostgreAcc.onRecordDataReturn += new RequestReturnDelegateMode(m_PostgreAcc_onRecordDataReturn);
                m_PostgreAcc.onAlmDataReturn += new RequestReturnDelegateMode(m_PostgreAcc_onAlmDataReturn);

                //HLS-----START
                EncoderHlsDataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                // Column order and types here must match what the health-check code writes into
                // this table.
                EncoderHlsDataTable.Columns.Add("UnitID", typeof(short));
                EncoderHlsDataTable.Columns.Add("IPA" , typeof(string));
                EncoderHlsDataTable.Columns.Add("Port" , typeof(int));
                EncoderHlsDataTable.Columns.Add("HlsStatus" , typeof(int));

                // Backup recorder table: one row per unit and backup ID with address, port and
                // credentials. It is refilled by createDataTable each pass.
                nowBackupRecorder = new System.Data.DataTable();
                nowBackupRecorder.Columns.Add("UnitID" , typeof(short));
                nowBackupRecorder.Columns.Add("BackupID" , typeof(short));
                nowBackupRecorder.Columns.Add("IPA" , typeof(string));
                nowBackupRecorder.Columns.Add("Port" , typeof(string));
                nowBackupRecorder.Columns.Add("Username" , typeof(string));
                nowBackupRecorder.Columns.Add("Password" , typeof(string));

                // Latest recorder table: main and backup addresses per logical recorder plus a
                // redundancy status.
                nowLatestRecorder = new System.Data.DataTable();
                nowLatestRecorder.Columns.Add("UnitID" , typeof(short));
                nowLatestRecorder.Columns.Add("LogicalID" , typeof(string));
                nowLatestRecorder.Columns.Add("RedundantStatus" , typeof(short));
                nowLatestRecorder.Columns.Add("MainIPA" , typeof(string));
                nowLatestRecorder.Columns.Add("MainPort" , typeof(string));
                nowLatestRecorder.Columns.Add("BackupID" , typeof(string));
                nowLatestRecorder.Columns.Add("BackupIPA" , typeof(string));
                nowLatestRecorder.Columns.Add("BackupPort" , typeof(string));

                // Recorder history per unit. StartTime and EndTime are stored as long values and
                // the ports as short.
                nowRecorderHistory = new System.Data.DataTable();
                nowRecorderHistory.Columns.Add("UnitID" , typeof(short));
                nowRecorderHistory.Columns.Add("RecType" , typeof(short));
                nowRecorderHistory.Columns.Add("RecIDLID" , typeof(int));
                nowRecorderHistory.Columns.Add("LinkedLID" , typeof(int));
                nowRecorderHistory.Columns.Add("StartTime" , typeof(long));
                nowRecorderHistory.Columns.Add("EndTime" , typeof(long));
                nowRecorderHistory.Columns.Add("MainIPA" ,typeof(string));
                nowRecorderHistory.Columns.Add("MainPort" , typeof(short));
                nowRecorderHistory.Columns.Add("MainUsername" , typeof(string));
                nowRecorderHistory.Columns.Add("MainPassword" , typeof(string));
                nowRecorderHistory.Columns.Add("BackupIPA" , typeof(string));
                nowRecorderHistory.Columns.Add("BackupPort" , typeof(short));
                nowRecorderHistory.Columns.Add("BackupUsername" , typeof(string));
                nowRecorderHistory.Columns.Add("BackupPassword" , typeof(string));
                //HLS-----END

                nowASR500Recorder = new System.Data.DataTable();
                // ASR500 camera mapping: channel and the ASR500 camera ID per unit, tied to a
                // camera logical ID.
                nowASR500Recorder.Columns.Add("UnitID", typeof(short));
                nowASR500Recorder.Columns.Add("Chnl", typeof(short));
                nowASR500Recorder.Columns.Add("ASR500CamID", typeof(String));
                nowASR500Recorder.Columns.Add("IPA", typeof(String));
                nowASR500Recorder.Columns.Add("ASCCamLID", typeof(String));

                // Same layout as the ASR500 table, for VISVR cameras.
                nowVISVRRecorder = new System.Data.DataTable();
                nowVISVRRecorder.Columns.Add("UnitID", typeof(short));
                nowVISVRRecorder.Columns.Add("Chnl", typeof(short));
                nowVISVRRecorder.Columns.Add("VISVRCamID", typeof(String));
                nowVISVRRecorder.Columns.Add("IPA", typeof(String));
                nowVISVRRecorder.Columns.Add("ASCCamLID", typeof(String));

                // Fire alarm sending is prepared before events are wired and before login.
                SetupFireMelbetecAlarm();//20170425

                // All event wiring happens here, after the UI and tables exist. LoginCall comes
                // last so that login starts with every handler already attached.
                SetupEvent();
                
                LoginCall();
                
            }
            catch (XmlException)
            {
                // m_XMLs is still null if the parse failed before it was assigned. Then no dialog
                // is shown and the process just exits.
                if (m_XMLs != null)
                {
                    m_XMLs.clearCacheFile();
                    msgDialog dlg = new msgDialog(iconSelect.ERROR, null,
                        null,
                        Properties.Resources.msg5053,
                        Properties.Resources.msg5128);

                    dlg.ShowDialog();
                    OutputLog.OutputLog("[CALL]Login_XMLParseError", LogLevel.TRACE);
                }
                // Exit code 0 is used for the XML case whether or not the dialog was shown.
                System.Environment.Exit(0);

            }
            catch (Exception err)
            {
                // Any other startup failure only shows the raw message and then exits with -1.
                System.Windows.MessageBox.Show(err.Message);
                System.Environment.Exit(-1);
            }
        }
        #endregion

        #region Method - Event method

        /// <summary>
        /// Connects every panel, the device controller, the setup window and the search panels. It
        /// then creates the two background workers without starting them and routes unhandled
        /// dispatcher exceptions.
        /// </summary>
        private void SetupEvent()
        {
            OutputLog.OutputLog("[CALL]SetupEvent", LogLevel.TRACE);
            IPanelSetup();
            LeftPanelEventSetup();
            RigthPanelEventSetup();
            PBPanelSetup();
            CPanelSetup();
            MapPanelSetup();
            // The camera control panel gets the info panel only after IPanelSetup and CPanelSetup
            // have run.
            Cpanel.InfoPanel = this.m_Ipanel;
            Cu950EventSetup();
            SetupWindowEventSetup();
            SPanelSetupEvent();
            SRPanelSetupEvent();
            FR_SetupEvent();

            // The logout sequence reports its OK click through this handler. Its eventType
            // property is what the health check reads to stop.
            ls.onOKClick += new EventHandler<RecvArg>(ls_onOKClick);

            // The workers are only created and hooked here. Their DoWork handlers run on a
            // thread-pool thread, so UI work inside them must go through the Dispatcher.
            ASC970CheckThread = new BackgroundWorker();
            ASC970CheckThread.DoWork += new DoWorkEventHandler(ASC970CheckThread_DoWork);
            ASC970CheckThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ASC970CheckThread_RunWorkerCompleted);

            //20170907
            HealthCheckThread = new BackgroundWorker();
            HealthCheckThread.DoWork += new DoWorkEventHandler(HealthCheckThread_DoWork);
            HealthCheckThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HealthCheckThread_RunWorkerCompleted);

            // Exceptions not handled on the UI thread go to Dispatcher_UnhandledException.
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
        }

        #endregion

        #region 20170907 ASM970

        /// <summary>
        /// Keeps the health check looping. A pass that finished sets Result to 0, and the next pass
        /// starts only if no logout or exit event is pending. A pass that returned early sets
        /// Result to null, which ends the loop.
        /// </summary>
        private void HealthCheckThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                if ((ls != null) && (String.IsNullOrEmpty(ls.eventType)))
                {
                    // The completed event is raised after the worker is no longer busy, so
                    // restarting it from here does not fail as a second concurrent run.
                    HealthCheckThread.RunWorkerAsync();
                }
            }
        }//HealthCheckThread_RunWorkerCompleted()

        /// <summary>
        /// One health-check pass. It waits, clears the tables, processes each unit, then hands the
        /// rebuilt tables to the search panel. Result 0 means done and null means stopped by a
        /// logout or exit event.
        /// </summary>
        private void HealthCheckThread_DoWork(object sender, DoWorkEventArgs e)
        {
            #region wait
            // The wait is split into one-second sleeps so that a logout or exit is noticed within
            // about a second rather than after the whole interval.
            for (int n = 0; n < _hlsIntValue; n++)
            {
                if ((ls != null) && (!String.IsNullOrEmpty(ls.eventType)))
                {
                    e.Result = null;
                    return;
                }
                Thread.Sleep(1000);
            }
            #endregion

            // After the first pass the wait switches from the initial 20 s to the steady 30 s.
            _hlsIntValue = _hlsIntValINI;

            #region clear current setting
            // Tables are emptied before refilling, so rows from units no longer in the list do not
            // survive.
            if (nowBackupRecorder != null) { nowBackupRecorder.Clear(); }
            if (nowLatestRecorder != null) { nowLatestRecorder.Clear(); }
            if (nowRecorderHistory != null) { nowRecorderHistory.Clear(); }
            if (nowASR500Recorder != null) { nowASR500Recorder.Clear(); }
            if (nowVISVRRecorder != null) { nowVISVRRecorder.Clear(); }
            #endregion

            #region 20170907
            // Without a server connection, the pass skips straight to the final event check and
            // reports completion.
            if (m_XMLs != null && _fConnectMPU)
            {
                foreach (short unitId in m_XMLs.UnitIdList)
                {
                    // Rechecked for each unit, because the connection can drop while earlier units
                    // are being processed.
                    if (m_XMLs != null && _fConnectMPU)
                    {
                        // The health status and the three recorder XML strings are fetched first.
                        // They drive the table rebuild, the status comparison and the monitor
                        // notification for this unit.
                        string xmlHlsStatus = m_XMLs.getHealthCheckStatus(unitId);

                        string xmlLatestRecorder = m_XMLs.getLatestRecorderStatus(unitId);
                        string xmlRecHistory = m_XMLs.getRecorderHistory(unitId);
                        string xmlBackupRecorder = m_XMLs.getBackupRecorder(unitId);

                        // Adds this unit's rows to the backup, latest and history tables.
                        createDataTable(unitId, xmlBackupRecorder, xmlLatestRecorder, xmlRecHistory);

                        //20160815
                        string asr500XML = m_XMLs.getASR500CameraID(unitId);
                        // The ASR500 table is refilled and its full contents are sent after every
                        // unit, not only the last one.
                        createASR500CameraDataTable(unitId, asr500XML);
                        if (nowASR500Recorder != null)
                        {
                            NotifyASR500CamID(nowASR500Recorder);
                        }

                        string visvrXML = m_XMLs.getVISVRCameraID(unitId);
                        createVISVRCameraDataTable(unitId, visvrXML);
                        if (nowVISVRRecorder != null)
                        {
                            NotifyVISVRCamID(nowVISVRRecorder);
                        }

                        // A pending logout or exit stops the pass between steps, so the loop does
                        // not keep calling the server while the client shuts down.
                        if ((ls != null) && (!String.IsNullOrEmpty(ls.eventType)))
                        {
                            e.Result = null;
                            return;
                        }

                        // The status comparison runs only when the server returned health XML for
                        // this unit.
                        if (!String.IsNullOrEmpty(xmlHlsStatus))
                        {
                            HealthStatusUpdate(unitId, xmlHlsStatus);
                        }

                        // Recorder status is written back only when both the latest and the
                        // history XML are present.
                        if (!String.IsNullOrEmpty(xmlLatestRecorder) && !String.IsNullOrEmpty(xmlRecHistory))
                        {
                            m_XMLs.writeRecorderStatus(unitId, xmlLatestRecorder, xmlRecHistory);
                        }

                        if ((ls != null) && (!String.IsNullOrEmpty(ls.eventType)))
                        {
                            e.Result = null;
                            return;
                        }

                        // The monitors receive this unit's recorder data, including empty strings
                        // if a fetch returned nothing.
                        RecRdd_NotifyMonitor(unitId, xmlLatestRecorder, xmlRecHistory, xmlBackupRecorder);

                        if ((ls != null) && (!String.IsNullOrEmpty(ls.eventType)))
                        {
                            e.Result = null;
                            return;
                        }
                    }
                    // A lost connection ends the unit loop, but the rebuilt tables are still
                    // passed on below.
                    if (!_fConnectMPU)
                    {
                        break;
                    }
                }


                // The search panel receives the tables only after all units are processed, so it
                // sees one consistent snapshot per pass.
                SPanel_ExecuteUpdateHistory(nowRecorderHistory);
                SPanel_ExecuteUpdateASR500CamID(nowASR500Recorder);

                SPanel_ExecuteUpdateVISVRCamID(nowVISVRRecorder);
            }
            #endregion

            // The last event check decides whether the completed handler may start the next pass.
            if ((ls != null) && (!String.IsNullOrEmpty(ls.eventType)))
            {
                e.Result = null;
                return;
            }

            e.Result = 0;
        }

        /// <summary>
        /// Compares one unit's health XML with the statuses shown and collects two kinds of
        /// dictionaries. Changed lists hold devices whose status moved; All lists hold every device
        /// with an address. It then writes the XML back and triggers the display refresh and
        /// notifications that the collected lists call for.
        /// </summary>
        private void HealthStatusUpdate(short lUnitId, string xmlString)
        {
            Dictionary<string, int> updateList_Cam = new Dictionary<string, int>();
            Dictionary<string, int> updateList_Rec = new Dictionary<string, int>();
            Dictionary<string, int> updateList_Enc = new Dictionary<string, int>();
            Dictionary<int, int> updateList_CamAnalog = new Dictionary<int, int>();
            Dictionary<string, int> updateList_RecAll = new Dictionary<string, int>();

            Dictionary<string, int> updateList_CamAll = new Dictionary<string, int>();
            Dictionary<string, int> updateList_EncAll = new Dictionary<string, int>();

            // The health-check interval is updated only from the local station's own unit.
            if (lUnitId == m_LocalUnitID)
            {
                HealthIntervalUpdate(lUnitId, xmlString);//20180413
            }

            // The "All" lists hold every device that has an address, changed or not. The other
            // lists hold only devices whose status changed. The camera and recorder tables are
            // bound to the left panel, so they are read and written on the UI thread.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                HealthStatusUpdate_Cam(lUnitId, xmlString,
                                        ref updateList_Cam,
                                        ref updateList_CamAnalog,
                                        ref updateList_CamAll);

                HealthStatusUpdate_Rec(lUnitId, xmlString,
                                        ref updateList_Rec,
                                        ref updateList_RecAll);
            }));

            // The encoder and backup recorder checks run on the worker thread. The backup recorder
            // check adds to updateList_RecAll, so that list can hold entries from both recorder
            // checks.
            HealthStatusUpdate_Enc(lUnitId, xmlString,
                                    ref updateList_Enc,
                                    ref updateList_EncAll);

            HealthStatusUpdate_BackRec(lUnitId, xmlString,
                                ref updateList_RecAll);

            // If the connection dropped during the checks, nothing is written or notified for this
            // unit.
            if (m_XMLs != null && _fConnectMPU)
            {
                try
                {
                    m_XMLs.writeHealthCheckStatus(lUnitId, xmlString);
                    // The panels are redrawn only if a camera or recorder status changed. Encoder
                    // changes alone do not trigger it.
                    if (updateList_Cam.Count > 0 ||
                        updateList_CamAnalog.Count > 0 ||
                        updateList_Rec.Count > 0)
                    {
                        HealthStatus_ExecUpdateDisplay(lUnitId);
                    }

                    // Full status lists are sent whenever any device with an address was seen,
                    // changed or not.
                    if (updateList_CamAll.Count > 0 ||
                        updateList_EncAll.Count > 0 ||
                        updateList_RecAll.Count > 0)
                    {
                        HealthStatus_NotifyHlsSts(ref updateList_CamAll, ref updateList_EncAll, ref updateList_RecAll);
                    }

                    // Recorder statuses are also sent on their own, tagged with the unit ID.
                    if (updateList_RecAll.Count > 0)
                    {
                        HealthStatus_NotifyHlsSts(lUnitId, ref updateList_RecAll);
                    }
                }
                catch (Exception)
                { }
            }

            updateList_Cam.Clear();
            updateList_CamAnalog.Clear();
            updateList_Rec.Clear();
            updateList_RecAll.Clear();
            updateList_Enc.Clear();

            updateList_Cam = null;
            updateList_CamAnalog = null;
            updateList_CamAll = null;
            updateList_Rec = null;
            updateList_RecAll = null;
            updateList_Enc = null;
            updateList_EncAll = null;
        }//HealthStatusUpdate()

        /// <summary>
        /// Refreshes the left panel and map for one unit. It calls directly on the UI thread and
        /// otherwise goes through Dispatcher.Invoke, which blocks until the refresh has run.
        /// </summary>
        private void HealthStatus_ExecUpdateDisplay(short lUnitId)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Lpanel.UpdateHlsStatus(lUnitId);
                this.Mpanel.UpdateHlsStatus(lUnitId);
            }
            else
            {
                Action methodAction = new Action
                    (delegate()
                    {
                        this.Lpanel.UpdateHlsStatus(lUnitId);
                        this.Mpanel.UpdateHlsStatus(lUnitId);
                    }
                    );
                this.Dispatcher.Invoke(methodAction);
            }
        }//HealthStatus_ExecUpdateDisplay()

        /// <summary>
        /// Reads every Camera element of the health XML for one unit. Each status is compared with
        /// the left panel's camera table, and changed rows are updated in place. Changed devices
        /// are added to updateList_Cam, keyed by "IPA:Port", or to updateList_CamAnalog, keyed by
        /// logical ID when there is no address. Every device with an address goes to
        /// updateList_CamAll. Always returns true.
        /// </summary>
        private Boolean HealthStatusUpdate_Cam(short lUnitId, string xmlString,
                                    ref Dictionary<string, int> updateList_Cam,
                                    ref Dictionary<int, int> updateList_CamAnalog,
                                    ref Dictionary<string, int> updateList_CamAll)
        {
            // This table is bound to the left panel, which is why the caller runs this method
            // inside Dispatcher.Invoke.
            DataTable dtblCam = this.Lpanel.getCameraDataTable;
            try
            {
                string sIPA = "";

                /////////////////////////////////////////////////////////

                //<HealthCheck>
                //    <Camera LogicalID="1" HealthStatus="0" Date="2016/09/09 10:45:00"/>
                //    <Camera LogicalID="2" HealthStatus="1" Date="2016/09/09 11:45:00"/>
                //    <Encoder LogicalID="1" HealthStatus="0" Date="2016/09/09 10:45:00"/>
                //<Health>

                XElement el = XElement.Parse(xmlString);
                IEnumerable<XElement> sts =
                    from e in el.Descendants("Camera")
                    select e;

                foreach (XElement device in sts)
                {
                    if (m_XMLs != null && _fConnectMPU)
                    {
                        try
                        {
                            // A missing or non-numeric attribute throws here, and the inner catch
                            // skips just this device.
                            int lLogicalId = (int)device.Attribute("LogicalID");
                            int lHlsSts = (int)device.Attribute("HealthStatus");
                            int lLocalHlsSts = 0;

                            Boolean isFoundInList = false;
                            // Example filter: unit 3 and logical ID 12 give "UnitID = 3 AND
                            // LogicalID = 12".
                            DataRow[] rows = dtblCam.Select("UnitID = " + lUnitId.ToString() + " AND LogicalID = " + lLogicalId.ToString());

                            if (rows.Length > 0)
                            {
                                isFoundInList = true;

                                // Every exit path of this loop breaks, so only the first matching
                                // row is compared and used for the address.
                                foreach (DataRow r in rows)
                                {
                                    // If the stored status cannot be parsed, the local value stays
                                    // 0, so any non-zero incoming status counts as a change.
                                    int.TryParse(r["HlsStatus"].ToString(), out lLocalHlsSts);
                                    if (lHlsSts != lLocalHlsSts)
                                    {
                                        // The row is updated right away, so the next pass compares
                                        // against the new value and the same change is not
                                        // reported twice.
                                        r["HlsStatus"] = lHlsSts;
                                    }

                                    sIPA = "";

                                    try
                                    {
                                        // A DBNull or non-string IPA throws on the cast and leaves
                                        // sIPA empty; the camera is then treated as having no
                                        // address.
                                        sIPA = (String)r["IPA"];
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (String.IsNullOrEmpty(sIPA)) { break; }

                                    try
                                    {
                                        // Builds the key used by all update lists. For example,
                                        // IPA "A" with port 80 becomes "A:80".
                                        sIPA += ":" + r["Port"].ToString(); //20170102
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        break;
                                    }
                                }
                            }
                            rows = null;

                            // Cameras not in the panel table fall back to the status and address
                            // held by m_XMLs.
                            if (!isFoundInList && (m_XMLs != null && _fConnectMPU))
                            {
                                isFoundInList = m_XMLs.getHlsStsCamFromXML(lUnitId, lLogicalId, out lLocalHlsSts);
                                sIPA = m_XMLs.getCamIPAndPort(lUnitId, lLogicalId);
                            }

                            // For a camera found in the table, lLocalHlsSts holds the old value,
                            // because the row was updated only after it was read.
                            if (lHlsSts != lLocalHlsSts)
                            {
                                if (!String.IsNullOrEmpty(sIPA))
                                {
                                    // If two cameras share an IPA and port, only the first change
                                    // is kept for that key.
                                    if (!updateList_Cam.ContainsKey(sIPA))
                                    {
                                        updateList_Cam.Add(sIPA, lHlsSts);
                                        OutputLog.OutputLog("[CALL]HealthStatusUpdate_Cam Found Health Check Status Changed. Unit=" + lUnitId.ToString() + " IPAPort=" + sIPA + " HlsSts=" + lHlsSts.ToString(), LogLevel.TRACE);
                                    }
                                }
                                else
                                {
                                    // Cameras without an address are reported by logical ID alone.
                                    updateList_CamAnalog.Add(lLogicalId, lHlsSts);
                                    OutputLog.OutputLog("[CALL]HealthStatusUpdate_Cam Found Health Check Status Changed.(Analog Camera) Unit=" + lUnitId.ToString() + " LogicalID=" + lLogicalId.ToString() + " HlsSts=" + lHlsSts.ToString(), LogLevel.TRACE);
                                }
                            }

                            // Every addressed camera is recorded here whether or not its status
                            // changed; the first entry per key wins.
                            if (!String.IsNullOrEmpty(sIPA) && !updateList_CamAll.ContainsKey(sIPA))
                            {
                                updateList_CamAll.Add(sIPA, lHlsSts);
                            }
                        }
                        catch
                        { }
                    }
                }
                sts = null;

                el = null;
                /////////////////////////////////////////////////////////
            }
            catch (Exception)
            {
            }
            dtblCam = null;
            return true;
        }//HealthStatusUpdate_Cam()

        /// <summary>
        /// Handles the recorder counterpart of the camera check, using Recorder elements and the
        /// left panel's recorder table. Changed addressed recorders go to updateList_Rec and every
        /// addressed one to updateList_RecAll. Recorders without an address appear in neither list.
        /// Always returns true.
        /// </summary>
        private Boolean HealthStatusUpdate_Rec(short lUnitId, string xmlString,
                                    ref Dictionary<string, int> updateList_Rec,
                                    ref Dictionary<string, int> updateList_RecAll)
        {
            // Read on the UI thread for the same reason as the camera table.
            DataTable dtblRec = this.Lpanel.getRecorderDataTable;
            try
            {
                string sIPA = "";

                /////////////////////////////////////////////////////////

                //<HealthCheck>
                //    <Recorder LogicalID="0" HealthStatus="0" Date="2016/09/09 10:45:00"/>
                //    <Recorder LogicalID="1" HealthStatus="1" Date="2016/09/09 11:45:00"/>
                //<Health>

                XElement el = XElement.Parse(xmlString);
                IEnumerable<XElement> sts =
                    from e in el.Descendants("Recorder")
                    select e;

                foreach (XElement device in sts)
                {
                    if (m_XMLs != null && _fConnectMPU)
                    {
                        try
                        {
                            int lLogicalId = (int)device.Attribute("LogicalID");
                            int lHlsSts = (int)device.Attribute("HealthStatus");
                            int lLocalHlsSts = 0;

                            Boolean isFoundInList = false;
                            // Example filter: unit 1 and recorder 0 give "UnitID = 1 AND LogicalID
                            // = 0".
                            DataRow[] rows = dtblRec.Select("UnitID = " + lUnitId.ToString() + " AND LogicalID = " + lLogicalId.ToString());

                            if (rows.Length > 0)
                            {
                                isFoundInList = true;

                                foreach (DataRow r in rows)
                                {
                                    // An unparsable stored status counts as 0, as in the camera
                                    // check.
                                    int.TryParse(r["HlsStatus"].ToString(), out lLocalHlsSts);
                                    if (lHlsSts != lLocalHlsSts)
                                    {
                                        r["HlsStatus"] = lHlsSts;
                                    }

                                    sIPA = "";

                                    try
                                    {
                                        sIPA = (String)r["IPA"];
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (String.IsNullOrEmpty(sIPA)) { break; }

                                    try
                                    {
                                        // Key format matches the camera check, "IPA:Port".
                                        sIPA += ":" + r["Port"].ToString(); //20170102
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        break;
                                    }
                                }
                            }
                            rows = null;

                            if (!isFoundInList && (m_XMLs != null && _fConnectMPU))
                            {
                                // Recorders missing from the panel table take their old status and
                                // address from m_XMLs.
                                isFoundInList = m_XMLs.getHlsStsRecFromXML(lUnitId, lLogicalId, out lLocalHlsSts);
                                sIPA = m_XMLs.getRecIPAndPort(lUnitId, lLogicalId);
                            }

                            if (lHlsSts != lLocalHlsSts)
                            {

                                // A changed recorder is reported only if it has an address that is
                                // not already in the list.
                                if (!String.IsNullOrEmpty(sIPA) && !updateList_Rec.ContainsKey(sIPA))
                                {
                                    updateList_Rec.Add(sIPA, lHlsSts);
                                    OutputLog.OutputLog("[CALL]HealthStatusUpdate_Rec Found Health Check Status Changed. Unit=" + lUnitId.ToString() + " IPAPort=" + sIPA + " HlsSts=" + lHlsSts.ToString(), LogLevel.TRACE);
                                }
                            }

                            // Every recorder with an address is added on its first appearance, so
                            // the caller can send the complete recorder status.
                            if (!String.IsNullOrEmpty(sIPA) && !updateList_RecAll.ContainsKey(sIPA))
                            {
                                updateList_RecAll.Add(sIPA, lHlsSts);
                            }
                        }
                        catch
                        { }
                    }
                }
                sts = null;

                el = null;
                /////////////////////////////////////////////////////////
            }
            catch (Exception)
            {
            }
            dtblRec = null;
            return true;
        }//HealthStatusUpdate_Rec()

        #endregion
    }
}
