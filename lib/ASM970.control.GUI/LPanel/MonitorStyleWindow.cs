/*
 * Shows a tool window of screen-split buttons for one monitor device and reports which one is
 * chosen. SelectMonitorID rebuilds the buttons, and each button carries its {split count, layout}
 * pair in Tag. btn_Click copies that pair into MonitorNumber and MonitorStyle, raises
 * onMonitoDivided and then closes the window, so listeners must read the two properties during or
 * after the event.
 */
using System.Windows;
using System.Windows.Controls;

namespace ASM970.control.GUI.LPanel
{
    /// <summary>
    /// 選択中のモニタの画面分割を選ぶ画面（分割ボタンを押すと onMonitoDivided を通知して閉じる）
    /// </summary>
    public class MonitorStyleWindow : Window
    {
        #region メンバ
        /// <summary>対象機器</summary>
        private MonDevice m_Device = MonDevice.MONITOR;

        /// <summary>対象モニタの表示</summary>
        private readonly TextBlock m_Label = new TextBlock();

        /// <summary>分割ボタンの並び</summary>
        private readonly WrapPanel m_Buttons = new WrapPanel();
        #endregion

        #region イベント
        /// <summary>分割が選ばれた（sender はこの画面）</summary>
        public event RoutedEventHandler onMonitoDivided;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MonitorStyleWindow()
        {
            Title = "Monitor Style";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStyle = WindowStyle.ToolWindow;
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(m_Label);
            panel.Children.Add(m_Buttons);
            Content = panel;
            // Builds an initial button set so the window always has buttons, even if the caller
            // never calls SelectMonitorID.
            SelectMonitorID(MonDevice.MONITOR);
        }
        #endregion

        #region プロパティ
        /// <summary>選ばれた分割数（1, 4, 16）</summary>
        public short MonitorNumber { get; private set; }

        /// <summary>選ばれた4分割の配置（0..3 = A..D、それ以外は 0）</summary>
        public short MonitorStyle { get; private set; }

        /// <summary>対象モニタの表示文字列</summary>
        public string TextLable
        {
            get { return m_Label.Text; }
            set { m_Label.Text = value; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 対象機器を決めて分割ボタンを並べる（モニタは 1, 4A..4D, 16、受信機は 1, 4, 16）
        /// </summary>
        public void SelectMonitorID(MonDevice device)
        {
            m_Device = device;
            // Clearing first keeps repeated calls from stacking duplicate buttons.
            m_Buttons.Children.Clear();
            // {分割数, 配置}
            short[,] styles = device == MonDevice.RX
                ? new short[,] { { 1, 0 }, { 4, 0 }, { 16, 0 } }
                : new short[,] { { 1, 0 }, { 4, 0 }, { 4, 1 }, { 4, 2 }, { 4, 3 }, { 16, 0 } };
            for (int i = 0; i < styles.GetLength(0); i++)
            {
                short number = styles[i, 0];
                short style = styles[i, 1];
                // Only the 4-way split on a non-RX device gets a letter. Style 2 gives 'A'+2 =
                // 'C', so {4,2} is labelled "4C". RX rows are labelled just "1", "4" and "16".
                string name = number.ToString() + (number == 4 && device != MonDevice.RX ? ((char)('A' + style)).ToString() : "");
                // Tag carries the pair so the one shared click handler can read it without a
                // lookup.
                Button btn = new Button { Content = name, MinWidth = 40, Margin = new Thickness(2), Tag = new short[] { number, style } };
                btn.Click += new RoutedEventHandler(btn_Click);
                m_Buttons.Children.Add(btn);
            }
        }

        /// <summary>
        /// 対象機器
        /// </summary>
        public MonDevice GetDeviceType()
        {
            return m_Device;
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// 分割ボタン：押されたボタンの分割数と配置を覚え、通知して閉じる
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            short[] divide = (short[])((Button)sender).Tag;
            // Both properties are set before the event is raised, so listeners see the new choice.
            MonitorNumber = divide[0];
            MonitorStyle = divide[1];
            if (onMonitoDivided != null)
            {
                onMonitoDivided(this, e);
            }
            // The window closes even when no listener is attached, and the choice can still be
            // read from the properties afterwards.
            Close();
        }
        #endregion
    }
}
