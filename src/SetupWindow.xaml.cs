/*
 * Hosts a set of setting panels in one window, shows one at a time as picked by the selector
 * control, and relays the panels' events outward through this window's own events. The selector's
 * border-visibility properties double as the record of which panel is current: opeClose,
 * UsrPanelVisibleChg, btnReset_Click and btnSubmit_Click each walk them in a chain of else-ifs to
 * find the active panel. Before a switch or a hide, a panel with unsaved changes prompts through
 * opeMessageCheck. The window is hidden rather than destroyed, and each time it becomes visible it
 * re-shows _defaultMenu, which UseOnlyArmDisarm and UseNormal set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using ASM970.Lib.Common;
using ASM970.Lib.Alarm;
using ASM970.control.GUI.Setup;

using ASM970.control.GUI.Setup.Properties;
using ASM970.control.GUI.MainWindow.Properties;


namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// SetupWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetupWindow : Window
    {
        #region 定数
        /// <summary>
        /// Menu keys: UsrPanelVisibleChg compares the selector's message against these with string
        /// ==, which compares content, so the selector must send exactly the same resource text for
        /// a panel to be shown. They are instance fields, read from the resources once when the
        /// window is constructed.
        /// </summary>
        public string STR_SYSTEM = ASM970.control.GUI.Setup.Properties.Resources.msg3001;
        public string STR_MONITOR = ASM970.control.GUI.Setup.Properties.Resources.msg3002;
        public string STR_PERFORM = ASM970.control.GUI.Setup.Properties.Resources.msg3003;
        public string STR_ALARM = ASM970.control.GUI.Setup.Properties.Resources.msg3004;
        public string STR_SUSPEND = ASM970.control.GUI.Setup.Properties.Resources.msg3005;
        public string STR_MAP = ASM970.control.GUI.Setup.Properties.Resources.msg3110;
        public string STR_App = ASM970.control.GUI.Setup.Properties.Resources.msg3117;
        /// <summary>
        /// Text of the unsaved-changes prompt that opeClose and UsrPanelVisibleChg show before
        /// saving or discarding.
        /// </summary>
        private string STR_NOTICE_MESSAGE = ASM970.control.GUI.MainWindow.Properties.Resources.msg5032;
        public string STR_FACE = ASM970.control.GUI.Setup.Properties.Resources.msg3132;
        public string STR_LICENSE = ASM970.control.GUI.Setup.Properties.Resources.msg3150;
        public string STR_VE = ASM970.control.GUI.Setup.Properties.Resources.msg3190;
        #endregion

        #region イベント
        //更新フラグ更新
        public event EventHandler<RecvArg> MySetRegistMes;
        //対象停止画面表示変更
        public event EventHandler<RecvArg> SuspendVisible;
        /// <summary>
        /// Carries the suspend panel's submitted data outward; the window disables itself just
        /// before raising it.
        /// </summary>
        public event EventHandler<RecvStructArg> AlmSuspend;
        #endregion

        #region 変数
        //ユーザIDプロパティ
        public int UserID
        {
            get { return _UserID; }
            set
            {
                // The ID is pushed only to the system, monitor, perform and alarm panels; the
                // other panels are not given it here.
                _UserID = value;
                UsrSystemSetter.UserID = _UserID;
                UsrMonitorSetter.UserID = _UserID;
                UsrPerformSetter.UserID = _UserID;
                UsrAlarmSetter.UserID = _UserID;
            }
        }
        //ユーザID
        private int _UserID;
        /// <summary>
        /// Menu key that Window_IsVisibleChanged shows on every show; set to the system key by the
        /// constructor and UseNormal, and to the suspend key by UseOnlyArmDisarm.
        /// </summary>
        public string _defaultMenu;
        #endregion

        #region コンストラクター
        public SetupWindow()
        {
            InitializeComponent();

            // The selector's own suspend-visibility change and the suspend panel's click share one
            // handler, so both reach subscribers as SuspendVisible with this window as sender.
            UsrSetupSelecter.MyClick += UsrSetupSelecter_MyClick;
            UsrSetupSelecter.SuspendVisibleChg += UsrSuspendSetter_MyClick;
            // Every setting panel's change message goes through one handler that re-raises
            // MySetRegistMes with this window as sender; only the RecvArg payload tells which
            // panel sent it.
            UsrSystemSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            UsrMonitorSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            UsrPerformSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            UsrAlarmSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            UsrSuspendSetter.MyClick += UsrSuspendSetter_MyClick;
            UsrSuspendSetter.MySubmitClick += UsrSuspendSetter_MySubmitClick;
            UsrMapSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            //2011/09/11 >>>>>>>>Begin
            UsrFaceSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            //2011/09/11 >>>>>>>>End
            UsrAppSetter.MySetRegistMes += UsrSetter_MySetRegistMes;
            // The license panel's forced logout is relayed outward by
            // UsrLicenseSetter_onForceLogout.
            UsrLicenseSetter.onForceLogout+=UsrLicenseSetter_onForceLogout;
            UsrVisibilityEnhancementSetter.MySetRegistMes += UsrSetter_MySetRegistMes;

            UsrAppSetter.owner = this;

            // During construction the change guard at the top of UsrPanelVisibleChg sees whatever
            // state the panels start in; after it, every panel is hidden and only the system panel
            // and its border are shown.
            _defaultMenu = STR_SYSTEM;
            UsrPanelVisibleChg(STR_SYSTEM);
        }

        /// <summary>
        /// Re-raises onForceLogout with a null sender and null args, so subscribers cannot rely on
        /// either.
        /// </summary>
        void UsrLicenseSetter_onForceLogout(object sender, EventArgs e)
        {
            if (onForceLogout != null)
            {
                onForceLogout( null,null );
            }
        }

        public event System.EventHandler onForceLogout;
        /// <summary>
        /// Reads the app panel's IsDialogVisible afresh on each get; nothing is cached here.
        /// </summary>
        public bool FolderSelectDlgState
        {
            get
            {
                return UsrAppSetter.IsDialogVisible;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// IsEnabled is set to false before AlmSuspend is raised. Within this class it is set back
        /// to true only when UsrPanelVisibleChg selects the system, monitor, perform, alarm, face,
        /// license or VE panel.
        /// </summary>
        private void UsrSuspendSetter_MySubmitClick(object sender, RecvStructArg sta)
        {
            this.IsEnabled = false;
            if (AlmSuspend != null)
            {
                AlmSuspend(this, sta);
            }
        }

        /// <summary>
        /// Also called from Window_IsVisibleChanged to raise SuspendVisible before the suspend menu
        /// is re-shown.
        /// </summary>
        private void UsrSuspendSetter_MyClick(object sender, RecvArg cla)
        {
            if (SuspendVisible != null)
            {
                SuspendVisible(this, cla);
            }
        }

        /// <summary>
        /// Hands the alarm straight to the suspend panel's list; nothing is filtered or checked
        /// here.
        /// </summary>
        public void SetupWindow_SuspendAddList(ClsAlarm myAlarm)
        {
            UsrSuspendSetter.AddAlarmList(myAlarm);
        }

        private void UsrSetter_MySetRegistMes(object sender, RecvArg cla)
        {
            if (MySetRegistMes != null)
            {
                MySetRegistMes(this, cla);
            }
        }
        /// <summary>
        /// An unknown e.MyMes still hides every panel and border, because the hiding step in
        /// UsrPanelVisibleChg runs before the key match.
        /// </summary>
        private void UsrSetupSelecter_MyClick(object sender, RecvArg e)
        {
            UsrPanelVisibleChg(e.MyMes);
        }
        /// <summary>
        /// Same close path as the close button and Escape: it goes through opeClose, not Close.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            opeClose();
        }
        private void ViewGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; every other key is ignored here.
            switch (e.Key)
            {
                case Key.Escape:
                    opeClose();
                    break;
            }
        }
        /// <summary>
        /// Finds the active panel as the first selector border that is Visible, in a fixed order.
        /// If that panel reports unsaved changes the user is asked; Yes saves, and any other answer
        /// discards. Unlike UsrPanelVisibleChg, there is no answer that keeps the window open. The
        /// panel's change flag is cleared after either answer, so the next show or switch does not
        /// prompt again for the same edits.
        /// </summary>
        private void opeClose()
        {
            if (UsrSetupSelecter.SysBorderVisible == Visibility.Visible)
            {
                if (UsrSystemSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrSystemSetter.opeRegData();
                            break;
                    }
                }
                // Cleared whether the answer was Yes or No, and also when no prompt was needed.
                UsrSystemSetter.blnAllChgFlg = false;
            }
            else if (UsrSetupSelecter.MonBorderVisible == Visibility.Visible)
            {
                if (UsrMonitorSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrMonitorSetter.opeRegData();
                            break;
                    }
                }
                UsrMonitorSetter.blnAllChgFlg = false;
            }
            else if (UsrSetupSelecter.PerfBorderVisible == Visibility.Visible)
            {
                if (UsrPerformSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrPerformSetter.opeRegData();
                            break;
                    }
                }
                UsrPerformSetter.blnAllChgFlg = false;
            }
            else if (UsrSetupSelecter.AlmBorderVisible == Visibility.Visible)
            {
                if (UsrAlarmSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrAlarmSetter.opeRegData();
                            break;
                    }
                }
                UsrAlarmSetter.blnAllChgFlg = false;
            }
            else if (UsrSetupSelecter.SuspBorderVisible == Visibility.Visible)
            {
                // The suspend panel tracks changes with its own flag and saves through
                // opeSubmitSuspendData instead of opeRegData.
                if (UsrSuspendSetter.BlnChgSuspendFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrSuspendSetter.opeSubmitSuspendData();
                            break;
                    }
                }
                UsrSuspendSetter.BlnChgSuspendFlg = false;
            }
            else if (UsrSetupSelecter.MapBorderVisible == Visibility.Visible)
            {
                if (UsrMapSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrMapSetter.opeRegData();
                            break;
                    }
                }
                UsrMapSetter.blnAllChgFlg = false;
            }
            else if (UsrSetupSelecter.FaceBorderVisible == Visibility.Visible)
            {
                if (UsrFaceSetter.AllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrFaceSetter.OpeRegData();
                            break;
                    }
                }
                UsrFaceSetter.AllChgFlg = false;
            }
            else if (UsrSetupSelecter.AppBorderVisible == Visibility.Visible)
            {
                if (UsrAppSetter.AllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrAppSetter.opeRegData();
                            break;
                    }
                }
                UsrAppSetter.AllChgFlg = false;
            }
            else if (UsrSetupSelecter.VisibilityEnhancementBorderVisible == Visibility.Visible)
            {
                if (UsrVisibilityEnhancementSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrVisibilityEnhancementSetter.opeRegData();
                            break;
                    }
                }
                UsrVisibilityEnhancementSetter.blnAllChgFlg = false;
            }
            // Runs whichever panel was active, including when no border was visible and no prompt
            // was shown.
            UsrFaceSetter.CloseLicense();
            // Hide keeps the window and its panels alive; becoming visible again fires
            // Window_IsVisibleChanged, which reselects _defaultMenu.
            this.Hide();
        }
        /// <summary>
        /// Shows a modal msgDialog owned by this window and maps the result to Yes only when the
        /// pressed button's caption equals strPushBtn1. The second button, or closing the dialog in
        /// any other way, yields No.
        /// </summary>
        private MessageBoxResult opeMessageCheck(string strMessage)
        {
            string strPushBtn1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5033;
            string strPushBtn2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5034;
            msgDialog msgDlg = new msgDialog(iconSelect.INFO, strPushBtn1, null, strPushBtn2, strMessage);
            msgDlg.Owner = this;
            msgDlg.ShowDialog();
            // The buttons are told apart by caption text alone, so the two resource captions must
            // differ for Yes and No to be distinguishable.
            if (msgDlg.isPushButton == strPushBtn1)
            {
                return MessageBoxResult.Yes;
            }
            return MessageBoxResult.No;
        }
        /// <summary>
        /// Works in two phases. First, the current panel's unsaved changes are either saved on Yes
        /// or the switch is abandoned on any other answer. Second, every panel and border is hidden
        /// and the one matching MyMes is shown. Example: on Monitor with changes, a click on Alarm
        /// prompts; No returns with Monitor still shown and its flag still set, while Yes calls
        /// opeRegData and then shows Alarm.
        /// </summary>
        private void UsrPanelVisibleChg(string MyMes)
        {
            if (UsrSetupSelecter.SysBorderVisible == Visibility.Visible)
            {
                if (UsrSystemSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrSystemSetter.opeRegData();
                            break;
                        // Returning here leaves every panel and border as it was, so the current
                        // panel stays selected with its edits intact.
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.MonBorderVisible == Visibility.Visible)
            {
                if (UsrMonitorSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrMonitorSetter.opeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.PerfBorderVisible == Visibility.Visible)
            {
                if (UsrPerformSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrPerformSetter.opeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.AlmBorderVisible == Visibility.Visible)
            {
                if (UsrAlarmSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrAlarmSetter.opeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.SuspBorderVisible == Visibility.Visible)
            {
                if (UsrSuspendSetter.BlnChgSuspendFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrSuspendSetter.opeSubmitSuspendData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.MapBorderVisible == Visibility.Visible)
            {
                if (UsrMapSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case (MessageBoxResult.Yes):                            
                            UsrMapSetter.opeRegData();                            
                            break;                     
                        default:                            
                            return;                       
                    }
                }
            }
            else if (UsrSetupSelecter.FaceBorderVisible == Visibility.Visible)
            {
                if (UsrFaceSetter.AllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case (MessageBoxResult.Yes):
                            UsrFaceSetter.OpeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.AppBorderVisible == Visibility.Visible)
            {
                if (UsrAppSetter.AllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case (MessageBoxResult.Yes):
                            UsrAppSetter.opeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }
            else if (UsrSetupSelecter.VisibilityEnhancementBorderVisible == Visibility.Visible)
            {
                if (UsrVisibilityEnhancementSetter.blnAllChgFlg)
                {
                    switch (opeMessageCheck(STR_NOTICE_MESSAGE))
                    {
                        case MessageBoxResult.Yes:
                            UsrVisibilityEnhancementSetter.opeRegData();
                            break;
                        default:
                            return;
                    }
                }
            }

            // Everything is hidden first so that at most one panel and one border end up visible.
            // The border properties are the state that the close, reset and submit methods read to
            // find the active panel.
            UsrSystemSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrMonitorSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrPerformSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrAlarmSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrSuspendSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrMapSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrAppSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrFaceSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrLicenseSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrVisibilityEnhancementSetter.Visibility = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.SysBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.MonBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.PerfBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.AlmBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.SuspBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.MapBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.AppBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.FaceBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.LicenseBorderVisible = System.Windows.Visibility.Hidden;
            UsrSetupSelecter.VisibilityEnhancementBorderVisible = System.Windows.Visibility.Hidden;

            // If no key matches, for example an empty or mistyped MyMes, the method ends with
            // nothing shown and no border visible.
            if (MyMes == STR_SYSTEM)
            {
                UsrSystemSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.SysBorderVisible = System.Windows.Visibility.Visible;
                // Only the system selection calls hideLableDownload; the other panels get no such
                // call on selection.
                UsrSystemSetter.hideLableDownload();
                // Undoes the disabling done in UsrSuspendSetter_MySubmitClick.
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_MONITOR)
            {
                UsrMonitorSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.MonBorderVisible = System.Windows.Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_PERFORM)
            {
                UsrPerformSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.PerfBorderVisible = System.Windows.Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_ALARM)
            {
                UsrAlarmSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.AlmBorderVisible = System.Windows.Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_SUSPEND)
            {
                // The suspend, map and app selections do not touch IsEnabled, so a window disabled
                // by a suspend submit stays disabled when one of them is chosen.
                UsrSuspendSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.SuspBorderVisible = System.Windows.Visibility.Visible;
            }
            else if (MyMes == STR_MAP)
            {
                UsrMapSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.MapBorderVisible = System.Windows.Visibility.Visible;
            }
            else if (MyMes == STR_App)
            {
                UsrAppSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.AppBorderVisible = System.Windows.Visibility.Visible;
            }
            else if (MyMes == STR_FACE)
            {
                UsrFaceSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.FaceBorderVisible = System.Windows.Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_LICENSE)
            {
                UsrLicenseSetter.Visibility = System.Windows.Visibility.Visible;
                UsrSetupSelecter.LicenseBorderVisible = System.Windows.Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
            else if (MyMes == STR_VE)
            {
                UsrVisibilityEnhancementSetter.Visibility = Visibility.Visible;
                UsrSetupSelecter.VisibilityEnhancementBorderVisible = Visibility.Visible;
                if (this.IsEnabled == false)
                {
                    this.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Runs on every hide-to-show and show-to-hide change; only the show direction does work.
        /// The window is activated and focused so keyboard input such as Escape reaches it, and
        /// then it is switched to _defaultMenu. Because opeClose clears the active panel's change
        /// flag before hiding, the guard in UsrPanelVisibleChg usually finds nothing pending on
        /// re-show.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                //非表示->表示
                this.Activate();
                if (!this.IsFocused)
                    //フォーカスがgetできてなければ
                    this.Focus(); //forcus獲得
                //85650対応 start
                if (_defaultMenu == STR_SUSPEND)
                {
                    // Raises SuspendVisible before the suspend panel is shown, passing the literal
                    // text "SuspendVisible" as the message.
                    UsrSuspendSetter_MyClick(this, new RecvArg(new EventArgs(), "SuspendVisible"));
                }
                UsrPanelVisibleChg(_defaultMenu);
            }
        }
        /// <summary>
        /// Every close by the user (the title-bar X, Alt+F4, the system menu) is cancelled and sent
        /// through opeClose, so the window is hidden with the save prompt instead of being
        /// destroyed, and Window1 can show it again. Only the program's own close, at exit after
        /// the main window has hidden itself, goes ahead.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With no Owner set, the cancel branch is skipped and the window closes for good.
            if (this.Owner != null && this.Owner.IsVisible)
            {
                e.Cancel = true;
                opeClose();
            }
        }
        /// <summary>
        /// The layout assumes column 0 holds the selector, column 1 holds the panels, and row 1 is
        /// the content row. The selector subtracts its left and top margins twice, once for each
        /// side; for example, a 200-wide column with Margin.Left 5 gives a width of 190. The panels
        /// take the full column width and subtract only their top margin.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UsrSetupSelecter.Width = ViewGrid.ColumnDefinitions[0].ActualWidth - UsrSetupSelecter.Margin.Left * 2;
            UsrSetupSelecter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrSetupSelecter.Margin.Top * 2;
            UsrSystemSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrSystemSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrSystemSetter.Margin.Top;
            UsrMonitorSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrMonitorSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrMonitorSetter.Margin.Top;
            UsrPerformSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrPerformSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrPerformSetter.Margin.Top;
            UsrAlarmSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrAlarmSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrAlarmSetter.Margin.Top;
            UsrSuspendSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrSuspendSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrSuspendSetter.Margin.Top;
            UsrAppSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrAppSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrAppSetter.Margin.Top;
            UsrFaceSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrFaceSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrFaceSetter.Margin.Top;
            UsrLicenseSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrLicenseSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrLicenseSetter.Margin.Top;
            UsrVisibilityEnhancementSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrVisibilityEnhancementSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrVisibilityEnhancementSetter.Margin.Top;
            UsrMapSetter.Width = ViewGrid.ColumnDefinitions[1].ActualWidth;
            UsrMapSetter.Height = ViewGrid.RowDefinitions[1].ActualHeight - UsrMapSetter.Margin.Top;
        }
        /// <summary>
        /// Resets only the active panel, found through the same border chain. The license panel has
        /// no branch, so nothing is reset while it is showing.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (UsrSetupSelecter.SysBorderVisible == Visibility.Visible)
            {
                UsrSystemSetter.SysResetClick();
            }
            else if (UsrSetupSelecter.MonBorderVisible == Visibility.Visible)
            {
                UsrMonitorSetter.MonResetClick();
            }
            else if (UsrSetupSelecter.PerfBorderVisible == Visibility.Visible)
            {
                UsrPerformSetter.PerfResetClick();
            }
            else if (UsrSetupSelecter.AlmBorderVisible == Visibility.Visible)
            {
                UsrAlarmSetter.AlmResetClick();
            }
            else if (UsrSetupSelecter.SuspBorderVisible == Visibility.Visible)
            {
                UsrSuspendSetter.SuspResetClick();
            }
            else if (UsrSetupSelecter.MapBorderVisible == Visibility.Visible)
            {
                UsrMapSetter.MapResetClick();
            }
            else if (UsrSetupSelecter.AppBorderVisible == Visibility.Visible)
            {
                UsrAppSetter.AppResetClick();
            }
            else if (UsrSetupSelecter.FaceBorderVisible == Visibility.Visible)
            {
                UsrFaceSetter.FaceResetClick();
            }
            else if (UsrSetupSelecter.VisibilityEnhancementBorderVisible == Visibility.Visible)
            {
                UsrVisibilityEnhancementSetter.ResetClick();
            }
        }
        /// <summary>
        /// The informational dialog is modal and its result is not read, so the active panel's
        /// submit runs after it closes, whichever way it was closed.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            String strMsgTitle = ASM970.control.GUI.MainWindow.Properties.Resources.msg5162;
            String strMsgMessages = ASM970.control.GUI.MainWindow.Properties.Resources.msg5161;
            msgDialog msgDlg = new msgDialog(iconSelect.INFO, null, strMsgTitle, null, strMsgMessages);
            msgDlg.Owner = this;
            msgDlg.ShowDialog();
            if (UsrSetupSelecter.SysBorderVisible == Visibility.Visible)
            {
                UsrSystemSetter.SysSubmitClick();
            }
            else if (UsrSetupSelecter.MonBorderVisible == Visibility.Visible)
            {
                UsrMonitorSetter.MonSubmitClick();
            }
            else if (UsrSetupSelecter.PerfBorderVisible == Visibility.Visible)
            {
                UsrPerformSetter.PerfSubmitClick();
            }
            else if (UsrSetupSelecter.AlmBorderVisible == Visibility.Visible)
            {
                UsrAlarmSetter.AlmSubmitClick();
            }
            else if (UsrSetupSelecter.SuspBorderVisible == Visibility.Visible)
            {
                UsrSuspendSetter.SuspSubmitClick();
            }
            else if (UsrSetupSelecter.MapBorderVisible == Visibility.Visible)
            {
                // In this chain Face is checked before App, unlike the reset chain; since
                // UsrPanelVisibleChg leaves at most one border visible, the order does not change
                // which branch runs.
                UsrMapSetter.MapSubmitClick();
            }
            else if (UsrSetupSelecter.FaceBorderVisible == Visibility.Visible)
            {
                UsrFaceSetter.FaceSubmitClick();
            }
            else if (UsrSetupSelecter.AppBorderVisible == Visibility.Visible)
            {
                UsrAppSetter.AppSubmitClick();
            }
            else if (UsrSetupSelecter.VisibilityEnhancementBorderVisible == Visibility.Visible)
            {
                UsrVisibilityEnhancementSetter.SubmitClick();
            }
        }
        /// <summary>
        /// Same path as Escape and the title-bar close: prompt if needed, then hide.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            opeClose();
        }

        /// <summary>
        /// Leaves only the suspend button enabled in the selector. The new default menu takes
        /// effect on the next show, through Window_IsVisibleChanged, and does not switch the
        /// visible panel now.
        /// </summary>
        public void UseOnlyArmDisarm()
        {
            UsrSetupSelecter.SetAllBtnIsEnable(false);
            UsrSetupSelecter.btnSuspendIsEnabled = true;
            _defaultMenu = STR_SUSPEND;
        }

        /// <summary>
        /// Re-enables every selector button; as with UseOnlyArmDisarm, the system default applies
        /// from the next show.
        /// </summary>
        public void UseNormal()
        {
            UsrSetupSelecter.SetAllBtnIsEnable(true);
            _defaultMenu = STR_SYSTEM;
        }

        //ASMバージョンによってArmDisarmの使用可否を設定ALMArmDisしかない場合：true
        public void SetAlarmArmDisarm(bool isALMArmDis,bool isALMArmDisAll)
        {
            // Both flags are passed straight to the suspend panel, which decides what to allow
            // from them.
            UsrSuspendSetter.SetAlarmArmDisarm(isALMArmDis, isALMArmDisAll);
        }
        #endregion
    }
}
