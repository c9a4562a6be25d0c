/*
 * Hosts the fire-alarm panel FRPanelBase inside a WPF user control. It passes the panel's events
 * on to its own subscribers and runs the recorder video downloads the panel asks for, followed by
 * an optional disc burn. SetupDataFromXML builds a camera dictionary from the XML server
 * structure. PrepareDownload then turns the selected rows into a queue of FDownload jobs, asks for
 * a save folder and starts the head job through SetDownloadInfo, which sends it to PS_API (FTP),
 * evApi or viApi by device type. The clients' status and error callbacks call NextDownload, which
 * walks the job's time chunks and then pops the queue. State is shared through fields (m_da,
 * FDownloadList, retryCount, errorCode, isCancelClick). When the queue empties, collected files
 * are burned by a BackgroundWorker through IMAPI2 COM objects, and AfterDownloadSetting closes the
 * connection and restores the buttons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Xml.Linq;
using System.Data;

using ASM970.Lib.Common;

using ASM970.Lib.ipropsapi;
using ASM970.Lib.XML;
using ASM970.Lib.libimapi2;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.FRPanel;

using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using System.Windows.Forms;

using ASM970.Lib.EvApi;
using ASM970.Lib.VIApi;
using ASM970.Lib.ResolveHost;
using ASM970.Lib.RegistryAccess;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// FireAlarmWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FireAlarmWindow : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// FTP download client for every job that is neither DEVICE_TYPE_ASR500 nor
        /// DEVICE_TYPE_VISVR. setPSAPI creates it and subscribes PS_API_OnError and
        /// PS_API_OnFtpStatusCB; ftpDownloadMain closes and reopens it for each job.
        /// </summary>
        private ASM970.Lib.ipropsapi.UserPsapi PS_API;
        /// <summary>
        /// Client for jobs whose DeviceType has been rewritten to DEVICE_TYPE_ASR500. It is opened
        /// per job in ASR500DownloadMain and closed in AfterDownloadSetting; its status and error
        /// events are marshalled to the dispatcher thread by their handlers.
        /// </summary>
        private ASM970.Lib.EvApi.UserEvAPI evApi;
        /// <summary>
        /// SetDownloadInfo and DownloadVideoAudioCheck turn DeviceType 4 (the index of "ASR5" in
        /// RecorderDevType) into this value. 500 lies outside the index range 0 to 6, so a
        /// rewritten job cannot be mistaken for a RecorderDevType index.
        /// </summary>
        private const int       DEVICE_TYPE_ASR500      = 500;          // ASR500の時はPA_API経由でダウンロードするためProductでなくDeviceTypeを定義している
        /// <summary>
        /// Client for jobs rewritten to DEVICE_TYPE_VISVR, opened per job in VISVRDownloadMain.
        /// setPSAPI also passes it to SetVIRegValue to load its search filter setting.
        /// </summary>
        private ASM970.Lib.VIApi.LibVIAPILight viApi;
        /// <summary>
        /// DeviceType 5 (the index of "VideoInsight" in RecorderDevType) is rewritten to this value
        /// before the job is dispatched.
        /// </summary>
        private const int DEVICE_TYPE_VISVR = 600;                  // VI-SVRの時はProductでなくDeviceTypeを定義している
        /// <summary>
        /// Number of jobs in the queue when the batch starts; the progress text shows done/total as
        /// (DLNGNum + DLSuccessNum)/AllDLNum.
        /// </summary>
        private int             AllDLNum;
        /// <summary>
        /// Jobs that ended with at least one good chunk (CheckDownloadResult not 2); reset to 0 by
        /// PrepareDownload.
        /// </summary>
        private int             DLSuccessNum;
        /// <summary>
        /// Jobs that failed, either because every chunk failed in NextDownload or because
        /// SetDownloadInfo could not start them (counted in DLErrorTimer_Tick).
        /// </summary>
        private int             DLNGNum;
        /// <summary>
        /// One-second timer used when SetDownloadInfo returns false. Its tick stops it, counts the
        /// head job as failed and starts the next one, so a run of unreachable recorders is walked
        /// one job per tick instead of by nested calls.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer     DLErrorTimer;
        /// <summary>
        /// 0 when no retry is in progress. DownloadRetry raises it and wraps it back to 0 on its
        /// fourth call; while it is nonzero NextDownload neither drops the current chunk nor
        /// advances downloadCount, so the same chunk is requested again.
        /// </summary>
        private int             retryCount     = 0;

        /// <summary>
        /// Set by opeDownloadCancel and ForceLogoutDownloadCancel. The next status or error
        /// callback sees it and runs DownloadCancel. While it is set, CheckDownloadFile deletes
        /// every file of the current chunk and records no result.
        /// </summary>
        private bool            isCancelClick  = false;
        /// <summary>
        /// Sent as the sender object of onChangeDownloadStatus; true from BeforeDownloadSetting
        /// until AfterDownloadSetting or a cancel.
        /// </summary>
        private bool            isDownLoading  = false;

        /// <summary>
        /// Verification level handed to the disc writer through IBurnVerification in
        /// backgroundBurnWorker_DoWork.
        /// </summary>
        private ASM970.Lib.libimapi2.IMAPI_BURN_VERIFICATION_LEVEL _verificationLevel;
        /// <summary>
        /// Passed to IMAPI as the burn client name.
        /// </summary>
        private const string ClientName = "ASM970BurnMedia";

        /// <summary>
        /// Counts .n3r files added to burnFileList by ShowSomeDownloadResult; any count above 0
        /// makes ExecuteBurnCDDVD add the NX viewer files to the disc.
        /// </summary>
        private int n3rFileCount = 0;           //N3r Viewerダウンロード判定
        /// <summary>
        /// Counts .h3r files; any count above 0 makes ExecuteBurnCDDVD add Viewer.exe to the disc.
        /// </summary>
        private int h3rFileCount = 0;           //H3r Viewerダウンロード判定

        #region 冗長化NDR対応用Rec保存管理ファイル
        /// <summary>
        /// Column names of the backupHistory table, used in DataTable.Select filters and row reads
        /// by GetRedundantNDRInfo, RecRdd_GetVISVRCamID and RecRdd_SetCurrentVISVRforDownload.
        /// </summary>
        private const string UNIT_ID_STR                        = "UnitID";
        /// <summary>
        /// RecType decides which connection a history row stands for: GetRedundantNDRInfo uses the
        /// Backup* columns when it is 1, RecRdd_SetCurrentVISVRforDownload uses the Main* columns
        /// only when it is 0.
        /// </summary>
        private const string REC_TYPE_STR                       = "RecType";
        private const string REC_ID_LID_STR                     = "RecIDLID";
        private const string LINKED_LID_STR                     = "LinkedLID";
        /// <summary>
        /// StartTime and EndTime are read as long values holding UTC times written as
        /// yyyyMMddHHmmss, so numeric comparison in filters matches time order.
        /// </summary>
        private const string START_TIME_STR                     = "StartTime";
        private const string END_TIME_STR                       = "EndTime";
        /// <summary>
        /// Main* columns describe the primary recorder connection, matched against a camera's IPA
        /// in GetRedundantNDRInfo and against IPA and port in the VI-SVR lookups.
        /// </summary>
        private const string MAIN_IPA_STR                       = "MainIPA";
        private const string MAIN_PORT_STR                      = "MainPort";
        private const string MAIN_USER_STR                      = "MainUsername";
        private const string MAIN_PASSWD_STR                    = "MainPassword";
        /// <summary>
        /// Backup* columns describe the alternative recorder connection that replaces the camera's
        /// own when a row selects it.
        /// </summary>
        private const string BACKUP_IPA_STR                     = "BackupIPA";
        private const string BACKUP_PORT_STR                    = "BackupPort";
        private const string BACKUP_USER_STR                    = "BackupUsername";
        private const string BACKUP_PASSWD_STR                  = "BackupPassword";
        #endregion

        #region 火災監視画面へ通知
        /// <summary>
        /// Panel events are raised again from this control with this control as sender, through the
        /// On... methods further down.
        /// </summary>
        public event VideoControlEventHandler VideoControl;
        public delegate void VideoControlEventHandler(object sender, VideoControlEventArgs e);
        /// <summary>
        /// Raised when the panel asks for a download; the args carry the selected rows and options
        /// that PrepareDownload reads.
        /// </summary>
        public event FRDownloadControlEventHandler FRDownloadControl;
        public delegate void FRDownloadControlEventHandler(object sender, FRDownloadParamEventArgs e);
        /// <summary>
        /// Re-raised with EventArgs.Empty whatever arguments the panel supplied.
        /// </summary>
        public event EventHandler FRDownloadCancel;

        /// <summary>
        /// Re-raised unchanged through the public OnFireAlarmListChanged.
        /// </summary>
        public event FireAlarmListChangedEventHandler FireAlarmListChanged;
        public delegate void FireAlarmListChangedEventHandler(object sender, FireAlarmListEventArgs e);
        /// <summary>
        /// Alarm-log queries from the panel are forwarded through FRSAlarmlogQuery; panel errors
        /// are handled locally in FRPanelBase_FRSErrorEvent.
        /// </summary>
        public event EventHandler<FRSErrorEventArg> FRSErrorEvent;
        public event EventHandler<FRSAlarmlogEventArg> FRSAlarmlogQuery;

        /// <summary>
        /// Carries status text as the sender object with null args; every download, cancel and burn
        /// message goes through it.
        /// </summary>
        public event EventHandler onFtpMassegeNotify;
        /// <summary>
        /// Sender is the boxed isDownLoading flag, raised at the start of a download, on cancel and
        /// after cleanup.
        /// </summary>
        public event EventHandler onChangeDownloadStatus;
        /// <summary>
        /// Raised by PrepareDownload when DownloadRight is not "0".
        /// </summary>
        public event EventHandler onProhibit;
        /// <summary>
        /// Sender is the log string; LogOutPut and the panel's log event both end here.
        /// </summary>
        public event EventHandler onLogOutput;
        public event RoutedEventHandler onHelpClick;
        #endregion

        #region 冗長対応追加branch情報
        /// <summary>
        /// Must be set before SetupDataFromXML, which passes it to the panel and reads UnitID,
        /// isGlobal and the structure lists from it to build the camera dictionary.
        /// </summary>
        public ASM970.Lib.XML.XMLServerInfo XML_INFO { get; set; }
  
        #endregion

        /// <summary>
        /// True only while getFolderInfo has its folder dialog open; read through IsDialogVisible.
        /// </summary>
        private bool                fdfIsVisible;
        /// <summary>
        /// Passed as the timeout argument of every ResolveHostName call made before opening a
        /// recorder.
        /// </summary>
        private const int           TIMER_RESOLVEHOST_VAL       = 5000;
        /// <summary>
        /// Used as PS_API.FtpPort for every FTP job; the HTTP port comes from the camera data
        /// instead.
        /// </summary>
        private const int           FTP_PORT                    = 21;
        /// <summary>
        /// Chunk length in minutes used by getDownloadInfo to split a job's window; set through
        /// setDivTime.
        /// </summary>
        public int                  DivTime { get; set; }
        /// <summary>
        /// Last error from an OnError callback, normalised for PS_API by PS_API_OnError.
        /// PS_API_OnFtpStatusCB reads it when a transfer ends to choose retry, dialog or file
        /// check; most paths reset it to 0 afterwards.
        /// </summary>
        private long                errorCode                   = 0;
        /// <summary>
        /// Lets Show initialise the panel's display items and height only the first time the
        /// control is shown.
        /// </summary>
        private bool f1stTime = true;
        /// <summary>
        /// Job currently being downloaded. The status callbacks set it to FDownloadList[0], and its
        /// chunk list, result array and downloadCount drive NextDownload.
        /// </summary>
        private FDownload           m_da                        = new FDownload();
        /// <summary>
        /// Read from the recorder in ftpDownloadMain and parsed by chgRecorderTime as the
        /// summer-time state before the first ':'. It is only refreshed on the FTP path.
        /// </summary>
        private String              summerinfo;
        /// <summary>
        /// Recorder time-zone data read in ftpDownloadMain. chgRecorderTime leaves times
        /// unconverted while it is null or empty.
        /// </summary>
        private String              recorderTime;

        /// <summary>
        /// PrepareDownload builds the queue only when this equals "0"; any other value raises
        /// onProhibit.
        /// </summary>
        public string               DownloadRight { get; set; }
        /// <summary>
        /// Job queue; index 0 is the active job. NextDownload or DLErrorTimer_Tick removes the
        /// head; AfterDownloadSetting clears the rest.
        /// </summary>
        private List<FDownload>     FDownloadList               = new List<FDownload>();
        /// <summary>
        /// Set from the download request; ExecuteBurnCDDVD writes the disc only when true and
        /// otherwise goes straight to cleanup.
        /// </summary>
        public bool                 fBurnCDDVD { get; set; }
        /// <summary>
        /// When true, CopyViewer copies the viewer installers next to each successfully downloaded
        /// job.
        /// </summary>
        public bool                 fViewer { get; set; }
        /// <summary>
        /// 0 switches the general download buttons, any other value the fire download buttons, in
        /// SetDownloadInfo and BeforeDownloadSetting.
        /// </summary>
        public int                  LogKind { get; set; }
        /// <summary>
        /// Runs the disc burn off the UI thread; the constructor enables cancellation and progress
        /// reports and wires its three handlers.
        /// </summary>
        private BackgroundWorker    backgroundBurnWorker        = new BackgroundWorker();
        /// <summary>
        /// Both flags start true: the written media is closed to further sessions and ejected after
        /// the burn.
        /// </summary>
        private bool                _closeMedia                 = true;
        private bool                _ejectMedia                 = true;
        /// <summary>
        /// Holds the recorder id chosen by ExecuteBurnCDDVD and the progress fields filled by
        /// discFormatData_Update. AfterDownloadSetting sets it to null and the StartDownload
        /// variants recreate it.
        /// </summary>
        private BurnData            _burnData                   = new BurnData();
        /// <summary>
        /// Downloaded media files collected by ShowSomeDownloadResult, plus viewer files added by
        /// ExecuteBurnCDDVD; emptied by CreateMediaFileSystem and set to null by
        /// AfterDownloadSetting.
        /// </summary>
        private List<FileItem>      burnFileList                = new List<FileItem>(); 
        /// <summary>
        /// Viewer bin directories added whole to the disc image after the files.
        /// </summary>
        private List<DirectoryItem> burnNDViewerBinList         = new List<DirectoryItem>();
        /// <summary>
        /// Next percentage at which burn progress is reported; it starts at 10, steps by 10 and
        /// stops at 100, and each chunk start sets it back to 10.
        /// </summary>
        private int                 targetParcent               = 10;
        /// <summary>
        /// Viewer locations are relative to the process working directory. CopyViewer and
        /// ExecuteBurnCDDVD use the CH folder only when the P folder is absent and CH exists.
        /// </summary>
        private const string        ViewerPath                  = ".\\Viewer\\";
        private const string        ViewerForHD300              = "Viewer.exe";
        private const string        ViewerPath_P                = ".\\Viewer\\NXViewer\\P\\";
        private const string        ViewerPath_CH               = ".\\Viewer\\NXViewer\\CH\\";
        /// <summary>
        /// MakeCamToDVRbyUnit sets a recorder's DeviceType to the index of the last entry contained
        /// in its Model attribute, or -1 if none. For example a Model containing "HD3" gives 3.
        /// ftpDownloadMain maps 1, 2, 3 and 6 to PS_API device types; 4 and 5 become
        /// DEVICE_TYPE_ASR500 and DEVICE_TYPE_VISVR.
        /// </summary>
        private string[]            RecorderDevType             = new string[]{"RT4", "HD7", "HD6", "HD3", "ASR5", "VideoInsight", "NX4"};

        /// <summary>
        /// Camera entries keyed by camera id, which is the LogicalID when XML_INFO.isGlobal is set
        /// and UnitID*100000+LogicalID otherwise. PrepareDownload looks up each selected row's
        /// camId here, so a camera missing from it cannot be downloaded.
        /// </summary>
        private Dictionary<uint, CamListItem> m_dictCamListItem = new Dictionary<uint, CamListItem>();
        
        /// <summary>
        /// Culture of the creating thread, applied again on the burn worker thread so resource
        /// strings there use the same language.
        /// </summary>
        private CultureInfo _curCulture;
        private CultureInfo _curUICulture;
        
        /// <summary>
        /// When true, getFolderInfo discards the dialog result and returns null.
        /// </summary>
        public bool ForceLogoutState { get; set; }
        /// <summary>
        /// Last folder chosen, preselected the next time the folder dialog opens.
        /// </summary>
        private string preSelectedPath     = "";
        /// <summary>
        /// Help file names are relative to the working directory; ShowHelp uses the _Ch file for
        /// model "CH".
        /// </summary>
        private const string     strEngHelpFileName = "Fire Alarm System Monitoring.chm";
        private const string     strCHHelpFileName  = "Fire Alarm System Monitoring_Ch.chm";
        
        /// <summary>
        /// Viewer installer names copied by CopyViewer from ViewerPath_P or ViewerPath_CH.
        /// </summary>
        private string ViewerForOther_P             = "n3vsetupnx.exe";
        private string ViewerForOther_CH            = "n3vsetupnxch.exe";

        //画面表示とりやめ 2013.06.18
        private bool m_blnVisibled = true;

        /// <summary>
        /// Width used by Show and SetWidth when their def argument is true.
        /// </summary>
        private const int MY_DefaultWidth = 1274;

        // 2013.06.19 ASR250から情報取得して表示する
        protected DataTable ASR500CamID;
        // 2013.06.18 VI‐SVR画面から情報取得して表示する
        protected DataTable VISVRCamID;
        /// <summary>
        /// Copy of the redundancy history set by SetRecorderHistory. While it is null,
        /// GetRedundantNDRInfo and both RecRdd methods return without changing anything.
        /// </summary>
        protected DataTable backupHistory = null;

        /// <summary>
        /// ダイアログ表示中かどうか
        /// </summary>
        public bool IsDialogVisible
        {
            get
            {
                // getFolderInfo sets fdfIsVisible just before its modal ShowDialog and clears it
                // right after.
                return fdfIsVisible;
            }
        }

        /// <summary>
        /// FireAlarmWindow()
        /// </summary>
        public FireAlarmWindow()
        {
            // Builds the XAML content before any of the handlers below are wired.
            InitializeComponent();


            DBGTRACE("FireAlarmWindow() called");

            // A DispatcherTimer ticks on the dispatcher thread, so DLErrorTimer_Tick can touch the
            // panel buttons directly.
            DLErrorTimer = new System.Windows.Threading.DispatcherTimer();
            DLErrorTimer.Tick     += new EventHandler(DLErrorTimer_Tick);
            DLErrorTimer.Interval  = TimeSpan.FromSeconds(1);

            // Captured on the constructing thread and reapplied in backgroundBurnWorker_DoWork,
            // because the worker runs on a pool thread with its own culture.
            _curCulture = Thread.CurrentThread.CurrentCulture;
            _curUICulture = Thread.CurrentThread.CurrentUICulture;

            // Creates PS_API, evApi and viApi and subscribes their callbacks before any download
            // can start.
            setPSAPI();
            // Panel events are forwarded to this control's own events or handled here;
            // Window_Closed removes several of them again.
            FRPanelBase.onLogOutput += new EventHandler(FRPanelBase_onLogOutput);
            FRPanelBase.VideoControl += new FireBaseWindow.VideoControlEventHandler(FRPanelBase_VideoControl);
            FRPanelBase.FRDownloadControl += new FireBaseWindow.FRDownloadControlEventHandler(FRPanelBase_FRDownloadControl);
            FRPanelBase.FRDownloadCancel += new EventHandler(FRPanelBase_FRDownloadCancel);
            FRPanelBase.FireAlarmListChanged += new FireBaseWindow.FireAlarmListChangedEventHandler(FRPanelBase_FireAlarmListChanged);
            FRPanelBase.FRSErrorEvent += new EventHandler<FRSErrorEventArg>(FRPanelBase_FRSErrorEvent);
            FRPanelBase.FRSAlarmlogQuery +=new EventHandler<FRSAlarmlogEventArg>(FRPanelBase_FRSAlarmlogQuery);
            // FRPanelBase_onHelpClick
            FRPanelBase.onHelpClick += new RoutedEventHandler(FRPanelBase_onHelpClick);

            // 2013.06.18 ConnectStateChanged　対応
            FRPanelBase.ConnectStateChanged += new FireBaseWindow.ConnectStateChangedEventHandler(FRPanelBase_ConnectStateChanged);

            //オブジェクトの作成
            this.backgroundBurnWorker.WorkerSupportsCancellation = true;
            // Progress reporting must be enabled or ReportProgress in discFormatData_Update throws
            // InvalidOperationException.
            this.backgroundBurnWorker.WorkerReportsProgress = true;
            // DoWork runs on a pool thread; RunWorkerCompleted and ProgressChanged are raised
            // through the context that was current when RunWorkerAsync was called.
            this.backgroundBurnWorker.DoWork += new DoWorkEventHandler(backgroundBurnWorker_DoWork);
            //イベントハンドラの作成
            this.backgroundBurnWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
            this.backgroundBurnWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundBurnWorker_ProgressChanged);
        }

        /// <summary>
        /// The body is empty, so DBGTRACE calls produce no output; only LogOutPut reaches
        /// listeners.
        /// </summary>
        public void DBGTRACE(string dbgMes)
        {
        }

        private void FRPanelBase_onLogOutput(object sender, EventArgs e)
        {
            // The panel sends its log text as the sender object, so the cast expects a string.
            LogOutPut((string)sender);
        }

        private void LogOutPut(string logMes)
        {
            // Skipped when nothing subscribes; the message goes out as the sender with null args.
            if (onLogOutput != null)
            {
                onLogOutput(logMes, null);
            }
        }

        void FRPanelBase_onHelpClick(object sender, RoutedEventArgs e)
        {
            // Forwarded unchanged, keeping the panel's sender and routed args.
            if (onHelpClick != null)
            {
                onHelpClick(sender, e);
            }
        }

        #region 火災監視からの呼び出しイベント
        public void ShowHelp(String strModel)
        {
            // Only the error branch uses these, for the dialog text and its single button.
            string       dspMessage  = string.Empty;
            string       dspBtnName1 = string.Empty;
            // Logged before the file check so both outcomes are traced.
            LogOutPut("[CALL]falm_onHelpClick");

            // Any model other than "CH" (for example "EN" or an empty string) keeps the English
            // file.
            string strHelpFileName = strEngHelpFileName;

            // 可変とする。
            if (strModel.Equals("CH"))
            {
                strHelpFileName = strCHHelpFileName;
            }

            // ファイル存在チェック
            if (File.Exists(strHelpFileName) == true)
            {
                // Shown with no parent control; the path is relative to the working directory
                // checked just above.
                System.Windows.Forms.Help.ShowHelp(null, strHelpFileName);
                LogOutPut("[CALL]help for FireAlarm open");
            }
            else
            {
                // The missing-file case shows a modal error dialog and then logs the error.
                dspMessage = ASM970.control.GUI.MainWindow.Properties.Resources.msg5077;
                dspBtnName1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5077_buttonName1;

                // ヘルプファイルは見つかりませんでした
                ShowDialogMSG(iconSelect.error, string.Empty, dspBtnName1, string.Empty, dspMessage);
                LogOutPut("[ERROR]HelpFile is not found.");
            }
        }
        #endregion

        /// <summary>
        /// 火災ログの取得が完了したことを通知する
        /// </summary>
        public void UpdateLog(int iLogKind, int iCount, string strXML)
        {
            // The full XML is logged, so large results make long log lines.
            LogOutPut("[FIRE:CALL]UpdateLog in FireAlarmWindow LogKind=" + iLogKind.ToString() + " Count=" + iCount.ToString() + " XML=" + strXML);

			//アラームが0件ならNO DATAを表示       
            if (iCount == 0)
            {
                // A zero count shows the NO DATA dialog through ErrorDisplay case 5. The dialog is
                // modal, so the panel update below waits until it is closed.
                ErrorDisplay(5);
            }
                           
            // The panel is updated even for a zero count.
            FRPanelBase.UpdateLog(iLogKind, iCount, strXML);
        }

        /// <summary>
        /// 火災ログの取得が完了したことを通知する
        /// </summary>
        public void FinishLogQuery(int iLogKind)
        {
            LogOutPut("[FIRE:CALL]FinishLogQuery in FireAlarmWindow LogKind=" + iLogKind.ToString());

            // Only logs and forwards; the panel decides what ending a query means for its display.
            FRPanelBase.FinishLogQuery(iLogKind);
        }

        /// <summary>
        /// CamListItemを作っておいて、ファイル取得のときに使う。
        /// </summary>
        private void InitCamListItemDict()
        {
            // Rebuilds the camera dictionary in three passes: for each Unit in the full structure
            // it adds that unit's cameras and collects a camera-to-recorder map; then
            // UpdateCamListItemDictByRecInfo copies recorder connection data into the cameras and
            // drops cameras that no recorder carries.
            DBGTRACE("InitCamListItemDict() called");

            // Cleared first so cameras removed from the structure do not survive a second
            // SetupDataFromXML.
            m_dictCamListItem.Clear();
            // Local map filled by MakeCamToDVRbyUnit, keyed with the same camera id formula as
            // m_dictCamListItem so the two can be matched.
            Dictionary<uint, CamListItem> dictCamToDvr = new Dictionary<uint, CamListItem>();
            dictCamToDvr.Clear();

            int iUnitID = XML_INFO.UnitID;
            // 全構成を取得
            ResultDat dat = XML_INFO.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, iUnitID);
            // ErrorCode -1 means the structure list could not be read; the dictionary then stays
            // empty and the final pass has nothing to match.
            if (dat.ErrorCode != -1)
            {
                XElement root = XElement.Parse(dat.XmlData);
                IEnumerable<XElement> unit = from x in root.Descendants("Unit")
                                             select x;

                foreach (XElement xelm in unit)
                {
                    try
                    {
                        // Casting a missing UnitID attribute to int throws ArgumentNullException;
                        // the catch below skips that unit.
                        int iUnit = (int)xelm.Attribute(UNIT_ID_STR);
                        InitCamListItemDictByUnit(iUnit);

                        // Called after the unit's cameras are added so every unit adds to the same
                        // local map before it is matched.
                        MakeCamToDVRbyUnit(iUnit, ref dictCamToDvr);
                    }
                    catch
                    {
                    }
                }
            }
            // Runs once after all units, because a camera may be recorded by a recorder listed
            // under another unit.
            UpdateCamListItemDictByRecInfo(ref dictCamToDvr);

            //リソースの明示的な解放
            dictCamToDvr.Clear();
            // The local map is dropped here; m_dictCamListItem keeps copies of its connection
            // fields, not references to its items.
            dictCamToDvr = null;
        }

        /// <summary>
        /// CamListItemを作っておいて、ファイル取得のときに使う。
        /// </summary>
        private void InitCamListItemDictByUnit(int unitID)
        {
            // Reads the unit's camera list and adds one CamListItem per Camera element, with
            // placeholder channel and device type that UpdateCamListItemDictByRecInfo fills in
            // later.
            DBGTRACE("InitCamListItemDictByUnit() called");

            // カメラ構成を取得
            ResultDat dat = XML_INFO.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, unitID);
            // On failure (-1) the unit adds no cameras, which also makes its recorders' entries
            // unused.
            if (dat.ErrorCode != -1)
            {
                XElement root = XElement.Parse(dat.XmlData);
                IEnumerable<XElement> elems = from elem in root.Descendants("Camera")
                                              select elem;
                foreach (XElement xelm in elems)
                {
                    try
                    {
                        CamListItem item = new CamListItem();
                        // A missing LogicalID attribute throws on the uint cast and the camera is
                        // skipped by the catch.
                        uint uiCameraID = (uint)xelm.Attribute("LogicalID");
                        uint uiUnitID = (uint)unitID;
                        uint uiCamID = 0;

                        // In global mode the LogicalID is already unique across units and is used
                        // as is.
                        if (XML_INFO.isGlobal)
                        {
                            uiCamID = uiCameraID;
                        }
                        else
                        {
                            // Local ids are made unique per unit, e.g. unit 3 camera 12 gives
                            // 300012.
                            uiCamID = uiUnitID * 100000 + uiCameraID;
                        }

                        // Tag holds the camera id as text; it later becomes FDownload.DLCamID and
                        // the start of the downloaded file name.
                        item.Tag = uiCamID.ToString();
                        item.UnitID = unitID;
                        item.CameraNo = (int)uiCameraID;
                        // D7 pads to seven digits, so id 300012 shows as "0300012 " followed by
                        // the Title attribute.
                        item.Content = uiCamID.ToString("D7") + " " + (string)xelm.Attribute("Title");
                        item.IPA = (string)xelm.Attribute("IPA");
                        item.Port = (string)xelm.Attribute("Port");
                        item.Username = (string)xelm.Attribute("Username");
                        item.Password = (string)xelm.Attribute("Password");
                        // Placeholders: Chnl "1" and DeviceType -1 are replaced with the
                        // recorder's values, or the entry is removed when no recorder carries the
                        // camera.
                        item.Chnl = "1";
                        item.DeviceType = -1;  //未取得

                        // Add throws on a duplicate id; the catch keeps the first camera with that
                        // id.
                        m_dictCamListItem.Add(uiCamID, item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void MakeCamToDVRbyUnit(int unitID, ref Dictionary<uint, CamListItem> pdictCamToDvr)
        {
            // Maps each VideoChnl element to a camera id and records the connection of its parent
            // recorder element (IPA, Port, Username, Password, Model, LogicalID) for that camera.
            DBGTRACE("MakeCamToDVRbyUnit() called");

            // With no target map the method does nothing.
            if (pdictCamToDvr == null)
            {
                return;
            }

            // DVR & Cam取得
            ResultDat dat = XML_INFO.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, unitID);
            // A failed read (-1) leaves the map unchanged for this unit.
            if (dat.ErrorCode != -1)
            {
                XElement root = XElement.Parse(dat.XmlData);
                IEnumerable<XElement> elems = from elem in root.Descendants("VideoChnl")
                                              select elem;
                foreach (XElement xelm in elems)
                {
                    try
                    {
                        CamListItem item = new CamListItem();
                        // CameraLID uses the same id formula as the camera list, so the keys match
                        // those in m_dictCamListItem.
                        uint uiCamNo = (uint)xelm.Attribute("CameraLID");
                        uint uiUnitID = (uint)unitID;
                        uint uiCamID = 0;

                        if (XML_INFO.isGlobal)
                        {
                            uiCamID = uiCamNo;
                        }
                        else
                        {
                            // E.g. unit 3 with CameraLID 12 gives key 300012, the same key the
                            // camera list produced.
                            uiCamID = uiUnitID * 100000 + uiCamNo;
                        }

                        item.UnitID = unitID;
                        item.CameraNo = (int)uiCamNo;
                        // The channel number comes from the VideoChnl element; connection fields
                        // come from its parent recorder element.
                        item.Chnl = (string)xelm.Attribute("Chnl");
                        item.IPA = (string)xelm.Parent.Attribute("IPA");
                        item.Port = (string)xelm.Parent.Attribute("Port");
                        item.Username = (string)xelm.Parent.Attribute("Username");
                        item.Password = (string)xelm.Parent.Attribute("Password");
                        item.DeviceType = -1;  //未取得
                        // There is no break, so when a Model contains several entries the highest
                        // matching index wins. A missing Model attribute throws
                        // NullReferenceException and the catch skips the channel.
                        for (int i = 0; i < RecorderDevType.Count(); i++)
                        {
                            if (((string)xelm.Parent.Attribute("Model")).Contains(RecorderDevType[i]))
                            {
                                item.DeviceType = i;
                            }
                        }
                        // Recorder LogicalID stored in Tag; the final pass copies only connection
                        // fields, so camera entries keep their own Tag.
                        item.Tag = (string)xelm.Parent.Attribute("LogicalID");
                        // A camera carried by two recorders throws on the second Add and the first
                        // recorder is kept.
                        pdictCamToDvr.Add(uiCamID, item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void UpdateCamListItemDictByRecInfo(ref Dictionary<uint, CamListItem> pdictCamToDvr)
        {
            // Copies channel, connection and device type from the recorder map into each camera
            // entry and collects cameras with no recorder for removal.
            DBGTRACE("UpdateCamListItemDictByRecInfo() called");

            // A null map leaves the dictionary untouched, cameras with placeholders included.
            if (pdictCamToDvr == null)
            {
                return;
            }

            try
            {
                // Removal is deferred to a second loop because removing from a Dictionary while
                // enumerating it throws InvalidOperationException.
                List<uint> deleteCamIdlist = new List<uint>();

                // ファイルサーバーから取ったのカメラリスト   
                foreach (var kvp in m_dictCamListItem)
                {
                    // Each camera is handled in its own try so one bad entry does not stop the
                    // rest.
                    try
                    {
                        CamListItem camListItem = kvp.Value; // CamId別の保存カメラリスト
                        uint camId = kvp.Key;                // CamId
                        CamListItem item = null;

                        // カメラID毎にDVR IPを検索
                        if (pdictCamToDvr.TryGetValue(camId, out item))
                        {  
                            // A null value is handled the same as a missing key: the camera is
                            // dropped.
                            if (item != null)
                            {      
								// ASC520などでCMによりカメラが被る場合
                                camListItem.Chnl = item.Chnl;
                                // Only connection data is overwritten; Tag, Content, UnitID and
                                // CameraNo stay as built from the camera list.
                                camListItem.IPA = item.IPA;
                                camListItem.Port = item.Port;
                                camListItem.Username = item.Username;
                                camListItem.Password = item.Password;
                                // DeviceType here is the RecorderDevType index or -1;
                                // SetDownloadInfo rewrites 4 and 5 later.
                                camListItem.DeviceType = item.DeviceType;
                            }
                            else
                            {
                                // XMLサーバー、DVRから取れなくなっている
                                deleteCamIdlist.Add(camId);
                            }
                        }
                        else {
                            // XMLサーバー、DVRから取れなくなっている
                            deleteCamIdlist.Add(camId);
                        }    

                    }
                    catch (Exception e)
                    {
                    }
                }
                
                // 削除対象MLサーバ、DVRから取れなくなっているデータ
                foreach(uint camId in deleteCamIdlist)
                {
                    // Each removal is wrapped separately; Remove on a missing key only returns
                    // false.
                    try
                    {
                        m_dictCamListItem.Remove(camId);
                    }
                    catch (Exception e)
                    {
                        
                    }
                }
                // The temporary list is dropped once the removals are done.
                deleteCamIdlist.Clear();
                deleteCamIdlist = null;
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Force Logout が発生したとき
        /// </summary>
        public void setForceLogout(bool state)
        {
            // Only records the flag; getFolderInfo reads it after its dialog closes.
            LogOutPut("[FIRE:CALL]setForceLogout in FireAlarmWindow state=" + state.ToString());

            // Also read by nothing else shown here; ForceLogoutDownloadCancel is the separate
            // entry point that stops a running download.
            this.ForceLogoutState = state;
        }

        /// <summary>
        /// ダウンロード権限を利用する
        /// </summary>
        public void setDownload(String Right)
        {
            LogOutPut("[FIRE:CALL]setDownload(Rights) in FireAlarmWindow Right=" + Right);

            // Compared with "0" in PrepareDownload; any other string blocks downloads.
            this.DownloadRight = Right;
        }

        /// <summary>
        /// ダウンロードファイル長を取得するのに利用
        /// </summary>
        public void setDivTime(int time)
        {
            // Minutes per chunk, used by getDownloadInfo when the next job starts.
            this.DivTime = time;
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        public void PrepareDownload(FRDownloadParamEventArgs e)
        {
            // Builds the job queue from the selected rows, asks for a save folder, checks audio
            // availability and starts the first job. Everything after the start is driven by the
            // client callbacks through NextDownload.
            LogOutPut("[FIRE:CALL]PrepareDownload in FireAlarmWindow");

            // Reset per batch so viewer files are added to the disc only for files downloaded in
            // this batch.
            this.n3rFileCount = 0;  //N3r Viewerダウンロード判定
            this.h3rFileCount = 0;  //H3r Viewerダウンロード判定

            // Any value other than "0" skips to onProhibit and leaves the existing queue
            // untouched.
            if (this.DownloadRight.Equals("0"))
            {
                // Clearing here drops any jobs still queued from an earlier batch.
                this.FDownloadList.Clear();
                // Holds CamListItem targets; one selected row can yield several when the
                // redundancy history splits its window.
                ArrayList targetList = new ArrayList();
                foreach (FRDownLoadListItem item in e.downloadList)
                { 
                    // カメラには重複（同じカメラで複数DVRのデータを保持している場合がある）はありえないので、LV上表示1行に対し、1つのダウンロード情報しかない
                    // マスターのカメラ情報取得
                    CamListItem camFilter = null;
                    // Rows whose camId is not in the dictionary leave camFilter null and are
                    // skipped without a message.
                    m_dictCamListItem.TryGetValue(item.camId, out camFilter);

                    if(camFilter != null) 
                    {
                        // A fresh item is built so the times set below do not change the shared
                        // dictionary entry.
                        CamListItem target = new CamListItem();
                        //ユニットを特定するために追加
                        target.UnitID = camFilter.UnitID;
                        target.CameraNo = camFilter.CameraNo;

                        target.Tag = camFilter.Tag;
                        target.Content = camFilter.Content;
                        target.Chnl = camFilter.Chnl;

                        target.IPA = camFilter.IPA; 
                        target.Port = camFilter.Port; 
                        target.Username = camFilter.Username; 
                        target.Password = camFilter.Password;
                        target.DeviceType = camFilter.DeviceType;

                        // 検索した開始時間帯。長さを算出するのに利用。
                        DateTime dt = DateTime.Now;      
                        // start and end are seeded with the current time only to be replaced from
                        // the row just below.
                        DateTime start = dt;
                        DateTime end = dt;
                        start = item.startTime;
                        end = start;
                        // The window is the row's start plus downloadDurationMin minutes, e.g.
                        // 10:00 with 5 minutes gives 10:00 to 10:05.
                        end = end.AddMinutes(e.downloadDurationMin);
                        ArrayList backupList = new ArrayList();
                        // Fills backupList from backupHistory with one item per recorder period
                        // overlapping the window; it stays empty when there is no history or no
                        // match.
                        GetRedundantNDRInfo(target, start, end, ref backupList);
                        // Matching history items replace the master entry; otherwise the camera's
                        // own connection is used for the whole window.
                        if (backupList != null && backupList.Count > 0)
                        {
                            targetList.AddRange(backupList);
                        }
                        else
                        {
                            target.startTime = start;
                            target.endTime = end;
                            targetList.Add(target);
                        }
                    }
                }

                // No usable row: an information dialog is shown and nothing starts.
                if (targetList.Count <= 0)
                {
                    // This dialog is modal, so the method waits for it before returning.
                    ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5028, null, 
                        ASM970.control.GUI.RPanel.Properties.Resources.msg5027);
                    return;
                }
                
                // #Step1 保存先選択
                string download_path = this.getFolderInfo();
                // getFolderInfo returns null for cancel, force logout, permission, length, space
                // or any exception; where needed it has already shown its own message.
                if (download_path == null)
                {
                    targetList.Clear();
                    targetList = null;
                    LogOutPut("[FIRE:CALL]PrepareDownload in FireAlarmWindow. Not selected save folder");  
                    return;
                }
                // Remembered so the next folder dialog opens at the same place.
                preSelectedPath = download_path;

                // #Step 2 データをセットアップ
                foreach (CamListItem target in targetList)
                {
                    // One FDownload job per target; FDownloadList order follows targetList order.
                    FDownload da = new FDownload();
                    int camCh = -1;
                    // TryParse sets camCh to 0 when Chnl is not a number, replacing the -1 seed.
                    Int32.TryParse(target.Chnl, out camCh);
                    da.CameraChnl = camCh;
                    da.IPAddress = target.IPA;
                    int port = 0;
                    // An unparsable port likewise becomes 0.
                    Int32.TryParse(target.Port, out port);
                    da.HttpPort = port;
                    da.DeviceType = target.DeviceType;
                    da.UserName = target.Username;
                    da.Password = target.Password;
                    // DataType 1 requests video with audio; DownloadVideoAudioCheck and the ASR500
                    // and VI-SVR starts may drop it to video only.
                    if (e.audioDownload)
                    {
                        da.DataType = 1; // DataType = Video + Audio
                    }
                    else
                    {
                        da.DataType = 0; // Data Type = Video
                    }
                    da.StartTime = target.startTime;
                    da.EndTime = target.endTime;
                    // The camera id text names the downloaded files; see StartDownload for the
                    // file name format.
                    da.DLCamID = target.Tag.ToString();
                    da.SavePath = download_path;
                    FDownloadList.Add(da);

                    da = null;
                }

                // #Step3
                //ダウンロード数、成功数とエラー数
                this.AllDLNum = FDownloadList.Count;
                // Counters restart with the batch; the progress text shows (DLNGNum +
                // DLSuccessNum)/AllDLNum.
                this.DLSuccessNum = 0;
                this.DLNGNum = 0;

                // These options are read later: fBurnCDDVD by ExecuteBurnCDDVD, LogKind by the
                // button logic, fViewer by CopyViewer.
                fBurnCDDVD = e.burnToCDDVD;
                LogKind = e.logkind;
                fViewer = e.viewerDownload;

                // 音声付映像ダウンロードの場合は、対象ダウンロード情報が突入映像の場合、メッセージ表示を告知
                if (DownloadVideoAudioCheck() != 0)
                {
                    // A nonzero result means the user refused the audio caution; the queue stays
                    // filled but no job is started.
                    return;
                }
                // #Step4 ダウンロード作業開始
                if (!SetDownloadInfo(FDownloadList[0]))
                {
                    // A job that cannot start is counted as failed one second later by
                    // DLErrorTimer_Tick, which then tries the next.
                    this.DLErrorTimer.Start();
                }
            }
            else
            {
                if (onProhibit != null)
                {                  
                    // Raised with a null EventArgs; the host decides how to report the missing
                    // right.
                    onProhibit(this, null);
                }
            }
        }


        //------------------------------------------------------------------------------ 
        // ダウンロードエラータイム
        //------------------------------------------------------------------------------ 
        private void DLErrorTimer_Tick(Object sender, EventArgs e)
        {
            // Counts the head job as failed and continues with the next one, or ends the batch
            // when none is left.
            DBGTRACE("DLErrorTimer_Tick() called");

            // Stopped first so the timer fires once per failure; a new failure below starts it
            // again.
            DLErrorTimer.Stop();
            this.DLNGNum++;

            // The failed job leaves the queue before the count below is taken.
            this.FDownloadList.RemoveAt(0);
            errorCode = 0;

            string str;
            // Last job gone: the summary is sent, then the disc burn starts if any files were
            // collected, otherwise cleanup runs.
            if (this.FDownloadList.Count == 0)
            {
                if (onFtpMassegeNotify != null)
                {
                    // The summary reads "(success: n   failed: m)" built from the two counters.
                    str = ASM970.control.GUI.RPanel.Properties.Resources.msg4140 + "(" + 
                        ASM970.control.GUI.RPanel.Properties.Resources.msg4141 + ": " + DLSuccessNum.ToString() + "   " + 
                        ASM970.control.GUI.RPanel.Properties.Resources.msg4142 + ": " + DLNGNum.ToString() + ")";
                    onFtpMassegeNotify(str, null);
                }

                // burnFileList is null after a previous AfterDownloadSetting and is only recreated
                // when a chunk starts, so null means nothing was collected.
                if (this.burnFileList != null)
                {
                    if (this.burnFileList.Count > 0)
                    {
                        ExecuteBurnCDDVD();
                    }
                    else
                    {
                        this.AfterDownloadSetting();
                    }
                }
                else
                {
                    this.AfterDownloadSetting();
                }

            }
            else
            {
                // Jobs handled so far, e.g. one failure out of three jobs gives "1/3".
                int iCnt             = DLNGNum + DLSuccessNum;
                if (onFtpMassegeNotify != null)
                {
                    str = ASM970.control.GUI.RPanel.Properties.Resources.msg4143 + " : " + iCnt.ToString() + "/" + AllDLNum.ToString() + " " +
                        ASM970.control.GUI.RPanel.Properties.Resources.msg4144 + ".";

                    onFtpMassegeNotify(str, null);
                }

                //Setup Download Information
                if (!SetDownloadInfo(FDownloadList[0]))
                {
                    // The next job failing to start chains another tick, so each failing job takes
                    // about one second.
                    this.DLErrorTimer.Start();
                }
            }
        }


        /// <summary>
        /// ダウンロード基本情報
        /// </summary>
        private bool SetDownloadInfo(FDownload da)
        {
            // Switches buttons to the downloading state, splits the job into chunks and opens the
            // client that matches its device type. Returns false when the connection cannot be
            // made.
            LogOutPut("[FIRE:CALL]SetDownloadInfo in FireAlarmWindow");

            // A null job restores the idle buttons for the current LogKind and reports failure;
            // callers then start DLErrorTimer.
            if (da == null)
            {
                if (LogKind == 0)
                { 
                    this.FRPanelBase.SetGeneralDLBtnEnabled(true);
                    this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
                    this.FRPanelBase.SetFireDLBtnEnabled(false);
                    this.FRPanelBase.SetFireDLCancelBtnEnabled(false);
                }
                else
                {
                    this.FRPanelBase.SetGeneralDLBtnEnabled(false);
                    this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
                    this.FRPanelBase.SetFireDLBtnEnabled(true);
                    this.FRPanelBase.SetFireDLCancelBtnEnabled(false);
                }
                return false;
            }

            // The rewrite changes the queued job itself, so a later call sees 500 and keeps it.
            if (da.DeviceType == 4) //ASR500の場合
            {
                da.DeviceType = DEVICE_TYPE_ASR500; //IFrame上ではProductでなくDeviceTypeを定義している
            }
            if (da.DeviceType == 5)// VI-SVR
            {
                da.DeviceType = DEVICE_TYPE_VISVR; //IFrame上ではProductでなくDeviceTypeを定義している
            }

            // Splits StartTime..EndTime into DivTime-minute chunks stored on the job and sets
            // EventType and SynchroStatus for FtpGet.
            da = getDownloadInfo(da);
            // Runs before the connection is tried, so the buttons show the cancel state even if
            // the open below fails.
            BeforeDownloadSetting();          //Setting


            bool bRet;
            // Only these two values choose the non-FTP clients; every other device type, -1
            // included, goes to PS_API.
            if (da.DeviceType == DEVICE_TYPE_ASR500)
            {
                bRet = ASR500DownloadMain(da);
            }
            else if (da.DeviceType == DEVICE_TYPE_VISVR)
            {
                bRet = VISVRDownloadMain(da);
            }
            else
            {
                bRet = ftpDownloadMain(da);
            }
            // true means the download was started; the result arrives later through the client's
            // callbacks.
            return bRet;
        }

        //------------------------------------------------------------------------------ 
        // FTPダウンロードメイン
        //------------------------------------------------------------------------------ 
        private bool ftpDownloadMain(FDownload da)
        {
            // Reopens PS_API for this job's recorder, reads its time-zone and summer-time data and
            // starts the first chunk.
            LogOutPut("[FIRE:CALL]ftpDownloadMain in FireAlarmWindow");
           
			// Error callbacks are turned off while closing the previous session, so the close does
			// not reach PS_API_OnError and disturb the queue; the old setting is restored
			// afterwards.
			int   temp_OnErrorEnable ;
            temp_OnErrorEnable= PS_API.OnErrorEnable ;
            PS_API.OnErrorEnable =0 ;

            PS_API.Close();

			PS_API.OnErrorEnable = temp_OnErrorEnable;
            // Set before any early return so the callbacks and AfterDownloadSetting see this job.
            this.m_da            = da;

            //#setup
            bool bRet;
            String resolvedIpaddress = "";
            ClsResolveHostName ResolveHost = new ClsResolveHostName();
            // The host name or address is resolved with the timeout constant; on failure the
            // caller counts the job as failed.
            bRet = ResolveHost.ResolveHostName(da.IPAddress, TIMER_RESOLVEHOST_VAL, ref resolvedIpaddress);
            ResolveHost = null;

            if (!bRet)
            {
                return false;
            }
            PS_API.HttpPort  = da.HttpPort;
            PS_API.FtpPort   = FTP_PORT;
            // Maps RecorderDevType indices to PS_API device types: 1 and 2 to 4, 3 to 0, 6 to 6;
            // anything else (0 or -1 included) to 1.
            switch (da.DeviceType)
            {
            case 1: //HD7
            case 2: //HD6
                PS_API.DeviceType = 4;
                break;
            case 3: //HD3
                PS_API.DeviceType = 0;
                break;
            case 6: //NX4
                PS_API.DeviceType = 6;
                break;
            default:
                PS_API.DeviceType = 1;
                break;
            }
            PS_API.IPAddr     = resolvedIpaddress;
            PS_API.UserName   = da.UserName;
            PS_API.Password   = da.Password;
            PS_API.HttpTimeout= 3;
            // A negative return means the recorder could not be opened.
            int lngRet        = PS_API.Open();
            
            if (lngRet >= 0)
            {
                // ダウンロード前の日時、サマータイ取得
                recorderTime                = PS_API.GetDevTimeZone;
                // recorderTime and summerinfo read here are what chgRecorderTime converts chunk
                // times with, so they must be read before StartDownload runs.
                int idevCurrentInfo         = PS_API.GetDevCurrentInfo;
                // chgRecorderTime reads the integer before the first ':' of this string as the
                // recorder's summer-time state.
                summerinfo                  = PS_API.GetInfoString("S_TIME");
            }
            else//Disconnect with destination 
            {
                return false;
            }

            //DownloadJob
            if (da.StartTimeListNum != 0)
            {
                // Sends the start message, then sizes the per-chunk result array; new int[] starts
                // every result at 0.
                ShowAllDownloadResult(0);
                m_da.downloadResultList = new int[da.StartTimeListNum];
                m_da.downloadCount      = 0;

                // Starts chunk 0; later chunks are started from NextDownload.
                StartDownload();
            }
            else
            {
                // With no chunks the connection is closed and true is still returned.
                PS_API.Close();
            }

            return true;
        }

        //------------------------------------------------------------------------------ 
        // ASR500DownloadMain
        //------------------------------------------------------------------------------ 
        private bool ASR500DownloadMain(FDownload da)
        {
            // Opens evApi for this job's recorder and starts the first chunk. Unlike the FTP path,
            // it reads no time-zone data, so chgRecorderTime uses the values left by the last FTP
            // job.
            LogOutPut("[FIRE:CALL]ASR500DownloadMain in FireAlarmWindow");

            // Set first so the callbacks and cleanup refer to this job.
            this.m_da = da;

            //#setup
            bool bRet;
            String resolvedIpaddress = "";
            ClsResolveHostName ResolveHost = new ClsResolveHostName();
            bRet = ResolveHost.ResolveHostName(da.IPAddress, TIMER_RESOLVEHOST_VAL, ref resolvedIpaddress);
            ResolveHost = null;

            if (!bRet)
            {
                return false;
            }
            // The HTTP port is narrowed to ushort; ports above 65535 would wrap.
            evApi.Port = (ushort)da.HttpPort; 
            evApi.IPAddr = resolvedIpaddress;
            evApi.UserName = da.UserName;
            evApi.Password = da.Password;
            PS_API.HttpTimeout = 3;

			// 無効デバイス入りすぎ解除
            if (evApi.IsOpened())
            {
                evApi.Close();
            }
            // A negative result marks the job as not started and the caller starts DLErrorTimer.
            int lngRet        = evApi.Open();

            if (lngRet < 0)
            {
                return false;
            }

            // Lets the WinForms message loop run pending messages before the download starts.
            System.Windows.Forms.Application.DoEvents();

            //DownloadJob
            if (da.StartTimeListNum != 0)
            {
                // Same setup as the FTP path: start message, zeroed result array, chunk counter at
                // 0.
                ShowAllDownloadResult(0);
                m_da.downloadResultList = new int[da.StartTimeListNum];
                m_da.downloadCount = 0;

                // Progress continues in ASR500_OnFtpStatusCB, whose status 0 calls NextDownload.
                ASR500StartDownload();
            }
            return true;
        }

        //------------------------------------------------------------------------------ 
        // VISVRDownloadMain
        //------------------------------------------------------------------------------ 
        private bool VISVRDownloadMain(FDownload da)
        {
            // Opens viApi for this job, after possibly redirecting it to the recorder that the
            // redundancy history marks as current, and starts the first chunk.
            LogOutPut("[FIRE:CALL]VISVRDownloadMain in FireAlarmWindow");

            this.m_da = da;

            //#setup
            bool bRet;
            String resolvedIpaddress = "";
            ClsResolveHostName ResolveHost = new ClsResolveHostName();
            bRet = ResolveHost.ResolveHostName(da.IPAddress, TIMER_RESOLVEHOST_VAL, ref resolvedIpaddress);
            ResolveHost = null;

            if (!bRet)
            {
                return false;
            }

            // The resolved address is stored on the job so the history lookup compares it against
            // MainIPA and BackupIPA.
            da.IPA=resolvedIpaddress;
            // May replace IPA, HttpPort, UserName and Password with the main or backup recorder
            // from a history row covering the current UTC time.
            RecRdd_SetCurrentVISVRforDownload(ref da);
            // Reads the address back because the history lookup may have changed it.
            resolvedIpaddress = da.IPA;

            viApi.Port = (ushort)da.HttpPort;
            viApi.IPAddr = resolvedIpaddress;
            viApi.UserName = da.UserName;
            viApi.Password = da.Password;
            // HttpTimeout is set on viApi here; the unit is defined by the library.
            viApi.HttpTimeout = 3;

			// 無効デバイス入りすぎ解除
            if (viApi.IsOpened())
            {
                viApi.Close();
            }

            // A negative result fails the job before any chunk is requested.
            int lngRet = viApi.Open();
            if (lngRet < 0)
            {
                return false;
            }

            System.Windows.Forms.Application.DoEvents();

            //DownloadJob
            if (da.StartTimeListNum != 0)
            {
                // Chunk bookkeeping is set up the same way as on the other paths.
                ShowAllDownloadResult(0);
                m_da.downloadResultList = new int[da.StartTimeListNum];
                m_da.downloadCount = 0;

                // Status and errors come back through VISVR_OnFtpStatusCB and VISVR_OnError.
                VISVRStartDownload();
            }
            return true;
        }


        //------------------------------------------------------------------------------ 
        // ダウンロード開始
        //------------------------------------------------------------------------------ 
        private void StartDownload()
        {
            // Requests the job's current chunk through PS_API.FtpGet, converting chunk times to
            // recorder time first. A chunk that cannot be expressed as a valid window is skipped
            // through NextDownload.
            LogOutPut("[FIRE:CALL]StartDownload in FireAlarmWindow");

            // With no current job there is nothing to request.
            if (this.m_da == null)
            {
                return;
            }
            // The burn containers are recreated here because AfterDownloadSetting sets them to
            // null at the end of every batch.
            if (this._burnData == null)
            {
                _burnData = new BurnData();
            }
            if (this.burnNDViewerBinList == null)
            {
                burnNDViewerBinList = new List<DirectoryItem>();
            }
            if (this.burnFileList == null)
            {
                burnFileList = new List<FileItem>();
            }
            // Burn progress reporting restarts at 10 percent.
            this.targetParcent = 10;

            #region ASM970 ダウンロード形式変更

            //UNIXタイム変換
            //2012.08.21
            string startTime = m_da.StartDateTime;
            string endTime = m_da.EndDateTime;

            // Empty chunk strings end this call without a request and without NextDownload.
            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                DateTime startDate = DateTime.Parse(startTime);
                DateTime endDate = DateTime.Parse(endTime);
                TimeSpan timeSpan = endDate - startDate;

                // File base name is DLCamID_yyyyMMddHHmmss_MMSS from local chunk times. A 5-minute
                // chunk ends in _0500; Minutes is only the minute component, so a 65-minute span
                // also gives 05.
                m_da.downloadingFileName = m_da.DLCamID + "_" + startDate.ToString("yyyyMMddHHmmss") + "_" + timeSpan.Minutes.ToString("00") + timeSpan.Seconds.ToString("00");

                //呼出回数min-1回（dura分のデータ呼び出す時に、最初からdura-1分に呼び出すそうです。）
                //呼出ファイル名歴史的理由により５ちょっとミッスルで（dura不変）
                if (m_da.DeviceType != 3)
                {
                    //T0 as src
                    startTime = chgRecorderTime(startTime);

                    //バグ対応で、時間一致しないところがある。取得出来なかった時に対応
                    //2012.06.16
                    try
                    {
                        //2013/10/21  T0+duration as dst
                        endTime = (DateTime.Parse(startTime) + timeSpan).ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        //T0+duration as dst
                        System.Diagnostics.Trace.WriteLine(e.ToString());
                        // If the converted start cannot be parsed, the end is converted on its own
                        // instead of being derived from the start.
                        endTime = chgRecorderTime(endTime);
                    }
                }

                // For DeviceType 3 the local strings are sent unchanged. For other types the start
                // was converted to recorder time and the end is that start plus the original span.
                if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                {
                    DateTime parseStart = DateTime.Parse(startTime);
                    DateTime parseEnd = DateTime.Parse(endTime);
                    // A converted window longer than 30 minutes has one hour taken off its end:
                    // 10:00–11:05 becomes 10:00–10:05. This end string is formatted with the
                    // current culture.
                    if ((parseEnd - parseStart).TotalMinutes > 30)
                    {
                        parseEnd = parseEnd - TimeSpan.FromHours(1);
                        endTime = parseEnd.ToString("yyyy/MM/dd HH:mm:ss");
                    }

                    // If the cut puts the end before the start, e.g. 10:00–10:40 becoming
                    // 10:00–09:40, the chunk is skipped without a request.
                    if (parseStart > parseEnd)
                    {
                        NextDownload();
                        return;
                    }


                    //#Call FTP API.
                    System.Diagnostics.Trace.WriteLine(
                        "FireAkarmWindow Call FtpGet(" + m_da.CameraChnl + ", " + startTime + ", " + endTime + ", " + m_da.DataType + ", " + m_da.EventType + ", " + m_da.SavePath + m_da.downloadingFileName + ", " + m_da.SynchroStatus + ")");
                    // The result arrives in PS_API_OnFtpStatusCB or PS_API_OnError; the save path
                    // plus base name is handed over as the target.
                    PS_API.FtpGet(m_da.CameraChnl, startTime, endTime, m_da.DataType, m_da.EventType, m_da.SavePath + m_da.downloadingFileName, m_da.SynchroStatus);
                }
                else
                {
                    // A chunk whose converted times came out empty moves straight to NextDownload.
                    NextDownload();
                }
            }
            #endregion
        }

        //------------------------------------------------------------------------------ 
        // ダウンロード開始
        //------------------------------------------------------------------------------ 
        private void ASR500StartDownload()
        {
            // ASR500 version of StartDownload: it always converts chunk times and maps the channel
            // to an evApi index through the ASR500CamID table before calling Download.
            LogOutPut("[FIRE:CALL]ASR500StartDownload in FireAlarmWindow");

            // Same guards and container setup as StartDownload.
            if (this.m_da == null)
            {
                return;
            }
            if (this._burnData == null)
            {
                _burnData = new BurnData();
            }
            if (this.burnNDViewerBinList == null)
            {
                burnNDViewerBinList = new List<DirectoryItem>();
            }
            if (this.burnFileList == null)
            {
                burnFileList = new List<FileItem>();
            }
            // Burn progress threshold reset as in the other start methods.
            this.targetParcent = 10;

            #region ASM970 ダウンロード形式変更

            //UNIXタイム変換
            //2012.08.21
            string startTime = m_da.StartDateTime;
            string endTime = m_da.EndDateTime;

            // Empty chunk strings end the call without a request.
            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                DateTime startDate = DateTime.Parse(startTime);
                DateTime endDate = DateTime.Parse(endTime);
                TimeSpan timeSpan = endDate - startDate;

                // Same file naming as StartDownload, e.g. a 5-minute chunk ends in _0500.
                m_da.downloadingFileName = m_da.DLCamID + "_" + startDate.ToString("yyyyMMddHHmmss") + "_" + timeSpan.Minutes.ToString("00") + timeSpan.Seconds.ToString("00");

                //T0 as src
                startTime = chgRecorderTime(startTime);

                //バグ対応で、時間一致しないところがある。取得出来なかった時に対応
                //2012.06.16
                try
                {
                    //2013/10/21  T0+duration as dst
                    endTime = (DateTime.Parse(startTime) + timeSpan).ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    //T0+duration as dst
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    // Fallback when the converted start cannot be parsed: the end is converted
                    // separately.
                    endTime = chgRecorderTime(endTime);
                }

                // An empty converted time sends the chunk to NextDownload instead.
                if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                {
                    DateTime parseStart = DateTime.Parse(startTime);
                    DateTime parseEnd = DateTime.Parse(endTime);
                    // Same one-hour cut for windows over 30 minutes as in StartDownload.
                    if ((parseEnd - parseStart).TotalMinutes > 30)
                    {
                        parseEnd = parseEnd - TimeSpan.FromHours(1);
                        endTime = parseEnd.ToString("yyyy/MM/dd HH:mm:ss");
                    }

                    // A cut that reverses the window skips the chunk.
                    if (parseStart > parseEnd)
                    {
                        NextDownload();
                        return;
                    }


                    // This value is always replaced below, either by the index for the looked-up
                    // camera id or by uint.MaxValue.
                    uint camChnl = (uint)(m_da.CameraChnl - 1);//openAPIは0配列チャネル、ASC970チャネル１の場合UserEvApiはCamChnl=0である。

                    //UserEvAPIのインターフェース仕様変更　カメラIDの引渡方法
                    //ASC970からUserEvAPIのライブラリ--openAPIライブラリに対応する配列IDに変換した結果を返すことになって、UserEvAPIはIPAddress,CameraChnlを見て直に対応のCameraIDを探す。
                    string ASR500CameraID = XMLServerInfo.getASR500CameraID((short)m_da.CameraChnl,evApi.IPAddr,this.ASR500CamID); 
                    // An id found by channel and evApi address in ASR500CamID is converted to the
                    // library index; Convert.ToUInt32 throws on non-numeric text.
                    if (!string.IsNullOrEmpty(ASR500CameraID))
                    {
                        camChnl = (uint)evApi.CameraID2Index(System.Convert.ToUInt32(ASR500CameraID));
                        LogOutPut("### CameraID2Index ASC970 ch: " + m_da.CameraChnl.ToString() + "-> UserEvAPI Index: " + camChnl.ToString());
                    }
                    else
                    {
                        // No id in the table: uint.MaxValue is passed as the channel.
                        camChnl = uint.MaxValue;
                    }

                    int dataType = 0;
                    // Audio is sent only when the job asked for video with audio and
                    // DownloadVideoAudioCheck did not report partial audio.
                    if (m_da.DataType == 1) // Video + Audio
                    {
                        dataType = 1;

                        // 映像のみのダウンロードが可能な場合は映像のみダウンロード
                        if (m_da.DeviceType == DEVICE_TYPE_ASR500 && m_da.IsDownloadVideoAudio == 0)
                        {
                            // IsDownloadVideoAudio 0 means the check found audio missing for part
                            // of the window and the user accepted video only.
                            dataType = 0;
                        }
                    }
                    else
                    {
                        // Video-only jobs always send 0.
                        dataType = 0;
                    }

                    //#Call FTP API.
                    evApi.ErrorEnable = 1;
                    //EV_FTPGET_ALT = &H80000000
                    evApi.Download(camChnl, startTime, endTime, 0x80000000u + 0x104u, (m_da.SavePath + m_da.downloadingFileName), dataType);
                }
                else
                {
                    // Empty converted times skip to the next chunk.
                    NextDownload();
                }
            }
            #endregion
        }

        private void VISVRStartDownload()
        {
            // VI-SVR version of StartDownload: it converts chunk times and finds the server camera
            // id through the redundancy history and the VISVRCamID table before calling
            // viApi.Download.
            LogOutPut("[FIRE:CALL]VISVRStartDownload in FireAlarmWindow");

            // Guards and container setup match the other start methods.
            if (this.m_da == null)
            {
                return;
            }
            if (this._burnData == null)
            {
                _burnData = new BurnData();
            }
            if (this.burnNDViewerBinList == null)
            {
                burnNDViewerBinList = new List<DirectoryItem>();
            }
            if (this.burnFileList == null)
            {
                burnFileList = new List<FileItem>();
            }
            // Burn progress threshold reset.
            this.targetParcent = 10;

            #region ASM970 ダウンロード形式変更

            //UNIXタイム変換
            //2012.08.21
            string startTime = m_da.StartDateTime;
            string endTime = m_da.EndDateTime;

            // Empty chunk strings end the call.
            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                DateTime startDate = DateTime.Parse(startTime);
                DateTime endDate = DateTime.Parse(endTime);
                TimeSpan timeSpan = endDate - startDate;

                // Same DLCamID_start_MMSS file base name as the other paths.
                m_da.downloadingFileName = m_da.DLCamID + "_" + startDate.ToString("yyyyMMddHHmmss") + "_" + timeSpan.Minutes.ToString("00") + timeSpan.Seconds.ToString("00");

                //T0 as src
                startTime = chgRecorderTime(startTime);

                // The end is the converted start plus the original span; if the start cannot be
                // parsed, the end is converted separately.
                try
                {
                    //2013/10/21  T0+duration as dst
                    endTime = (DateTime.Parse(startTime) + timeSpan).ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    //T0+duration as dst
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    endTime = chgRecorderTime(endTime);
                }

                // Empty converted times send the chunk to NextDownload.
                if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                {
                    DateTime parseStart = DateTime.Parse(startTime);
                    DateTime parseEnd = DateTime.Parse(endTime);
                    // Same one-hour cut for windows over 30 minutes.
                    if ((parseEnd - parseStart).TotalMinutes > 30)
                    {
                        parseEnd = parseEnd - TimeSpan.FromHours(1);
                        endTime = parseEnd.ToString("yyyy/MM/dd HH:mm:ss");
                    }

                    // A reversed window skips the chunk without a request.
                    if (parseStart > parseEnd)
                    {
                        NextDownload();
                        return;
                    }

                    // The current UTC time, not the chunk time, selects the history row used in
                    // the camera id lookup.
                    DateTime sdttm = DateTime.UtcNow;

                    // Returns 0 when no camera id is known; a negative int would become a large
                    // uint in this cast.
                    uint camChnl = (uint)RecRdd_GetVISVRCamID(viApi.IPAddr, viApi.Port, m_da.CameraChnl, sdttm);

                    // For a uint this test is true only for 0, which is replaced by uint.MaxValue.
                    if (camChnl <= 0 )
                    {
                        camChnl = uint.MaxValue;
                    }
                    System.Diagnostics.Trace.WriteLine("### VISVRStartDownload: VISVRCamID=" + camChnl.ToString() + " IPAddr=" + viApi.IPAddr +" CH=" + m_da.CameraChnl + " DTTM=" + sdttm.ToString());

                    // Audio handling matches ASR500StartDownload, keyed on DEVICE_TYPE_VISVR.
                    int dataType = 0;
                    if (m_da.DataType == 1) // Video + Audio
                    {
                        dataType = 1;

                        // 映像のみのダウンロードが可能な場合は映像のみダウンロード
                        if (m_da.DeviceType == DEVICE_TYPE_VISVR && m_da.IsDownloadVideoAudio == 0)
                        {
                            // IsDownloadVideoAudio stays 1 on this path because
                            // DownloadVideoAudioCheck only probes ASR500 jobs.
                            dataType = 0;
                        }
                    }
                    else
                    {
                        dataType = 0;
                    }
                    //#Call FTP API.
                    viApi.ErrorEnable = 1;
                    //VIAPI_DEVTYPE_VISVR = VIAPI_BASE + &H4
                    viApi.Download(camChnl, startTime, endTime, 0x104u, (m_da.SavePath + m_da.downloadingFileName), dataType);
                }
                else
                {
                    // Empty converted times skip to the next chunk.
                    NextDownload();
                }
            }
            #endregion
        }

        /// <summary>
        /// レコーダーの時刻を求める
        /// </summary>
        /// <param name="strDateTime"></param>
        /// <returns></returns>
        private string chgRecorderTime(string strDateTime)
        {
            // Converts a local time string into the recorder's local time. It goes to UTC, adds
            // the recorder's zone offset in minutes (the first field of the first line of
            // recorderTime) and adds 60 minutes if the result falls inside one of the summer-time
            // windows on the following lines, when summerinfo reports state 1 or 2.
            LogOutPut("[FIRE:CALL]chgRecorderTime in FireAlarmWindow");

            //2013/6/9
            if (!string.IsNullOrEmpty(strDateTime))
            {
                // time is assigned on every path before it is formatted.
                DateTime time;
                // DateTime.Parse uses the current culture and throws on text it cannot read;
                // nothing here catches that.
                DateTime srcTime = DateTime.Parse(strDateTime);

                // Without recorder time-zone data the input is only reformatted, e.g. "2/3 10:00"
                // style input comes back as yyyy/MM/dd HH:mm:ss.
                if (!string.IsNullOrEmpty(recorderTime))
                {
                    // Set when the input lies in the hour just before the PC's summer time starts;
                    // one hour is then taken off the result.
                    bool isLone = false;
                    // The input is outside summer time but an hour earlier is inside it, i.e. the
                    // hour after summer time ends. The time is rebuilt by going back an hour, to
                    // UTC, forward an hour and back to local.
                    if (!srcTime.IsDaylightSavingTime() && srcTime.AddHours(-1).IsDaylightSavingTime())
                    {
                        //世界的なサマータイムの修正対応
                        //2012.06.16
                        try
                        {
                            srcTime = srcTime.AddHours(-1).ToUniversalTime().AddHours(1).ToLocalTime();
                        }
                        catch (Exception e)
                        {
                            // On failure the input time is kept.
                            System.Diagnostics.Trace.WriteLine(e.ToString());
                        }

                    }
                    else if (!srcTime.IsDaylightSavingTime() && srcTime.AddHours(1).IsDaylightSavingTime())
                    {
                        // The hour before summer time starts; the result is moved back one hour
                        // later on.
                        isLone = true;
                    }

                    System.Diagnostics.Trace.WriteLine("src_time[" + srcTime.ToString() + "], ToUniversalTime[" + srcTime.ToUniversalTime().ToString() + "]");
                    // DateTime.Parse gives Unspecified kind, which ToUniversalTime treats as local
                    // time.
                    srcTime = srcTime.ToUniversalTime();

                    int index = 0;
                    string[] szDatas = System.Text.RegularExpressions.Regex.Split(this.recorderTime, "\r\n");

                    // 通常時刻に合わせる処理を行う
                    string[] szTimeInfo = szDatas[index].Split(',');
                    // int.Parse throws FormatException for a non-numeric offset; e.g. "540" moves
                    // a UTC 01:00 to 10:00.
                    int iCameraZoneTime = int.Parse(szTimeInfo[0]);

                    // 次に現在のサマータイム状態の情報を取得する
                    string[] szInfo2 = this.summerinfo.Split(':');
                    // Only the integer before the first ':' of the recorder's S_TIME string is
                    // used as the summer-time state.
                    int iCameraSummerFlag = int.Parse(szInfo2[0]);

                    // サマータイム状態が Yet か On の場合はサマータイムの判定を行う
                    if (iCameraSummerFlag == 1 || iCameraSummerFlag == 2)
                    {
                        // Lines are scanned from index 1 to the last line; the first window
                        // containing the shifted time wins.
                        for (int i = (szDatas.Length - 1), j = 1; j <= i; ++j)
                        {
                            szTimeInfo = szDatas[j].Split(',');

                            // An empty line splits to a single empty field, and the first test
                            // stops before index 1 is read.
                            if (!string.IsNullOrEmpty(szTimeInfo[0]) && !string.IsNullOrEmpty(szTimeInfo[1]))
                            {
                                // The time is shifted to recorder local time before being compared
                                // with the window, which is given in the same zone.
                                time = srcTime + TimeSpan.FromMinutes(iCameraZoneTime);

                                //2012.06.16 サマータイムの終了日限の「1時間」の調整
                                if ((DateTime.Parse(szTimeInfo[0]) <= time && time < DateTime.Parse(szTimeInfo[1])))
                                {
                                    // Windows are half-open: start <= time < end. Inside one,
                                    // 10:00 becomes 11:00, or stays 10:00 if isLone took the hour
                                    // back.
                                    time = time + TimeSpan.FromMinutes(60);
                                    if (isLone)
                                    {
                                        time = time.AddHours(-1);
                                    }
                                    // Formatted with InvariantCulture so the '/' separators do not
                                    // depend on the PC's culture.
                                    return time.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                    //2013/8/1
                    time = srcTime + TimeSpan.FromMinutes(iCameraZoneTime);
                    // Outside every window, or when summer time is off, only the zone offset
                    // applies, minus an hour when isLone is set.
                    if (isLone)
                    {
                        time = time.AddHours(-1);
                    }
                    // メモリの解放
                    szDatas = null;
                    // The split arrays are released here.
                    szTimeInfo = null;
                    szInfo2 = null;
                }
                else
                {
                    // No recorder data: the local time is used as recorder time.
                    time = srcTime;
                }

                // Invariant culture keeps the yyyy/MM/dd HH:mm:ss text stable for the clients.
                return time.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            // An empty input gives an empty string, which the start methods treat as a chunk to
            // skip.
            return string.Empty;
        }
            
        //------------------------------------------------------------------------------ 
        // ダウンロード情報の取得
        //------------------------------------------------------------------------------ 
        private FDownload getDownloadInfo(FDownload da)
        {
            // Splits StartTime..EndTime into DivTime-minute pieces, passing each start/end pair to
            // the job's setStartDateTime and setEndDateTime, and sets the fixed FtpGet options.
            LogOutPut("[FIRE:CALL]getDownloadInfo in FireAlarmWindow");

            DateTime    start   = da.StartTime;
            DateTime    end     = da.EndTime;
            DateTime    chunkStart = start;

            // For 10:00 to 10:25 with DivTime 10 the loop passes 10:00–10:10 and 10:10–10:20, and
            // the lines after it pass 10:20–10:25. A remainder of exactly DivTime minutes is not
            // greater and becomes the final piece.
            while ((end - chunkStart).TotalSeconds > this.DivTime * 60)
            {
                da.setStartDateTime(chunkStart.ToString("yyyy/MM/dd HH:mm:ss"));
                chunkStart += TimeSpan.FromMinutes(this.DivTime);
                da.setEndDateTime(chunkStart.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            // The last piece always ends at the job's own EndTime.
            da.setStartDateTime(chunkStart.ToString("yyyy/MM/dd HH:mm:ss"));
            da.setEndDateTime(end.ToString("yyyy/MM/dd HH:mm:ss"));

            // EventType and SynchroStatus are the values passed to PS_API.FtpGet for every chunk.
            da.EventType        = int.MaxValue;
            da.SynchroStatus    = 1;

            return da;
        }

        //------------------------------------------------------------------------------ 
        // ダウンロード前設定
        //------------------------------------------------------------------------------ 
        private void BeforeDownloadSetting()
        {
            // Puts the UI into the downloading state for the current LogKind and notifies the
            // host.
            LogOutPut("[FIRE:CALL]BeforeDownloadSetting in FireAlarmWindow");

            // A new job starts without any cancel left from before.
            this.isDownLoading = true;
            this.isCancelClick = false;

            // LogKind 0 enables only the general cancel button; any other value enables only the
            // fire cancel button.
            if (LogKind == 0)
            {
                this.FRPanelBase.SetGeneralDLCancelBtnEnabled(true);
                this.FRPanelBase.SetGeneralDLBtnEnabled(false);
                this.FRPanelBase.SetFireDLBtnEnabled(false);
                this.FRPanelBase.SetFireDLCancelBtnEnabled(false);
            }
            else
            {
                this.FRPanelBase.SetFireDLCancelBtnEnabled(true);

                this.FRPanelBase.SetGeneralDLBtnEnabled(false);
                this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
                this.FRPanelBase.SetFireDLBtnEnabled(false);
            }

            // Burning is blocked while downloading; AfterDownloadSetting enables it again.
            this.FRPanelBase.SetBurnToCDEnabled(false);

            if (onChangeDownloadStatus != null)
            {
                // The host receives the boxed true as the sender.
                onChangeDownloadStatus(this.isDownLoading, null);
            }
        }

        //------------------------------------------------------------------------------ 
        // ダウンロード後設定
        //------------------------------------------------------------------------------ 
        private void AfterDownloadSetting()
        {
            // Ends a batch: closes the client of the last job, empties the queue, resets flags and
            // buttons and drops the burn lists. Because the queue is cleared, calling it from an
            // error handler ends the whole batch, not only the current job.
            LogOutPut("[FIRE:CALL]AfterDownloadSetting in FireAlarmWindow");

            // The client is chosen from m_da, so it must still refer to the last started job.
            if (m_da.DeviceType == DEVICE_TYPE_ASR500)
            {
                // Error callbacks are turned off before closing so the close does not come back
                // through ASR500_OnError.
                evApi.ErrorEnable = 0;
                //無効デバイス入りすぎ解除
                if (evApi.IsOpened())
                {
                    evApi.Close();
                }
            }
            else if (m_da.DeviceType == DEVICE_TYPE_VISVR)
            {
                // Same order for viApi: callbacks off, then close if open.
                viApi.ErrorEnable = 0;
                //無効デバイス入りすぎ解除
                if (viApi.IsOpened())
                {
                    viApi.Close();
                }
            }
            else
            { 
                // FTP jobs and every other device type close PS_API.
                PS_API.Close();
            }
            
            // Any jobs still waiting are discarded here.
            this.FDownloadList.Clear();
            errorCode = 0;

            this.isCancelClick = false;
            this.isDownLoading = false;
            // Both download buttons and the burn button are enabled and both cancel buttons
            // disabled, whatever LogKind was.
            this.FRPanelBase.SetGeneralDLBtnEnabled(true);
            this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
            this.FRPanelBase.SetFireDLBtnEnabled(true);
            this.FRPanelBase.SetFireDLCancelBtnEnabled(false);
            this.FRPanelBase.SetBurnToCDEnabled(true);

            if (onChangeDownloadStatus != null)
            {
                // The host receives the boxed false.
                onChangeDownloadStatus(this.isDownLoading, null);
            }

            // The start methods recreate these three before the next chunk.
            this._burnData = null;
            this.burnFileList = null;
            this.burnNDViewerBinList = null;
        }

        /// <summary>
        /// ダウンロードボタンを有効にするかどうか
        /// ダウンロードボタンの表示=順次、録画停止／順次バックアップ／順次検知終了
        /// </summary>
        /// <param name="bEnabled"></param>
        public void setDownloadEnable(Boolean bEnabled)
        {
            // Switches the three action buttons together; the cancel buttons are left as they are.
            DBGTRACE("setDownloadEnable() called");

            FRPanelBase.SetGeneralDLBtnEnabled(bEnabled);
            FRPanelBase.SetFireDLBtnEnabled(bEnabled);
            FRPanelBase.SetBurnToCDEnabled(bEnabled);
        }

        // 2013.06.30 冗長化NDRダウンロード対応
        public void SetRecorderHistory(DataTable dt)
        {
            // Stores a copy of the redundancy history, so later changes to the caller's table are
            // not seen.
            LogOutPut("[FIRE:CALL]SetRecorderHistory in FireAlarmWindow");

            if (backupHistory != null)
                backupHistory = null;
            // The copy replaces any earlier history.
            backupHistory = dt.Copy();
        }

        /// <summary>
        /// DataTable.Selectの文字列リテラル用にエスケープする
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes for DataTable.Select string literals, e.g. a'b becomes a''b;
            // null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        private void GetRedundantNDRInfo(CamListItem item, DateTime startdttm, DateTime enddttm, ref ArrayList outList)
        {
            // Finds history rows of the same unit and main address whose periods overlap the
            // requested window. Each row becomes a copy of the camera with that period, using the
            // backup connection when RecType is 1. The first and last periods are then cut to the
            // requested window.
            LogOutPut("[FIRE:CALL]GetRedundantNDRInfo in FireAlarmWindow");

            // No history: outList stays empty and the caller uses the camera's own connection.
            if (this.backupHistory == null)
            {
                return;
            }

            // RecIDLIDが変わってくることが考えられるため、インスタンス生成させておく
            DataTable dt = this.backupHistory.Copy();

            // A null list or camera leaves the caller's list as it was.
            if (outList == null || item == null)
            {
                return;
            }

            // VI-SVR冗長化ダウンロード対応
            if (item.DeviceType == 5)
            {
                // DeviceType 5 (VI-SVR) is not split here; that path redirects its connection in
                // RecRdd_SetCurrentVISVRforDownload instead.
                return;
            }

            DateTime sTime = DateTime.Now;
            DateTime eTime = DateTime.Now;
            try
            {
                sTime = startdttm;
                eTime = enddttm;
                // Local times are turned into UTC to match the stored stamps. A time that does not
                // exist locally makes ConvertTimeToUtc throw, and the catch returns without
                // entries.
                sTime = TimeZoneInfo.ConvertTimeToUtc(sTime);
                eTime = TimeZoneInfo.ConvertTimeToUtc(eTime);
            }
            catch (Exception e)
            {
                return;
            }

            // Fixed-width stamps compare in time order as numbers.
            string strSTime = sTime.ToString("yyyyMMddHHmmss");
            string strETime = eTime.ToString("yyyyMMddHHmmss");
            // Overlap test: a row 09:55–10:02 matches a request 10:00–10:05 because its StartTime
            // <= request end and its EndTime >= request start.
            string strFilteringKey = string.Format("{0} = {1}", UNIT_ID_STR, item.UnitID.ToString()) + " AND " +
                                        string.Format("(MainIPA = '{0}')", EscapeFilterValue(item.IPA)) + " AND " +
                                        string.Format("{0} <= {1} AND {2} >= {3}", START_TIME_STR, strETime, END_TIME_STR, strSTime);
            // Rows come back sorted by StartTime, so the first and last entries are the earliest
            // and latest periods.
            DataRow[] rowList = dt.Select(strFilteringKey, START_TIME_STR);

            if (rowList != null && rowList.Length > 0)
            {
                foreach (DataRow row in rowList)
                {
                    try
                    {
                        // The long casts throw if the columns hold another type; the catch skips
                        // that row.
                        long startTimeL = (long)row[START_TIME_STR];
                        long endTimeL = (long)row[END_TIME_STR];
                        CamListItem backup = new CamListItem();

                        DateTime dtSTime = DateTime.ParseExact(startTimeL.ToString(), "yyyyMMddHHmmss", null);
                        // The stored UTC stamp becomes local time again, matching the times used
                        // elsewhere in the queue.
                        backup.startTime = TimeZoneInfo.ConvertTimeFromUtc(dtSTime, TimeZoneInfo.Local);
                            
                        DateTime dtETime = DateTime.ParseExact(endTimeL.ToString(), "yyyyMMddHHmmss", null);
                        backup.endTime = TimeZoneInfo.ConvertTimeFromUtc(dtETime, TimeZoneInfo.Local);

                       
                        // The camera identity and channel stay the same; only the period and, for
                        // RecType 1, the connection change.
                        backup.Chnl = item.Chnl;
                        backup.DeviceType = item.DeviceType;
                        backup.UnitID = item.UnitID;
                        backup.CameraNo = item.CameraNo;
                        backup.Tag = item.Tag;
                        backup.Content = item.Content;

                        // recovery機はNDR IPA等のアドレスを変更
                        if ((short)row[REC_TYPE_STR] == 1)
                        {
                            // The port column is read as short and turned into text, as the other
                            // items store ports.
                            backup.IPA = (string)row[BACKUP_IPA_STR];
                            backup.Port = ((short)row[BACKUP_PORT_STR]).ToString();
                            backup.Username = (string)row[BACKUP_USER_STR];
                            backup.Password = (string)row[BACKUP_PASSWD_STR];
                        }
                        else
                        {
                            // Other RecType values keep the camera's own connection for this
                            // period.
                            backup.IPA = item.IPA;
                            backup.Port = item.Port;
                            backup.Username = item.Username;
                            backup.Password = item.Password;
                        }
                        if (outList != null)
                        {
                            outList.Add(backup);
                        }
                    }
                    catch (Exception e)
                    {
                       
                    }
                }
            }

            // 開始時間がstartDttmより前の時はstartDttmに設定しなおす
            // 終了時間がendDttmより後の時はendDttmに設定しなおす
            if (outList != null && outList.Count <= 0)
            {
                // Nothing matched: the empty list makes the caller fall back to the master entry.
                return;
            }

            // E.g. periods 09:55–10:02 and 10:02–10:30 with a request 10:00–10:05 become
            // 10:00–10:02 and 10:02–10:05.
            CamListItem csBGNTime = (CamListItem)outList[0];
            if (csBGNTime.startTime < startdttm)
            {
                csBGNTime.startTime = startdttm;
            }
            outList[0] = csBGNTime;

            // Only the last period's end is cut; periods in between keep their stored times.
            CamListItem csEndTime = (CamListItem)outList[outList.Count - 1];
            if (enddttm < csEndTime.endTime)
            {
                csEndTime.endTime = enddttm;
            }
            outList[outList.Count - 1] = csEndTime;
        }

        public void SetASR500CamID(DataTable dt)
        {
            // Replaces the camera-id table used by the ASR500 lookups with a copy of the caller's
            // table.
            if (ASR500CamID != null)
                ASR500CamID = null;
            ASR500CamID = dt.Copy();
        }

        // 2013.06.19 VI-SVR画面から情報取得して表示する
        public void SetVISVRCamID(DataTable dt)
        {
            // Replaces the table used by RecRdd_GetVISVRCamID with a copy.
            if (VISVRCamID != null)
                VISVRCamID = null;
            VISVRCamID = dt.Copy();
        }

        //------------------------------------------------------------------------------ 
        // フォルダ情報の取得
        //------------------------------------------------------------------------------ 
        private String getFolderInfo()
        {
            // Shows a folder dialog and returns the chosen path with a trailing backslash, or null
            // after cancel, force logout, a denied or missing folder, a path of 225 characters or
            // more, too little drive space, or any exception.
            LogOutPut("[FIRE:CALL]getFolderInfo in FireAlarmWindow");

            String download_path        = null;
            String selPath              = "";
            // New folders cannot be created from this dialog.
            FolderBrowserDialog cdg     = new FolderBrowserDialog();
            cdg.Description             = ASM970.control.GUI.RPanel.Properties.Resources.msg5199;//"メインロガーに保存するフォルダを選択してください。";
            cdg.ShowNewFolderButton     = false;

            // Lets the host see through IsDialogVisible that a modal dialog is open.
            fdfIsVisible = true;

            // Save previous selected path on SelectedPath property.
            if (preSelectedPath != null)
            {
                if (preSelectedPath.Length != 0)
                {
                    // An empty remembered path leaves the dialog's default selection.
                    cdg.SelectedPath = preSelectedPath;
                }
            }

            // Modal; this method waits here until the user closes the dialog.
            DialogResult diaRet         = cdg.ShowDialog();

            fdfIsVisible = false;

            // A logout forced while the dialog was open discards the result.
            if (!ForceLogoutState)
            {
                if (diaRet == DialogResult.OK)
                {

                    try
                    {
                        // A drive root such as D:\ already ends with a backslash and is kept as
                        // chosen.
                        if (cdg.SelectedPath.EndsWith("\\"))
                        {
                            selPath   = cdg.SelectedPath;
                            download_path = selPath;
                        }
                        else
                        {
                            selPath = cdg.SelectedPath;
                            download_path = selPath + "\\";
                        }

                        //保存先権限チェック
                        string path = Path.GetPathRoot(download_path);
                        // The trailing backslash is removed before building DirectoryInfo.
                        string dirpath = download_path.Remove(download_path.Length - 1);
                        DirectoryInfo dir = new DirectoryInfo(dirpath);
                        // A folder that no longer exists gets the same no-permission message.
                        if (dir.Exists)
                        {
                            DirectorySecurity ds = dir.GetAccessControl();

                            // Only access rules whose identity equals the folder owner are
                            // examined.
                            NTAccount objUser = (NTAccount)ds.GetOwner(typeof(NTAccount));

                            //これまでにフォルダに与えられているアクセス権限は？
                            AuthorizationRuleCollection arc = ds.GetAccessRules(true, true, typeof(NTAccount));  //取得に何分もかかる

                            // Explicit and inherited rules are both read; the first rule for the
                            // owner decides.
                            foreach (FileSystemAccessRule ace in arc)
                            {
                                if (objUser.Equals(ace.IdentityReference))
                                {
                                    // A deny rule that includes WriteData refuses the folder with
                                    // a message.
                                    if (ace.AccessControlType == AccessControlType.Deny
                                         && (ace.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                                    {
                                        ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5047, null,
                                                ASM970.control.GUI.RPanel.Properties.Resources.msg5046); // msg5046 = 保存先フォルダに対して書き込み権限がありません。
                                        download_path = null;
                                        cdg.Dispose();
                                        cdg = null;
                                        return download_path;//保存先権限チェック・無し
                                    }
                                    // Any other first owner rule accepts the folder and ends the
                                    // scan.
                                    break;
                                }
                            }

                        }
                        else
                        {
                            ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5047, null,
                                                ASM970.control.GUI.RPanel.Properties.Resources.msg5046);//msg5046 = 保存先フォルダに対して書き込み権限がありません。
                            download_path = null;
                            cdg.Dispose();
                            cdg = null;
                            return download_path;//保存先権限チェック・ドライブ不明
                        }

                        // Paths of 225 characters or more are refused with a message.
                        if (download_path.Length >= 225)
                        {
                            ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5081, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5080);//msg5080 = 保存先フォルダが上限文字数（リモートビューアー関係の文字数制限）を超えています。
                            download_path = null;
                            cdg.Dispose();
                            cdg = null;
                            return download_path;
                        }

                        //空き容量のチェック関数を利用
                        switch (DownloadDefine.CheckDriveSpace(download_path.Substring(0, 1)))
                        {
                            // Result 1 only shows an information message and the download goes on.
                            case 1:
                                if (onFtpMassegeNotify != null)
                                {
                                    //確認用に表示
                                    string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4095;
                                    onFtpMassegeNotify(msg, null);
                                }
                                break;
                            // Result 2 shows a dialog and refuses the folder; any other result
                            // accepts it.
                            case 2:
                                //十分な空き容量はありません。ダウンロードを中止します
                                ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5055, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5054);
                                download_path = null;
                                cdg.Dispose();
                                cdg = null;
                                return download_path;
                        }

                    }
                    catch
                    {
                        // Exceptions such as an ACL read failure give null without a message.
                        download_path = null;
                    }
                }
                else if (diaRet == DialogResult.Cancel)
                {
                    // Cancel gives null; other dialog results also leave download_path null.
                    download_path = null;
                }

            }
            else
            {
                download_path = null;
            }
            // The dialog is disposed on every path that reaches the end.
            cdg.Dispose();
            cdg = null;
            return download_path;
        }


        /// <summary>
        /// ユーザーハンドル　ダウンロードキャンセル
        /// </summary>
        public void opeDownloadCancel()
        {
            // Disables every download button, asks the active client to cancel and sets
            // isCancelClick. The client's next callback then runs DownloadCancel, which restores
            // the buttons.
            LogOutPut("[FIRE:CALL]opeDownloadCancel in FireAlarmWindow");

            // ダウンロードキャンセルを押すと、ボタン状態をアップデートする
            this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
            this.FRPanelBase.SetGeneralDLBtnEnabled(false);
            this.FRPanelBase.SetFireDLBtnEnabled(false);//This Widget Hid,So Don't Change
            this.FRPanelBase.SetFireDLCancelBtnEnabled(false);//This Widget Hid,So Don't Change

            // The client is chosen from m_da's device type.
            if (m_da.DeviceType == DEVICE_TYPE_ASR500)
            {
                evApi.CancelDownload();
            }
            else if (m_da.DeviceType == DEVICE_TYPE_VISVR)
            {
                isCancelClick = true;
                // For VI-SVR the flag is set before CancelDownload, so a callback raised during
                // that call already sees it.
                viApi.CancelDownload();
            }
            else
            {
                // FTP and every other device type cancel through PS_API.
                PS_API.FtpCancel();
            }


            // Set for all paths so the next callback takes the cancel branch.
            this.isCancelClick = true;
            if (onChangeDownloadStatus != null)
            {
                // isDownLoading is only cleared when someone subscribes to onChangeDownloadStatus.
                this.isDownLoading = false;
                onChangeDownloadStatus(this.isDownLoading, null);
            }
        }

        public void ForceLogoutDownloadCancel()
        {
            // Cancel for a forced logout: unlike opeDownloadCancel it enables the download buttons
            // at once and accepts a null m_da, cancelling through PS_API in that case.
            LogOutPut("[FIRE:CALL]ForceLogoutDownloadCancel in FireAlarmWindow");

            // ダウンロードキャンセルを押すと、ボタン状態をアップデートする
            this.FRPanelBase.SetGeneralDLBtnEnabled(true);
            this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
            this.FRPanelBase.SetFireDLBtnEnabled(true);//This Widget Hid,So Don't Change
            this.FRPanelBase.SetFireDLCancelBtnEnabled(false);//This Widget Hid,So Don't Change
                                 
            // With m_da null both type checks are false and the PS_API branch runs.
            if ((m_da != null) && (m_da.DeviceType == DEVICE_TYPE_ASR500))
            {
                evApi.CancelDownload();
            }
            else if ((m_da != null) && (m_da.DeviceType == DEVICE_TYPE_VISVR))
            {
                isCancelClick = true;
                viApi.CancelDownload();
            }
            else
            {
                PS_API.FtpCancel();
            }

            // The next status or error callback then runs DownloadCancel.
            this.isCancelClick = true;
            if (onChangeDownloadStatus != null)
            {
                // isDownLoading is only cleared when a listener is present.
                this.isDownLoading = false;
                onChangeDownloadStatus(this.isDownLoading, null);
            }
        }

        //------------------------------------------------------------------------------ 
        // ダウンロードキャンセル時
        //------------------------------------------------------------------------------ 
        private void DownloadCancel()
        {
            // Reports the cancel, deletes the current chunk's files (all of them, since
            // isCancelClick is set) and ends the batch.
            LogOutPut("[FIRE:CALL]DownloadCancel in FireAlarmWindow");

            ShowAllDownloadResult(1);
            CheckDownloadFile();
            AfterDownloadSetting();
        }

        //------------------------------------------------------------------------------ 
        // ダウンロードリトライ
        //------------------------------------------------------------------------------ 
        private void DownloadRetry()
        {
            // Marks the current chunk as retried (result 2) on the first call, then counts
            // attempts. On the first three calls it waits one second and leaves retryCount
            // nonzero, so NextDownload repeats the chunk; the fourth call resets it to 0 and the
            // chunk is given up.
            LogOutPut("[FIRE:CALL]DownloadRetry in FireAlarmWindow");

            if (retryCount == 0)
            {
                if (m_da == null)
                {
                    return;
                }
                // Only written on the first attempt; later retries keep result 2.
                this.m_da.downloadResultList[this.m_da.downloadCount] = 2;
            }
            this.retryCount++;
            // Calls 1 to 3 leave retryCount at 1 to 3; call 4 makes it 4 and then 0.
            if (retryCount > 3)								// ダウンロード失敗時はリトライする
            {
                this.retryCount = 0;
            }
            else
            {
                // Blocks the calling thread for one second before the chunk is requested again.
                Thread.Sleep(1000);
            }
        }

        //------------------------------------------------------------------------------ 
        // ダウンロードボタン時
        //------------------------------------------------------------------------------ 
        private void ShowAllDownloadResult(int state)
        {
            // state 0 sends the start message, 1 the cancel message, 2 an end message chosen by
            // CheckDownloadResult; other values send nothing.
            LogOutPut("[FIRE:CALL]ShowAllDownloadResult in FireAlarmWindow");

            if (m_da == null)
            {
                return;
            }

            switch (state)
            {
                case 0:                 //ダウンロード開始
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4060 + " " + m_da.DLCamID + ASM970.control.GUI.RPanel.Properties.Resources.msg4061;

                        onFtpMassegeNotify(msg, null);
                    }
                    break;
                case 1:                 //キャンセル
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4071 + " " + m_da.DLCamID + ASM970.control.GUI.RPanel.Properties.Resources.msg4072;

                        onFtpMassegeNotify(msg, null);
                    }
                    break;
                case 2:                 //ダウンロード終了
                    // 0 all chunks good, 1 some failed, 2 all failed; 3 sends nothing.
                    switch (CheckDownloadResult())
                    {
                        case 0:
                            if (onFtpMassegeNotify != null)
                            {
                                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4067 + " " + m_da.DLCamID + ASM970.control.GUI.RPanel.Properties.Resources.msg4068;
                                onFtpMassegeNotify(msg, null);
                            }
                            break;
                        case 1:
                            if (onFtpMassegeNotify != null)
                            {
                                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4131 + " " + m_da.DLCamID + ASM970.control.GUI.RPanel.Properties.Resources.msg4132;
                                onFtpMassegeNotify(msg, null);
                            }
                            break;
                        case 2:
                            if (onFtpMassegeNotify != null)
                            {
                                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4075 + " " + m_da.DLCamID + ASM970.control.GUI.RPanel.Properties.Resources.msg4076;
                                onFtpMassegeNotify(msg, null);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        //------------------------------------------------------------------------------ 
        // ダウンロード結果判定
        //------------------------------------------------------------------------------ 
        private int CheckDownloadResult()							//戻値：0=ALL_OK , 1=SOME_NG , 2=ALL_NG
        {
            // Counts nonzero results among the chunks done so far. E.g. results [0,1,0] with
            // downloadCount 3 give count 1, fewer than 3, so 1. With downloadCount 0 the count is
            // 0 and the result is 0.
            LogOutPut("[FIRE:CALL]CheckDownloadResult in FireAlarmWindow");

            int count   = 0;
            // A counter beyond the array length gives 3.
            if (m_da.downloadCount <= m_da.downloadResultList.Length)
            {

                // Only chunks already finished are counted, not the whole array.
                for (int i = 0; i < m_da.downloadCount; ++i)
                {
                    if (m_da.downloadResultList[i] != 0)
                    {
                        ++count;
                    }
                }

                // No NG?
                if (count == 0)
                {
                    // No failures among finished chunks.
                    return 0;
                }

                // Some NG?
                if (count < m_da.downloadCount)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else
            {
                return 3;
            }
        }


        //------------------------------------------------------------------------------ 
        // ダウンロードサイズチェック
        //------------------------------------------------------------------------------ 
        private void CheckDownloadFile()
        {
            // Decides the current chunk's result from the files named after it. Files of 2048
            // bytes or less, or every file while cancelling, are deleted. If every file found was
            // deleted the chunk is a failure, which includes finding no files at all (0 >= 0).
            LogOutPut("[FIRE:CALL]CheckDownloadFile in FireAlarmWindow");

            if (this.m_da == null)
            {
                return;
            }

            // Matches every extension of the chunk's base name in the save folder.
            string[] fileList = Directory.GetFiles(this.m_da.SavePath, this.m_da.downloadingFileName + ".*");

            int count = 0;
            // ビューワーではなく動画自体を削除する
            if (m_da.DeviceType == DEVICE_TYPE_VISVR)
            {
                // Waits 100 ms, then the size of the .avi alone decides whether all files of the
                // chunk are deleted.
                System.Threading.Thread.Sleep(100);
                string[] aviFiles = Directory.GetFiles(this.m_da.SavePath, this.m_da.downloadingFileName + ".avi");
                long length = 0;
                if (aviFiles.Length > 0)
                {
                    FileInfo fileInfo = new FileInfo(aviFiles[0]);
                    length = fileInfo.Length;
                }

                // An .avi of 2048 bytes or less, or no .avi at all (length 0), deletes every file
                // of the chunk.
                if (length <= 2048 || this.isCancelClick)
                {
                    foreach (string fName in fileList)
                    {
                        File.Delete(fName);
                        ++count;
                    }
                }
            }
            else
            {
                // Other device types judge each file by its own size.
                foreach (string fName in fileList)
                {
                    FileInfo file = new FileInfo(fName);
                    long length = file.Length;

                    if (length <= 2048 || this.isCancelClick)
                    {
                        File.Delete(fName);
                        ++count;
                    }
                }
            }

            // While cancelling no result is written, so ShowSomeDownloadResult is not fed a cancel
            // as a failure.
            if (!this.isCancelClick)
            {
                if (count >= fileList.Length)
                {
                    m_da.downloadResultList[this.m_da.downloadCount] = 1;   // ダウンロード失敗
                }
                else
                {
                    m_da.downloadResultList[this.m_da.downloadCount] = 0;   // ダウンロード成功
                }
            }
            fileList = null;
        }


        /// <summary>
        /// 次のダウンロード  
        /// </summary>
        private void NextDownload()
        {
            // Reports the finished chunk and, unless a retry is pending, drops it and advances. It
            // then either requests the next chunk on the same client or, when none is left, scores
            // the job, removes it from the queue and starts the next job or ends the batch.
            LogOutPut("[FIRE:CALL]NextDownload in FireAlarmWindow");

            if (this.m_da == null)
            {
                return;
            }

            //Show Download Result
            ShowSomeDownloadResult();


            // While retryCount is nonzero the chunk is neither dropped nor counted, so the start
            // method requests the same times again.
            if (retryCount == 0)
            {
                // Delete ファイルとる情報を解放する
                m_da.DeleteOne();

                // downloadCount moves past the finished chunk, indexing the next result slot.
                ++m_da.downloadCount;
            }

            // No chunks left: the job is scored. Anything but all-failed counts as a success.
            if (m_da.StartTimeListNum <= 0)
            {
                if (CheckDownloadResult() != 2)
                {
                    this.DLSuccessNum++;
                    // Viewer copies are made only for jobs counted as successful.
                    CopyViewer();//コピーVieweｒ
                }
                else
                {
                    this.DLNGNum++;
                }

                // Sends the job's end message from the result array.
                ShowAllDownloadResult(2);

                // Dateジャッジ全部終わるのでも、外れるjob list
                this.FDownloadList.RemoveAt(0);
                // The finished job leaves the queue before the next one is picked.
                errorCode = 0;

                // Last job: summary, then burn or cleanup.
                if (this.FDownloadList.Count == 0)
                {
                    if (onFtpMassegeNotify != null)
                    {
                        // The summary reads "(success: n   failed: m)".
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4140 + "(" +
                            ASM970.control.GUI.RPanel.Properties.Resources.msg4141 + ": " + this.DLSuccessNum.ToString() + "   " +
                            ASM970.control.GUI.RPanel.Properties.Resources.msg4142 + ": " + this.DLNGNum.ToString() + ")";

                        onFtpMassegeNotify(msg, null);

                        // A null burn list, left by an earlier cleanup, means nothing was
                        // collected.
                        if (this.burnFileList != null)
                        {
                            if (this.burnFileList.Count > 0)
                            {
                                ExecuteBurnCDDVD();
                            }
                            else
                            {
                                this.AfterDownloadSetting();
                            }
                        }
                        else
                        {
                            this.AfterDownloadSetting();
                        }
                    }
                }
                else
                {
                    // E.g. two jobs of five done gives "2/5".
                    int iCnt = this.DLNGNum + this.DLSuccessNum;

                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4143 + " : " + iCnt.ToString() + "/" + this.AllDLNum.ToString() + " " +
                            ASM970.control.GUI.RPanel.Properties.Resources.msg4144 + ".";

                        onFtpMassegeNotify(msg, null);
                    }
                    // NextDownload if previous is failed.
                    if (!SetDownloadInfo(FDownloadList[0]))
                    {
                        // A next job that fails to start is counted by DLErrorTimer_Tick one
                        // second later.
                        this.DLErrorTimer.Start();
                    }
                }
            }
            else
            {
                // Chunks remain: the same client requests the next one.
                if (m_da.DeviceType == DEVICE_TYPE_ASR500)
                {
                    ASR500StartDownload();
                }
                else if (m_da.DeviceType == DEVICE_TYPE_VISVR)
                {
                    VISVRStartDownload();
                }
                else
                {
                    this.StartDownload();
                }
            }
        }

        /// <summary>
        /// Viwerコピー
        /// </summary>
        private void CopyViewer()
        {
            // When fViewer is set, copies Viewer.exe and the P or CH installer into the job's save
            // folder, overwriting earlier copies; any failure is only logged.
            LogOutPut("[FIRE:CALL]CopyViewer in FireAlarmWindow");

             if (this.m_da == null)
            {
                return;
            }
            // Viewer copying is an option of the request and is off when fViewer is false.
            if (fViewer)
            {

                String srcFile_p = null;
                String srcFile_other = null;

                String descFile_p = null;
                String descFile_other = null;

                srcFile_p = Path.GetFullPath(ViewerPath + ViewerForHD300);
                descFile_p = m_da.SavePath + ViewerForHD300;

                // The CH installer is used only when the P folder is absent and the CH folder
                // exists.
                if (!Directory.Exists(ViewerPath_P) && Directory.Exists(ViewerPath_CH))
                {
                    srcFile_other = Path.GetFullPath(ViewerPath_CH + ViewerForOther_CH);
                    descFile_other = m_da.SavePath + ViewerForOther_CH;
                }
                else
                {
                    srcFile_other = Path.GetFullPath(ViewerPath_P + ViewerForOther_P);
                    descFile_other = m_da.SavePath + ViewerForOther_P;
                }

                try
                {
                    // The four paths are always set above, so both copies are attempted; the first
                    // failure skips the second copy.
                    if (srcFile_p != null && descFile_p != null && srcFile_other != null && descFile_other != null)
                    {
                        File.Copy(srcFile_p, descFile_p, true);
                        File.Copy(srcFile_other, descFile_other, true);
                    }
                }
                catch (Exception e)
                {
                    LogOutPut("[FIRE:Exception]CopyViewer in FireAlarmWindow: Error=" + e.Message);
                }

            }
        }

        /// <summary>
        /// ダウンロード処理の中のダウンロード結果を表示する
        /// </summary>
        private void ShowSomeDownloadResult()
        {
            // Sends the message for the chunk at downloadCount. For a good chunk it also collects
            // its media files for the disc. Result codes are 0 good, 1 failed (CheckDownloadFile),
            // 2 retried (DownloadRetry), 3 record time over, 4 network or error status.
            LogOutPut("[FIRE:CALL]ShowSomeDownloadResult in FireAlarmWindow");

            if (m_da == null)
            {
                return;
            }

            // The array is indexed by downloadCount, so this must run before NextDownload moves
            // it.
            switch (m_da.downloadResultList[m_da.downloadCount])
            {
               case 0:                  //Download OK
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4111 + m_da.downloadingFileName + ASM970.control.GUI.RPanel.Properties.Resources.msg4112;
                        onFtpMassegeNotify(msg, null);
                    }

                   // Five possible outputs of one chunk share the base name; each one present is
                   // added to burnFileList.
                   string downloadFile = m_da.SavePath + m_da.downloadingFileName;
                   string n3rFilePath = downloadFile + ".n3r";
                   string n3APath = downloadFile + ".n3a";
                   string n3rFilePath_H = downloadFile + ".h3r";
                   string n3APath_H = downloadFile + ".h3a";
                   string aviFilePath = downloadFile + ".avi";

                   bool n3rResult = FileExists(n3rFilePath);
                   bool n3APathResult = FileExists(n3APath);
                   bool n3rResult_H = FileExists(n3rFilePath_H);
                   bool n3APathResult_H = FileExists(n3APath_H);
                   bool aviResult = FileExists(aviFilePath);

                   // Each .n3r added raises n3rFileCount, which later brings the NX viewer onto
                   // the disc.
                   if (n3rResult == true)
                   {
                       try
                       {
                           // A FileItem that cannot be created is skipped silently and the file is
                           // not burned.
                           FileItem item = new FileItem(n3rFilePath);
                           this.burnFileList.Add(item);
                           n3rFileCount++;   //N3r Viewerダウンロード判定
                           item = null;
                       }
                       catch (Exception e) 
                       { 

                       }
                   }
                   if (n3APathResult == true)
                   {
                       try
                       {
                           FileItem item = new FileItem(n3APath);
                           this.burnFileList.Add(item);
                           item = null;
                       }
                       catch (Exception e)
                       {
                           
                       }
                   }
                   // Each .h3r added raises h3rFileCount, which later brings Viewer.exe onto the
                   // disc.
                   if (n3rResult_H == true)
                   {
                        try
                       {
                            FileItem item = new FileItem(n3rFilePath_H);
                            this.burnFileList.Add(item);
                            h3rFileCount++;   //H3r Viewerダウンロード判定
                            item = null;
                       }
                       catch (Exception e) 
                       { 
                      
                       }
                   }
                   if (n3APathResult_H == true)
                   {
                       try
                       {
                           FileItem item = new FileItem(n3APath_H);
                           this.burnFileList.Add(item);
                           item = null;
                       }
                       catch (Exception e)
                       {
                           
                       }
                   }
                   // AVI output is collected as well but adds no viewer.
                   if (aviResult == true)
                   {
                       try
                       {
                           FileItem item = new FileItem(aviFilePath);
                           this.burnFileList.Add(item);
                           item = null;
                       }
                       catch (Exception e)
                       {
                           
                       }
                   }
        

                    break;
                case 1:
                    // Result 1: the chunk's files were too small or missing.
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4136 + m_da.downloadingFileName + ASM970.control.GUI.RPanel.Properties.Resources.msg4137;
                        onFtpMassegeNotify(msg, null);
                    }
                    break;
                // Result 2: the chunk was retried after an FTP command error or a time-out.
                case 2:
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4121 + m_da.downloadingFileName + ASM970.control.GUI.RPanel.Properties.Resources.msg4122;
                        onFtpMassegeNotify(msg, null);
                    }
                    break;
                // Result 3: set in PS_API_OnFtpStatusCB for the record-time-over error.
                case 3:
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4126 + m_da.downloadingFileName + ASM970.control.GUI.RPanel.Properties.Resources.msg4127;
                        onFtpMassegeNotify(msg, null);
                    }
                    break;
                // Download Nothing
                case 4:
                    if (onFtpMassegeNotify != null)
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4067 + m_da.downloadingFileName + ASM970.control.GUI.RPanel.Properties.Resources.msg4068;
                        onFtpMassegeNotify(msg, null);

                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// PS_APIの設定
        /// </summary>
        public void setPSAPI()
        {
            // Creates the three download clients and subscribes their status and error callbacks,
            // enabling both kinds of callback on each.
            LogOutPut("[FIRE:CALL]setPSAPI in FireAlarmWindow");
            
            // Called from the constructor; a second call would create new clients while the old
            // ones keep their subscriptions.
            PS_API          = new UserPsapi();
            PS_API.OnError += new EventHandler<OnErrorArgs>(PS_API_OnError);
            PS_API.OnErrorEnable = 1;
            PS_API.OnFtpStatusCB += new System.EventHandler<OnStatus3Args>(PS_API_OnFtpStatusCB);
            PS_API.OnFtpStatusCBEnable = 1;

            evApi = new ASM970.Lib.EvApi.UserEvAPI();
            // evApi and viApi raise these on other threads; their handlers re-invoke themselves on
            // the dispatcher.
            evApi.evDownloadStatus += new EventHandler<ASM970.Lib.EvApi.DownloadStatus>(ASR500_OnFtpStatusCB);
            evApi.DownloadStatusEnable = 1;
            evApi.evError += new EventHandler<ASM970.Lib.EvApi.ErrorArgs>(ASR500_OnError);
            evApi.ErrorEnable = 1;

            viApi = new ASM970.Lib.VIApi.LibVIAPILight();
            viApi.evDownloadStatus += new EventHandler<ASM970.Lib.VIApi.DownloadStatus>(VISVR_OnFtpStatusCB);
            viApi.DownloadStatusEnable = 1;
            viApi.evError += new EventHandler<ASM970.Lib.VIApi.ErrorArgs>(VISVR_OnError);
            viApi.ErrorEnable = 1;

            // Reads the VI-SVR search filter setting into viApi.
            SetVIRegValue(viApi);
        }

        /// <summary>
        /// PS_APIの解放
        /// </summary>
        public void unloadPSAPI()
        {
            // Turns callbacks off before unsubscribing, so none arrives halfway through teardown.
            LogOutPut("[FIRE:CALL]unloadPSAPI in FireAlarmWindow");
            
            PS_API.OnErrorEnable = 0;
            PS_API.OnFtpStatusCBEnable = 0;
            // A new delegate to the same method and target compares equal, so -= removes the
            // earlier subscription.
            PS_API.OnError -= new EventHandler<OnErrorArgs>(PS_API_OnError);
            PS_API.OnFtpStatusCB -= new EventHandler<OnStatus3Args>(PS_API_OnFtpStatusCB);

            evApi.DownloadStatusEnable = 0;
            evApi.ErrorEnable = 0;
            evApi.evDownloadStatus -= new EventHandler<ASM970.Lib.EvApi.DownloadStatus>(ASR500_OnFtpStatusCB);
            evApi.evError -= new EventHandler<ASM970.Lib.EvApi.ErrorArgs>(ASR500_OnError);

            viApi.DownloadStatusEnable = 0;
            viApi.ErrorEnable = 0;
            viApi.evDownloadStatus -= new EventHandler<ASM970.Lib.VIApi.DownloadStatus>(VISVR_OnFtpStatusCB);
            viApi.evError -= new EventHandler<ASM970.Lib.VIApi.ErrorArgs>(VISVR_OnError);
        }

        /// <summary>
        /// PS_API が エラー を Step：Otherで発生する時に呼び出します
        /// </summary>
        private void PS_API_OnError(object sender, OnErrorArgs data)
        {
            // Handles a PS_API error during an FTP download: the cancel check comes first, then
            // the normalised code chooses retry, batch end or next chunk. Other codes are stored
            // for PS_API_OnFtpStatusCB to read.
            LogOutPut("[FIRE:CALL]PS_API_OnError in FireAlarmWindow code=" + data.errorCode + ", msg=" + data.description);
            
            // Errors that arrive when no job is queued, for example after cleanup, are ignored.
            if (this.FDownloadList.Count == 0)
            {
                return;
            }

            String description      = data.description;
            // Keeps the top digits and the last three digits: -52000704 gives -5*1000 + -704 =
            // -5704. Division and remainder keep the sign of the input.
            errorCode               = (data.errorCode / 10000000) * 1000 + data.errorCode % 1000;
 
            // A pending cancel takes priority over any error code.
            if (this.isCancelClick)
            {
                DownloadCancel();
                errorCode = 0;
                return;
            }
            switch (errorCode)
            {
                // Reply is Time over
                case -5704:
                    // Marks the chunk as retried; NextDownload then repeats it unless this was the
                    // fourth attempt.
                    this.DownloadRetry();
                    NextDownload();
                    return;
                // Recorder reboot
                case -5231:
                    // The batch ends here, discarding queued jobs.
                    this.AfterDownloadSetting();
                    return;
                // Network error
                case -5227:
                    // Network error: the chunk gets result 4 and the download moves on.
                    this.m_da.downloadResultList[this.m_da.downloadCount] = 4;
                    NextDownload();
                    return;
                // other error
                default:
                    // Other codes stay in errorCode for the status callback's end-of-transfer
                    // branch.
                    return;
            }

        }

        /// <summary>
        /// ASR500 が エラー を発生する時に呼び出します
        /// </summary>
        private void ASR500_OnError(object sender, ASM970.Lib.EvApi.ErrorArgs data)
        {
            // Handles an evApi error. Codes -17, -15 and -4 leave the download running; any other
            // code ends the batch.
            LogOutPut("[FIRE:EVENT]ASR500_OnError in FireAlarmWindow code=" + data.ErrorCode + ", msg=" + data.Description);

            // Invoke is synchronous: the library thread waits while this method runs again on the
            // UI thread with the same arguments.
            if (!this.Dispatcher.CheckAccess())
            {
                Trace.WriteLine("###Another thread call ASR500_OnError");
                this.Dispatcher.Invoke((Action<object, ASM970.Lib.EvApi.ErrorArgs>)ASR500_OnError, sender, data);
                return;
            }

            // Errors after the queue has been cleared are ignored.
            if (this.FDownloadList.Count == 0)
            {
                return;
            }

            String description = data.Description;
            errorCode = data.ErrorCode;

            // A pending cancel is handled before the error code.
            if (this.isCancelClick)
            {
                DownloadCancel();
                errorCode = 0;
                return;
            }
            switch (errorCode)
            {
                // ダウンロード継続
                case -17:
                case -15:
                case -4:
                    return;
                default:
                    // Any other error ends the whole batch through AfterDownloadSetting.
                    this.AfterDownloadSetting();
                    return;
            }

        }

        /// <summary>
        /// VI-SVR が エラー を発生する時に呼び出します
        /// </summary>
        private void VISVR_OnError(object sender, ASM970.Lib.VIApi.ErrorArgs data)
        {
            // VI-SVR counterpart of ASR500_OnError with the same continue codes and the same batch
            // end.
            LogOutPut("[FIRE:EVENT]VISVR_OnError in FireAlarmWindow code=" + data.ErrorCode + ", msg=" + data.Description);

            // Marshalled synchronously onto the UI thread before any shared state is touched.
            if (!this.Dispatcher.CheckAccess())
            {
                Trace.WriteLine("###Another thread call VISVR_OnError");
                this.Dispatcher.Invoke((Action<object, ASM970.Lib.VIApi.ErrorArgs>)VISVR_OnError, sender, data);
                return;
            }

            // No queued job: nothing to do.
            if (this.FDownloadList.Count == 0)
            {
                return;
            }

            String description = data.Description;
            // Stored so the code is kept if the cancel branch does not apply.
            errorCode = data.ErrorCode;

            if (this.isCancelClick)
            {
                DownloadCancel();
                errorCode = 0;
                return;
            }
            switch (errorCode)
            {
                // ダウンロード継続
                case -17:
                case -15:
                case -4:
                    return;
                default:
                    // Other errors end the batch.
                    this.AfterDownloadSetting();
                    return;
            }

        }

        /// <summary>
        /// FTPの状態の変化するとき、呼び出します
        /// </summary>
        private void PS_API_OnFtpStatusCB(object sender, OnStatus3Args data)
        {
            // Handles PS_API status changes. This handler is not marshalled to the dispatcher,
            // unlike the evApi and viApi handlers. Status -1 ends the batch with result 4; status
            // 0 ends the chunk and, based on errorCode, chooses retry, record-time dialog or file
            // check before NextDownload.
            LogOutPut("[FIRE:CALL]PS_API_OnFtpStatusCB in FireAlarmWindow");

            // Cancel is handled before anything else.
            if (this.isCancelClick)
            {
                this.DownloadCancel();
                errorCode = 0;
                return;
            }
            
            //JobがダウンロードJobである時、JobQueue先頭を取れる
            m_da        = this.FDownloadList[0];

            // Only statuses -1 and 0 do anything; other values only reset errorCode.
            switch (data.status)
            {   
                //Error status
                case -1:
                    // The chunk is marked 4 and reported, then the whole batch ends.
                    m_da.downloadResultList[this.m_da.downloadCount] = 4;
                    ShowSomeDownloadResult();
                    ShowAllDownloadResult(2);
                    AfterDownloadSetting();
                    break;
                // Status 0: the transfer for this chunk is over.
                case 0:
                    LogOutPut("[FIRE:CALL]PS_API_OnFtpStatusCB in FireAlarmWindow <FTP Download is nothing>");
                    // errorCode holds what PS_API_OnError stored for this chunk, or 0 if there was
                    // no error.
                    switch (errorCode)
                    {
                        // FTPコマンドエラー：リトライする
                        case -5715:
                        case -5713:
                        case -5712:
                        case -5711:
                        case -5705:
                        case -5703:
                        case -5702:
                        case -5701:
                            // FTP command errors retry the chunk, up to three more times.
                            DownloadRetry();
                            break;
                        //"Record Time Over"
                        case -5904:
                            // Record time over: the retry counter is cleared and result 3 written.
                            retryCount                                              = 0;
                            this.m_da.downloadResultList[this.m_da.downloadCount]   = 3;

                            // This dialog is modal, so NextDownload waits until it is closed.
                            ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5057, null, ASM970.control.GUI.RPanel.Properties.Resources.msg5056);
                            this.m_da.ClearTime();//reGetting Event Time
                            break;
                        // 処理済みのエラー
                        case -5704:
                        // These were already acted on in PS_API_OnError, so only NextDownload
                        // below runs.
                        case -5227:
                            break;
                        default:
                            // No error or an unlisted one: the chunk's files decide between result
                            // 0 and 1.
                            retryCount = 0;
                            CheckDownloadFile();
                            break;
                    }
                    // Every status 0 case moves on, repeating the chunk when a retry is pending.
                    NextDownload();
                    break;
                default:
                    break;
            }
        // Cleared so the next chunk starts with no error.
        errorCode = 0;
        }

        /// <summary>
        /// ASR500_OnFtpStatusCB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void ASR500_OnFtpStatusCB(object sender, ASM970.Lib.EvApi.DownloadStatus data)
        {
            // Traced before and after marshalling, so a call from another thread appears twice.
            Trace.WriteLine("[EVENT]###Another thread call ASR500_OnFtpStatusCB:Status:" + data.Status);

            // Runs again synchronously on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                Trace.WriteLine("###Another thread call ASR500_OnFtpStatusCB:Status:" + data.Status);
                this.Dispatcher.Invoke((Action<object, ASM970.Lib.EvApi.DownloadStatus>)ASR500_OnFtpStatusCB, sender, data);
                return;
            }

            LogOutPut("[FIRE:CALL]ASR500_OnFtpStatusCB in FireAlarmWindow");

            // Cancel takes priority.
            if (this.isCancelClick)
            {
                this.DownloadCancel();
                errorCode = 0;
                return;
            }

            //JobがダウンロードJobである時、JobQueue先頭を取れる
            m_da = this.FDownloadList[0];

            // Status 0 moves on with no file check, so the chunk's result keeps the 0 from array
            // creation unless something else wrote it.
            switch (data.Status)
            {
                case 0:
                    LogOutPut("[FIRE:EVENT]ASR500_OnFtpStatusCB in FireAlarmWindow <FTP Download is nothing>");
                    this.NextDownload();
                    break;
                default:
                    break;
            }

            // Cleared for the next chunk.
            errorCode = 0;
        }

        /// <summary>
        /// VISVR_OnFtpStatusCB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void VISVR_OnFtpStatusCB(object sender, ASM970.Lib.VIApi.DownloadStatus data)
        {
            // VI-SVR counterpart of ASR500_OnFtpStatusCB.
            Trace.WriteLine("[EVENT]###Another thread call VISVR_OnFtpStatusCB:Status:" + data.Status);

            // Re-invoked synchronously on the dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                Trace.WriteLine("###Another thread call VISVR_OnFtpStatusCB:Status:" + data.Status);
                this.Dispatcher.Invoke((Action<object, ASM970.Lib.VIApi.DownloadStatus>)VISVR_OnFtpStatusCB, sender, data);
                return;
            }

            LogOutPut("[FIRE:CALL]VISVR_OnFtpStatusCB in FireAlarmWindow");

            // Cancel runs DownloadCancel, which deletes the chunk's files and ends the batch.
            if (this.isCancelClick)
            {
                this.DownloadCancel();
                errorCode = 0;
                return;
            }

            //JobがダウンロードJobである時、JobQueue先頭を取れる
            m_da = this.FDownloadList[0];

            // Status 0 goes on to NextDownload without CheckDownloadFile; other statuses are
            // ignored.
            switch (data.Status)
            {
                case 0:
                    LogOutPut("[FIRE:EVENT]VISVR_OnFtpStatusCB in FireAlarmWindow <FTP Download is nothing>");
                    this.NextDownload();
                    break;
                default:
                    break;
            }

            // Cleared for the next chunk.
            errorCode = 0;
        }

        #region BurnToCD/DVD

        /// <summary>
        /// CDDVD書き込みの処理
        /// </summary>
        private void ExecuteBurnCDDVD()
        {
            // Adds the viewer files the collected media need and looks for a recorder with
            // writable media. It then starts the burn worker, or reports that no drive is
            // available and ends the batch.
            LogOutPut("[FIRE:CALL]ExecuteBurnCDDVD in FireAlarmWindow");

            // Any .n3r file brings the NX viewer set; the CH set has no Japanese resource DLL.
            if (n3rFileCount > 0)
            {
                if (!Directory.Exists(ViewerPath_P) && Directory.Exists(ViewerPath_CH))
                {
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "NX_Viewer.exe")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "NX_Viewer.exe.manifest")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "FileExtensionProc.exe")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "autorun.inf")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "version.txt")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_CH + "ViewerResource_en.dll")));
                    // The bin folder is added as a directory and written whole into the image.
                    this.burnNDViewerBinList.Add(new DirectoryItem(Path.GetFullPath(ViewerPath_CH + "bin")));
                }
                else
                {
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "NX_Viewer.exe")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "NX_Viewer.exe.manifest")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "FileExtensionProc.exe")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "autorun.inf")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "version.txt")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "ViewerResource_en.dll")));
                    this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath_P + "ViewerResource_jp.dll")));
                    this.burnNDViewerBinList.Add(new DirectoryItem(Path.GetFullPath(ViewerPath_P + "bin")));
                }
            }
            // Any .h3r file adds Viewer.exe.
            if (h3rFileCount > 0)
            {
                this.burnFileList.Add(new FileItem(Path.GetFullPath(ViewerPath + ViewerForHD300)));
            }

            #region CDROMドライブ情報
            // Both COM objects are released in finally blocks whether or not a drive is found.
            MsftDiscMaster2 discMaster = null;
            // Set by the first recorder whose media checkMedia accepts; the loop stops there.
            bool bNewDrive = false;
            try
            {
                bool isSupported = true;
                discMaster = new MsftDiscMaster2Class();

                // Check supported environment (return false if not OSR2 or later)
                if (!discMaster.IsSupportedEnvironment)
                {
                    // On a system where the disc-master object reports no support, no drive is
                    // tried.
                    isSupported = false;
                }

                // Set up drive selection
                if ((discMaster != null) && isSupported)
                {
                    // Enumerating the disc master yields each recorder's unique id string.
                    foreach (string uniqueId in discMaster)
                    {
                        if (bNewDrive)
                        {
                            break;
                        }
                        MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2Class();
                        try
                        {
                            // A recorder that cannot be initialised throws and the catch moves on
                            // to the next id.
                            discRecorder.InitializeDiscRecorder(uniqueId);
                            // Create disc format data that can be used 
                            // to check for support
                            if (checkMedia(discRecorder))
                            {
                                // The worker uses this id to open the recorder again on its own
                                // thread.
                                this._burnData.uniqueRecorderId = discRecorder.ActiveDiscRecorder;
                                bNewDrive = true;  // 対応のCDROMドライブがある
                            }
                        }
                        catch (Exception ex)
                        {
                            // 何もしない
                        }
                        finally
                        {
                            if (discRecorder != null)
                            {
                                // Each recorder object is released before the next id is tried.
                                Marshal.ReleaseComObject(discRecorder);
                                discRecorder = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 何もしない
            }
            finally
            {
                // Release objects
                if (discMaster != null)
                {
                    // Released once the scan is finished.
                    Marshal.ReleaseComObject(discMaster);
                    discMaster = null;
                }
            }
            #endregion


            try
            {
                // Without the burn option the collected files stay on disk and only cleanup runs.
                if (fBurnCDDVD)
                {
                    // The download cancel buttons are disabled once the burn phase begins.
                    this.FRPanelBase.SetGeneralDLCancelBtnEnabled(false);
                    this.FRPanelBase.SetFireDLCancelBtnEnabled(false);

                    if (bNewDrive)
                    {
                        // RunWorkerAsync throws InvalidOperationException if the worker is still
                        // busy; the catch then reports no drive and cleans up.
                        this.backgroundBurnWorker.RunWorkerAsync(_burnData);
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4170;
                        onFtpMassegeNotify(msg, null);
                    }
                    else
                    {
                        // No drive with writable media: report and end the batch.
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4171;
                        onFtpMassegeNotify(msg, null);
                        AfterDownloadSetting();
                    }
                }
                else
                {
                    this.AfterDownloadSetting();
                }
            }
            catch (Exception e)
            {
                // Any exception here is reported as no usable drive and the batch is ended.
                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4171; //"書き込む対応のCD/DVDドライブはありません。"
                onFtpMassegeNotify(msg, null);
                AfterDownloadSetting();
            }
        }

        /// <summary>
        /// Determines whether the specified disc media is writable.
        /// </summary>
        /// <param name="discRecorder">Recorder to check</param>
        /// <returns>true if writable, false otherwise</returns>
        private bool checkMedia(MsftDiscRecorder2 discRecorder)
        {
            // Returns whether the recorder's current media can be written with a data format
            // object, and releases that object on every path.
            LogOutPut("[FIRE:CALL]checkMedia in FireAlarmWindow");
            MsftDiscFormat2Data discFormatData = null;
            try
            {
                discFormatData = new MsftDiscFormat2DataClass();
                // Unsupported or missing media gives false.
                if (!discFormatData.IsCurrentMediaSupported(discRecorder))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogOutPut("[FIRE:Exception]checkMedia in FireAlarmWindow");
                // Any failure counts as not writable.
                return false;
            }

            finally
            {
                if (discFormatData != null)
                {
                    // Released in finally so each call leaves no COM reference behind.
                    Marshal.ReleaseComObject(discFormatData);
                    discFormatData = null;
                }
            }
        }



        /// <summary>
        /// FileExistsチェック
        /// </summary>
        /// <param name="srcFile"></param>
        private bool FileExists(string srcFile)
        {
            // File.Exists returns false for null, empty or inaccessible paths; each call is
            // logged.
            LogOutPut("[FIRE:CALL]FileExists in FireAlarmWindow");

            if (!System.IO.File.Exists(srcFile))
            {
                return false;
            }

            return true;
        }

        private void backgroundBurnWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            // Writes the prepared file list to disc on a pool thread. e.Result is 0 on success, -1
            // if the image could not be built, or the COM error code; any other exception leaves
            // it null, so the completion handler shows no message.
            LogOutPut("[FIRE:CALL]backgroundBurnWorker_DoWork in FireAlarmWindow");


            // Applies the UI culture so resource messages raised here use the same language.
            if (_curCulture != Thread.CurrentThread.CurrentCulture)
            {
                Thread.CurrentThread.CurrentCulture = _curCulture;
                Thread.CurrentThread.CurrentUICulture = _curUICulture;
            }

            MsftDiscRecorder2 recorder = null;
            MsftDiscFormat2Data burn = null;
            try
            {
                recorder = new MsftDiscRecorder2Class();
                // The argument is _burnData, which carries the recorder id chosen in
                // ExecuteBurnCDDVD.
                BurnData data = (BurnData)e.Argument;

                // The recorder is opened again on this thread from the stored id.
                recorder.InitializeDiscRecorder(data.uniqueRecorderId);
                burn = new MsftDiscFormat2DataClass();

                burn.Recorder = recorder;
                burn.ClientName = ClientName;
                // With _closeMedia true the disc is closed and cannot take further sessions.
                burn.ForceMediaToBeClosed = _closeMedia;

                IBurnVerification dataWriter = (IBurnVerification)burn;
                // The cast is a COM interface query on the format object.
                dataWriter.BurnVerificationLevel = this._verificationLevel;

                object[] multisessionInterfaces = null;
                // Media that is not blank has its existing sessions imported;
                // CreateMediaFileSystem then refuses if any file is already on it.
                if (!burn.MediaHeuristicallyBlank)
                {
                    multisessionInterfaces = burn.MultisessionInterfaces;
                }

                System.Runtime.InteropServices.ComTypes.IStream fileSystem;
                // Building the image failed or was cancelled: -1 is returned to the completion
                // handler.
                if (!CreateMediaFileSystem(recorder, multisessionInterfaces, out fileSystem))
                {
                    e.Result = -1;
                    return;
                }

                // アップデートを受けるためのイベント
                burn.Update += new DiscFormat2Data_EventHandler(discFormatData_Update);

                // ディスク書き込み処理
                try
                {
                    // Write blocks until the burn ends, raising Update events on this thread that
                    // feed ReportProgress.
                    burn.Write(fileSystem);
                    e.Result = 0;
                }
                catch (COMException exc)
                {
                    // The COM error code becomes the result and is reported at once; the
                    // completion handler adds no second message for it.
                    e.Result = exc.ErrorCode;
                    string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4174; //"CDDVD焼くにエラー発生 Code："
                    msg += "(" + exc.ErrorCode.ToString() + ")";
                    onFtpMassegeNotify(msg, null);
                }
                finally
                {
                    if (fileSystem != null)
                    {
                        // The image stream is fully released after writing, whether it succeeded
                        // or failed.
                        Marshal.FinalReleaseComObject(fileSystem);
                        fileSystem = null;
                    }
                }

                // アップデートを受けるためのイベント削除
                burn.Update -= new DiscFormat2Data_EventHandler(discFormatData_Update);

                // Ejects the tray when the write path is done, after a failed Write as well.
                if (this._ejectMedia)
                {
                    recorder.EjectMedia();
                }
            }
            catch (COMException ex)
            {
                // COM failures outside Write, such as opening the recorder, report their code the
                // same way.
                e.Result = ex.ErrorCode;
                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4174;
                msg += "(" + ex.ErrorCode.ToString() + ")";
                onFtpMassegeNotify(msg, null);
            }
            catch (Exception ex)
            {
                // 不要なtrace情報域だいたいがFTP/NDR取得時に例外発生/CDライブ見つからない
                return;
            }
            finally
            {
                if (recorder != null)
                {
                    // Recorder and format objects are released on every path.
                    Marshal.ReleaseComObject(recorder);
                    recorder = null;

                }

                if (burn != null)
                {
                    Marshal.ReleaseComObject(burn);
                    burn = null;
                }
            }

        }

        private void backgroundBurnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogOutPut("[FIRE:CALL]backgroundBurnWorker_RunWorkerCompleted in FireAlarmWindow");

            // The completion message is shown only when the disc was written (Result 0). A COM
            // failure has already shown its error code; an image that could not be built (-1)
            // shows it here.
            if (0.Equals(e.Result))
            {
                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4172;
                onFtpMassegeNotify(msg, null);
            }
            else if ((-1).Equals(e.Result))
            {
                onFtpMassegeNotify(ASM970.control.GUI.RPanel.Properties.Resources.msg4174 + "(-1)", null);
            }
            // Runs after every outcome, so buttons are restored and the burn lists are dropped.
            AfterDownloadSetting();
        }

        private void backgroundBurnWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Turns IMAPI write progress into a percentage and sends it at most once per 10-point
            // threshold.
            LogOutPut("[FIRE:CALL]backgroundBurnWorker_ProgressChanged in FireAlarmWindow");

            try
            {
                // Stays 0 unless the writing-data action reports a position.
                int iCurParcent = 0;
                // UserState is the shared _burnData object passed to ReportProgress by
                // discFormatData_Update.
                BurnData data = (BurnData)e.UserState;
                string sRet = null;


                // Formatting only sets a message; with the percentage at 0 it is not sent while
                // targetParcent is at least 10.
                if (data.task == BURN_MEDIA_TASK.BURN_MEDIA_TASK_FORMATTING)
                {
                    sRet = data.statusMessage;
                }
                else if (data.task == BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING)
                {
                    switch (data.currentAction)
                    {
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA:
                            {
                                // E.g. startLba 0, lastWrittenLba 2500 and sectorCount 10000 give
                                // 25 percent.
                                long delta = data.lastWrittenLba - data.startLba;
                                if ((delta > 0) && (data.sectorCount > 0))
                                {
                                    // Multiplying by 100 first in long arithmetic keeps precision
                                    // before the cast to int.
                                    iCurParcent = (int)(100 * delta / data.sectorCount);
                                    sRet = ASM970.control.GUI.RPanel.Properties.Resources.msg4173;
                                    sRet += string.Format(" {0}%", iCurParcent);
                                }
                                else
                                {
                                    sRet = ASM970.control.GUI.RPanel.Properties.Resources.msg4173; //"Writing data to media...";
                                    sRet += " 0%";
                                }
                            }
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED:
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING:
                            break;
                        default:
                            break;
                    }
                }

                // With the threshold at 10, 25 percent is sent and the threshold becomes 20; 26
                // percent is then sent as well and it becomes 30.
                if (iCurParcent >= targetParcent)
                {
                    if (sRet != null)
                    {
                        onFtpMassegeNotify(sRet, null);
                    }
                    // The threshold is capped at 100.
                    targetParcent += 10;
                    if (targetParcent >= 100)
                    {
                        targetParcent = 100;
                    }
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        // EVENT TO GET UPDATES

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="progress"></param>
        private void discFormatData_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
        {
            // Receives IMAPI write progress on the worker thread, copies it into _burnData and
            // reports it. When the worker has a cancellation pending it asks the format object to
            // stop writing.
            LogOutPut("[FIRE:CALL]discFormatData_Update in FireAlarmWindow");

            try
            {
                if (backgroundBurnWorker.CancellationPending)
                {
                    // CDに書き込みをキャンセル時
                    IDiscFormat2Data burn = (IDiscFormat2Data)sender;
                    // CancelWrite makes the blocking Write in backgroundBurnWorker_DoWork end.
                    burn.CancelWrite();
                    return;
                }
                // progress carries the IMAPI progress interface for this update.
                IDiscFormat2DataEventArgs args = ((IDiscFormat2DataEventArgs)(progress));

                // Marks the task as writing so ProgressChanged takes the percentage branch.
                _burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;
                _burnData.elapsedTime = args.ElapsedTime;
                _burnData.remainingTime = args.RemainingTime;
                _burnData.totalTime = args.TotalTime;
                _burnData.currentAction = args.CurrentAction;
                _burnData.startLba = args.StartLba;
                _burnData.sectorCount = args.SectorCount;
                _burnData.lastReadLba = args.LastReadLba;
                _burnData.lastWrittenLba = args.LastWrittenLba;
                _burnData.totalSystemBuffer = args.TotalSystemBuffer;
                _burnData.usedSystemBuffer = args.UsedSystemBuffer;
                // All fields are copied before the report so the UI sees one update's values.
                _burnData.freeSystemBuffer = args.FreeSystemBuffer;

                // 進捗報告
                this.backgroundBurnWorker.ReportProgress(0, this._burnData);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Creates a complete ISO MEDIA file system image in a stream.
        /// </summary>
        /// <param name="discRecorder">currently selected disc recorder</param>
        /// <param name="multisessionInterfaces">multisession interfaces of the media, or null if the media is blank</param>
        /// <param name="dataStream">the stream containing the complete ISO MEDIA file system image, or null if any failure</param>
        /// <returns>true on success, false otherwise</returns>
        private bool CreateMediaFileSystem(IDiscRecorder2 discRecorder, object[] multisessionInterfaces, out System.Runtime.InteropServices.ComTypes.IStream dataStream)
        {
            // Builds an ISO9660 plus Joliet image of burnFileList and burnNDViewerBinList. Media
            // that already holds files is refused, and both lists are emptied once added.
            LogOutPut("[FIRE:CALL]CreateMediaFileSystem in FireAlarmWindow");

            MsftFileSystemImage fileSystemImage = null;

            try
            {
                // The image object is released in finally; the stream returned through dataStream
                // is a separate COM object.
                fileSystemImage = new MsftFileSystemImageClass();

                // Takes sizes and limits from the media currently in the recorder.
                fileSystemImage.ChooseImageDefaults(discRecorder);
                // Joliet keeps long and mixed-case file names readable alongside ISO9660.
                fileSystemImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;

                // ボリューム名に日時を設定
                DateTime dt = DateTime.Now;
                // Fallback name used if the timestamp formatting fails.
                string volumeName = "ASM970";

                try
                {
                    // The volume label is the current local time as 14 digits.
                    volumeName = dt.ToString("yyyyMMddHHmmss");
                }
                catch
                {
                    volumeName = "ASM970";
                }

                fileSystemImage.VolumeName = volumeName;

                if (multisessionInterfaces != null)
                {
                    // Imports existing sessions so the check below sees files already on the
                    // media.
                    fileSystemImage.MultisessionInterfaces = multisessionInterfaces;
                    fileSystemImage.ImportFileSystem();
                }

                // The root counts as one directory, so more than one directory or any file means
                // the media is not empty and the image is refused.
                int directoryCount = fileSystemImage.DirectoryCount;
                int fileCount = fileSystemImage.FileCount;
                if (directoryCount > 1 || fileCount > 0)
                {
                    // There are some files and folders already on the disc
                    dataStream = null;
                    return false;
                }

                // Get the ROOT IFsiDirectoryItem
                IFsiDirectoryItem dir = fileSystemImage.Root;
                // Stops adding at a cancellation request; failures are reported per file and the
                // rest are still added.
                foreach (IMediaItem item in burnFileList)
                {
                    if (backgroundBurnWorker.CancellationPending)
                    {
                        break;
                    }
                    if (!item.AddToFileSystem(dir))
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4175; // "次のファイルを更正に失敗しました："
                        msg += "(" + item.Path + ")";
                        onFtpMassegeNotify(msg, null);
                    }
                }

                // Directories are added after files, with the same cancel and failure handling.
                foreach (DirectoryItem item in burnNDViewerBinList)
                {
                    if (backgroundBurnWorker.CancellationPending)
                    {
                        break;
                    }
                    if (!item.AddToFileSystem(dir))
                    {
                        string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4175;
                        msg += "(" + item.Path + ")";
                        onFtpMassegeNotify(msg, null);
                    }
                }
                // Cleared so nothing is added twice if another burn is started.
                burnFileList.Clear();
                burnNDViewerBinList.Clear();
                // A cancel while adding gives no image.
                if (backgroundBurnWorker.CancellationPending)
                {
                    dataStream = null;
                    return false;
                }

                // Create the IStream for the complete ISO MEDIA image file system.
                dataStream = fileSystemImage.CreateResultImage().ImageStream;
            }
            catch (COMException exc)
            {
                // COM failures are reported with their code and return false; the caller then sets
                // result -1, which adds a second message in the completion handler.
                string msg = ASM970.control.GUI.RPanel.Properties.Resources.msg4174; //"CDDVD焼くにエラー発生 Code："
                msg += "(" + exc.ErrorCode.ToString() + ")";
                onFtpMassegeNotify(msg, null);
                dataStream = null;
                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions return false with no message here.
                dataStream = null;
                return false;
            }
            finally
            {
                if (fileSystemImage != null)
                {
                    // Released on every path; only the image stream is handed out.
                    Marshal.ReleaseComObject(fileSystemImage);
                    fileSystemImage = null;
                }
            }


            // Reached only when the image stream was created.
            return true;
        }

        #endregion

        #region 火災監視へ通知

        /// <summary> VideoControlイベント本体
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVideoControl(VideoControlEventArgs e)
        {
            // Raised with this control as sender instead of the panel.
            if (VideoControl != null)
            {
                VideoControl(this,e);
            }
        }

        /// <summary> FRDownloadControlイベント本体
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDownloadControl(FRDownloadParamEventArgs e)
        {
            // Re-raises the panel's download request; the host is expected to call PrepareDownload
            // with these args.
            if (FRDownloadControl != null)
            {
                FRDownloadControl(this, e);
            }
        }

        /// <summary>FRDownloadCancelイベント本体
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDownloadCancel(EventArgs e)
        {
            // Raised with the args passed in, which the panel handler sets to EventArgs.Empty.
            if (FRDownloadCancel != null)
            {
                FRDownloadCancel(this, e);
            }
        }

        /// <summary>FireAlarmListChangedイベント本体
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnFireAlarmListChanged(FireAlarmListEventArgs e)
        {
            // Public, so the host can raise the list change itself as well.
            if (FireAlarmListChanged != null)
            {
                FireAlarmListChanged(this, e);
            }
        }

        /// <summary>FRSErrorイベント本体
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFRSErrorEvent(FRSErrorEventArg e)
        {
            // Raises FRSErrorEvent with this control as sender.
            if (FRSErrorEvent != null)
            {
                FRSErrorEvent(this, e);
            }
        }

        /// <summary>FRSAlarmlogQueryイベント本体
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFRSAlarmlogQueryEvent(FRSAlarmlogEventArg e)
        {
            // Forwards a log query request to the host.
            if (FRSAlarmlogQuery != null)
            {
                FRSAlarmlogQuery(this, e);
            }
        }

        // 2013.06.18 ConnectStateChanged　対応
        private void FRPanelBase_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            // Re-raised with this control as sender.
            OnConnectStateChanged(e);
        }
        public event ConnectStateChangedEventHandler ConnectStateChanged;
        public delegate void ConnectStateChangedEventHandler(object sender, ConnectStateChangedEventArgs e);
        public virtual void OnConnectStateChanged(ConnectStateChangedEventArgs e)
        {
            // Raised only when someone subscribes.
            if (ConnectStateChanged != null)
            {
                ConnectStateChanged(this, e);
            }
        }
        #endregion


        #region FireAlarmWindowからのイベント
        /// <summary>
        /// FireAlarmListChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FRPanelBase_FireAlarmListChanged(object sender, FireAlarmListEventArgs e)
        {
            // Forwards the panel's list change with this control as sender.
            OnFireAlarmListChanged(e);
        }

        /// <summary>
        /// FRDownloadControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FRPanelBase_FRDownloadControl(object sender, FRDownloadParamEventArgs e)
        {
            // Forwards the panel's download request.
            OnDownloadControl(e);
        }

        /// <summary>
        /// FRDownloadCancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FRPanelBase_FRDownloadCancel(object sender, EventArgs e)
        {
            // The panel's args are replaced with EventArgs.Empty.
            OnDownloadCancel(EventArgs.Empty);
        }

        /// <summary>
        /// VideoControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FRPanelBase_VideoControl(object sender, VideoControlEventArgs e)
        {
            // Forwards the panel's video request.
            OnVideoControl(e);
        }

        void FRPanelBase_FRSErrorEvent(object sender, FRSErrorEventArg e)
        {
            // A null argument is ignored.
            if (e != null)
            {
                // Only ERR_CONNECT shows a dialog. Other types are ignored.
                if (e.errType == FireReceiverClient.ERR_CONNECT)      
                {
                    // Modal dialog; only connection errors reach it.
                    ShowDialogMSG(iconSelect.opemode, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5028,null,
                                ASM970.control.GUI.MainWindow.Properties.Resources.msg5165);    
                }
            }
        }

        void FRPanelBase_FRSAlarmlogQuery(object sender, FRSAlarmlogEventArg e)
        {
            // Forwards the panel's log query request.
            OnFRSAlarmlogQueryEvent(e);
        }

        #endregion

        #region FR火災監視窓からのコントロール呼び出し
        /// <summary>
        /// FireAlarmWindowに経由して、火災監視のFireLogPanelへの呼び出し
        /// </summary>
        public void SetDayFormat(int DayType, int TimeType)
        {
            // Passes the day and time display formats straight to the panel.
            FRPanelBase.SetDayFormat(DayType, TimeType);
        }

        /// <summary>
        /// FireAlarmWindowに経由して、火災監視のコントロール呼び出し
        /// </summary>
        public void SetCulture(int langType)
        {
            // Passes the language setting to the panel.
            FRPanelBase.SetCulture(langType);
        }

        /// <summary>
        /// FireAlarmWindowに経由して、火災監視のコントロール呼び出し
        /// </summary>
        public void DisplayWindow(Boolean isVisible)
        {
            //表示
            this.Visibility = System.Windows.Visibility.Visible;
            //Log開閉
            FRPanelBase.DisplayWindow(isVisible); 
            return;
        }

        /// <summary>
        /// xmlから情報の読み取り
        /// </summary>
        public void SetupDataFromXML()
        {
            // The panel gets the same XML source, then the camera dictionary is rebuilt. This must
            // run after XML_INFO is set and before PrepareDownload, or every row finds no camera.
            FRPanelBase.XML_INFO = XML_INFO;
            FRPanelBase.SetupDataFromXML();

            //InitCamListItemDict
            InitCamListItemDict();
        }

        #endregion

        #region FireAlarm 表示
        /// <summary>
        /// No response
        /// </summary>
        public void ErrorDisplay(int errType)
        {
            // Shows the error dialog on the UI thread, calling directly when already there.
            if (this.Dispatcher.CheckAccess())
            { // The calling thread owns the dispatcher, and hence the UI element
                // Already on the dispatcher thread.
                ErrorDisplaySub(errType);
            }
            else
            { // Inside of this code method CheckAccess() returns False.
                // Invoke at Render priority is synchronous, so the caller waits while the modal
                // dialog is open.
                Action act = () =>
                {
                    ErrorDisplaySub(errType);
                };
                // Dispatcher to Callback Invoke
                this.Dispatcher.Invoke(DispatcherPriority.Render, act);
            }
        }

        public void ErrorDisplaySub(int errType)
        {
            // Only types 1 (recorder not responding) and 5 (no log data) show a dialog; other
            // values do nothing.
            switch (errType)
            {
                // 製品型式不明
                case 1:
                    // Type 1 shows the not-responding message.
                    ShowDialogMSG(iconSelect.opemode, null ,ASM970.control.GUI.MainWindow.Properties.Resources.msg5062,null,
                        ASM970.control.GUI.MainWindow.Properties.Resources.msg5131);// msg5131 = 火災ロガーが応答しません。管理者へ通報してください。
                    break;
                // LogQuery
                case 5:
                    // Type 5 uses the error icon and the no-data message.
                    ShowDialogMSG(iconSelect.error, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5028, null,
                        ASM970.control.GUI.MainWindow.Properties.Resources.msg4147);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ダイヤログを表示対応<br/>
        /// selectedIconに表示されるアイコンを指定<br/>
        /// btn_name1,btn_name2,btn_name3にそれぞれボタン表示を指定してください。<br/>
        /// 指定しない場合はnullを指定してください。<br/>
        /// 表示したいメッセージをを str_msgに渡てください。<br/>
        /// </summary>
        /// <param name="selectedIcon">アイコンを表示を指定してください。</param>
        /// <param name="btn_name1">ボタン表示を指定してください</param>
        /// <param name="btn_name2">ボタン表示を指定してください</param>
        /// <param name="btn_name3">ボタン表示を指定してください</param>
        /// <param name="str_msg">メッセージを指定してください。</param>
        private void ShowDialogMSG(iconSelect selectedIcon, String btn_name1, String btn_name2, String btn_name3, String str_msg)
        {
            // Shows a modal message dialog; button texts may be null to leave a button out.
            LogOutPut("[FIRE:CALL]ShowDialogMSG in FireAlarmWindow msg=" + str_msg);

            // Arguments go to msgDialog in the same order: icon, three button texts, message.
            msgDialog dialog = new msgDialog(selectedIcon, btn_name1, btn_name2, btn_name3, str_msg);
            // The owner window is set only while the control is shown; a hidden control gives an
            // ownerless dialog.
            if (m_blnVisibled)
            {
                try
                {
                    // GetWindow failures are ignored and the dialog opens without an owner.
                    dialog.Owner = Window.GetWindow(this);
                }
                catch
                {

                }
            }
            // Blocks until the user closes the dialog.
            dialog.ShowDialog();
            dialog = null;
        }

        #endregion

        #region FireAlarmWindow ボタン
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The host window exists only once the control is loaded into it, so its close events
            // are hooked here.
            Window owner = Window.GetWindow(this);
            // GetWindow returns null when the control is not in a Window.
            if (owner != null)
            {
                // Closing is hooked, but its handler does nothing.
                owner.Closing += new CancelEventHandler(Window_Closing);
                owner.Closed += new EventHandler(Window_Closed);
            }
        }

        /// <summary>
        /// close pushed
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides the control through the width animation; the host window stays open.
            opeClose();
        }

        /// <summary>
        /// FireAlarmWindowを閉じる処理
        /// </summary>
        private void opeClose()
        {
            // Calls this control's own Close, which hides it by width.
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void buttonAck_Click(object sender, RoutedEventArgs e)
        {
           
        }

        #endregion

        #region FireAlarmWindow ウィンドウ制御
        /// <summary>
        /// Window_Closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Video表示のイベントを解除
            FRPanelBase.VideoControl -= new FireBaseWindow.VideoControlEventHandler(FRPanelBase_VideoControl);
            // Unhooks panel events and stops the panel when the host window has closed.
            FRPanelBase.FRDownloadControl -= new FireBaseWindow.FRDownloadControlEventHandler(FRPanelBase_FRDownloadControl);
            FRPanelBase.FireAlarmListChanged -= new FireBaseWindow.FireAlarmListChangedEventHandler(FRPanelBase_FireAlarmListChanged);
            // 2013.06.18
            FRPanelBase.ConnectStateChanged -= new FireBaseWindow.ConnectStateChangedEventHandler(FRPanelBase_ConnectStateChanged);
            // Terminate runs after the unhooking, so no forwarded event arrives during shutdown.
            FRPanelBase.Terminate();

        }

        #endregion

        public void StartClient()
        {
            // Starts the panel's client connection.
            FRPanelBase.Start();
        }

        public void StopClient()
        {
            // Stops the panel's client connection.
            FRPanelBase.Stop();
        }

        // 2013.06.18 画面表示とりやめ
        public void Close()
        {
            // Hides the control by animating its width to 0 over 100 ms and closes the panel's
            // search window; only the first call while shown does anything.
            try
            {
                // Later calls find the flag false and do nothing until Show runs.
                if (m_blnVisibled)
                {
                    // Cleared before the animation so uc_Main_SizeChanged stops passing widths to
                    // the panel during it.
                    m_blnVisibled = false;
                    // The int overload is chosen: target width 0 over 100 ms.
                    SetWidth(0,100);
                    FRPanelBase.CloseSearchWindow();    //2014/02/21
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught and only turned into a string.
                string msg = ex.ToString();
            }
        }

        public void Show(Boolean def, int settingWidth)
        {
            // Shows the control again by animating to settingWidth, or to MY_DefaultWidth when def
            // is true; it does nothing while already shown.
            if (!m_blnVisibled)
            {
                // The panel's display items and height are set up only once.
                if (f1stTime)
                {
                    f1stTime=false;
                    FRPanelBase.InitDisplayItems();
                    // The control's current height is passed to the panel.
                    FRPanelBase.SetHeight(this.ActualHeight);
                }
                // def true replaces the requested width with 1274.
                if (def)
                {
                    // 可変対応
                    settingWidth = MY_DefaultWidth;
                }
                //Log開閉
                m_blnVisibled = true;
                // Flag set before the animation so size changes during it reach the panel.
                SetWidth(settingWidth,100);
            }
        }

        public void SetWidth(double wd, Boolean def)
        {
            // def true replaces the width with MY_DefaultWidth.
            if (def)
            {
                // 可変対応
                wd = MY_DefaultWidth;
            }
            // Height is passed to the panel on every call, even when the width change is skipped.
            SetHeight(this.ActualHeight);
            // A control not yet laid out has ActualWidth 0 and is not animated.
            if (this.ActualWidth == 0.0)
            {
                return;
            }
            // The int overload animates over 10 ms.
            SetWidth(wd,10);
        }

        private void SetWidth(double wd, int time)
        {
            // Animates uc_Main's Width to wd over time milliseconds.
            Storyboard storyboard = new Storyboard();

            // time is in milliseconds, e.g. 100 gives a 0.1-second animation.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(time));
            DoubleAnimation widthAnimation = new DoubleAnimation(wd, duration);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            // Targets uc_Main by name, so it must be a named element in this control's scope.
            Storyboard.SetTargetName(widthAnimation, uc_Main.Name);
            storyboard.Children.Add(widthAnimation);
            widthAnimation = null;
            // Starts the storyboard on this control; the children are cleared only after it has
            // begun.
            base.BeginStoryboard(storyboard);
            storyboard.Children.Clear();
            storyboard = null;
        }

        private void uc_Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While hidden the panel is not resized.
            if (!m_blnVisibled)
            {
                return;
            }

            // A zero width is not passed to the panel.
            if (this.ActualWidth == 0.0)
            {
                return;
            }
            // The second argument is always true here, because a zero width has already returned.
            FRPanelBase.SetWidth(this.ActualWidth, (this.ActualWidth == 0.0 ? false : true));
        }
        public void SetHeight(double ht)
        {
            // Only forwards the height to the panel.
            FRPanelBase.SetHeight(ht);
        }

        /// <summary>
        /// 音声付映像ダウンロードする前にチェックし突発映像があれば確認ダイアログを表示
        /// </summary>
        /// <returns></returns>
        private int DownloadVideoAudioCheck()
        {
            // 確認ダイアログが表示されているかどうか
            bool blnIsShowSu = false;
            // For each queued job it probes ASR500 recorders for audio over the job's whole window
            // and stores the answer in the job's IsDownloadVideoAudio. If audio is missing, the
            // caution dialog is shown once per batch, and 1 is returned when the user does not
            // choose OK.
            foreach (FDownload download in this.FDownloadList)
            {
                // Works on a copy so the device type rewrite below does not change the queued job.
                FDownload da         = new FDownload();
                da.UnitID           = download.UnitID;
                da.CameraID         = download.CameraID;
                da.IPAddress        = download.IPAddress;
                da.HttpPort         = download.HttpPort;
                da.UserName         = download.UserName;
                da.Password         = download.Password;
                da.StartTime        = download.StartTime;
                da.EndTime          = download.EndTime;
                da.CameraChnl       = download.CameraChnl;
                da.DataType         = download.DataType;
                da.DeviceType       = download.DeviceType;
                // 1 means download with audio; only an ASR500 job with DataType 1 is probed and
                // can change it.
                da.IsDownloadVideoAudio = 1;

                if (da.DeviceType == 4) //ASR500の場合
                {
                    da.DeviceType = DEVICE_TYPE_ASR500; //IFrame上ではProductでなくDeviceTypeを定義している
                }
                if (da.DeviceType == 5)// VI-SVR
                {
                    da.DeviceType = DEVICE_TYPE_VISVR; //IFrame上ではProductでなくDeviceTypeを定義している
                }

                // Video-only jobs and non-ASR500 jobs keep 1.
                if (da.DataType == 1) // Video + Audio
                {
                    // 音声付き映像が選択されている場合に
                    if (da.DeviceType == DEVICE_TYPE_ASR500)
                    {
                        // ASR-500の場合
                        da.IsDownloadVideoAudio = ASR500DownloadVideoAudioCheck(da);
                        // 0 means part of the window has no audio; -1, a connection failure, is
                        // not treated as such and keeps audio on.
                        if (da.IsDownloadVideoAudio == 0)
                        {
                            if (!blnIsShowSu)
                            {
                                // The dialog's OK text is the one compared below to decide whether
                                // to continue.
                                msgDialog dialog = new msgDialog(iconSelect.question,
                                                    ASM970.control.GUI.RPanel.Properties.Resources.DownloadCautionAudioNotFulltimeOk,
                                                    null,
                                                    ASM970.control.GUI.RPanel.Properties.Resources.DownloadCautionAudioNotFulltimeCancel,
                                                    ASM970.control.GUI.RPanel.Properties.Resources.DownloadCautionAudioNotFulltime);
                                // Topmost keeps the caution above the folder dialog and other
                                // windows.
                                dialog.Topmost = true;
                                dialog.ShowDialog();

                                // Any answer other than the OK button, closing the dialog
                                // included, stops the batch.
                                string strAnswer = dialog.isPushButton;
                                dialog = null;

                                if (strAnswer != ASM970.control.GUI.RPanel.Properties.Resources.DownloadCautionAudioNotFulltimeOk)
                                {
                                    // 「ダウンロード中止」を押した場合はここでダウンロードを中止
                                    return 1;
                                }

                                // 2回以上このメッセージを表示しない
                                blnIsShowSu = true;
                            }
                        }
                    }
                }
                // The result is written back to the queued job, which ASR500StartDownload reads to
                // choose video only.
                download.IsDownloadVideoAudio = da.IsDownloadVideoAudio;
                da = null;
            }

            // 0 means every job may go ahead.
            return 0;
        }

        /// <summary>
        /// 音声が含まれているかどうか
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        private int ASR500DownloadVideoAudioCheck(FDownload da)
        {
            // Opens a separate evApi instance for the job's recorder and asks whether the job's
            // whole window has audio. Returns -1 when the address cannot be resolved or the
            // recorder cannot be opened, otherwise the library's answer.
            int iRet = 0;

            //#setup
            bool bRet;
            String resolvedIpaddress = "";
            ClsResolveHostName ResolveHost = new ClsResolveHostName();
            // Resolved with the same timeout as the download paths.
            bRet = ResolveHost.ResolveHostName(da.IPAddress, TIMER_RESOLVEHOST_VAL, ref resolvedIpaddress);
            ResolveHost = null;
            if (!bRet)
            {
                return -1;
            }

            // A separate instance, so the shared evApi and its callbacks are not disturbed by the
            // probe.
            ASM970.Lib.EvApi.UserEvAPI ASR500_AV = new ASM970.Lib.EvApi.UserEvAPI();
            ASR500_AV.IPAddr = resolvedIpaddress;
            ASR500_AV.Port = (ushort)da.HttpPort;
            ASR500_AV.UserName = da.UserName;
            ASR500_AV.Password = da.Password;
            ASR500_AV.HttpTimeout = 3;
            System.Diagnostics.Trace.WriteLine("evapi open");
            // A negative result returns -1; DownloadVideoAudioCheck then keeps audio on.
            int lngRet = ASR500_AV.Open();
            if (lngRet < 0)
            {
                System.Diagnostics.Trace.WriteLine("evapi open err");
                return -1;
            }

            string startTime = string.Empty;
            string endTime = string.Empty;

            // The whole job window is checked, not individual chunks; the text uses the current
            // culture's separators.
            startTime = da.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
            endTime = da.EndTime.ToString("yyyy/MM/dd HH:mm:ss");

            if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
            {
                int iCameraChnl = da.CameraChnl;
                // Replaced below either by the index for the looked-up id or by uint.MaxValue.
                uint camChnl = (uint)(iCameraChnl - 1);//openAPIは0配列チャネル、ASC970チャネル１の場合UserEvApiはCamChnl=0である。

                //UserEvAPIのインターフェース仕様変更　カメラIDの引渡方法
                //ASC970からUserEvAPIのライブラリ--openAPIライブラリに対応する配列IDに変換した結果を返すことになって、UserEvAPIはIPAddress,CameraChnlを見て直に対応のCameraIDを探す。
                System.Diagnostics.Trace.WriteLine("### getASR500CameraID(" + iCameraChnl.ToString() + "," + resolvedIpaddress);
                // Looked up by channel and resolved address in the ASR500CamID table.
                string ASR500CameraID = XMLServerInfo.getASR500CameraID((short)iCameraChnl, resolvedIpaddress, this.ASR500CamID);
                if (!string.IsNullOrEmpty(ASR500CameraID))
                {
                    // The id is mapped to the index the library expects; Convert.ToUInt32 throws
                    // on non-numeric text.
                    camChnl = (uint)ASR500_AV.CameraID2Index(System.Convert.ToUInt32(ASR500CameraID));
                }
                else
                {
                    // For debug only
                    System.Diagnostics.Trace.WriteLine("[ERROR] ASC970から情報取得できていない");
                    camChnl = uint.MaxValue;
                }

                // The same mode value as ASR500StartDownload's Download call is passed here.
                iRet = ASR500_AV.IsDownloadVideoAudio(camChnl, startTime, endTime, 0x80000000u + 0x104u);
            }

            System.Diagnostics.Trace.WriteLine("evapi close");
            // The probe connection is closed before the answer is returned.
            ASR500_AV.Close();
            ASR500_AV = null;
            return iRet;
        }

        #region VI-SVR冗長化対応
        // 2013.06.18 VI-SVR冗長化対応（HD300用）
        int RecRdd_GetVISVRCamID(string strIPA, int iPort, int channel, System.DateTime searchDateTime)
        {
            // Camera ID取得
            int retCameraID = 0;
            // Starts as the given address and is replaced by MainIPA when a history row covers
            // searchDateTime. That way the camera id is looked up under the main recorder's
            // address even when connected to the backup.
            String strIPAP = strIPA;

            // Without history the id is 0, which VISVRStartDownload turns into uint.MaxValue.
            if (backupHistory == null)
            {
                return retCameraID;
            }

            // Works on a copy of the history table.
            DataTable dt = this.backupHistory.Copy();

            try
            {
                if (dt.Rows.Count > 0)
                {
                    long searchDateTimeL = 0;
                    String strSearchDateTime = searchDateTime.ToString("yyyyMMddHHmmss");
                    // The stamp is normally numeric; the UTC-now retry only runs if it is not.
                    if (!long.TryParse(strSearchDateTime, out searchDateTimeL))
                    {
                        DateTime dtUTC = DateTime.UtcNow;
                        strSearchDateTime = dtUTC.ToString("yyyyMMddHHmmss");
                        if (!long.TryParse(strSearchDateTime, out searchDateTimeL))
                        {
                            // 情報取得失敗
                            //unknown CAMERA ID
                            return retCameraID;
                        }
                    }

                    // 起動NDR
                    String strQueryState = "";
                    // Filter: (MainIPA and MainPort match, or BackupIPA and BackupPort match) and
                    // StartTime <= stamp <= EndTime.
                    strQueryState += "( ";
                    strQueryState += "( ";
                    strQueryState += "( (MainIPA = '";
                    strQueryState += EscapeFilterValue(strIPA);

                    strQueryState += "' ) AND ( MainPort = '";
                    strQueryState += iPort.ToString();

                    strQueryState += "' ) )";
                    strQueryState += " OR ";
                    strQueryState += "( (BackupIPA = '";
                    strQueryState += EscapeFilterValue(strIPA);

                    strQueryState += "' ) AND ( BackupPort = '";
                    strQueryState += iPort.ToString();
                    strQueryState += "' ) )";
                    strQueryState += " )";
                    strQueryState += " AND ";
                    strQueryState += "( ";
                    strQueryState += "(StartTime <= ";
                    strQueryState += searchDateTimeL.ToString();
                    strQueryState += ") AND (EndTime >= ";
                    strQueryState += searchDateTimeL.ToString();
                    strQueryState += ") ";
                    strQueryState += " )";
                    strQueryState += " )";

                    // Only the first matching row is used.
                    DataRow[] rowRet = dt.Select(strQueryState);
                    foreach (DataRow row in rowRet)
                    {
                        // このデータの行が一つ検索されている
                        strIPAP = (String)row[MAIN_IPA_STR];
                        break;
                    }
                }

                // Looks up the camera id by channel and address in the VISVRCamID table.
                String strRes = XMLServerInfo.getVISVRCameraID((Int16)channel, strIPAP, VISVRCamID);
                if (!string.IsNullOrEmpty(strRes))
                {
                    // Non-numeric text throws, the catch logs it and 0 is returned.
                    retCameraID = System.Convert.ToInt32(strRes);
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves retCameraID as it was, 0 unless the conversion had already
                // succeeded.
                Trace.WriteLine("RecRdd_GetVISVRCamID:Error" + ex.Message);
            }
            dt = null;
            return retCameraID;
        }

        /// <summary>
        /// ダウンロードのために冗長化NDR機能を適用
        /// </summary>
        /// <param name="da">ダウンロード情報（IPA、ポート、ユーザー名、パスワードを書き換える）</param>
        void RecRdd_SetCurrentVISVRforDownload(ref FDownload da)
        {
            // Finds a history row whose main or backup address and port match the job and whose
            // period covers the current UTC time. It then rewrites the job's connection to the
            // main entry when RecType is 0, otherwise to the backup entry.
            if (backupHistory == null)
            {
                return;
            }

            // Works on a copy of the history table.
            DataTable dt = this.backupHistory.Copy();

            try
            {
                if (dt.Rows.Count > 0)
                {
                    long searchDateTimeL = 0;
                    // The current UTC time is the search point, not the chunk times.
                    String strSearchDateTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                    if (!long.TryParse(strSearchDateTime, out searchDateTimeL))
                    {
                        return;
                    }

                    // 起動NDR
                    String strQueryState = "";
                    strQueryState += "( ";
                    strQueryState += "( ";
                    strQueryState += "( (MainIPA = '";
                    // The job's address is escaped for the string literal; the port goes in as its
                    // number.
                    strQueryState += EscapeFilterValue(da.IPA);
                    strQueryState += "' ) AND ( MainPort = '";
                    strQueryState += da.HttpPort;
                    strQueryState += "' ) )";
                    strQueryState += " OR ";
                    strQueryState += "( (BackupIPA = '";
                    strQueryState += EscapeFilterValue(da.IPA);
                    strQueryState += "' ) AND ( BackupPort = '";
                    strQueryState += da.HttpPort;
                    strQueryState += "' ) )";
                    strQueryState += " )";
                    strQueryState += " AND ";
                    strQueryState += "( ";
                    strQueryState += "(StartTime <= ";
                    strQueryState += searchDateTimeL.ToString();
                    strQueryState += ") AND (EndTime >= ";
                    strQueryState += searchDateTimeL.ToString();
                    strQueryState += ") ";
                    strQueryState += " )";
                    strQueryState += " )";

                    // Only the first matching row is applied.
                    DataRow[] rowRet = dt.Select(strQueryState);
                    foreach (DataRow row in rowRet)
                    {
                        // このデータの行が一つ検索されている
                        //ダウンロードのために，冗長化用にIPAアドレス書き換え
                        // ビデオレコーダー主備判断
                        if ((Int16)row[REC_TYPE_STR] == 0)
                        {
                            // RecType 0 sets the main connection; the Int16 casts throw if the
                            // columns hold another type, and the catch keeps the job unchanged.
                            da.IPA = (String)row[MAIN_IPA_STR];
                            da.HttpPort = (Int16)row[MAIN_PORT_STR];
                            da.UserName = (String)row[MAIN_USER_STR];
                            da.Password = (String)row[MAIN_PASSWD_STR];
                        }
                        else
                        {
                            // ビデオレコーダー予備判断
                            da.IPA = (String)row[BACKUP_IPA_STR];
                            // Other RecType values use the backup port and credentials.
                            da.HttpPort = (Int16)row[BACKUP_PORT_STR];
                            da.UserName = (String)row[BACKUP_USER_STR];
                            da.Password = (String)row[BACKUP_PASSWD_STR];
                        }
                        // Stops after the first row.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and the job keeps whatever fields were already set.
                Trace.WriteLine("RecRdd_GetCurrentVISVRforDownload:Error:" + ex.Message);
            }
            dt = null;
            return;
        }
        #endregion

        /// <summary>
        /// VI-SVR検索結果のフィルタ間隔設定
        /// </summary>
        /// <param name="obj"></param>
        private void SetVIRegValue(ASM970.Lib.VIApi.LibVIAPILight obj)
        {
            // V-SVR検索結果のフィルタ間隔設定を取得・設定
            // 再生
            if (obj == null)
            {
                // A null client is skipped. Otherwise the VISearchResultFilterEndTime registry
                // value is read, with 60 passed as the last argument of getRegData, and stored in
                // the client's SearchResultFilterEndTime.
                return;
            }

            // レジストリ参照クラスのインスタンス化
            ClsRegAccess regAccess = new ClsRegAccess();
            // キー値[VISearchResultFilterEndTime]取得
            obj.SearchResultFilterEndTime = regAccess.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VISearchResultFilterEndTime", 60);
        }
    }
}
