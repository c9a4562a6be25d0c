/*
 * Hosts a face-matching panel in a window and exposes it through IFaceMatchingBase. Most members
 * forward to the panel in uc_Face, and the panel's video, alarm, message and operation-log events
 * are re-raised to this window's subscribers. The panel is created here or supplied by the caller,
 * added to grd_Main after InitializeComponent, and detached in Dispose. Closing only hides the
 * window, so Show, ShowByAlarm and ShowByAlarmListClick bring back the same instance and refresh
 * the calendar, alarm list or alarm tab. SetDispData applies saved bounds and defers maximizing
 * until the next activation.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;
using ASM970.control.GUI.FMPanel.FaceMatching.Utilitys;
using ASM970.Lib.XML;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;


namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Interaction logic for FMWindow.xaml
    /// </summary>
    public partial class FMWindow : ucDateTimeContainWindow, IFaceMatchingBase
    {
        /// <summary>
        /// The constructor taking a UCFaceMatchingBase hosts the caller's panel; the parameterless
        /// constructor creates its own.
        /// </summary>
        private UCFaceMatchingBase uc_Face = null;

        /// <summary>
        /// Set by SetDispData when maximized is 1 and consumed by uc_Main_Activated, which clears
        /// it. Maximizing therefore happens once per request even if Activated fires repeatedly.
        /// </summary>
        private bool _fNeedMaximized = false;

        /// <summary>
        /// Re-raised from PageView_VideoControl with this window, not the panel, as sender.
        /// </summary>
        public event VideoControlEventHandler VideoControl;
        /// <summary>
        /// Re-raised from uc_Face_FaceMatchingAlarmEvent with this window as sender and the panel's
        /// event args unchanged.
        /// </summary>
        public event EventHandler<UCFaceMatchingBase.AlarmNoticeEventArgs> FaceMatchingAlarmEvent;

        /// <summary>
        /// Raised with the message string itself as sender and null event args.
        /// </summary>
        public event EventHandler onMsgDisplay;
        /// <summary>
        /// Raised with the panel's original sender and null args. Only the constructor taking a
        /// panel subscribes to the panel's onOpeLogWrite.
        /// </summary>
        public event EventHandler onOpeLogWrite;

        /// <summary>
        /// XMLサーバデータ
        /// </summary>
        public XMLServerInfo XMLSververInfo { get; set; }

        /// <summary>
        /// アラームが出力された際、アラームページに自動で切り替えるかどうか
        /// </summary>
        public bool AlarmAutoChange
        {
            // Every property in this group reads or writes the panel directly, so uc_Face must
            // already be set. Both constructors do that before returning.
            set { uc_Face.AlarmAutoChange = value; }
            get { return uc_Face.AlarmAutoChange; }
        }

        /// <summary>
        /// 初期表示で類似度スライドWindowを表示するかどうか
        /// </summary>
        public bool SimilarityVisibled
        {
            set { uc_Face.SimilarityVisibled = value; }
            get { return uc_Face.SimilarityVisibled; }
        }

        /// <summary>
        /// Read-only: the value comes from the panel's similarity slider and cannot be set through
        /// this window.
        /// </summary>
        public int ThumbSlideValue 
        {
            get { return uc_Face.ThumbSlideValue; }
        }

        /// <summary>
        /// レポートページを表示するかどうか
        /// </summary>
        public bool ReportPageVisibled
        {
            set { uc_Face.ReportPageVisibled = value; }
            get { return uc_Face.ReportPageVisibled; }
        }

        /// <summary>
        /// 開始画面設定。
        /// </summary>
        public int StartPage
        {
            set { uc_Face.StartPage = value; }
            get { return uc_Face.StartPage; }
        }

        /// <summary>
        /// 最新のアラームリストを取得するかどうか。
        /// </summary>
        public bool GetLatestAlarm
        {
            get { return uc_Face.GetLatestAlarm; }
            set { uc_Face.GetLatestAlarm = value; }
        }

        /// <summary>
        /// アラーム削除時の確認画面表示するかどうか。
        /// </summary>
        public bool ConfirmAlmDel
        {
            get { return uc_Face.ConfirmAlmDel; }
            set { uc_Face.ConfirmAlmDel = value; }
        }

        /// <summary>
        /// アラームを削除したら、元に戻すかどうか
        /// </summary>
        public bool IsAlarmDeletePerfectry
        {
            get { return uc_Face.IsAlarmDeletePerfectry; }
            set { uc_Face.IsAlarmDeletePerfectry = value; }
        }

        /// <summary>
        /// 操作ログ開始パラメータを設定
        /// </summary>
        public string OpeLogStartUpParameter 
        {
            get { return uc_Face.OpeLogStartUpParameter; }
            set { uc_Face.OpeLogStartUpParameter = value; }
        }

        /// <summary>
        /// KnowWhoサーバ有効かどうか。
        /// </summary>
        public bool IsKnowWhoServerEnabled
        {
            // Read-only pass-through of the panel's state.
            get { return uc_Face.IsKnowWhoServerEnabled; }
        }

        /// <summary>
        /// KnowWho Searchスレッド起動中かどうか
        /// </summary>
        public bool IsSearchTheadStarting
        {
            // Read-only pass-through of the panel's search-thread state.
            get { return uc_Face.IsSearchTheadStarting; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FMWindow()
        {
            // InitializeComponent must run first because it creates grd_Main, which receives the
            // panel.
            this.InitializeComponent();
            this.uc_Face = new UCFaceMatchingBase();
            this.grd_Main.Children.Add(uc_Face);
            uc_Face.VideoControl += new VideoControlEventHandler(PageView_VideoControl);
            uc_Face.FaceMatchingAlarmEvent += new EventHandler<UCFaceMatchingBase.AlarmNoticeEventArgs>(uc_Face_FaceMatchingAlarmEvent);
            uc_Face.onMsgDisplay += new EventHandler(uc_Face_onMsgDisplay);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FMWindow(UCFaceMatchingBase faceBase)
        {
            this.InitializeComponent();

            this.uc_Face = faceBase;
            this.grd_Main.Children.Add(uc_Face);
            // NaN width and height mean automatic size in WPF. Together with Stretch alignment
            // they make the supplied panel fill the grid, whatever fixed size it carried before.
            uc_Face.Width = double.NaN;
            uc_Face.Height = double.NaN;
            uc_Face.HorizontalAlignment = HorizontalAlignment.Stretch;
            uc_Face.VerticalAlignment = VerticalAlignment.Stretch;

            uc_Face.VideoControl += new VideoControlEventHandler(PageView_VideoControl);
            uc_Face.FaceMatchingAlarmEvent += new EventHandler<UCFaceMatchingBase.AlarmNoticeEventArgs>(uc_Face_FaceMatchingAlarmEvent);
            uc_Face.onMsgDisplay += new EventHandler(uc_Face_onMsgDisplay);
            uc_Face.onOpeLogWrite += new EventHandler(uc_Face_onOpeLogWrite);
        }


        /// <summary>
        /// 各言語を指定する。
        /// </summary>
        /// <param name="langType">指定言語</param>
        public void SetCulture(int langType)
        {
            // The base window's culture is changed first, then the panel's.
            base.SetCulture(langType);
            uc_Face.SetCulture(langType);
        }

        /// <summary>
        /// スナップショットと類似度リストパネルの年月日時刻表示を指定年月日フォーマットに変更する。
        /// </summary>
        /// <param name="dayType">年月日の表示タイプ</param>
        /// <param name="timeType">時刻の表示タイプ</param>
        public void SetDayFormat(int dayType, int timeType)
        {
            base.SetDayFormat(dayType, timeType);
            uc_Face.SetDayFormat(dayType, timeType);
        }

        /// <summary>
        /// 類似度スライドWindowの設定値データをセットする
        /// </summary>
        /// <param name="setting">設定済みTHUMB画像類似度パネル</param>
        public void SetFaceData(Dictionary<string, int> setting)
        {
            uc_Face.SetFaceData(setting);
        }

        public void SetupDataFromXML()
        {
            // The window's XMLSververInfo must be assigned before this call. It is handed to the
            // panel just before the panel reads its setup data.
            uc_Face.XMLSververInfo = this.XMLSververInfo;
            uc_Face.SetupDataFromXML();
        }

        #region IFaceMatchingBase メンバ
        /// <summary>
        /// ウィンドウを閉じます。
        /// </summary>
        public void Close()
        {
            // Window.Close is not virtual, so this method hides it. Calls through an FMWindow or
            // IFaceMatchingBase reference only hide the window. A call through a Window reference
            // reaches the real close, which Window_Closing then cancels and also turns into a
            // hide. Any exception from hiding is caught and discarded.
            try
            {
                OpeClose();
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }
        }

        /// <summary>
        /// ウィンドウを表示します。
        /// </summary>
        public void Show(bool def, int settingWidth)
        {
            // Restoring from minimized is recorded so that a restored window gets its calendar
            // reset like a newly shown one.
            bool fMinimizedNow = false;
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
                fMinimizedNow = true;//以前最小化該當フラグ
            }

            //元画面状態が再表示または初期Disp
            if (this.Visibility != Visibility.Visible
                || fMinimizedNow)
            {
                //カレンダー日付を初期化
                uc_Face.InitCalendar();
            }

            // This check must come before Visibility is set below. It reloads the alarm list only
            // when the window was hidden, not when it was just minimized.
            if (this.Visibility != Visibility.Visible && GetLatestAlarm)
            {
                //「最新のアラームリストを取得」
                uc_Face.AlarmListInit();
            }
            this.Activate();
            this.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// ウィンドウ最上表示します。
        /// </summary>
        public void ShowByAlarm(bool def, int settingWidth)
        {
            // Trace: a minimized window is restored, activated, shown, switched to StartPage 0 and
            // the alarm tab. The later block then repeats the calendar reset and tab switch
            // because fMinimizedNow is true, while the alarm list is not reloaded since the window
            // is already visible. A hidden, non-minimized window reloads the list if
            // GetLatestAlarm is set, resets the calendar, shows and selects the alarm tab. An
            // already visible, normal window is left untouched.
            bool fMinimizedNow = false;
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
                fMinimizedNow = true;//以前最小化該當フラグ

                // FIX-UP for show actived sometimes
                this.Activate();

                if (this.Visibility != Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                }

                if (StartPage != 0)
                {
                    StartPage = 0;
                }

                //アラームページに切替
                SelectAlarmTab();
            }

            // Only true for a hidden window that was not minimized, because the minimized branch
            // above has already made the window visible.
            if (this.Visibility != Visibility.Visible && GetLatestAlarm)
            {
                //「最新のアラームリストを取得」
                uc_Face.AlarmListInit();
            }

            //元画面状態が再表示または初期Disp
            if (this.Visibility != Visibility.Visible
                || fMinimizedNow)
            {
                //カレンダー日付を初期化
                uc_Face.InitCalendar();

                // refresh the window
                this.Activate();

                this.Visibility = Visibility.Visible;

                if (StartPage != 0)
                {
                    StartPage = 0;
                }
                //アラームページに切替
                SelectAlarmTab();
            }
        }

        /// <summary>
        /// アラームリストのクリック。
        /// </summary>
        /// <param name="def"></param>
        /// <param name="settingWidth"></param>
        public void ShowByAlarmListClick(bool def, int settingWidth)
        {
            // Unlike Show, this path never reloads the alarm list. It resets the calendar only
            // when the window was hidden, and it always activates the window and switches to the
            // alarm tab.
            if (this.Visibility != Visibility.Visible)
            {
                //カレンダー日付を初期化
                uc_Face.InitCalendar();

                this.Visibility = Visibility.Visible;
            }

            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

                // refresh the window
            this.Activate();

            //アラームページに切替
            SelectAlarmTab();
        }

        public void SetWidth(double wd, bool def)
        {
        }      
        /// <summary>
        /// Alarmページに切換
        /// </summary>
        public void SelectAlarmTab()
        {
            // Exceptions from the panel are passed to ExceptionAfterProc.AfterProc instead of
            // propagating to the caller.
            try
            {
                uc_Face.SelectAlarmTab();
            }
            catch (Exception ex)
            {

                ExceptionAfterProc.AfterProc(ex);
            }
        }

        /// <summary>
        /// The panel is detached before disposal so the grid no longer holds it, and its events
        /// are released so that the next window over the same panel is the only one to forward them.
        /// </summary>
        public void Dispose()
        {
            // Removing with a newly created delegate works because delegates compare equal when
            // target and method match, so each -= removes the handler added in the constructor.
            this.grd_Main.Children.Clear();
            uc_Face.VideoControl -= new VideoControlEventHandler(PageView_VideoControl);
            uc_Face.FaceMatchingAlarmEvent -= new EventHandler<UCFaceMatchingBase.AlarmNoticeEventArgs>(uc_Face_FaceMatchingAlarmEvent);
            uc_Face.onMsgDisplay -= new EventHandler(uc_Face_onMsgDisplay);
            uc_Face.onOpeLogWrite -= new EventHandler(uc_Face_onOpeLogWrite);
            uc_Face.Dispose();
        }

        public void ThisFaceTo1Click(object sender, ASM970.control.GUI.FMPanel.FaceMatching.UserControls.TimelineIconContextMenuEventArgs e)
        {
            try
            {
                // Forwards to the panel. On failure the exception is passed to ExceptionAfterProc
                // and the args are marked handled.
                uc_Face.ThisFaceTo1Click(sender, e);                
            }
            catch (Exception ex)
            {
                ExceptionAfterProc.AfterProc(ex);
                e.Handled = true;
            }
        }

        public void ThisFaceTo2Click(object sender, ASM970.control.GUI.FMPanel.FaceMatching.UserControls.TimelineIconContextMenuEventArgs e)
        {
            try
            {
                // Same forwarding and failure handling as ThisFaceTo1Click.
                uc_Face.ThisFaceTo2Click(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionAfterProc.AfterProc(ex);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Window表示位置、大きさ指定
        /// </summary>
        /// <param name="top">TOP位置</param>
        /// <param name="left">Left位置</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="maximized">最大化フラグ(1:最大化 0:非最大化)</param>
        public void SetDispData(int top, int left, int width, int height, int maximized)
        {
            try
            {
                // Values are applied as given. Any maximized value other than 1 leaves the flag as
                // it was, so an earlier pending maximize request is not cancelled.
                this.Top = top;
                this.Left = left;
                this.Width = width;
                this.Height = height;

                if (maximized == 1)
                {
                    _fNeedMaximized = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionAfterProc.AfterProc(ex);
            }
        }

        /// <summary>
        /// Window表示位置、大きさ取得
        /// </summary>
        /// <param name="top">TOP位置</param>
        /// <param name="left">Left位置</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="maximized">最大化フラグ(1:最大化 0:非最大化)</param>
        /// <returns>true:正常  false:異常</returns>
        public bool GetDispData(out int top, out int left, out int width, out int height, out int maximized)
        {
            // Outputs are preset to zero so callers get defined values even when false is returned
            // after an exception.
            top = 0;
            left = 0;
            width = 0;
            height = 0;
            maximized = 0;
            bool ret = false;

            try
            {
                // Unset (NaN) Top and Left report 0. Unset Width and Height report the minimum
                // size instead. Doubles are truncated, e.g. a width of 640.8 reports 640.
                top = double.IsNaN(this.Top) ? 0 : (int)this.Top;
                left = double.IsNaN(this.Left) ? 0 : (int)this.Left;

                width = double.IsNaN(this.Width) ? (int)base.MinWidth : (int)this.Width;
                height = double.IsNaN(this.Height) ? (int)base.MinHeight : (int)this.Height;

                if (this.WindowState == WindowState.Maximized)
                {
                    maximized = 1;
                }

                ret = true;
            }
            catch (Exception ex)
            {
                ExceptionAfterProc.AfterProc(ex);
            }

            return ret;
        }

        /// <summary>
        /// This int property hides the double MinWidth of the base class. The base prefix is
        /// required, or the getter would call itself.
        /// </summary>
        public int MinWidth
        {
            get
            {
                return (int)base.MinWidth;
            }
        }

        public int MinHeight
        {
            get
            {
                // Same hiding as MinWidth: base.MinHeight reads the framework value and truncates
                // it to int.
                return (int)base.MinHeight;
            }
        }

        /// <summary>
        /// KnowWhoTHUMBへイメージを表示する
        /// </summary>
        /// <param name="img">DNAイメージ</param>
        /// <param name="opeNo">オペレーター番号１から</param>
        /// <param name="data"></param>
        public void SetKnowWhoImage(BitmapImage img, int opeNo, UCKnowWhoSearch.KnowWhoData data)
        {
            // Passed to the panel unchanged.
            uc_Face.SetKnowWhoImage(img, opeNo, data);
        }

        #endregion//IFaceMatchingBase

        #region イベント

        /// <summary>
        /// クローズイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel is set before hiding, so the close stays cancelled even if OpeClose throws.
            // The window object survives and can be shown again.
            if (e != null)
            {
                try
                {
                    e.Cancel = true;
                    OpeClose();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// クローズ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void uc_Main_Activated(object sender, EventArgs e)
        {
            // Runs once per pending request: the flag is cleared before maximizing, so later
            // activations keep whatever state the user chooses.
            if (_fNeedMaximized)
            {
                _fNeedMaximized = false;
                this.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// アラームイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uc_Face_FaceMatchingAlarmEvent(object sender, UCFaceMatchingBase.AlarmNoticeEventArgs e)
        {
            //上位層へイベントを移行する
            if (FaceMatchingAlarmEvent != null)
            {
                // The null check skips raising when no one has subscribed.
                FaceMatchingAlarmEvent(this, e);
            }
        }

        /// <summary>
        /// VideoPageのVideoControlイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageView_VideoControl(object sender, clsVideoControlEventArgs e)
        {
            //上位層へイベントを移行する
            if (VideoControl != null)
            {
                VideoControl(this, e);
            }
        }

        #endregion

        private void uc_Face_onMsgDisplay(object sender, EventArgs e)
        {
            // The panel passes the message text as sender. A sender that is not a string would
            // make this cast throw InvalidCastException.
            this.MsgDisplay((string)sender);
        }

        #region エラーメッセージウインド制御
        /// <summary>
        /// エラーメッセージウインド制御(表示)
        /// </summary>
        /// <param name="strMes">エラーメッセージ</param>
        private void MsgDisplay(string strMes)
        {
            if (onMsgDisplay != null)
            {
                onMsgDisplay(strMes, null);
            }
        }
        #endregion

        private void uc_Face_onOpeLogWrite(object sender, EventArgs e)
        {
            // Null args are passed on. The sender is the panel's own sender, not this window.
            if (onOpeLogWrite != null)
                onOpeLogWrite(sender, null);
        }

        /// <summary>
        /// ウィンドウを閉じます。
        /// </summary>
        private void OpeClose()
        {
            // Hide keeps the window object and its panel alive. This is what both Close and
            // Window_Closing rely on to reuse the instance.
            this.Hide();
        }

    }
}
