/*
 * Builds the column of ten page selection buttons for the setup window, each in a grid cell with a
 * blue frame laid over it to mark the page in view. Other code switches the frames through one
 * Visibility property per index. The buttons report clicks by their caption text through MyClick,
 * so listeners tell pages apart by comparing with the same resource strings. The alarm arm/disarm
 * button also raises SuspendVisibleChg before MyClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ASM970.Lib.Common;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// 設定画面の選択：画面毎のボタン（表示中の画面は枠で示す）。
    /// 押されたボタンの名前（Setup リソース msg3001 等）を MyClick で通知する
    /// </summary>
    public class UsrSelectSeupCtrl : UserControl
    {
        #region 変数
        /// <summary>ボタン（SetupWindow の画面順）</summary>
        private readonly Button[] m_Buttons;

        /// <summary>ボタンの枠（m_Buttons と同じ順）</summary>
        private readonly Border[] m_Borders;

        /// <summary>アラーム警戒/解除ボタン</summary>
        private readonly Button m_SuspendButton;
        #endregion

        #region イベント
        /// <summary>
        /// 画面の選択（MyMes:ボタンの名前）
        /// </summary>
        public event EventHandler<RecvArg> MyClick;

        /// <summary>
        /// アラーム警戒/解除画面を開く前の通知（MyMes:"SuspendVisible"、アラーム状態を要求させる）
        /// </summary>
        public event EventHandler<RecvArg> SuspendVisibleChg;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// ボタンを並べる
        /// </summary>
        public UsrSelectSeupCtrl()
        {
            // The order of this array fixes every index used below: the frame properties 0 to 9
            // and the suspend button at index 4 all depend on it, so inserting a caption shifts
            // all of them.
            string[] names =
            {
                Properties.Resources.msg3001, Properties.Resources.msg3002, Properties.Resources.msg3003, Properties.Resources.msg3004, Properties.Resources.msg3005,
                Properties.Resources.msg3110, Properties.Resources.msg3117, Properties.Resources.msg3132, Properties.Resources.msg3150, Properties.Resources.msg3190,
            };
            m_Buttons = new Button[names.Length];
            m_Borders = new Border[names.Length];
            StackPanel panel = new StackPanel();
            for (int i = 0; i < names.Length; i++)
            {
                Button button = new Button { Content = names[i], Height = 30 };
                button.Click += new RoutedEventHandler(button_Click);
                m_Buttons[i] = button;
                // 枠はボタンに重ねる（枠を隠してもボタンは隠れない）
                m_Borders[i] = new Border { BorderBrush = Brushes.Blue, BorderThickness = new Thickness(3), IsHitTestVisible = false, Visibility = Visibility.Hidden };
                Grid cell = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                cell.Children.Add(button);
                cell.Children.Add(m_Borders[i]);
                panel.Children.Add(cell);
            }
            // The fifth caption, msg3005, is the arm/disarm page; button_Click compares against
            // this reference and btnSuspendIsEnabled switches it.
            m_SuspendButton = m_Buttons[4];
            Content = panel;
        }
        #endregion

        #region プロパティ（枠の表示）
        /// <summary>システム</summary>
        public Visibility SysBorderVisible { get { return m_Borders[0].Visibility; } set { m_Borders[0].Visibility = value; } }

        /// <summary>モニタ</summary>
        public Visibility MonBorderVisible { get { return m_Borders[1].Visibility; } set { m_Borders[1].Visibility = value; } }

        /// <summary>性能</summary>
        public Visibility PerfBorderVisible { get { return m_Borders[2].Visibility; } set { m_Borders[2].Visibility = value; } }

        /// <summary>アラーム</summary>
        public Visibility AlmBorderVisible { get { return m_Borders[3].Visibility; } set { m_Borders[3].Visibility = value; } }

        /// <summary>アラーム警戒/解除</summary>
        public Visibility SuspBorderVisible { get { return m_Borders[4].Visibility; } set { m_Borders[4].Visibility = value; } }

        /// <summary>マップ</summary>
        public Visibility MapBorderVisible { get { return m_Borders[5].Visibility; } set { m_Borders[5].Visibility = value; } }

        /// <summary>外部アプリケーション</summary>
        public Visibility AppBorderVisible { get { return m_Borders[6].Visibility; } set { m_Borders[6].Visibility = value; } }

        /// <summary>顔照合</summary>
        public Visibility FaceBorderVisible { get { return m_Borders[7].Visibility; } set { m_Borders[7].Visibility = value; } }

        /// <summary>ライセンス</summary>
        public Visibility LicenseBorderVisible { get { return m_Borders[8].Visibility; } set { m_Borders[8].Visibility = value; } }

        /// <summary>視認性改善</summary>
        public Visibility VisibilityEnhancementBorderVisible { get { return m_Borders[9].Visibility; } set { m_Borders[9].Visibility = value; } }

        /// <summary>アラーム警戒/解除ボタンの有効</summary>
        public bool btnSuspendIsEnabled { get { return m_SuspendButton.IsEnabled; } set { m_SuspendButton.IsEnabled = value; } }
        #endregion

        #region メソッド
        /// <summary>
        /// 全ボタンの有効/無効
        /// </summary>
        /// <param name="isEnable">有効</param>
        public void SetAllBtnIsEnable(bool isEnable)
        {
            // This also covers the suspend button, so a btnSuspendIsEnabled setting must come
            // after this call to last.
            foreach (Button button in m_Buttons)
            {
                button.IsEnabled = isEnable;
            }
        }

        /// <summary>
        /// ボタン押下：アラーム警戒/解除なら先に SuspendVisibleChg、次に MyClick を通知する
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // The button is matched by reference, not by caption, and its notice goes out first so
            // a listener can ask for the alarm state before MyClick switches the page.
            if (button == m_SuspendButton)
            {
                if (SuspendVisibleChg != null)
                {
                    SuspendVisibleChg(this, new RecvArg(EventArgs.Empty, "SuspendVisible"));
                }
            }
            if (MyClick != null)
            {
                // Content was set from a resource string, so the cast holds; the message is the
                // caption text, not an index.
                MyClick(this, new RecvArg(EventArgs.Empty, (string)button.Content));
            }
        }
        #endregion
    }
}
