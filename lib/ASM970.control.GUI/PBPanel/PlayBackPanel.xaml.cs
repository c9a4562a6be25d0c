/*
 * Drives a playback control strip. Its buttons and inputs raise events that carry a control code
 * and the displayed tab, while the host pushes back monitor states, play positions, timeline rows
 * and database results. Two PlayBackTimeline objects, one per tab, hold the rows, cursor, loaded
 * day and pending requests. m_Tab picks which of them is drawn and which one the tab-less calls
 * act on. Most mutators end in refreshStatus and redraw, which rebuild the status text and the
 * whole timeline canvas from that state. A one-second DispatcherTimer asks the host for the time
 * on each tick and for an auto refresh on every sixtieth tick.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ASM970.control.GUI.RPanel;

namespace ASM970.control.GUI.PBPanel
{
    /// <summary>
    /// 再生パネル：再生操作（再生・一時停止・逆再生・コマ送り・速度）、録画とアラームのタイムライン、
    /// 手動録画、録画機（DVR）メニュー。単独再生と同期再生の2つのタブを持つ
    /// </summary>
    public partial class PlayBackPanel : UserControl
    {
        #region 定数
        /// <summary>タイムラインの行名の幅</summary>
        private const double LABEL_WIDTH = 160;
        /// <summary>タイムラインの行の高さ</summary>
        private const double ROW_HEIGHT = 20;
        /// <summary>時刻目盛りの高さ</summary>
        private const double AXIS_HEIGHT = 16;
        /// <summary>再生速度の最大段階</summary>
        private const int MAX_SPEED = 5;
        /// <summary>自動更新の間隔（時計の刻み数、1刻み1秒）</summary>
        private const int AUTO_RENEW_TICKS = 60;
        /// <summary>モニタウィンドウの最大数</summary>
        private const int MAX_MONITOR_WINDOW = 16;
        /// <summary>1ウィンドウの最大画面数</summary>
        private const int MAX_PANE = 16;
        /// <summary>モニタの表示状態が分からない</summary>
        private const int NO_CACHE = int.MinValue;
        #endregion

        #region メンバ
        /// <summary>タイムライン（単独再生・同期再生）</summary>
        private readonly PlayBackTimeline[] m_TL = { new PlayBackTimeline(), new PlayBackTimeline() };
        /// <summary>モニタ毎の再生状態</summary>
        private readonly Dictionary<int, PlayStatus> m_Status = new Dictionary<int, PlayStatus>();
        /// <summary>モニタ毎の再生速度の段階</summary>
        private readonly Dictionary<int, int> m_Speed = new Dictionary<int, int>();
        /// <summary>タブ毎の日時入力（表示していないタブの分）</summary>
        private readonly DateTime[] m_Entry = { DateTime.Now, DateTime.Now };
        /// <summary>タブ毎の再生が止まっているか（opeSliderLock で停止を受け、再生位置の通知で解ける）</summary>
        private readonly bool[] m_Stopped = { false, false };
        /// <summary>タイムラインの時計</summary>
        private readonly DispatcherTimer m_Clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>時計の刻み数（自動更新用）</summary>
        private int m_ClockTicks;
        /// <summary>表示中のタブ</summary>
        private int m_Tab;
        /// <summary>単独再生で前回の再生位置の通知のときモニタに表示していたカメラのキー</summary>
        private int m_LastCamKey = NO_CACHE;
        /// <summary>横長表示か</summary>
        private bool m_IsLong;
        /// <summary>同期再生の早送り方向</summary>
        private int m_SyncFFStatus;
        /// <summary>日付表示の形式</summary>
        private int m_DayFormat;
        /// <summary>24時間表示か</summary>
        private bool m_Time24H = true;
        /// <summary>ASR500 カメラIDの表</summary>
        private DataTable m_ASR500CamID;
        /// <summary>VI-SVR カメラIDの表</summary>
        private DataTable m_VISVRCamID;
        /// <summary>録画機の切替履歴</summary>
        private DataTable m_RecorderHistory;
        #endregion

        #region イベント
        /// <summary>再生操作ボタン</summary>
        public event EventHandler<PlayCtlElemEventArg> onPlayCtlElemEvent;
        /// <summary>指定日時へ移動</summary>
        public event EventHandler<PlayCtlElemEventArg> onGoToDateClick;
        /// <summary>手動録画開始</summary>
        public event EventHandler<PlayCtlElemEventArg> onManualRecStartClick;
        /// <summary>手動録画停止</summary>
        public event EventHandler<PlayCtlElemEventArg> onManualRecStopClick;
        /// <summary>DVRメニュー（設定メニュー操作）</summary>
        public event EventHandler<PlayCtlElemEventArg> onDVRMenuElemEvent;
        /// <summary>DVRメニュー（検索）</summary>
        public event EventHandler<PlayCtlElemEventArg> onDVRSearchElemEvent;
        /// <summary>DVRメニュー（画面分割）</summary>
        public event EventHandler<PlayCtlElemEventArg> onDVRMultiScreenElemEvent;
        /// <summary>DVRメニュー（チャネル選択）</summary>
        public event EventHandler<PlayCtlElemEventArg> onDVRChannelElemEvent;
        /// <summary>速度の段階指定</summary>
        public event EventHandler<STEPSETArgs> onStepSetEvent;
        /// <summary>横長表示にした</summary>
        public event EventHandler onChangeStyle_L;
        /// <summary>通常表示にした</summary>
        public event EventHandler onChangeStyle_S;
        /// <summary>カメラ制御画面へ</summary>
        public event RoutedEventHandler onCameraClick;
        /// <summary>タイムラインの更新（表示名と録画データ）</summary>
        public event onTLDLG onTLRenew;
        /// <summary>タイムラインの録画データの読み込み直し</summary>
        public event onTLDLG onTLReload;
        /// <summary>タイムラインの定期更新</summary>
        public event onTLDLG onTLAutoRenew;
        /// <summary>時計の時刻の要求</summary>
        public event onTLGetTimeDLG onTLGetTime;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PlayBackPanel()
        {
            InitializeComponent();
            // Builds one DVR channel button per pane, 1 to 16; the Tag string is what dvrCtl
            // parses into the control code, so it must stay numeric.
            for (int ch = 1; ch <= MAX_PANE; ch++)
            {
                Button btn = new Button { Content = ch.ToString(), Tag = ch.ToString() };
                btn.Click += new RoutedEventHandler(DVRChannel_Click);
                pnlDVRChannel.Children.Add(btn);
            }
            // Ticks fire only after opeTLClock(true) starts the timer.
            m_Clock.Tick += new EventHandler(m_Clock_Tick);
            // Fills the date and time inputs from the stored single-playback entry.
            showEntry(m_Entry[(int)TabIndexes.INSTANT]);
            // Starts in normal style, so the style button reads Wide.
            ChangeLongMode(false);
        }
        #endregion

        #region プロパティ
        /// <summary>停止の状態値（opeSliderLock に渡す）</summary>
        public int PLAYSTATUS_STOP
        {
            // Exposed so callers can pass the same integer that opeSliderLock compares against.
            get { return (int)PlayStatus.STOP; }
        }

        /// <summary>各モニタウィンドウのホームモニタID</summary>
        public short[] homeMonitorID { get; } = new short[MAX_MONITOR_WINDOW];

        /// <summary>言語</summary>
        public int LangType { get; set; }

        /// <summary>日付表示の形式（0:dd/MM/yy 1:dd/MMM/yy 2:MM/dd/yy 3:MMM/dd/yy 4:yy/MM/dd）</summary>
        public int TimeFormat
        {
            get { return m_DayFormat; }
            // Redraws so the date heading picks up the new format at once.
            set { m_DayFormat = value; redraw(); }
        }

        /// <summary>24時間表示か</summary>
        public bool isTime24H
        {
            get { return m_Time24H; }
            set
            {
                // Reads the current inputs with the old time pattern before the switch; parsing
                // them after the change would fail and keep a stale time.
                m_Entry[m_Tab] = getDateTime(m_Tab);
                m_Time24H = value;
                // Re-shows the saved value in the new 12- or 24-hour pattern.
                showEntry(m_Entry[m_Tab]);
                redraw();
            }
        }

        /// <summary>カメラIDがグローバル番号か</summary>
        public bool isGlobal
        {
            get { return m_TL[0].IsGlobal; }
            // Both timelines share the flag, and recorderLabel reads it from the first one.
            set { m_TL[0].IsGlobal = value; m_TL[1].IsGlobal = value; }
        }

        /// <summary>速度の段階指定ができるか（通常カメラではできない）</summary>
        public bool canShowStepWindow
        {
            get { return pnlStep.IsEnabled; }
            set { pnlStep.IsEnabled = value; }
        }

        /// <summary>通常（横長でない）表示か</summary>
        public bool IsCompactStyle
        {
            get { return !m_IsLong; }
        }

        /// <summary>表示中のタブ（TabIndexes）</summary>
        public int isSelectedTabIndex
        {
            get { return m_Tab; }
        }

        /// <summary>同期再生の早送り方向（1:早送り -1:早戻し 0:なし）</summary>
        public int SyncFFStatus
        {
            get { return m_SyncFFStatus; }
            set { m_SyncFFStatus = value; refreshStatus(); }
        }

        /// <summary>同期再生の速度の段階</summary>
        public int SyncSpeed { get; set; } = 1;

        /// <summary>単独再生で実際に再生しているモニタ（無ければ -1）</summary>
        public int getAllMonitorInstantPlayStatus
        {
            get
            {
                // Returns the first monitor, in dictionary order, that is in a playing state and
                // has no row on the sync timeline; monitors that are on the sync tab are skipped.
                foreach (KeyValuePair<int, PlayStatus> st in m_Status)
                {
                    if (isPlaying(st.Value) && !m_TL[(int)TabIndexes.SYNC].Rows.Exists(r => r.MonitorID == st.Key))
                    {
                        return st.Key;
                    }
                }
                return -1;
            }
        }
        #endregion

        #region 表示の切替
        /// <summary>
        /// 表示モードを切り替える（0:非表示 1:通常表示 2:横長表示）
        /// </summary>
        public void OpenModeControll(int mode)
        {
            // Mode 0 only hides the panel and keeps the current style; any other value shows it,
            // and only 2 selects wide.
            Visibility = (mode == 0) ? Visibility.Collapsed : Visibility.Visible;
            if (mode != 0)
            {
                ChangeLongMode(mode == 2);
            }
        }

        /// <summary>
        /// 横長表示 / 通常表示にする
        /// </summary>
        public void ChangeLongMode(bool isLong)
        {
            m_IsLong = isLong;
            // The button shows the style that a click would switch to.
            btnStyle.Content = isLong ? "Narrow" : "Wide";
        }

        /// <summary>
        /// DVRメニューを開く
        /// </summary>
        public void DVRMenuOpen()
        {
            pnlDVR.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 同期再生のタブを初期状態に戻す（ログアウト時）
        /// </summary>
        public void SyncRefresh()
        {
            // Sync monitors' states are dropped before the rows are cleared, because the rows are
            // what tell which monitors belong to the sync tab.
            foreach (PlayBackTimeline.Row row in m_TL[(int)TabIndexes.SYNC].Rows)
            {
                m_Status.Remove(row.MonitorID);
            }
            m_TL[(int)TabIndexes.SYNC].Rows.Clear();
            // Pending requests are dropped too, so late results for this tab are discarded under
            // setTLResult's rule.
            m_TL[(int)TabIndexes.SYNC].ClearRequests();
            // This setter already refreshes the status line.
            SyncFFStatus = 0;
            SyncSpeed = 1;
            // Empties the checkbox list to match the cleared rows.
            refreshSyncList();
            redraw();
        }
        #endregion

        #region 再生状態・速度
        /// <summary>
        /// モニタの再生状態を設定する
        /// </summary>
        public void setPlayStatus(int monitorID, PlayStatus status)
        {
            // Any monitor ID is stored, including new ones; getPlayStatus falls back to
            // PLAYSTATUS_NONE only for IDs never set.
            m_Status[monitorID] = status;
            refreshStatus();
        }

        /// <summary>
        /// モニタの再生状態（分からなければ PLAYSTATUS_NONE）
        /// </summary>
        public PlayStatus getPlayStatus(int monitorID)
        {
            PlayStatus st;
            // Unknown monitors report PLAYSTATUS_NONE rather than throwing.
            return m_Status.TryGetValue(monitorID, out st) ? st : PlayStatus.PLAYSTATUS_NONE;
        }

        /// <summary>
        /// モニタの再生速度を1段上げる（up=false なら1段目に戻す）
        /// </summary>
        public void SpeedUp(int monitorID, bool up)
        {
            // Steps are capped at MAX_SPEED, so from 5 a further up stays 5; up=false resets to
            // step 1 rather than lowering one step.
            setSpeed(monitorID, up ? Math.Min(getSpeed(monitorID) + 1, MAX_SPEED) : 1);
        }

        /// <summary>
        /// モニタの再生速度の段階
        /// </summary>
        public int getSpeed(int monitorID)
        {
            int speed;
            // Monitors never set count as step 1.
            return m_Speed.TryGetValue(monitorID, out speed) ? speed : 1;
        }

        /// <summary>
        /// モニタの再生速度の段階を設定する
        /// </summary>
        public void setSpeed(int monitorID, int step)
        {
            m_Speed[monitorID] = step;
            refreshStatus();
        }

        /// <summary>
        /// 同期再生の速度を進める。同じ向き（1:早送り -1:早戻し）が続けば1段上げ、向きが変われば1段目から
        /// </summary>
        public void SyncSpeedUp(int direction)
        {
            // The same direction climbs one step, capped at 5, and a change of direction resets to
            // 1. Example: status 1 at speed 2 with direction 1 gives 3, while direction -1 gives
            // 1.
            SyncSpeed = (SyncFFStatus == direction) ? Math.Min(SyncSpeed + 1, MAX_SPEED) : 1;
            // The direction must be compared before it is stored, so this assignment has to follow
            // the speed calculation.
            SyncFFStatus = direction;
            refreshStatus();
        }

        /// <summary>
        /// タブの再生が止まったことを受ける（status が停止なら時刻表示を「停止」にする）
        /// </summary>
        public void opeSliderLock(int status, int syncmode)
        {
            // syncmode goes through tabOf, so any non-zero value marks the sync tab; the flag
            // clears when setPlayTimeUpdate next accepts a position for that tab.
            m_Stopped[tabOf(syncmode)] = (status == PLAYSTATUS_STOP);
            refreshStatus();
        }
        #endregion

        #region 再生ボタン
        /// <summary>停止</summary>
        public void btnStop_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_STOP_BTN); }
        /// <summary>逆再生</summary>
        public void btnReverse_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_BPLAY_BTN); }
        /// <summary>早戻し</summary>
        public void btnRew_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_RW_BTN); }
        /// <summary>一時停止</summary>
        public void btnPause_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_PAUSE_BTN); }
        /// <summary>再生</summary>
        public void btnPlay_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_PLAY_BTN); }
        /// <summary>早送り</summary>
        public void btnFF_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_FF_BTN); }
        /// <summary>コマ戻し</summary>
        private void btnPrevFrame_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_PREVFRAME_BTN); }
        /// <summary>コマ送り</summary>
        private void btnNextFrame_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_NEXTFRAME_BTN); }
        /// <summary>画面選択</summary>
        private void btnViewSelect_Click(object sender, RoutedEventArgs e) { playCtl(PlayCtlElemIndex.P_VIEWSELECT_BTN); }

        /// <summary>
        /// 再生操作を通知する
        /// </summary>
        private void playCtl(PlayCtlElemIndex code)
        {
            if (onPlayCtlElemEvent != null)
            {
                // The code is sent as a short together with the displayed tab, so the handler
                // knows which timeline's monitors to drive.
                onPlayCtlElemEvent(this, new PlayCtlElemEventArg((short)code, m_Tab));
            }
        }

        /// <summary>段階指定の早戻し</summary>
        private void btnStepRew_Click(object sender, RoutedEventArgs e)
        {
            if (onStepSetEvent != null)
            {
                // SelectedIndex 0 maps to step 1; with no selection (-1) the step sent is 0.
                onStepSetEvent(this, new STEPSETArgs((short)PlayCtlElemIndex.P_RW_BTN, cmbStep.SelectedIndex + 1));
            }
        }

        /// <summary>段階指定の早送り</summary>
        private void btnStepFF_Click(object sender, RoutedEventArgs e)
        {
            if (onStepSetEvent != null)
            {
                onStepSetEvent(this, new STEPSETArgs((short)PlayCtlElemIndex.P_FF_BTN, cmbStep.SelectedIndex + 1));
            }
        }

        /// <summary>手動録画開始</summary>
        private void btnRecStart_Click(object sender, RoutedEventArgs e)
        {
            if (onManualRecStartClick != null)
            {
                // The first argument is 1 for start and 0 for stop, so both events carry a
                // distinguishing code.
                onManualRecStartClick(this, new PlayCtlElemEventArg(1, m_Tab));
            }
        }

        /// <summary>手動録画停止</summary>
        private void btnRecStop_Click(object sender, RoutedEventArgs e)
        {
            if (onManualRecStopClick != null)
            {
                onManualRecStopClick(this, new PlayCtlElemEventArg(0, m_Tab));
            }
        }

        /// <summary>カメラ制御画面へ</summary>
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            if (onCameraClick != null)
            {
                onCameraClick(this, e);
            }
        }

        /// <summary>横長 / 通常表示の切替</summary>
        private void btnStyle_Click(object sender, RoutedEventArgs e)
        {
            ChangeLongMode(!m_IsLong);
            // ChangeLongMode has already flipped m_IsLong, so the event raised names the new
            // style.
            EventHandler handler = m_IsLong ? onChangeStyle_L : onChangeStyle_S;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>DVRメニューの開閉</summary>
        private void btnDVRMenu_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the menu, while DVRMenuOpen only shows it.
            pnlDVR.Visibility = (pnlDVR.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>DVRメニュー：設定メニュー操作</summary>
        private void DVRMenu_Click(object sender, RoutedEventArgs e) { dvrCtl(onDVRMenuElemEvent, sender); }
        /// <summary>DVRメニュー：検索</summary>
        private void DVRSearch_Click(object sender, RoutedEventArgs e) { dvrCtl(onDVRSearchElemEvent, sender); }
        /// <summary>DVRメニュー：画面分割</summary>
        private void DVRMultiScreen_Click(object sender, RoutedEventArgs e) { dvrCtl(onDVRMultiScreenElemEvent, sender); }
        /// <summary>DVRメニュー：チャネル選択</summary>
        private void DVRChannel_Click(object sender, RoutedEventArgs e) { dvrCtl(onDVRChannelElemEvent, sender); }

        /// <summary>
        /// DVRメニューのボタン（Tag が制御コード）を通知する
        /// </summary>
        private void dvrCtl(EventHandler<PlayCtlElemEventArg> handler, object button)
        {
            if (handler != null)
            {
                // Tag must be a numeric string within short range, or the parse throws here.
                handler(this, new PlayCtlElemEventArg(short.Parse((string)((Button)button).Tag, CultureInfo.InvariantCulture), m_Tab));
            }
        }

        /// <summary>タブの切替</summary>
        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent builds the tree, before rbSync is
            // assigned; the early return skips that pass.
            if (rbSync == null)
            {
                return;
            }
            int tab = (rbSync.IsChecked == true) ? (int)TabIndexes.SYNC : (int)TabIndexes.INSTANT;
            // Saves the leaving tab's inputs before m_Tab changes, because getDateTime reads the
            // controls only for the displayed tab.
            m_Entry[m_Tab] = getDateTime(m_Tab);
            m_Tab = tab;
            // The arriving tab's stored entry is put back into the shared inputs.
            showEntry(m_Entry[tab]);
            // The sync checkbox list is visible only on the sync tab.
            lstSync.Visibility = (tab == (int)TabIndexes.SYNC) ? Visibility.Visible : Visibility.Collapsed;
            refreshStatus();
            redraw();
        }
        #endregion

        #region 日時
        /// <summary>
        /// 単独再生のタブで選んだ日時
        /// </summary>
        public DateTime getDateTime()
        {
            return getDateTime((int)TabIndexes.INSTANT);
        }

        /// <summary>
        /// タブで選んだ日時（日付と時刻の入力。読めない入力は前の値）
        /// </summary>
        public DateTime getDateTime(int tab)
        {
            // Any non-zero tab value is treated as sync.
            tab = tabOf(tab);
            // A hidden tab returns the value saved when it was last left.
            if (tab != m_Tab)
            {
                return m_Entry[tab];
            }
            DateTime time;
            // Needs both a picked date and a time text that matches the current pattern; only the
            // parsed TimeOfDay is used.
            if (dpDate.SelectedDate.HasValue &&
                DateTime.TryParseExact(txtTime.Text, timePattern(), CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out time))
            {
                // Example: a picked day and the text 13:45:00 combine to that day at 13:45:00. A
                // failed parse leaves the last stored value in place and returns it.
                m_Entry[tab] = dpDate.SelectedDate.Value.Date + time.TimeOfDay;
            }
            return m_Entry[tab];
        }

        /// <summary>
        /// タブのタイムラインの現在位置（再生位置、又はタイムラインで選んだ日時）
        /// </summary>
        public DateTime getProcTime(int tab)
        {
            // Cursor is moved by position reports, clicks, day steps, Go To and TLReDraw.
            return m_TL[tabOf(tab)].Cursor;
        }

        /// <summary>指定日時へ移動（入力した日時をタイムラインの位置にして通知する）</summary>
        private void btnGoTo_Click(object sender, RoutedEventArgs e)
        {
            // Uses the displayed tab's inputs; an unreadable time keeps the last good one.
            m_TL[m_Tab].Cursor = getDateTime(m_Tab);
            redraw();
            if (onGoToDateClick != null)
            {
                // The event carries only the tab; the new position can be read back through
                // getProcTime.
                onGoToDateClick(this, new PlayCtlElemEventArg(0, m_Tab));
            }
        }

        /// <summary>前の日</summary>
        private void btnPrevDay_Click(object sender, RoutedEventArgs e) { moveDay(-1); }
        /// <summary>次の日</summary>
        private void btnNextDay_Click(object sender, RoutedEventArgs e) { moveDay(1); }

        /// <summary>
        /// タイムラインを日単位で動かし、その日で更新を求める
        /// </summary>
        private void moveDay(int days)
        {
            PlayBackTimeline tl = m_TL[m_Tab];
            // Keeps the time of day, so 13:45 on one day becomes 13:45 on the next.
            tl.Cursor = tl.Cursor.AddDays(days);
            // LoadedDay follows the new day, so setPlayTimeUpdate's reload window is measured from
            // it.
            tl.LoadedDay = tl.Cursor.Date;
            showEntry(tl.Cursor);
            redraw();
            if (onTLRenew != null)
            {
                // Asks the host to fetch names and recorded data for the new day.
                onTLRenew(m_Tab, tl.Cursor);
            }
        }

        /// <summary>タイムラインのクリック：その時刻を現在位置と日時入力にする</summary>
        private void cvTimeline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The left LABEL_WIDTH pixels hold row names; clicks there, or on a canvas no wider
            // than that, are ignored.
            double width = cvTimeline.ActualWidth - LABEL_WIDTH;
            double x = e.GetPosition(cvTimeline).X - LABEL_WIDTH;
            if (width <= 0 || x < 0)
            {
                return;
            }
            PlayBackTimeline tl = m_TL[m_Tab];
            // Maps x across the 24-hour width: with width 960, x 480 gives 43200 seconds, i.e.
            // 12:00:00 on the cursor's day; Floor drops partial seconds.
            tl.Cursor = tl.Cursor.Date.AddSeconds(Math.Floor(x / width * 86400));
            showEntry(tl.Cursor);
            // No event is raised here.
            redraw();
        }

        /// <summary>
        /// 日時入力に日時を表示する
        /// </summary>
        private void showEntry(DateTime time)
        {
            dpDate.SelectedDate = time.Date;
            // Written with the same pattern and culture that getDateTime parses with, so the text
            // reads back unchanged.
            txtTime.Text = time.ToString(timePattern(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 時刻入力の形式
        /// </summary>
        private string timePattern()
        {
            // Index 0 selects the 24-hour pattern and 1 the 12-hour one.
            return DayTimeFormat.TimePattern(m_Time24H ? 0 : 1);
        }
        #endregion

        #region 時計
        /// <summary>
        /// タイムラインの時計を動かす / 止める。動いている間は毎秒 onTLGetTime、
        /// 1分毎に onTLAutoRenew を通知する
        /// </summary>
        public void opeTLClock(bool start)
        {
            if (start)
            {
                // A second start while the timer is running leaves the tick count alone, so the
                // minute cycle is not restarted.
                if (!m_Clock.IsEnabled)
                {
                    // Starting from 0 makes the first auto refresh come 60 ticks after the start.
                    m_ClockTicks = 0;
                    m_Clock.Start();
                }
            }
            else
            {
                // Stopping keeps m_ClockTicks; the next start resets it.
                m_Clock.Stop();
            }
        }

        /// <summary>時計の刻み</summary>
        private void m_Clock_Tick(object sender, EventArgs e)
        {
            if (onTLGetTime != null)
            {
                // Each second asks the host for the current time of the displayed tab.
                onTLGetTime(m_Tab);
            }
            // Pre-increment, so ticks 60, 120 and so on raise onTLAutoRenew with the displayed
            // tab's cursor.
            if (++m_ClockTicks % AUTO_RENEW_TICKS == 0)
            {
                if (onTLAutoRenew != null)
                {
                    onTLAutoRenew(m_Tab, m_TL[m_Tab].Cursor);
                }
            }
        }

        /// <summary>
        /// モニタから通知された再生位置を受ける。その行のタイムラインの位置を動かし、
        /// 読み込んだ範囲（前日〜翌日）を出れば読み込み直しを求める。単独再生でモニタのカメラが
        /// 前回の通知から変わっていれば更新（表示名と録画データ）を求める
        /// </summary>
        /// <param name="monitorID">モニタID</param>
        /// <param name="playTime">再生位置</param>
        /// <param name="playMode">再生モード（PLAY_MODE）</param>
        /// <param name="syncmode">タイムライン (0:単独再生 1:同期再生)</param>
        /// <param name="statusCache">モニタ毎の表示状態 [ウィンドウ, 画面, 0:モニタID 1:カメラのユニットID 2:カメラID]</param>
        public void setPlayTimeUpdate(int monitorID, DateTime playTime, int playMode, int syncmode, int[,,] statusCache)
        {
            int tab = tabOf(syncmode);
            PlayBackTimeline tl = m_TL[tab];
            // Positions for monitors without a row on that timeline are dropped, leaving the
            // cursor and the stop flag untouched.
            PlayBackTimeline.Row row = tl.Rows.Find(r => r.MonitorID == monitorID);
            if (row == null)
            {
                return;
            }
            // Every row's report moves the one cursor of that timeline, so with several sync rows
            // the latest report wins.
            tl.Cursor = playTime;
            // A report means playback is running again, which clears the Stop display.
            m_Stopped[tab] = false;
            // Only single playback tracks the camera; sync reports get NO_CACHE and never count as
            // a change.
            int camKey = (tab == (int)TabIndexes.INSTANT) ? camKeyOf(monitorID, statusCache) : NO_CACHE;
            // A change needs two known keys in a row that differ, so the first known key only
            // primes m_LastCamKey; an unknown key neither counts nor overwrites it.
            bool changed = (camKey != NO_CACHE && m_LastCamKey != NO_CACHE && camKey != m_LastCamKey);
            if (camKey != NO_CACHE)
            {
                m_LastCamKey = camKey;
            }
            if (changed)
            {
                // A camera change takes precedence over the range check and asks for a full renew
                // instead of a reload.
                tl.LoadedDay = playTime.Date;
                if (onTLRenew != null)
                {
                    onTLRenew(tab, playTime);
                }
            }
            else if (playTime < tl.LoadedDay.AddDays(-1) || playTime >= tl.LoadedDay.AddDays(2))
            {
                // Reached without a camera change when playTime leaves [LoadedDay-1, LoadedDay+2).
                // With LoadedDay at day D's midnight, D-1 00:00 up to just before D+2 00:00 stays
                // in range; outside it, the window recentres on playTime's day and the host is
                // asked to reload.
                tl.LoadedDay = playTime.Date;
                if (onTLReload != null)
                {
                    onTLReload(tab, playTime);
                }
            }
            // Status and canvas are rebuilt once for every accepted report.
            refreshStatus();
            redraw();
        }

        /// <summary>
        /// モニタに表示中のカメラのキー（録画機だけなら -1、モニタが見つからなければ NO_CACHE）
        /// </summary>
        private int camKeyOf(int monitorID, int[,,] cache)
        {
            // A missing cache, or one whose last dimension is shorter than 3, cannot give unit and
            // camera, so the result is unknown.
            if (cache == null || cache.GetLength(2) < 3)
            {
                return NO_CACHE;
            }
            // Scans windows, then panes, and stops at the first entry whose slot 0 equals the
            // monitor ID.
            for (int w = 0; w < cache.GetLength(0); w++)
            {
                for (int i = 0; i < cache.GetLength(1); i++)
                {
                    if (cache[w, i, 0] == monitorID)
                    {
                        int unit = cache[w, i, 1];
                        int cam = cache[w, i, 2];
                        // Camera -1 stays -1. With global numbering or unit 0 the camera ID is the
                        // key; otherwise unit and camera combine, e.g. unit 3 and camera 12 give
                        // 300012, which recorderLabel splits back with % 100000.
                        return (cam == -1) ? -1 : (isGlobal || unit == 0) ? cam : unit * 100000 + cam;
                    }
                }
            }
            return NO_CACHE;
        }
        #endregion

        #region タイムライン
        /// <summary>
        /// カメラの行を設定する。flag 0 はそのタイムラインの行を全て消す
        /// </summary>
        /// <param name="monitorID">モニタID</param>
        /// <param name="camKey">カメラのキー</param>
        /// <param name="cameraName">カメラ名</param>
        /// <param name="flag">1:設定 0:消去</param>
        /// <param name="syncmode">タイムライン (0:単独再生 1:同期再生)</param>
        /// <param name="text">添える文言（無信号など）</param>
        public void setUpdateStringObj(int monitorID, int camKey, string cameraName, int flag, int syncmode, string text)
        {
            // Camera rows carry recKey -1, and setUpdateStringObjRec passes camKey -1 instead.
            setRow(monitorID, camKey, -1, cameraName, flag, syncmode, text);
        }

        /// <summary>
        /// 録画機だけの行を設定する。flag 0 はそのタイムラインの行を全て消す
        /// </summary>
        public void setUpdateStringObjRec(int monitorID, int recKey, string recorderName, int flag, int syncmode, string text)
        {
            setRow(monitorID, -1, recKey, recorderName, flag, syncmode, text);
        }

        /// <summary>
        /// 行を設定する（単独再生は1行だけ）
        /// </summary>
        private void setRow(int monitorID, int camKey, int recKey, string name, int flag, int syncmode, string text)
        {
            PlayBackTimeline tl = m_TL[tabOf(syncmode)];
            // Single playback keeps just one row, so every call there replaces it; flag 0 clears
            // either timeline.
            if (flag == 0 || syncmode == (int)TabIndexes.INSTANT)
            {
                tl.Rows.Clear();
            }
            if (flag != 0)
            {
                // The title begins with the camera key, or with the recorder key when camKey is
                // negative, padded to seven digits: key 12 gives 0000012.
                string title = ((camKey >= 0) ? camKey : recKey).ToString("D7") + " " + name;
                if (!string.IsNullOrEmpty(text))
                {
                    title += " (" + text + ")";
                }
                tl.SetRow(monitorID, camKey, recKey, title);
            }
            // Checkboxes are rebuilt from the sync rows and take their state from each row's
            // Selected.
            refreshSyncList();
            refreshStatus();
            redraw();
        }

        /// <summary>
        /// タイムラインで選ばれているカメラ（データベースへの問い合わせ用に 'キー' の形）
        /// </summary>
        public string[] getSelectedCamID(int syncmode)
        {
            return m_TL[tabOf(syncmode)].SelectedCamIDs();
        }

        /// <summary>
        /// タイムラインで選ばれているモニタ
        /// </summary>
        public int[] getSelectedMonID(int syncmode)
        {
            return m_TL[tabOf(syncmode)].SelectedMonIDs();
        }

        /// <summary>
        /// タイムラインの位置を日時にして描き直す
        /// </summary>
        public void TLReDraw(DateTime date, int syncmode)
        {
            // Sets both the cursor and LoadedDay, so the next reload check is measured from this
            // day.
            PlayBackTimeline tl = m_TL[tabOf(syncmode)];
            tl.Cursor = date;
            tl.LoadedDay = date.Date;
            redraw();
        }

        /// <summary>アラームID → 発生元カメラIDの対応（アラームの帯をカメラの行に置く）</summary>
        public void setAlm2CamDic(Dictionary<int, int> dic)
        {
            // Both timelines get the same map.
            m_TL[0].SetAlm2Cam(dic);
            m_TL[1].SetAlm2Cam(dic);
        }

        /// <summary>カメラのキー → "ユニットID,録画機IPアドレス"（行に録画機を表示する）</summary>
        public void setCam2RecIPADic(Dictionary<int, string> dic)
        {
            // The redraw shows the new recorder labels on the displayed tab.
            m_TL[0].SetCam2RecIPA(dic);
            m_TL[1].SetCam2RecIPA(dic);
            redraw();
        }

        /// <summary>問い合わせ中の要求と受け取ったデータを消す（現在位置の日の読み込み直しの前）</summary>
        public void ClearRecordIDS(int syncmode)
        {
            PlayBackTimeline tl = m_TL[tabOf(syncmode)];
            // With the pending requests dropped, results still in flight for this tab are
            // discarded when they arrive.
            tl.ClearRequests();
            // LoadedDay is realigned to the cursor's day before new requests are added with
            // AddRecordIDS.
            tl.LoadedDay = tl.Cursor.Date;
            redraw();
        }

        /// <summary>問い合わせ中の要求を足す</summary>
        public void AddRecordIDS(int syncmode, string ipa, int reqType)
        {
            // Must be registered before the matching setTLResult arrives, or that result is thrown
            // away.
            m_TL[tabOf(syncmode)].AddRequest(ipa, reqType);
        }

        /// <summary>問い合わせ中の要求を除く（問い合わせに失敗した）</summary>
        public void DelRecordIDS(int syncmode, string ipa, int reqType)
        {
            m_TL[tabOf(syncmode)].DelRequest(ipa, reqType);
            // The redraw refreshes the loading marker in the date heading.
            redraw();
        }

        /// <summary>
        /// データベースの結果（ClsPostgreSQLAcc.onRecordDataReturn / onAlmDataReturn）を受け取って描く。
        /// 録画データは列 CameraID, StartTime, EndTime、アラーム履歴は列 AlarmID, AlarmTime。
        /// 問い合わせ中（AddRecordIDS 済み）でない結果は捨てる。別スレッドからも呼べる
        /// </summary>
        /// <param name="syncmode">タイムライン (0:単独再生 1:同期再生)</param>
        /// <param name="ipa">問い合わせたサーバのIPアドレス</param>
        /// <param name="reqType">AddRecordIDS に渡した要求の種別</param>
        /// <param name="dt">結果（失敗時はnull）</param>
        public void setTLResult(int syncmode, string ipa, int reqType, DataTable dt)
        {
            // Calls from other threads are queued to the UI thread with the same arguments and
            // return at once, so results are applied in dispatch order.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => setTLResult(syncmode, ipa, reqType, dt)));
                return;
            }
            // TakeResult decides whether the result matches a pending request, and only an
            // accepted result triggers a redraw.
            if (m_TL[tabOf(syncmode)].TakeResult(ipa, reqType, dt))
            {
                redraw();
            }
        }

        /// <summary>ASR500 カメラIDの表（写しを持ち、行の録画機の表示に使う）</summary>
        public void SetASR500CamID(DataTable dt)
        {
            // A copy is kept, so later changes to the caller's table do not show; null clears it.
            m_ASR500CamID = dt?.Copy();
        }

        /// <summary>VI-SVR カメラIDの表（写しを持ち、行の録画機の表示に使う）</summary>
        public void SetVISVRCamID(DataTable dt)
        {
            m_VISVRCamID = dt?.Copy();
        }

        /// <summary>録画機の切替履歴（写しを持ち、予備録画機が録画した期間を行に描く）</summary>
        public void SetRecorderHistory(DataTable dt)
        {
            m_RecorderHistory = dt?.Copy();
            // Only the history setter redraws; the two ID tables take effect at the next redraw.
            redraw();
        }
        #endregion

        #region 描画
        /// <summary>大きさが変わったら描き直す</summary>
        private void cvTimeline_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Pixel positions depend on ActualWidth, so any resize rebuilds the canvas.
            redraw();
        }

        /// <summary>
        /// 表示中のタブのタイムライン（現在位置の日の0時〜24時）を描く：時刻目盛り、行毎の録画の帯（青）、
        /// 予備録画機が録画した期間（橙）、アラーム（赤）、現在位置（線）
        /// </summary>
        private void redraw()
        {
            // Returns while the canvas has not been created yet.
            if (cvTimeline == null)
            {
                return;
            }
            // Everything is redrawn from state each time; clearing first also leaves an empty
            // canvas when it is too narrow to draw on.
            cvTimeline.Children.Clear();
            PlayBackTimeline tl = m_TL[m_Tab];
            double width = cvTimeline.ActualWidth - LABEL_WIDTH;
            if (width <= 0)
            {
                return;
            }
            // Only the cursor's calendar day is drawn, midnight to midnight.
            DateTime from = tl.Cursor.Date;
            DateTime to = from.AddDays(1);
            // Example: ActualWidth 1120 gives a width of 960, and 06:00 maps to 160 + 0.25 × 960 =
            // 400.
            Func<DateTime, double> xOf = t => LABEL_WIDTH + (t - from).TotalSeconds / 86400 * width;

            // The date heading gains " ..." while the timeline reports that it is loading.
            addText(DayTimeFormat.Format(from, DayTimeFormat.DatePattern(m_DayFormat)) + (tl.IsLoading ? " ..." : string.Empty), 0, 0);
            // Hour labels are placed every three hours, 00:00 through 21:00.
            for (int h = 0; h < 24; h += 3)
            {
                addText(h.ToString("D2") + ":00", xOf(from.AddHours(h)), 0);
            }
            double y = AXIS_HEIGHT;
            foreach (PlayBackTimeline.Row row in tl.Rows)
            {
                // Recorder-only rows (CamKey negative) get no recorder lookup, no bars and no
                // alarms.
                string rec = (row.CamKey >= 0) ? tl.RecorderOf(row.CamKey) : string.Empty;
                addText(row.Title + recorderLabel(rec, row.CamKey), 0, y);
                if (row.CamKey >= 0)
                {
                    foreach (KeyValuePair<PlayBackTimeline.Span, DataRow> bk in PlayBackTimeline.BackupPeriods(m_RecorderHistory, rec))
                    {
                        // Overlap test: a period ending exactly at this day's midnight, or
                        // starting at the next midnight, is skipped.
                        if (bk.Key.End > from && bk.Key.Start < to)
                        {
                            DateTime s = bk.Key.Start < from ? from : bk.Key.Start;
                            DateTime e = bk.Key.End > to ? to : bk.Key.End;
                            addRect(xOf(s), y + ROW_HEIGHT - 4, Math.Max(1, xOf(e) - xOf(s)), 3, Brushes.Orange);
                        }
                    }
                    foreach (PlayBackTimeline.Span bar in tl.GetBars(row.CamKey, from, to))
                    {
                        // Recording bars are inset 4 pixels top and bottom, and a bar narrower
                        // than one pixel is still drawn 1 pixel wide.
                        addRect(xOf(bar.Start), y + 4, Math.Max(1, xOf(bar.End) - xOf(bar.Start)), ROW_HEIGHT - 8, Brushes.SteelBlue);
                    }
                    foreach (DateTime alm in tl.GetAlarms(row.CamKey, from, to))
                    {
                        // Each alarm is a 2-pixel red mark across the full row height.
                        addRect(xOf(alm), y, 2, ROW_HEIGHT, Brushes.Red);
                    }
                }
                y += ROW_HEIGHT;
            }
            // The cursor line spans all rows or the canvas height, whichever is larger.
            addRect(xOf(tl.Cursor), 0, 1, Math.Max(y, cvTimeline.ActualHeight), Brushes.Black);
        }

        /// <summary>
        /// 行に添える録画機の表示 [IPアドレス #録画機側のカメラID]（ASR500 / VI-SVR の表にあれば ID を付ける）
        /// </summary>
        private string recorderLabel(string ipa, int camKey)
        {
            // An empty address means no recorder is known for the camera, so there is no label.
            if (ipa.Length == 0)
            {
                return string.Empty;
            }
            // The lookup uses the camera's own number: with global IDs the key itself, otherwise
            // the remainder after the unit part, e.g. 300012 gives 12.
            string camID = (m_TL[0].IsGlobal ? camKey : camKey % 100000).ToString();
            // The two camera ID tables are tried in order, and the first row whose IPA and
            // ASCCamLID match supplies the recorder-side ID from the column named beside that
            // table.
            foreach (KeyValuePair<DataTable, string> table in new[] {
                new KeyValuePair<DataTable, string>(m_ASR500CamID, "ASR500CamID"),
                new KeyValuePair<DataTable, string>(m_VISVRCamID, "VISVRCamID") })
            {
                // A null table is skipped through ?., which leaves row null.
                DataRow row = table.Key?.Rows.Cast<DataRow>().FirstOrDefault(r =>
                    Convert.ToString(r["IPA"]) == ipa && Convert.ToString(r["ASCCamLID"]) == camID);
                if (row != null)
                {
                    return " [" + ipa + " #" + Convert.ToString(row[table.Value]) + "]";
                }
            }
            // Without a match, the label shows only the address.
            return " [" + ipa + "]";
        }

        /// <summary>文字を置く</summary>
        private void addText(string text, double x, double y)
        {
            TextBlock tb = new TextBlock { Text = text };
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            cvTimeline.Children.Add(tb);
        }

        /// <summary>四角を置く</summary>
        private void addRect(double x, double y, double w, double h, Brush fill)
        {
            Rectangle r = new Rectangle { Width = w, Height = h, Fill = fill };
            Canvas.SetLeft(r, x);
            Canvas.SetTop(r, y);
            cvTimeline.Children.Add(r);
        }

        /// <summary>
        /// 状態表示（表示中のタブのモニタの再生状態と速度、時計）を更新する
        /// </summary>
        private void refreshStatus()
        {
            // Returns while the status text block has not been created yet.
            if (txtStatus == null)
            {
                return;
            }
            PlayBackTimeline tl = m_TL[m_Tab];
            List<string> parts = new List<string>();
            // Lists only the monitors selected on the displayed tab, each as "ID:status xstep".
            foreach (int mon in tl.SelectedMonIDs())
            {
                parts.Add(mon.ToString() + ":" + getPlayStatus(mon).ToString() + " x" + getSpeed(mon).ToString());
            }
            // The shared fast-forward or rewind speed is added only on the sync tab, and only
            // while a direction is set.
            if (m_Tab == (int)TabIndexes.SYNC && SyncFFStatus != 0)
            {
                parts.Add((SyncFFStatus > 0 ? "FF x" : "REW x") + SyncSpeed.ToString());
            }
            txtStatus.Text = string.Join("  ", parts);
            // A stop reported by opeSliderLock replaces the clock text with Stop until the next
            // accepted position report.
            txtClock.Text = m_Stopped[m_Tab] ? "Stop" :
                DayTimeFormat.Format(tl.Cursor, DayTimeFormat.DatePattern(m_DayFormat) + " " + timePattern());
        }

        /// <summary>
        /// 同期再生の行の一覧（選択のチェック付き）を作り直す
        /// </summary>
        private void refreshSyncList()
        {
            // The list is rebuilt from scratch, so checkbox objects are not kept between calls;
            // the selection lives in each row's Selected.
            lstSync.Items.Clear();
            foreach (PlayBackTimeline.Row row in m_TL[(int)TabIndexes.SYNC].Rows)
            {
                // Tag holds the row itself, so the click handler can write the selection back.
                CheckBox chk = new CheckBox { Content = paneName(row.MonitorID) + " " + row.Title, IsChecked = row.Selected, Tag = row };
                chk.Click += new RoutedEventHandler(chkSync_Click);
                lstSync.Items.Add(chk);
            }
        }

        /// <summary>
        /// 同期再生の行のチェック：行の選択を変えて状態表示を更新する
        /// </summary>
        private void chkSync_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and anything but true counts as unselected.
            CheckBox chk = (CheckBox)sender;
            ((PlayBackTimeline.Row)chk.Tag).Selected = (chk.IsChecked == true);
            refreshStatus();
        }

        /// <summary>
        /// モニタの表示名（ウィンドウ番号-画面番号。ホームモニタから数える）
        /// </summary>
        private string paneName(int monitorID)
        {
            // Windows with a home ID of 0 or less are skipped. A monitor belongs to the first
            // window whose 16 IDs, counted from home, contain it. Example: home 17 and monitor 20
            // give 2-4.
            for (int w = 0; w < homeMonitorID.Length; w++)
            {
                if (homeMonitorID[w] > 0 && homeMonitorID[w] <= monitorID && monitorID < homeMonitorID[w] + MAX_PANE)
                {
                    return (w + 1).ToString() + "-" + (monitorID - homeMonitorID[w] + 1).ToString();
                }
            }
            // Outside every window, the plain monitor ID is shown.
            return monitorID.ToString();
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// モード / タブの値をタブの添字にする（0 以外は同期再生）
        /// </summary>
        private static int tabOf(int syncmode)
        {
            // Any value other than single playback maps to sync.
            return (syncmode == (int)TabIndexes.INSTANT) ? (int)TabIndexes.INSTANT : (int)TabIndexes.SYNC;
        }

        /// <summary>
        /// 再生中の状態か
        /// </summary>
        private static bool isPlaying(PlayStatus st)
        {
            // Any other state, such as STOP or PLAYSTATUS_NONE, counts as not playing.
            return st == PlayStatus.PLAY || st == PlayStatus.PLAYSTATUS_REVERSE_PLAY || st == PlayStatus.PLAYSTATUS_BPLAY ||
                   st == PlayStatus.PLAYSTATUS_SPEED_UP || st == PlayStatus.PLAYSTATUS_SPEED_DW;
        }
        #endregion
    }
}
