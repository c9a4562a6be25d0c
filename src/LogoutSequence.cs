/*
 * Shows a progress window during logout or exit that the user cannot close. The caller sets the
 * texts and eventType, calls Setup before showing it, and calls StartOK once the shutdown work is
 * done; that starts a one-second countdown from TimeoutCount and enables the exit button.
 * Whichever comes first, the countdown reaching zero or the button, goes through finish, which
 * stops the timer, hides the window and raises onOKClick with the chosen event string. The window
 * is only hidden, so the same instance is reused by calling Setup again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ASM970.Lib.Common;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// ログアウト・終了中の画面：終了処理が済む（StartOK）と TimeoutCount 秒後に
    /// eventType を onOKClick で知らせる。msg3 のボタンはその場で終了を知らせる
    /// </summary>
    internal class LogoutSequence : Window
    {
        #region メンバ
        private readonly TextBlock m_Msg1 = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
        private readonly TextBlock m_Msg2 = new TextBlock { Margin = new Thickness(4) };
        private readonly Button m_ExitButton = new Button { Margin = new Thickness(4), IsEnabled = false };
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the tick handler can hide the window
        /// without marshalling.
        /// </summary>
        private readonly DispatcherTimer m_Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private int m_Count;
        #endregion

        /// <summary>通知する処理（Window1.Logout_Event / Exit_Event、処理中でなければnull）</summary>
        public string eventType;

        /// <summary>終了処理が済んでから通知するまでの秒数</summary>
        public int TimeoutCount { get; set; }

        /// <summary>見出し</summary>
        public string msg1 { set { m_Msg1.Text = value; } }

        /// <summary>案内</summary>
        public string msg2 { set { m_Msg2.Text = value; } }

        /// <summary>終了ボタンの文字列</summary>
        public string msg3 { set { m_ExitButton.Content = value; } }

        /// <summary>ログアウト後の再ログイン、または終了を知らせる（MyMes は eventType）</summary>
        public event EventHandler<RecvArg> onOKClick;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LogoutSequence()
        {
            Title = Properties.Resources.msg1100;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(12), MinWidth = 320 };
            panel.Children.Add(m_Msg1);
            panel.Children.Add(m_Msg2);
            panel.Children.Add(m_ExitButton);
            Content = panel;
            m_ExitButton.Click += new RoutedEventHandler(m_ExitButton_Click);
            m_Timer.Tick += new EventHandler(m_Timer_Tick);
        }

        /// <summary>
        /// 終了ボタン：終了として知らせる
        /// </summary>
        private void m_ExitButton_Click(object sender, RoutedEventArgs e)
        {
            finish(Window1.Exit_Event);
        }

        /// <summary>
        /// カウントが尽きたら、受けた操作として知らせる
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // Example: with TimeoutCount 3, ticks leave 2, 1 and 0, so finish runs on the third
            // tick, about three seconds after StartOK; a TimeoutCount of 0 or less finishes on the
            // first tick.
            if (--m_Count <= 0)
            {
                finish(eventType);
            }
        }

        /// <summary>
        /// 表示前の初期化（終了処理の完了待ちに戻す）
        /// </summary>
        public void Setup()
        {
            // Stopping here cancels any countdown left running from an earlier use of this
            // instance.
            m_Timer.Stop();
            m_ExitButton.IsEnabled = false;
        }

        /// <summary>
        /// 終了処理が済んだ：カウントを始め、終了ボタンを有効にする
        /// </summary>
        public void StartOK()
        {
            m_Count = TimeoutCount;
            m_ExitButton.IsEnabled = true;
            m_Timer.Start();
        }

        /// <summary>
        /// 画面を隠して知らせる
        /// </summary>
        private void finish(string evt)
        {
            // Stopping first keeps a pending tick from calling finish again after the exit button
            // already did.
            m_Timer.Stop();
            Hide();
            if (onOKClick != null)
            {
                onOKClick(this, new RecvArg(EventArgs.Empty, evt));
            }
        }

        /// <summary>
        /// 閉じるボタンでは閉じない（処理の完了を待つ）
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close is cancelled, so the window only disappears through the Hide in finish.
            e.Cancel = true;
        }
    }
}
