/*
 * Builds a one-row WPF info bar: a server-state dot, a text line with the area, monitor, camera
 * and recorder numbers, a recorder-connection dot, fixed buttons, an optional external-application
 * button, an operator-lock check box and a window-state glyph. Every setter for a shown value
 * first stores the field and then calls showNumbers, which rebuilds the whole text line from all
 * fields, so the text always matches the latest state. Clicks are not acted on here: each button
 * handler re-raises its click as a public event with this control as sender, and the host decides
 * what happens. ZoomMaxAction and StopCameraControl pass host requests on to whichever camera
 * panel subscribed to the internal events.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ASM970.control.GUI.IPanel
{
    /// <summary>
    /// 操作禁止の切替が変わった
    /// </summary>
    /// <param name="sender">情報バー</param>
    /// <param name="enable">true：操作禁止にした</param>
    public delegate void OperatorEnableChangeEventHandler(object sender, bool enable);

    /// <summary>
    /// 情報バー：サーバ状態、エリア・モニタ・カメラ・録画装置の番号と、画面を開くボタン
    /// </summary>
    public class UserCtrlInfoPart : UserControl
    {
        #region メンバ
        /// <summary>サーバ状態の色（0:通常 1:カメラ接続 2:モニタ接続 3:エラー 4:禁止）</summary>
        private static readonly Brush[] StatusBrushes = { Brushes.Gray, Brushes.LimeGreen, Brushes.DodgerBlue, Brushes.Red, Brushes.Orange };

        /// <summary>サーバ状態</summary>
        private int m_ServerStatus;

        /// <summary>エリア番号</summary>
        private short m_AreaNumber;

        /// <summary>カメラのユニットID（-1 は無し）</summary>
        private short m_CameraUnitID = -1;

        /// <summary>カメラ番号（-1 は無し）</summary>
        private int m_CameraID = -1;

        /// <summary>録画装置のユニットID（-1 は無し）</summary>
        private short m_RecUnitID = -1;

        /// <summary>録画装置番号（-1 は無し）</summary>
        private int m_RecID = -1;

        /// <summary>カメラ使用中</summary>
        private bool m_CameraBusy;

        /// <summary>魚眼切出し操作中</summary>
        private bool m_FisheyeCrop;

        /// <summary>サーバ状態の表示</summary>
        private readonly Ellipse m_Status = new Ellipse { Width = 14, Height = 14, Fill = StatusBrushes[0], Margin = new Thickness(4) };

        /// <summary>エリア・モニタ・カメラ・録画装置の表示</summary>
        private readonly TextBlock m_Text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };

        /// <summary>録画装置の接続状態の表示</summary>
        private readonly Ellipse m_DVRState = new Ellipse { Width = 10, Height = 10, Fill = Brushes.Gray, Margin = new Thickness(4) };

        /// <summary>外部アプリケーション起動ボタン</summary>
        private readonly Button m_ExtApp = new Button { Visibility = Visibility.Collapsed, Margin = new Thickness(2) };

        /// <summary>ウィンドウ状態の表示</summary>
        private readonly TextBlock m_WindowIcon = new TextBlock { Text = "□", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
        #endregion

        #region イベント
        /// <summary>カメラ操作ボタン</summary>
        public event RoutedEventHandler onCameraClick;

        /// <summary>操作禁止の切替</summary>
        public event OperatorEnableChangeEventHandler onOperatorEnableChange;

        /// <summary>高速画像移出ボタン</summary>
        public event RoutedEventHandler onNdImageConverterClick;

        /// <summary>火災報知ボタン</summary>
        public event RoutedEventHandler onFireAlarmButtonClick;

        /// <summary>顔認証ボタン</summary>
        public event RoutedEventHandler onFaceMatchingButtonClick;

        /// <summary>外部アプリケーションボタン</summary>
        public event RoutedEventHandler onExternalAppButtonClick;

        /// <summary>設定ボタン</summary>
        public event RoutedEventHandler onSetupClick;

        /// <summary>検索ボタン</summary>
        public event RoutedEventHandler onSearchClick;

        /// <summary>ズーム最大の要求（カメラ操作パネルが受ける）</summary>
        internal event EventHandler onZoomMax;

        /// <summary>カメラ操作停止の要求（カメラ操作パネルが受ける）</summary>
        internal event EventHandler onStopCameraControl;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserCtrlInfoPart()
        {
            // Field initializers run before this body, so DEFAULT_MON_NUM and m_Text already exist
            // when this setter calls showNumbers; the monitor starts as "----".
            MonitorNumber = DEFAULT_MON_NUM;
            // The check box is not kept in a field, so its state cannot be set from code and
            // leaves this control only through onOperatorEnableChange.
            CheckBox operatorLock = new CheckBox { Content = "操作禁止", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
            operatorLock.Click += new RoutedEventHandler(operatorLock_Click);
            m_ExtApp.Click += new RoutedEventHandler(m_ExtApp_Click);
            // The order of the Add calls below is the left-to-right order on screen; WrapPanel
            // moves items onto a new row when the control is too narrow.
            WrapPanel panel = new WrapPanel();
            panel.Children.Add(m_Status);
            panel.Children.Add(m_Text);
            panel.Children.Add(m_DVRState);
            // These buttons are not stored either, so they cannot be disabled or hidden later;
            // only m_ExtApp can change.
            panel.Children.Add(button("カメラ", new RoutedEventHandler(btnCamera_Click)));
            panel.Children.Add(button("火災報知", new RoutedEventHandler(btnFireAlarm_Click)));
            panel.Children.Add(button("顔認証", new RoutedEventHandler(btnFaceMatching_Click)));
            panel.Children.Add(button("高速画像移出", new RoutedEventHandler(btnNdImageConverter_Click)));
            panel.Children.Add(button("検索", new RoutedEventHandler(btnSearch_Click)));
            panel.Children.Add(button("設定", new RoutedEventHandler(btnSetup_Click)));
            panel.Children.Add(m_ExtApp);
            panel.Children.Add(operatorLock);
            panel.Children.Add(m_WindowIcon);
            Content = panel;
            showNumbers();
        }
        #endregion

        #region プロパティ
        /// <summary>モニタ未選択の表示</summary>
        public readonly string DEFAULT_MON_NUM = "----";

        /// <summary>選択中のモニタ番号（未選択は DEFAULT_MON_NUM）</summary>
        public string MonitorNumber
        {
            get { return m_MonitorNumber; }
            set
            {
                m_MonitorNumber = value;
                showNumbers();
            }
        }

        /// <summary>選択中のモニタ番号の文字列</summary>
        private string m_MonitorNumber;

        /// <summary>選択中のモニタ番号（未選択は -1）</summary>
        public int MonNum
        {
            get
            {
                int number;
                // Any text that does not parse as an integer maps to -1: "----" gives -1, "12"
                // gives 12, and null also gives -1.
                return int.TryParse(m_MonitorNumber, out number) ? number : -1;
            }
        }

        /// <summary>エリア番号</summary>
        public short AreaNumber
        {
            get { return m_AreaNumber; }
            set
            {
                m_AreaNumber = value;
                showNumbers();
            }
        }

        /// <summary>サーバ状態（0:通常 1:カメラ接続 2:モニタ接続 3:エラー 4:禁止）</summary>
        public int ServerStatus
        {
            get { return m_ServerStatus; }
            set
            {
                m_ServerStatus = value;
                // An out-of-range status such as 7 or -1 is drawn gray like index 0, but the field
                // and the tooltip still keep the raw value.
                m_Status.Fill = value >= 0 && value < StatusBrushes.Length ? StatusBrushes[value] : StatusBrushes[0];
                m_Status.ToolTip = value.ToString();
            }
        }

        /// <summary>選択中の録画装置番号（無しは -1）</summary>
        public int RecID
        {
            get { return m_RecID; }
        }

        /// <summary>選択中のカメラ番号（ユニット番号×100000＋カメラ番号の7桁、無しは "-------"）</summary>
        public string getCameraNumberText
        {
            // The camera ID is placed under the unit times 100000 and padded to 7 digits: unit 3,
            // camera 42 gives 300042, shown as "0300042". A unit of -1 counts as 0, so it gives
            // "0000042". Camera -1 shows dashes whatever the unit is.
            get { return m_CameraID == -1 ? "-------" : (Math.Max((int)m_CameraUnitID, 0) * 100000 + m_CameraID).ToString("D7"); }
        }

        /// <summary>カメラが他で使用中</summary>
        public bool CameraBusy
        {
            get { return m_CameraBusy; }
            set
            {
                m_CameraBusy = value;
                showNumbers();
            }
        }

        /// <summary>魚眼切出し操作中（カメラ操作は切出し位置を動かす）</summary>
        public bool AvailableFisheyeCropCameraControl
        {
            get { return m_FisheyeCrop; }
            set
            {
                m_FisheyeCrop = value;
                showNumbers();
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 選択中のカメラ
        /// </summary>
        public void getCameraNumber(out short unitID, out int cameraID)
        {
            unitID = m_CameraUnitID;
            cameraID = m_CameraID;
        }

        /// <summary>
        /// 選択中のカメラを表示する
        /// </summary>
        public void setCameraNumber(short unitID, int cameraID)
        {
            // Both fields are set before showNumbers runs, so the text never shows a unit from one
            // camera with the ID of another.
            m_CameraUnitID = unitID;
            m_CameraID = cameraID;
            showNumbers();
        }

        /// <summary>
        /// カメラを未選択にする
        /// </summary>
        public void setDefaultCameraNumber()
        {
            // Camera ID -1 makes getCameraNumberText return dashes, and the unit -1 is read back
            // by getCameraNumber.
            setCameraNumber(-1, -1);
        }

        /// <summary>
        /// 選択中の録画装置
        /// </summary>
        public void getRecNumber(out short unitID, out int recID)
        {
            // Both values come back as -1 after setDefaultRecNumber or before any recorder has
            // been set.
            unitID = m_RecUnitID;
            recID = m_RecID;
        }

        /// <summary>
        /// 選択中の録画装置を表示する
        /// </summary>
        public void setRecNumber(short unitID, int recID)
        {
            m_RecUnitID = unitID;
            // Only m_RecID is shown in the text; the unit ID is stored only so that getRecNumber
            // can return it.
            m_RecID = recID;
            showNumbers();
        }

        /// <summary>
        /// 録画装置を未選択にする
        /// </summary>
        public void setDefaultRecNumber()
        {
            setRecNumber(-1, -1);
        }

        /// <summary>
        /// 録画装置の接続状態を表示する（0:接続 それ以外:未接続）
        /// </summary>
        public void DVRConnectState(short state)
        {
            // Only 0 counts as connected; any other value, negative ones included, turns the dot
            // gray.
            m_DVRState.Fill = state == 0 ? Brushes.LimeGreen : Brushes.Gray;
        }

        /// <summary>
        /// 外部アプリケーションボタンを出す・隠す
        /// </summary>
        /// <param name="visible">表示する</param>
        /// <param name="title">ボタンの名前</param>
        /// <param name="iconFilePath">アイコン画像のファイル（無い場合は名前だけ）</param>
        public void DispExternalAppButton(bool visible, string title, string iconFilePath)
        {
            // The content is rebuilt on every call, hidden or not, so the button always shows the
            // title and icon from the latest call.
            m_ExtApp.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            // If the path is empty or the file is missing, the button shows only the title text
            // instead of failing.
            if (!string.IsNullOrEmpty(iconFilePath) && File.Exists(iconFilePath))
            {
                // GetFullPath turns a relative path into an absolute one, resolved against the
                // current directory, because the Uri constructor needs an absolute path here.
                content.Children.Add(new Image { Source = new BitmapImage(new Uri(System.IO.Path.GetFullPath(iconFilePath))), Height = 16 });
            }
            content.Children.Add(new TextBlock { Text = title });
            m_ExtApp.Content = content;
        }

        /// <summary>
        /// ウィンドウ状態を表示する
        /// </summary>
        /// <param name="normal">true：通常表示（最大化できる） false：全画面</param>
        public void setWindowMaxMinIcon(bool normal)
        {
            // "□" is shown for normal windowed display and "❐" for full screen.
            m_WindowIcon.Text = normal ? "□" : "❐";
        }

        /// <summary>
        /// 選択中カメラをテレ端までズームする（カメラ操作パネルへ）
        /// </summary>
        public void ZoomMaxAction()
        {
            // If no camera panel has subscribed, the request is dropped without any error.
            if (onZoomMax != null)
            {
                onZoomMax(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 選択中カメラの操作を止める（カメラ操作パネルへ）
        /// </summary>
        public void StopCameraControl()
        {
            if (onStopCameraControl != null)
            {
                onStopCameraControl(this, EventArgs.Empty);
            }
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// ボタンを作る
        /// </summary>
        private static Button button(string text, RoutedEventHandler click)
        {
            // The handler is attached here, so each button in the constructor is wired as soon as
            // it is made.
            Button btn = new Button { Content = text, Margin = new Thickness(2) };
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// 番号の表示を作り直す
        /// </summary>
        private void showNumbers()
        {
            // Example: area 2, no monitor, camera unit 1 and ID 5, no recorder, busy, gives "Area
            // 2  Mon ----  Cam 0100005  Rec ----  [Busy]".
            m_Text.Text = "Area " + m_AreaNumber.ToString()
                + "  Mon " + m_MonitorNumber
                + "  Cam " + getCameraNumberText
                + "  Rec " + (m_RecID == -1 ? "----" : m_RecID.ToString())
                + (m_CameraBusy ? "  [Busy]" : string.Empty)
                + (m_FisheyeCrop ? "  [Crop]" : string.Empty);
        }

        /// <summary>
        /// 操作禁止の切替：切替を知らせる
        /// </summary>
        private void operatorLock_Click(object sender, RoutedEventArgs e)
        {
            if (onOperatorEnableChange != null)
            {
                // The cast holds because this handler is attached only to the lock check box;
                // IsChecked == true turns an indeterminate null into false.
                onOperatorEnableChange(this, ((CheckBox)sender).IsChecked == true);
            }
        }

        /// <summary>
        /// 外部アプリケーションボタン：押されたことを知らせる
        /// </summary>
        private void m_ExtApp_Click(object sender, RoutedEventArgs e)
        {
            if (onExternalAppButtonClick != null)
            {
                // The sender is replaced with this control, while the original routed arguments
                // are passed through unchanged; the handlers below work the same way.
                onExternalAppButtonClick(this, e);
            }
        }

        /// <summary>
        /// カメラ操作ボタン：押されたことを知らせる
        /// </summary>
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            if (onCameraClick != null)
            {
                onCameraClick(this, e);
            }
        }

        /// <summary>
        /// 火災報知ボタン：押されたことを知らせる
        /// </summary>
        private void btnFireAlarm_Click(object sender, RoutedEventArgs e)
        {
            if (onFireAlarmButtonClick != null)
            {
                onFireAlarmButtonClick(this, e);
            }
        }

        /// <summary>
        /// 顔認証ボタン：押されたことを知らせる
        /// </summary>
        private void btnFaceMatching_Click(object sender, RoutedEventArgs e)
        {
            if (onFaceMatchingButtonClick != null)
            {
                onFaceMatchingButtonClick(this, e);
            }
        }

        /// <summary>
        /// 高速画像移出ボタン：押されたことを知らせる
        /// </summary>
        private void btnNdImageConverter_Click(object sender, RoutedEventArgs e)
        {
            if (onNdImageConverterClick != null)
            {
                onNdImageConverterClick(this, e);
            }
        }

        /// <summary>
        /// 検索ボタン：押されたことを知らせる
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (onSearchClick != null)
            {
                onSearchClick(this, e);
            }
        }

        /// <summary>
        /// 設定ボタン：押されたことを知らせる
        /// </summary>
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            if (onSetupClick != null)
            {
                onSetupClick(this, e);
            }
        }
        #endregion
    }
}
