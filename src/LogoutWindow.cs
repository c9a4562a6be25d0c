/*
 * Asks a yes-or-no question, shown in label1, and records a yes in isClose. Both buttons and the
 * close box only hide the window, so one instance can be shown again; nothing here resets isClose,
 * so the caller has to clear it after reading it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// ログアウト・終了の確認画面（閉じずに隠して再利用する）
    /// </summary>
    internal class LogoutWindow : Window
    {
        /// <summary>問い合わせ文</summary>
        public Label label1 = new Label();

        /// <summary>はいが押された（呼び出し側が読んだ後に戻す）</summary>
        public bool isClose;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogoutWindow()
        {
            Title = Properties.Resources.msg1100;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // No IsDefault or IsCancel is set on either button, so Enter and Escape do not answer
            // the question.
            Button yes = new Button { Content = Properties.Resources.msg5003, MinWidth = 80, Margin = new Thickness(4) };
            Button no = new Button { Content = Properties.Resources.msg5004, MinWidth = 80, Margin = new Thickness(4) };
            yes.Click += new RoutedEventHandler(yes_Click);
            no.Click += new RoutedEventHandler(no_Click);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(yes);
            buttons.Children.Add(no);
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(label1);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// はい：閉じる印を付けて隠す
        /// </summary>
        private void yes_Click(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Hide();
        }

        /// <summary>
        /// いいえ：隠すだけ
        /// </summary>
        private void no_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// 閉じるボタンは「いいえ」と同じ（画面は隠すだけ）
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window object alive for reuse;
            // isClose is left as it was, so the close box counts as no.
            e.Cancel = true;
            Hide();
        }
    }
}
