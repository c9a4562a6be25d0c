/*
 * Runs the right panel's live view and download view. setReceivedAlarm keeps m_Items and the row
 * panel in step with the host's alarm list by alarm ID, reports removed and newly occurred alarms,
 * and starts the buzzer; row clicks come back through item_Click and leave as events. Sequence
 * buttons are built from the XML settings server. A download becomes a queue of files run one at a
 * time: nextDownload starts the head of m_Queue, a recorder callback ends it through chunkDone,
 * and chunkDone starts the next. All of these share m_Active, m_ActiveError and m_Cancel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.Lib.Alarm;
using ASM970.Lib.Common;
using ASM970.Lib.EvApi;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.VIApi;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using ASM970.Lib.TransObject;
using Res = ASM970.control.GUI.RPanel.Properties.Resources;
using WF = System.Windows.Forms;

namespace ASM970.control.GUI.RPanel
{
    /// <summary>
    /// 右パネル。ライブ画面（アラーム一覧とその操作、モニタ制御、ツアー・グループシーケンス、グループプリセット）と
    /// ダウンロード画面（カメラと期間を選び、録画機から区切ったファイルでダウンロードする）を持つ
    /// </summary>
    public partial class UsrCtrlRightPanelMain : UserControl
    {
        #region 定数
        /// <summary>シーケンス種別：ツアー</summary>
        private const int SEQ_TOUR = (int)SeqType.TOUR;
        /// <summary>シーケンス種別：グループシーケンス</summary>
        private const int SEQ_GROUP = (int)SeqType.GROUP;
        /// <summary>シーケンス種別：グループプリセット</summary>
        private const int SEQ_GROUPPRESET = (int)SeqType.GROUPPRESET;
        /// <summary>録画機のHTTPタイムアウト（秒）</summary>
        private const int HTTP_TIMEOUT = 10;
        #endregion

        #region メンバ（アラーム）
        /// <summary>アラームID毎の一覧の行</summary>
        private readonly Dictionary<int, AlarmListPanelItem> m_Items = new Dictionary<int, AlarmListPanelItem>();
        /// <summary>録画機で録画しているカメラ</summary>
        private readonly HashSet<int> m_RecordedCams = new HashSet<int>();
        /// <summary>アラームの日付形式</summary>
        private int m_AlmDayFormat;
        /// <summary>アラームの時刻形式</summary>
        private int m_AlmTimeFormat;
        /// <summary>ブザー</summary>
        private readonly DispatcherTimer m_Buzzer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>ブザーの残り秒数（鳴動方式 1）</summary>
        private int m_BuzzerLeft;
        /// <summary>アラーム設定</summary>
        private AlarmSettingData m_AlmSet = new AlarmSettingData();
        #endregion

        #region メンバ（シーケンス）
        /// <summary>ツアー操作パネル（選んだツアーを操作する）</summary>
        private readonly TourSeqPanel.TourSeqPanel ctlTour = new TourSeqPanel.TourSeqPanel { IsEnabled = false };
        /// <summary>グループシーケンス操作パネル（選んだグループシーケンスを操作する）</summary>
        private readonly GroupSeqPanel.GroupSeqPanel ctlGroupSeq = new GroupSeqPanel.GroupSeqPanel { IsEnabled = false };
        #endregion

        #region メンバ（ダウンロード）
        /// <summary>ダウンロード待ちの一覧</summary>
        private readonly List<DownloadItem> m_Queue = new List<DownloadItem>();
        /// <summary>ダウンロード中のファイル</summary>
        private DownloadItem m_Active;
        /// <summary>ダウンロード中のファイルのエラー（無ければnull）</summary>
        private string m_ActiveError;
        /// <summary>ダウンロードするカメラの表示ID</summary>
        private string m_DLCamID;
        /// <summary>保存先フォルダ</summary>
        private string m_Folder;
        /// <summary>データ種別（0:映像 1:映像＋音声）</summary>
        private int m_DataType;
        /// <summary>ファイル数・成功数・失敗数</summary>
        private int m_All, m_OK, m_NG;
        /// <summary>キャンセルされた</summary>
        private bool m_Cancel;
        /// <summary>1ファイルの分数</summary>
        private int m_DivTime = 30;
        /// <summary>ダウンロードボタンを使えるか（他でダウンロード中は使えない）</summary>
        private bool m_DownloadEnable = true;
        /// <summary>強制ログアウト中</summary>
        private bool m_ForceLogout;
        /// <summary>期間（開始・終了）</summary>
        private readonly DateTime?[] m_Times = new DateTime?[2];
        /// <summary>日付形式・時刻形式・言語（ダウンロード画面）</summary>
        private int m_DayFormat, m_TimeFormat, m_Language;
        /// <summary>ASR500 カメラIDの表</summary>
        private DataTable m_ASR500CamID;
        /// <summary>VI-SVR カメラIDの表</summary>
        private DataTable m_VISVRCamID;
        /// <summary>録画機の切替履歴</summary>
        private DataTable m_RecorderHistory;
        /// <summary>録画機（iPROPS FTP）</summary>
        private readonly UserPsapi m_Psapi = new UserPsapi();
        /// <summary>録画機（ASR500）</summary>
        private readonly UserEvAPI m_EvApi = new UserEvAPI();
        /// <summary>録画機（VI-SVR）</summary>
        private readonly LibVIAPILight m_ViApi = new LibVIAPILight();
        #endregion

        #region イベント
        /// <summary>アラームの再生ボタン（送り主はアラームの行）</summary>
        public event EventHandler<PlayCtlElemEventArg> AlmPlayBtnClick;
        /// <summary>アラームの操作ボタン（送り主はアラームの行、又はこのパネル）</summary>
        public event EventHandler<MyClickArgs> AlmBtnClick;
        /// <summary>アラーム処理の選択肢（MyMes は ClsAlarm.AlarmAckControl の番号）</summary>
        public event EventHandler<RecvArg> AlmAckClick;
        /// <summary>アラームのライブボタン（送り主はアラームの行）</summary>
        public event EventHandler<MyClickArgs> AlmLiveClick;
        /// <summary>アラームが一覧から消えた</summary>
        public event EventHandler<AlarmCamIDArgs> onDeleteAlarm;
        /// <summary>新しいアラームのポップアップ要求</summary>
        public event EventHandler<AlarmPopupEventArgs> AlarmPopupEvent;
        /// <summary>モニタのインターロック</summary>
        public event EventHandler<MyClickArgs> onLockClick;
        /// <summary>モニタのインターロック解除</summary>
        public event EventHandler<MyClickArgs> onUnLockClick;
        /// <summary>画面表示（OSD）の設定</summary>
        public event EventHandler<onSubmitArgs> onSubmitClick;
        /// <summary>映像解析（AVMD）の設定</summary>
        public event EventHandler<onSubmit2Args> onSubmit2Click;
        /// <summary>マルチ画面の選択</summary>
        public event EventHandler<MyClickArgs> onMultiScreenClick;
        /// <summary>カメラ音声（1:オン 0:オフ）</summary>
        public event EventHandler<ControlCode> onAudioBtnClick;
        /// <summary>ツアーの制御（送り主はツアー操作パネル）</summary>
        public event EventHandler<ControlCode> onTourSeqCtlClick;
        /// <summary>グループシーケンスの制御（送り主はグループシーケンス操作パネル）</summary>
        public event EventHandler<ControlCode> onGroupSeqCtlClick;
        /// <summary>シーケンス・グループプリセットのボタン（送り主は CommonListButton）</summary>
        public event EventHandler onSequenceBtnClick;
        /// <summary>ダウンロード画面を開いた</summary>
        public event EventHandler<MyClickArgs> onMenuDownloadClick;
        /// <summary>ダウンロードの経過（送り主は文言）</summary>
        public event EventHandler onFtpMassegeNotify;
        /// <summary>ダウンロードのエラー（MyMes はエラーの内容）</summary>
        public event EventHandler<RecvArg> onDownloadError;
        /// <summary>ダウンロード中になった / 終わった（送り主は bool）</summary>
        public event EventHandler onChangeDownloadStatus;
        /// <summary>ログ出力の依頼</summary>
        public event EventHandler<RecvArg> onNotifyLogMessage;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrCtrlRightPanelMain()
        {
            // InitializeComponent must run first, because the hosts, panels and buttons used below
            // are created from the XAML.
            InitializeComponent();
            // The two control panels are created with this class and placed into their hosts once.
            // Rebuilding the sequence lists later only changes their SeqID and enabled state.
            hostTour.Content = ctlTour;
            hostGroupSeq.Content = ctlGroupSeq;
            ctlTour.onSeqCtlClick += new EventHandler<int>(TourCtl_Click);
            ctlGroupSeq.onSeqCtlClick += new EventHandler<int>(GroupCtl_Click);
            // The timer ticks once a second, and each tick decides whether to beep again or stop.
            m_Buzzer.Tick += new EventHandler(m_Buzzer_Tick);
            // Recorder callbacks are hooked once here. Every path through them ends in chunkDone,
            // which drives the download queue.
            m_Psapi.OnError += new EventHandler<OnErrorArgs>(m_Psapi_OnError);
            m_Psapi.OnFtpStatusCB += new EventHandler<OnStatus3Args>(m_Psapi_OnFtpStatusCB);
            m_EvApi.evError += new EventHandler<ASM970.Lib.EvApi.ErrorArgs>(m_EvApi_evError);
            m_EvApi.evDownloadStatus += new EventHandler<ASM970.Lib.EvApi.DownloadStatus>(m_EvApi_evDownloadStatus);
            m_ViApi.evError += new EventHandler<ASM970.Lib.VIApi.ErrorArgs>(m_ViApi_evError);
            m_ViApi.evDownloadStatus += new EventHandler<ASM970.Lib.VIApi.DownloadStatus>(m_ViApi_evDownloadStatus);
            // M_OpenMode still has its default MODE_LIVE here, so the panel starts on the live
            // view.
            opeChangeOpenMode();
        }
        #endregion

        #region プロパティ
        /// <summary>XML設定サーバ</summary>
        public XMLServerInfo XML_INFO { get; set; }

        /// <summary>ダウンロード権限（"0" が許可）</summary>
        public string DownloadRight { get; set; } = "1";

        /// <summary>表示画面</summary>
        public R_openmode M_OpenMode { get; set; }

        /// <summary>ダウンロード中か</summary>
        public bool IsNowDownloading { get; set; }

        /// <summary>保存先フォルダの選択画面を開いているか</summary>
        public bool FolderSelectDlgState { get; private set; }
        #endregion

        #region 画面
        /// <summary>
        /// M_OpenMode の画面を表示する
        /// </summary>
        public void opeChangeOpenMode()
        {
            // Only DevType_EMPTY shows the download view; any other value shows live. The radio
            // buttons are set from the mode as well, so after a refused switch they match the view
            // that is actually shown.
            bool download = (M_OpenMode == R_openmode.DevType_EMPTY);
            pnlLive.Visibility = download ? Visibility.Collapsed : Visibility.Visible;
            pnlDownload.Visibility = download ? Visibility.Visible : Visibility.Collapsed;
            rbLive.IsChecked = !download;
            rbDownload.IsChecked = download;
        }

        /// <summary>ライブ画面へ</summary>
        private void rbLive_Click(object sender, RoutedEventArgs e)
        {
            M_OpenMode = R_openmode.MODE_LIVE;
            opeChangeOpenMode();
        }

        /// <summary>ダウンロード画面へ（権限がなければ開かない）</summary>
        private void rbDownload_Click(object sender, RoutedEventArgs e)
        {
            // The host is told first, so a handler can still change DownloadRight before it is
            // checked below.
            if (onMenuDownloadClick != null)
            {
                onMenuDownloadClick(this, new MyClickArgs(null, null));
            }
            // Only the exact string "0" opens the download view; for any other value the mode
            // stays as it was.
            if (DownloadRight == "0")
            {
                M_OpenMode = R_openmode.DevType_EMPTY;
            }
            opeChangeOpenMode();
        }

        /// <summary>
        /// XML設定サーバを受け取り、録画しているカメラを読み直す
        /// </summary>
        public void setInfo(XMLServerInfo xml)
        {
            XML_INFO = xml;
            // Reloading the recorded cameras does not redraw existing rows; their Play buttons
            // change on each row's next refresh.
            setRecorderInfo_AlarmPanel();
        }

        /// <summary>言語（1 では月名を数字にする）</summary>
        public void SetLanguage(int language)
        {
            m_Language = language;
            // Each of these setters redraws the period fields at once, so the shown text always
            // follows the current language and formats.
            showTimes();
        }

        /// <summary>ダウンロード画面の日付形式</summary>
        public void SetDayFormat(int dayFormat)
        {
            m_DayFormat = dayFormat;
            showTimes();
        }

        /// <summary>ダウンロード画面の時刻形式</summary>
        public void SetTimeFormat(int timeFormat)
        {
            m_TimeFormat = timeFormat;
            showTimes();
        }
        #endregion

        #region アラーム
        /// <summary>
        /// アラーム一覧の日時形式（メイン画面が Dt_Text を読み戻す形式と同じ）
        /// </summary>
        public void setDayTimeFormatAlarm(int dayFormat, int timeFormat)
        {
            m_AlmDayFormat = dayFormat;
            m_AlmTimeFormat = timeFormat;
            // Every row is redrawn so that its text and Dt_Text follow the new format. The host
            // reads Dt_Text back with this format.
            foreach (AlarmListPanelItem item in m_Items.Values)
            {
                refreshItem(item);
            }
        }

        /// <summary>
        /// 録画機で録画しているカメラ（アラームを再生できるカメラ）を読む
        /// </summary>
        public void setRecorderInfo_AlarmPanel()
        {
            // The set is cleared first, so with no settings server it stays empty and no alarm
            // offers Play.
            m_RecordedCams.Clear();
            if (XML_INFO != null)
            {
                // Reads VideoChnl elements from the recorder structure list. A CameraLID that is
                // missing or not a number is skipped, and duplicates collapse in the set.
                foreach (XElement chnl in structure((int)CtrlXmlCode.STRUCTURE_EN_2, XML_INFO.UnitID, "VideoChnl"))
                {
                    int cam;
                    if (int.TryParse((string)chnl.Attribute("CameraLID"), out cam))
                    {
                        m_RecordedCams.Add(cam);
                    }
                }
            }
        }

        /// <summary>
        /// カメラの録画を再生できるか（録画機で録画しているか）
        /// </summary>
        public bool opeAlarmCamCheck(int cameraID)
        {
            return m_RecordedCams.Contains(cameraID);
        }

        /// <summary>
        /// 制御PCから通知されたアラームの一覧を表示に反映する。消えたアラームは onDeleteAlarm、
        /// 新しく発生したアラームは AlarmPopupEvent で知らせ、設定に従ってブザーを鳴らす
        /// </summary>
        /// <param name="requestID">通知の要求ID（0:アラーム状態要求への応答）</param>
        /// <param name="alarm">アラームコントローラ（現在の一覧）</param>
        /// <param name="setting">アラーム設定（ブザー）</param>
        public void setReceivedAlarm(long requestID, ClsAlarm alarm, AlarmSettingData setting)
        {
            // A null setting keeps the previous one, so the buzzer mode and time are not lost.
            m_AlmSet = setting ?? m_AlmSet;
            List<AlarmData> list;
            // The alarm list is copied under its lock, so the loops below work on a snapshot that
            // cannot change while they run.
            lock (alarm.AlarmList)
            {
                list = new List<AlarmData>(alarm.AlarmList);
            }
            // The keys are copied with ToList because entries are removed from m_Items inside this
            // loop.
            foreach (int id in m_Items.Keys.ToList())
            {
                if (!list.Exists(a => a.nAlarmID == id))
                {
                    AlarmListPanelItem gone = m_Items[id];
                    m_Items.Remove(id);
                    pnlAlarms.Children.Remove(gone);
                    if (onDeleteAlarm != null)
                    {
                        // The removed row's SrcLID is reported; it is -1 when the alarm had no
                        // known source.
                        onDeleteAlarm(this, new AlarmCamIDArgs(gone.SrcLID));
                    }
                }
            }
            // Set only when an alarm is both new to the list and in Occurred state; only then does
            // the buzzer start.
            bool occurred = false;
            foreach (AlarmData data in list)
            {
                AlarmListPanelItem item;
                if (!m_Items.TryGetValue(data.nAlarmID, out item))
                {
                    // A row is made only for an alarm ID not yet in m_Items, so repeated notices
                    // update the same row instead of adding another.
                    item = new AlarmListPanelItem(newAlarm(data.nAlarmID), item_Click);
                    m_Items.Add(data.nAlarmID, item);
                    // Inserting at index 0 keeps the newest alarm at the top.
                    pnlAlarms.Children.Insert(0, item);
                    // A popup is raised only for an alarm that is new and already Occurred. An
                    // alarm first seen in another state gets no popup, even if it later changes to
                    // Occurred.
                    if (data.nAlarmState == (short)AlarmStatus.Occurred)
                    {
                        occurred = true;
                        popup(item.MINE, data);
                    }
                }
                // State and source type are copied on every notice, for new and existing rows
                // alike, before the row is redrawn.
                item.MINE.AlarmState = data.nAlarmState;
                item.MINE.srcType = data.nSourceType;
                refreshItem(item);
            }
            log("setReceivedAlarm RequestID[" + requestID.ToString() + "] Count[" + list.Count.ToString() + "]", LogLevel.DEBUG);
            // BuzzerMode 0 never starts the buzzer. A new occurred alarm while the buzzer runs
            // resets m_BuzzerLeft to the full time.
            if (occurred && m_AlmSet.BuzzerMode != 0)
            {
                m_BuzzerLeft = m_AlmSet.BuzzerTime;
                m_Buzzer.Start();
            }
        }

        /// <summary>
        /// アラーム属性（ストラクチャリスト 7）と発生元機器の名前から一覧の1件を作る
        /// </summary>
        private AlarmSt newAlarm(int alarmID)
        {
            // Dt is the time the panel first saw the alarm, not a time taken from the notice. Both
            // source fields start at -1, meaning not found.
            AlarmSt st = new AlarmSt { AlarmID = alarmID, Dt = DateTime.Now, AlarmSrcID = -1, srcDevType = -1 };
            if (XML_INFO != null)
            {
                short unit = XML_INFO.UnitID;
                // The alarm attribute is found by comparing its LogicalID attribute, as text, with
                // the alarm ID.
                XElement alm = structure((int)CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, unit, "Alarm").FirstOrDefault(n => (string)n.Attribute("LogicalID") == alarmID.ToString());
                if (alm != null)
                {
                    st.srcDevType = (int?)alm.Attribute("SrcDevType") ?? -1;
                    st.AlarmSrcID = (int?)alm.Attribute("SrcLID") ?? -1;
                    st.Display = ((string)alm.Attribute("Display"))?.Trim();
                }
                // A source name is looked up only for camera sources (camera list) and source type
                // 1 (recorder list); for other types SrcName stays null.
                if (st.srcDevType == (int)DevCmd.CAM || st.srcDevType == 1)
                {
                    XElement src = structure((st.srcDevType == (int)DevCmd.CAM) ? (int)CtrlXmlCode.STRUCTURE_EN_3 : (int)CtrlXmlCode.STRUCTURE_EN_2, unit, (st.srcDevType == (int)DevCmd.CAM) ? "Camera" : "Recorder")
                        .FirstOrDefault(n => (string)n.Attribute("LogicalID") == st.AlarmSrcID.ToString());
                    // A missing source element or Title attribute leaves SrcName null.
                    st.SrcName = ((string)src?.Attribute("Title"))?.Trim();
                }
            }
            // The display name falls back to the source name, then to "Alarm " plus the ID, such
            // as "Alarm 12", so it is never empty.
            if (string.IsNullOrEmpty(st.Display))
            {
                st.Display = string.IsNullOrEmpty(st.SrcName) ? "Alarm " + alarmID.ToString() : st.SrcName;
            }
            return st;
        }

        /// <summary>
        /// 新しいアラームのポップアップを求める
        /// </summary>
        private void popup(AlarmSt st, AlarmData data)
        {
            // The popup gets a new AlmData built from the notice; a null source name is sent as an
            // empty string.
            AlarmPopupEventArgs args = new AlarmPopupEventArgs
            {
                almData = new AlmData
                {
                    nAlarmID = data.nAlarmID,
                    nAlarmState = data.nAlarmState,
                    nSourceType = data.nSourceType,
                    myStructAlmXML = new StructAlmXML { nSrcDevType = st.srcDevType, nSrcLID = st.AlarmSrcID, strSrcName = st.SrcName ?? string.Empty },
                },
                dt = st.Dt,
            };
            if (AlarmPopupEvent != null)
            {
                AlarmPopupEvent(this, args);
            }
        }

        /// <summary>
        /// 行の表示を更新する（カメラのアラームで録画していれば再生ボタンを出す）
        /// </summary>
        private void refreshItem(AlarmListPanelItem item)
        {
            // The pattern is rebuilt on each call from the alarm formats; for example, day 4 and
            // time 0 give "yy/MM/dd HH:mm:ss".
            string pattern = DayTimeFormat.DatePattern(m_AlmDayFormat) + " " + DayTimeFormat.TimePattern(m_AlmTimeFormat);
            // Play is offered only for camera alarms whose camera is in m_RecordedCams.
            item.Refresh(pattern, item.SrcDevType == (int)DevCmd.CAM && opeAlarmCamCheck(item.SrcLID));
        }

        /// <summary>
        /// ブザー：鳴動方式 1 は設定秒数、2 は発生したままのアラームがある間鳴らす
        /// </summary>
        private void m_Buzzer_Tick(object sender, EventArgs e)
        {
            // Mode 2 beeps while any row is Occurred and stops once none is. Every other mode
            // counts down: with BuzzerTime 3, the first three ticks see 2, 1 and 0 and beep, and
            // the fourth sees -1 and stops, so there are three beeps a second apart.
            bool keep = (m_AlmSet.BuzzerMode == 2)
                ? m_Items.Values.Any(i => i.MINE.AlarmState == (short)AlarmStatus.Occurred)
                : (--m_BuzzerLeft >= 0);
            if (keep)
            {
                System.Media.SystemSounds.Beep.Play();
            }
            else
            {
                m_Buzzer.Stop();
            }
        }

        /// <summary>
        /// 制御PCで選択されたアラームを一覧で選択状態にする
        /// </summary>
        /// <param name="alarmID">アラームID</param>
        /// <param name="item">その行（一覧に無ければnull）</param>
        public void selectAlarm(int alarmID, out AlarmListPanelItem item)
        {
            // item is null when the ID is not in the list; in that case the loop below deselects
            // every row.
            m_Items.TryGetValue(alarmID, out item);
            foreach (AlarmListPanelItem i in m_Items.Values)
            {
                // Every row is set here, so at most one row ends up selected, because IDs are
                // unique keys.
                i.IsSelectd = (i.AlarmID == alarmID);
            }
        }

        /// <summary>
        /// アラームの選択を解く
        /// </summary>
        public void opeAlarmSelectRelease()
        {
            foreach (AlarmListPanelItem i in m_Items.Values)
            {
                i.IsSelectd = false;
            }
        }

        /// <summary>
        /// 選択中のアラームID（無ければ 0）
        /// </summary>
        public int selectedAlmID()
        {
            AlarmListPanelItem item = selectedItem();
            return (item != null) ? item.AlarmID : 0;
        }

        /// <summary>
        /// アラームの状態（AlarmStatus。一覧に無ければ 0:解除済み）
        /// </summary>
        public int seachAlmState(int alarmID)
        {
            AlarmListPanelItem item;
            // An alarm that is no longer in the list is reported as Released.
            return m_Items.TryGetValue(alarmID, out item) ? item.MINE.AlarmState : (int)AlarmStatus.Released;
        }

        /// <summary>
        /// 一覧のアラーム
        /// </summary>
        public List<AlarmSt> searchAlm()
        {
            return m_Items.Values.Select(i => i.MINE).ToList();
        }

        /// <summary>
        /// 一覧を空にする（ログアウト時）
        /// </summary>
        public void AllAlarmReset()
        {
            // Rows cleared here raise no onDeleteAlarm, unlike removals in setReceivedAlarm. The
            // buzzer is stopped so it does not keep sounding for alarms that are no longer shown.
            m_Items.Clear();
            pnlAlarms.Children.Clear();
            m_Buzzer.Stop();
        }

        /// <summary>
        /// 行のボタン・クリック
        /// </summary>
        private void item_Click(AlarmListPanelItem item, string operation)
        {
            // The row is the sender for all three events, so handlers read the alarm from it.
            switch (operation)
            {
                case "Play":
                    if (AlmPlayBtnClick != null)
                    {
                        AlmPlayBtnClick(item, new PlayCtlElemEventArg((short)PlayCtlElemIndex.P_PLAY_BTN, (int)TabIndexes.INSTANT));
                    }
                    break;
                // How Live is handled depends on whether the row is selected; see the branches
                // below.
                case "Live":
                    // 選択中（再生へ移る途中）の行のライブはカメラを選んで再生位置へ、それ以外はライブ表示
                    if (item.IsSelectd)
                    {
                        if (AlmPlayBtnClick != null)
                        {
                            AlmPlayBtnClick(item, new PlayCtlElemEventArg((short)PlayCtlElemIndex.P_LIVE_BTN, (int)TabIndexes.INSTANT));
                        }
                    }
                    else
                    {
                        if (AlmLiveClick != null)
                        {
                            AlmLiveClick(item, new MyClickArgs(operation, item));
                        }
                    }
                    break;
                // Ack, Reset, Release and Select go to AlmBtnClick with the operation name
                // unchanged.
                default:
                    if (AlmBtnClick != null)
                    {
                        AlmBtnClick(item, new MyClickArgs(operation, item));
                    }
                    break;
            }
        }

        /// <summary>全解除</summary>
        private void btnAllReset_Click(object sender, RoutedEventArgs e)
        {
            if (AlmBtnClick != null)
            {
                // Panel-level buttons send the panel as sender, together with the selected row, or
                // null when nothing is selected.
                AlmBtnClick(this, new MyClickArgs("AllReset", selectedItem()));
            }
        }

        /// <summary>留保</summary>
        private void btnSuspend_Click(object sender, RoutedEventArgs e)
        {
            if (AlmBtnClick != null)
            {
                AlmBtnClick(this, new MyClickArgs("Suspend", selectedItem()));
            }
        }

        /// <summary>動作</summary>
        private void btnArmed_Click(object sender, RoutedEventArgs e)
        {
            if (AlmBtnClick != null)
            {
                AlmBtnClick(this, new MyClickArgs("Armed", selectedItem()));
            }
        }

        /// <summary>アラーム処理の選択肢（0:解除 1:処置 2:留保 3:動作）</summary>
        private void btnAck_Click(object sender, RoutedEventArgs e)
        {
            if (AlmAckClick != null)
            {
                // SelectedIndex is sent as invariant text; with nothing chosen it is "-1".
                AlmAckClick(this, new RecvArg(EventArgs.Empty, cmbAck.SelectedIndex.ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// 選択中の行（無ければnull）
        /// </summary>
        private AlarmListPanelItem selectedItem()
        {
            // Returns the first selected row in m_Items order; selectAlarm leaves at most one
            // selected.
            return m_Items.Values.FirstOrDefault(i => i.IsSelectd);
        }
        #endregion

        #region モニタ制御
        /// <summary>インターロック</summary>
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            if (onLockClick != null)
            {
                onLockClick(this, new MyClickArgs(null, null));
            }
        }

        /// <summary>インターロック解除</summary>
        private void btnUnLock_Click(object sender, RoutedEventArgs e)
        {
            if (onUnLockClick != null)
            {
                onUnLockClick(this, new MyClickArgs(null, null));
            }
        }

        /// <summary>マルチ画面</summary>
        private void btnMultiScreen_Click(object sender, RoutedEventArgs e)
        {
            if (onMultiScreenClick != null)
            {
                onMultiScreenClick(this, new MyClickArgs(null, null));
            }
        }

        /// <summary>カメラ音声（Tag 1:オン 0:オフ）</summary>
        private void btnAudio_Click(object sender, RoutedEventArgs e)
        {
            if (onAudioBtnClick != null)
            {
                // The button's Tag must hold a number as text, or tagOf throws.
                onAudioBtnClick(this, new ControlCode(tagOf(sender)));
            }
        }

        /// <summary>画面表示（OSD）の設定</summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (onSubmitClick != null)
            {
                // IsChecked is nullable, so comparing it with true turns an undetermined box into
                // false.
                onSubmitClick(this, new onSubmitArgs
                {
                    CameraTitle = chkCameraTitle.IsChecked == true,
                    TextInfo = chkTextInfo.IsChecked == true,
                    ScreenID = chkScreenID.IsChecked == true,
                    TimeDate = chkTimeDate.IsChecked == true,
                });
            }
        }

        /// <summary>映像解析（AVMD）の設定</summary>
        private void btnSubmit2_Click(object sender, RoutedEventArgs e)
        {
            if (onSubmit2Click != null)
            {
                onSubmit2Click(this, new onSubmit2Args
                {
                    BeforeDetermined = chkBeforeDetermined.IsChecked == true,
                    Intruder = chkIntruder.IsChecked == true,
                    IntruderTrack = chkIntruderTrack.IsChecked == true,
                    ObjectAbandonment = chkObjectAbandonment.IsChecked == true,
                    FaceDetect = chkFaceDetect.IsChecked == true,
                });
            }
        }
        #endregion

        #region シーケンス
        /// <summary>
        /// ツアーの一覧を作る（エリア指定なしは全て）
        /// </summary>
        public void ScreenBuild_TourSeqPanel(int areaID = -1)
        {
            // The control panel is disabled before the rebuild so that it cannot control the
            // previous sequence until a new button is picked.
            ctlTour.IsEnabled = false;
            // The default areaID of -1 lists every tour.
            buildSequence(pnlTour, 1, "Tour", SEQ_TOUR, areaID);
        }

        /// <summary>
        /// エリアのグループシーケンスの一覧を作る
        /// </summary>
        public void ScreenBuild_GroupSeqPanel(int areaID)
        {
            ctlGroupSeq.IsEnabled = false;
            buildSequence(pnlGroupSeq, 2, "GroupSeq", SEQ_GROUP, areaID);
        }

        /// <summary>
        /// エリアのグループプリセットの一覧を作る
        /// </summary>
        public void ScreenBuild_GroupPrePanel(int areaID)
        {
            // Group presets have no control panel; their buttons only raise onSequenceBtnClick.
            buildSequence(pnlGroupPre, 3, "GroupPreset", SEQ_GROUPPRESET, areaID);
        }

        /// <summary>
        /// ストラクチャリストのシーケンス（要素 LogicalID, AreaID, Title）をボタンにして並べる
        /// </summary>
        private void buildSequence(Panel panel, int listType, string element, int seqType, int areaID)
        {
            // The list is cleared first, so with no settings server it is left empty.
            panel.Children.Clear();
            if (XML_INFO == null)
            {
                return;
            }
            short unit = XML_INFO.UnitID;
            foreach (XElement seq in structure(listType, unit, element))
            {
                // A sequence without AreaID counts as area 0. A negative areaID keeps every
                // sequence.
                int area = (int?)seq.Attribute("AreaID") ?? 0;
                if (areaID >= 0 && area != areaID)
                {
                    continue;
                }
                // The button shows Title, or LogicalID when Title is missing; a missing LogicalID
                // gives SeqID 0.
                CommonListButton btn = new CommonListButton
                {
                    Content = (string)seq.Attribute("Title") ?? (string)seq.Attribute("LogicalID"),
                    SeqType = seqType,
                    AreaID = area,
                    SeqID = (int?)seq.Attribute("LogicalID") ?? 0,
                    UnitID = unit,
                };
                btn.Click += new RoutedEventHandler(sequence_Click);
                panel.Children.Add(btn);
            }
        }

        /// <summary>シーケンス・グループプリセットのボタン（ツアーとグループシーケンスは制御の対象にする）</summary>
        private void sequence_Click(object sender, RoutedEventArgs e)
        {
            CommonListButton btn = (CommonListButton)sender;
            // Tour and group sequence buttons point their control panel at the sequence and enable
            // it before the host is told. Group preset buttons change nothing here.
            if (btn.SeqType == SEQ_TOUR)
            {
                ctlTour.SeqID = btn.SeqID;
                ctlTour.IsEnabled = true;
            }
            else if (btn.SeqType == SEQ_GROUP)
            {
                ctlGroupSeq.SeqID = btn.SeqID;
                ctlGroupSeq.IsEnabled = true;
            }
            if (onSequenceBtnClick != null)
            {
                onSequenceBtnClick(btn, EventArgs.Empty);
            }
        }

        /// <summary>ツアー操作パネルのボタン（値は ControlCodeList）</summary>
        private void TourCtl_Click(object sender, int code)
        {
            if (onTourSeqCtlClick != null)
            {
                // The sender is the control panel, which holds the chosen SeqID.
                onTourSeqCtlClick(ctlTour, new ControlCode(code));
            }
        }

        /// <summary>グループシーケンス操作パネルのボタン（値は ControlCodeList）</summary>
        private void GroupCtl_Click(object sender, int code)
        {
            if (onGroupSeqCtlClick != null)
            {
                onGroupSeqCtlClick(ctlGroupSeq, new ControlCode(code));
            }
        }
        #endregion

        #region ダウンロード
        /// <summary>
        /// ユニットのカメラ（ストラクチャリスト 4）をダウンロードのカメラ一覧にする
        /// </summary>
        public void showCameraList(int unitID)
        {
            // The list is replaced, and the first camera is selected, or none when the list is
            // empty.
            cmbCamera.Items.Clear();
            if (XML_INFO != null)
            {
                foreach (XElement cam in structure((int)CtrlXmlCode.STRUCTURE_EN_3, (short)unitID, "Camera"))
                {
                    addCamera(unitID, (int?)cam.Attribute("LogicalID") ?? 0, (string)cam.Attribute("Title"));
                }
            }
            cmbCamera.SelectedIndex = cmbCamera.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// カメラの表（列 LogicalID, UnitID, あれば Title）をダウンロードのカメラ一覧にする
        /// </summary>
        public void showCameraList(DataTable dt)
        {
            cmbCamera.Items.Clear();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // UnitID and LogicalID must be present and numeric, or Convert throws; Title
                    // is optional.
                    addCamera(Convert.ToInt32(row["UnitID"]), Convert.ToInt32(row["LogicalID"]),
                        dt.Columns.Contains("Title") ? Convert.ToString(row["Title"]) : string.Empty);
                }
            }
            cmbCamera.SelectedIndex = cmbCamera.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// カメラを一覧に足す（Tag は {ユニットID, カメラID}）
        /// </summary>
        private void addCamera(int unitID, int cameraID, string title)
        {
            // Tag keeps the unit and camera IDs as an int array, which btnDownload_Click reads
            // back to find the recorder.
            cmbCamera.Items.Add(new ComboBoxItem { Content = camDisplayID(unitID, cameraID) + " " + title, Tag = new[] { unitID, cameraID } });
        }

        /// <summary>
        /// カメラの表示ID（グローバル番号は7桁、それ以外はユニット2桁＋カメラ5桁）
        /// </summary>
        private string camDisplayID(int unitID, int cameraID)
        {
            // For example, unit 3 and camera 42 give "0300042" normally, and "0000042" when
            // numbering is global.
            return (XML_INFO != null && XML_INFO.isGlobal) ? cameraID.ToString("D7") : unitID.ToString("D2") + cameraID.ToString("D5");
        }

        /// <summary>
        /// 条件の初期化：最初のカメラ、音声なし
        /// </summary>
        public void QueryReset()
        {
            cmbCamera.SelectedIndex = cmbCamera.Items.Count > 0 ? 0 : -1;
            chkAudio.IsChecked = false;
        }

        /// <summary>
        /// 期間を設定する（0:開始 1:終了）
        /// </summary>
        public void setTime(int index, DateTime time)
        {
            // index must be 0 or 1; any other value throws from the array.
            m_Times[index] = time;
            showTimes();
        }

        /// <summary>
        /// 期間を表示形式で表示する
        /// </summary>
        private void showTimes()
        {
            // An unset time shows as empty text, which then fails to parse when a download is
            // started.
            txtFrom.Text = m_Times[0].HasValue ? DayTimeFormat.Format(m_Times[0].Value, downloadPattern()) : string.Empty;
            txtTo.Text = m_Times[1].HasValue ? DayTimeFormat.Format(m_Times[1].Value, downloadPattern()) : string.Empty;
        }

        /// <summary>
        /// ダウンロード画面の日時形式（言語 1 では月名を使わない）
        /// </summary>
        private string downloadPattern()
        {
            int day = m_DayFormat;
            // Language 1 swaps the month-name day formats 1 and 3 for their numeric forms 0 and 2;
            // for example, day 3 gives "MM/dd/yy".
            if (m_Language == 1 && (day == 1 || day == 3))
            {
                day--;
            }
            return DayTimeFormat.DatePattern(day) + " " + DayTimeFormat.TimePattern(m_TimeFormat);
        }

        /// <summary>1ファイルの分数（システム設定の Download）</summary>
        public void SetDivTime(int minutes)
        {
            // Read when the next download starts; zero or less makes the whole period a single
            // file.
            m_DivTime = minutes;
        }

        /// <summary>ダウンロードボタンを使えるか（他の画面でダウンロード中は使えない）</summary>
        public void setChangeDownloadEnable(bool enable)
        {
            m_DownloadEnable = enable;
            // The button stays off while this panel is itself downloading, whatever enable says.
            btnDownload.IsEnabled = enable && !IsNowDownloading;
        }

        /// <summary>強制ログアウト中か（保存先の選択を無効にする）</summary>
        public void setForceLogout(bool force)
        {
            m_ForceLogout = force;
        }

        /// <summary>ASR500 カメラIDの表（写しを持つ）</summary>
        public void SetASR500CamID(DataTable dt)
        {
            // A copy is kept, so later changes to the caller's table do not reach this panel.
            m_ASR500CamID = dt?.Copy();
        }

        /// <summary>VI-SVR カメラIDの表（写しを持つ）</summary>
        public void SetVISVRCamID(DataTable dt)
        {
            m_VISVRCamID = dt?.Copy();
        }

        /// <summary>録画機の切替履歴（写しを持つ）</summary>
        public void SetRecorderHistory(DataTable dt)
        {
            m_RecorderHistory = dt?.Copy();
        }

        /// <summary>
        /// ダウンロード開始：カメラの録画機と期間を確かめ、保存先を選び、期間を区切ったファイルを順にダウンロードする
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem cam = cmbCamera.SelectedItem as ComboBoxItem;
            int[] key = cam?.Tag as int[];
            clsRecorder rec = (key != null && XML_INFO != null) ? XML_INFO.getRecorderInfo(key[0], key[1]) : null;
            DateTime from, to;
            // The download is refused with a message unless a camera with a known recorder is
            // selected, both time fields parse with the current pattern, and the start is before
            // the end.
            if (rec == null || !DayTimeFormat.TryParse(txtFrom.Text, downloadPattern(), out from) ||
                !DayTimeFormat.TryParse(txtTo.Text, downloadPattern(), out to) || from >= to)
            {
                showMessage(Res.msg5028, Res.msg5027);
                return;
            }
            // The parsed times are stored back, so the period survives a later format change.
            m_Times[0] = from;
            m_Times[1] = to;
            // Choosing no folder ends the click here, before the queue, list or counters are
            // touched.
            string folder = selectFolder();
            if (folder == null)
            {
                return;
            }
            m_Folder = folder;
            m_DLCamID = camDisplayID(key[0], key[1]);
            m_DataType = (chkAudio.IsChecked == true) ? 1 : 0;
            m_Queue.Clear();
            lstDownload.Items.Clear();
            // Each part becomes a queued file. The list box holds the same objects, so a Result
            // set later appears after a refresh.
            foreach (KeyValuePair<DateTime, DateTime> part in DownloadItem.Split(from, to, m_DivTime))
            {
                TimeSpan len = part.Value - part.Key;
                // Names join the camera display ID, the start as yyyyMMddHHmmss, and the length as
                // minutes and seconds. A 30-minute part ends in "_3000", and a part of 12 min 5 s
                // ends in "_1205".
                DownloadItem item = new DownloadItem
                {
                    CamID = m_DLCamID,
                    Recorder = rec,
                    Start = part.Key,
                    End = part.Value,
                    FileName = m_DLCamID + "_" + part.Key.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "_" + len.Minutes.ToString("00") + len.Seconds.ToString("00"),
                };
                m_Queue.Add(item);
                lstDownload.Items.Add(item);
            }
            // m_All is fixed here and used only in progress messages.
            m_All = m_Queue.Count;
            m_OK = 0;
            m_NG = 0;
            m_Cancel = false;
            // setDownloading must come before nextDownload. A file that fails to start ends
            // synchronously, and that can finish the whole run and reset the state inside this
            // call.
            setDownloading(true);
            notify(Res.msg4060 + " " + m_DLCamID + Res.msg4061);
            nextDownload();
        }

        /// <summary>ダウンロードのキャンセル（ダウンロード中のファイルの終わりで止まる）</summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag is set and the transfer stopped. The run ends when the stopped file's
            // callback reaches chunkDone, which marks it Cancelled and starts no more files.
            m_Cancel = true;
            cancelApi();
        }

        /// <summary>
        /// 強制ログアウト：ダウンロードを打ち切る（終わりの通知は待たない）
        /// </summary>
        public void ForceLOutDLCancel()
        {
            m_Cancel = true;
            cancelApi();
            // Clearing m_Active makes any later end-of-file callback return early in chunkDone.
            // The run ends here with no final message.
            m_Active = null;
            m_Queue.Clear();
            setDownloading(false);
        }

        /// <summary>
        /// 録画機との接続を閉じる
        /// </summary>
        public void unloadPSAPI()
        {
            // chunkDone calls this after every file, so all three recorder connections are closed
            // between files.
            m_Psapi.Close();
            m_EvApi.Close();
            m_ViApi.Close();
        }

        /// <summary>
        /// 保存先フォルダを選ぶ（キャンセル・強制ログアウトは null）
        /// </summary>
        private string selectFolder()
        {
            using (WF.FolderBrowserDialog dlg = new WF.FolderBrowserDialog())
            {
                dlg.Description = Res.msg5199;
                dlg.ShowNewFolderButton = false;
                if (!string.IsNullOrEmpty(m_Folder))
                {
                    dlg.SelectedPath = m_Folder;
                }
                // True only while the modal dialog is open, so the host can tell that it is up.
                FolderSelectDlgState = true;
                WF.DialogResult result = dlg.ShowDialog();
                FolderSelectDlgState = false;
                // A folder picked after a forced logout has begun is discarded, as if the dialog
                // had been cancelled.
                return (result == WF.DialogResult.OK && !m_ForceLogout) ? dlg.SelectedPath : null;
            }
        }

        /// <summary>
        /// 次のファイルのダウンロードを始める（無ければ終わり）
        /// </summary>
        private void nextDownload()
        {
            // Reached at the start and after every file. The end message gives the OK and NG
            // counts, or the cancel text if m_Cancel was set.
            if (m_Queue.Count == 0 || m_Cancel)
            {
                notify(m_Cancel ? Res.msg4071 + " " + m_DLCamID + Res.msg4072 :
                    Res.msg4140 + "(" + Res.msg4141 + ": " + m_OK.ToString() + "   " + Res.msg4142 + ": " + m_NG.ToString() + ")");
                m_Queue.Clear();
                setDownloading(false);
                return;
            }
            // The head stays in m_Queue while it is active; chunkDone removes it.
            m_Active = m_Queue[0];
            m_ActiveError = null;
            int ret = startApi(m_Active);
            // A non-zero start result ends the file at once as NG, and chunkDone goes straight on
            // to the next file.
            if (ret != 0)
            {
                m_ActiveError = "Recorder " + m_Active.Recorder.IPAddr + " error (" + ret.ToString() + ")";
                chunkDone();
            }
        }

        /// <summary>
        /// 録画機からファイル1つのダウンロードを始める。開始時刻に予備録画機が録画していればそちらから。
        /// ASR500 / VI-SVR の表にあるカメラはそれぞれの SDK、それ以外は iPROPS の FTP
        /// </summary>
        /// <returns>0:開始 負:録画機に接続できない</returns>
        private int startApi(DownloadItem item)
        {
            clsRecorder rec = item.Recorder;
            clsRecorder used = rec;
            // The first backup period whose span contains the file's start, both ends included,
            // switches the whole file to the backup recorder; only the start time is tested.
            foreach (KeyValuePair<PlayBackTimeline.Span, DataRow> bk in PlayBackTimeline.BackupPeriods(m_RecorderHistory, rec.IPAddr))
            {
                if (bk.Key.Start <= item.Start && item.Start <= bk.Key.End)
                {
                    // The backup recorder keeps the channel, device type and model of the main
                    // recorder, and takes its address, port and login from the history row.
                    used = new clsRecorder
                    {
                        ChNo = rec.ChNo,
                        DeviceType = rec.DeviceType,
                        Model = rec.Model,
                        IPAddr = Convert.ToString(bk.Value["BackupIPA"]),
                        PortNo = Convert.ToInt32(bk.Value["BackupPort"]),
                        UserName = Convert.ToString(bk.Value["BackupUsername"]),
                        PassWD = Convert.ToString(bk.Value["BackupPassword"]),
                    };
                    break;
                }
            }
            string path = Path.Combine(m_Folder, item.FileName);
            log("Download " + used.IPAddr + " ch" + rec.ChNo.ToString() + " " + item.Start.ToString(ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture) + " - " +
                item.End.ToString(ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture) + " -> " + path, LogLevel.INFO);
            // Timeouts and callbacks are set again before every file, because the recorder
            // connections are closed after each one.
            m_EvApi.HttpTimeout = m_ViApi.HttpTimeout = m_Psapi.HttpTimeout = HTTP_TIMEOUT;
            m_EvApi.DownloadStatusEnable = m_EvApi.ErrorEnable = 1;
            m_ViApi.DownloadStatusEnable = m_ViApi.ErrorEnable = 1;
            m_Psapi.OnErrorEnable = m_Psapi.OnFtpStatusCBEnable = 1;
            // Both the recorder to use and the main recorder's address are passed. path has no
            // extension.
            return ResultDownload.BeginFile(m_Psapi, m_EvApi, m_ViApi, used, rec.IPAddr, m_ASR500CamID, m_VISVRCamID, item.Start, item.End, m_DataType, path);
        }

        /// <summary>
        /// ダウンロード中のファイルを止める
        /// </summary>
        private void cancelApi()
        {
            // All three are stopped, because this panel does not track which one is running the
            // current file.
            m_Psapi.FtpCancel();
            m_EvApi.CancelDownload();
            m_ViApi.CancelDownload();
        }

        /// <summary>
        /// ファイル1つのダウンロードが終わった：結果を一覧と経過に出し、次へ
        /// </summary>
        private void chunkDone()
        {
            DownloadItem item = m_Active;
            // A null m_Active means this file was already ended, or the run was cut short by
            // ForceLOutDLCancel, so the notice is ignored.
            if (item == null)
            {
                return;
            }
            // m_Active is cleared before anything is reported, so a second end notice for the same
            // file does nothing.
            m_Active = null;
            m_Queue.Remove(item);
            unloadPSAPI();
            // A cancel takes priority over an error: the file counts as neither OK nor NG, and its
            // partial files are deleted.
            if (m_Cancel)
            {
                item.Result = "Cancelled";
                ResultDownload.DeleteFiles(Path.Combine(m_Folder, item.FileName));
            }
            else if (m_ActiveError == null)
            {
                m_OK++;
                item.Result = "OK";
                notify(Res.msg4111 + item.FileName + Res.msg4112);
            }
            else
            {
                m_NG++;
                item.Result = "NG";
                notify(Res.msg4075 + " " + item.FileName + Res.msg4076);
                log(m_ActiveError, LogLevel.ERROR);
                if (onDownloadError != null)
                {
                    onDownloadError(this, new RecvArg(EventArgs.Empty, m_ActiveError));
                }
            }
            // The list shows ToString, so it must be refreshed before the new Result appears.
            lstDownload.Items.Refresh();
            if (!m_Cancel && m_Queue.Count > 0)
            {
                // Progress is reported only while files remain, for example "2/5" after two of
                // five.
                notify(Res.msg4143 + " : " + (m_OK + m_NG).ToString() + "/" + m_All.ToString() + " " + Res.msg4144 + ".");
            }
            // Always called here, so the run either goes on to the next file or ends with its
            // summary.
            nextDownload();
        }

        /// <summary>
        /// ダウンロード中 / 終わりにして知らせる
        /// </summary>
        private void setDownloading(bool downloading)
        {
            IsNowDownloading = downloading;
            // Both conditions must hold: no download elsewhere, and none in this panel.
            btnDownload.IsEnabled = m_DownloadEnable && !downloading;
            btnCancel.IsEnabled = downloading;
            if (onChangeDownloadStatus != null)
            {
                // The sender is the new state as a boxed bool.
                onChangeDownloadStatus(downloading, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 録画機（iPROPS FTP）のエラー：ダウンロード中のファイルのエラーにする
        /// </summary>
        private void m_Psapi_OnError(object sender, OnErrorArgs e)
        {
            // Only the error is recorded here. The file still ends when the status callback
            // reports 0, and it is then counted as NG.
            m_ActiveError = e.description + " (" + e.errorCode.ToString() + ")";
        }

        /// <summary>
        /// 録画機（iPROPS FTP）の状態：終わったらファイル1つの終わりにする
        /// </summary>
        private void m_Psapi_OnFtpStatusCB(object sender, OnStatus3Args e)
        {
            // Only status 0 ends the file; all other statuses are ignored.
            if (e.status == 0)
            {
                chunkDone();
            }
        }

        /// <summary>
        /// 録画機（ASR500）のエラー：ダウンロード中のファイルのエラーにして、ファイル1つの終わりにする
        /// </summary>
        private void m_EvApi_evError(object sender, ASM970.Lib.EvApi.ErrorArgs e)
        {
            m_ActiveError = e.Description + " (" + e.ErrorCode.ToString() + ")";
            // Unlike the FTP error callback, an error here ends the file at once.
            chunkDone();
        }

        /// <summary>
        /// 録画機（ASR500）の状態：終わったらファイル1つの終わりにする
        /// </summary>
        private void m_EvApi_evDownloadStatus(object sender, ASM970.Lib.EvApi.DownloadStatus e)
        {
            if (e.Status == 0)
            {
                chunkDone();
            }
        }

        /// <summary>
        /// 録画機（VI-SVR）のエラー：ダウンロード中のファイルのエラーにして、ファイル1つの終わりにする
        /// </summary>
        private void m_ViApi_evError(object sender, ASM970.Lib.VIApi.ErrorArgs e)
        {
            m_ActiveError = e.Description + " (" + e.ErrorCode.ToString() + ")";
            chunkDone();
        }

        /// <summary>
        /// 録画機（VI-SVR）の状態：終わったらファイル1つの終わりにする
        /// </summary>
        private void m_ViApi_evDownloadStatus(object sender, ASM970.Lib.VIApi.DownloadStatus e)
        {
            if (e.Status == 0)
            {
                chunkDone();
            }
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// ユニットのストラクチャリストの要素（読めなければ空）
        /// </summary>
        private IEnumerable<XElement> structure(int type, short unitID, string element)
        {
            // Callers must check that XML_INFO is not null, because this method does not. An
            // ErrorCode of -1 gives an empty sequence.
            ResultDat dat = XML_INFO.getStructureList(type, 0, unitID);
            // Descendants finds the element name at any depth of the returned XML.
            return (dat.ErrorCode != -1) ? XElement.Parse(dat.XmlData).Descendants(element) : Enumerable.Empty<XElement>();
        }

        /// <summary>
        /// ボタンの Tag の数値
        /// </summary>
        private static int tagOf(object button)
        {
            // Tag must be a numeric string, or this throws.
            return int.Parse((string)((FrameworkElement)button).Tag, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ダウンロードの経過を知らせ、ログにも出す
        /// </summary>
        private void notify(string message)
        {
            if (onFtpMassegeNotify != null)
            {
                // The message text itself is passed as the sender.
                onFtpMassegeNotify(message, EventArgs.Empty);
            }
            log(message, LogLevel.INFO);
        }

        /// <summary>
        /// ログ出力を頼む（先頭に出力元を付ける）
        /// </summary>
        private void log(string message, LogLevel level)
        {
            if (onNotifyLogMessage != null)
            {
                // Without a subscriber, nothing is logged.
                onNotifyLogMessage(this, new RecvArg(EventArgs.Empty, "[RPanel]" + message) { LogLevel = level });
            }
        }

        /// <summary>
        /// メッセージを表示する
        /// </summary>
        private void showMessage(string button, string message)
        {
            msgDialog dlg = new msgDialog(iconSelect.opemode, null, button, null, message);
            // The dialog is owned by the panel's window, so it stays in front of that window while
            // modal.
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }
        #endregion
    }
}
