/*
 * Collects a numeric user ID, a numeric password and a server address, and keeps itself open until
 * the logon it starts succeeds. OK checks and parses the three inputs, stores the numbers in
 * UserID and PassWD, disables itself and raises onLogOnClick, whose subscriber then attempts the
 * connection. The subscriber reports back either through MSGOut, which shows the error text and
 * re-enables OK for another try, or through LoginOK, which sets DialogResult and closes the
 * window. All controls are built in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// ログイン画面：利用者ID・パスワード・接続先サーバを受け取り、接続できるまで開いておく。
    /// 接続中のエラーは MSGOut で表示する
    /// </summary>
    internal class LoginWindow : Window
    {
        #region メンバ
        private readonly TextBox m_User = new TextBox { MinWidth = 160 };
        private readonly PasswordBox m_Password = new PasswordBox();
        private readonly TextBox m_Server = new TextBox();
        private readonly TextBlock m_Message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 320, Margin = new Thickness(0, 8, 0, 0) };
        /// <summary>
        /// IsDefault lets Enter in any input field run the same validation as clicking OK.
        /// </summary>
        private readonly Button m_OK = new Button { Content = Properties.Resources.msg5039, MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
        #endregion

        /// <summary>利用者ID</summary>
        public int UserID { get; private set; }

        /// <summary>パスワード（数字）</summary>
        public double PassWD { get; private set; }

        /// <summary>接続先サーバ（主系）のIPアドレス</summary>
        public string ServerIPA
        {
            // Trim makes an address of only spaces read as empty, which the OK check rejects; the
            // setter stores the value as given.
            get { return m_Server.Text.Trim(); }
            set { m_Server.Text = value; }
        }

        /// <summary>OKが押され、入力が揃った（ログオンを始める）</summary>
        public event EventHandler onLogOnClick;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginWindow()
        {
            Title = Properties.Resources.msg1100;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Grid grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The two arrays are index-aligned: entry i of each goes to grid row i, the label in
            // the auto-sized first column and the input in the second, which takes the remaining
            // width.
            string[] labels = { "User ID", "Password", "Server" };
            Control[] inputs = { m_User, m_Password, m_Server };
            for (int i = 0; i < labels.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                Label label = new Label { Content = labels[i] };
                Grid.SetRow(label, i);
                Grid.SetRow(inputs[i], i);
                Grid.SetColumn(inputs[i], 1);
                inputs[i].Margin = new Thickness(2);
                grid.Children.Add(label);
                grid.Children.Add(inputs[i]);
            }
            Button cancel = new Button { Content = Properties.Resources.msg5040, MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            m_OK.Click += new RoutedEventHandler(m_OK_Click);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(m_OK);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(grid);
            panel.Children.Add(m_Message);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// メッセージを表示し、もう一度ログインできるようにする（どのスレッドからでもよい）
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void MSGOut(string message)
        {
            // BeginInvoke queues the change on the window's UI thread and returns at once, so a
            // connection thread can report an error without waiting for the UI.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_Message.Text = message;
                m_OK.IsEnabled = true;
            }));
        }

        /// <summary>
        /// 接続できた：画面を閉じる
        /// </summary>
        public void LoginOK()
        {
            // Setting DialogResult closes the window; WPF accepts this only on a window opened
            // with ShowDialog.
            DialogResult = true;
        }

        /// <summary>
        /// OK：入力を確かめてログオンを始める
        /// </summary>
        private void m_OK_Click(object sender, RoutedEventArgs e)
        {
            int user;
            double password;
            // Example: user " 12 " and password "0345" pass and give UserID 12 and PassWD 345; a
            // letter in either, or a blank server, shows the hint and keeps the earlier UserID and
            // PassWD.
            if (!int.TryParse(m_User.Text.Trim(), out user) || !double.TryParse(m_Password.Password, out password) || ServerIPA.Length == 0)
            {
                m_Message.Text = "Enter the user ID and password (numbers) and the server address.";
                return;
            }
            UserID = user;
            PassWD = password;
            m_Message.Text = string.Empty;
            // OK stays disabled from here until MSGOut re-enables it, so a second click cannot
            // start another logon while one is in progress.
            m_OK.IsEnabled = false;
            if (onLogOnClick != null)
            {
                onLogOnClick(this, EventArgs.Empty);
            }
        }
    }
}
