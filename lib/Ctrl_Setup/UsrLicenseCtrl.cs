/*
 * Shows the license flags from the XML settings of the server the user logged in to, with an
 * Update button that reads them again. Each read builds a text of six flags and compares it with
 * the text shown before, and any difference after the first read raises onForceLogout. Becoming
 * visible clears the remembered text first, so the read made on showing never raises the event and
 * only a later Update can. LoginServerInfo is static, and the face matching page also uses it to
 * read its license.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.XML;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// ライセンス画面：ログイン中のサーバの XML 設定にあるライセンスを表示する（表示のみ）。
    /// 更新でライセンスが表示中のものから変わっていれば、再ログインのため onForceLogout を通知する
    /// </summary>
    public class UsrLicenseCtrl : UserControl
    {
        #region 定数
        /// <summary>XML設定サーバのポート（Window1.XMLServerSetup と同じ）</summary>
        private const int XmlPortNo = 9090;
        #endregion

        #region 変数
        /// <summary>ライセンスの表示</summary>
        private readonly TextBlock m_Text = new TextBlock { Margin = new Thickness(5) };

        /// <summary>表示中のライセンス（null:未表示）</summary>
        private string m_Shown;
        #endregion

        #region イベント
        /// <summary>
        /// ライセンスが変わり、再ログインが必要
        /// </summary>
        public event EventHandler onForceLogout;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// ライセンスの表示と更新ボタン
        /// </summary>
        public UsrLicenseCtrl()
        {
            Button update = new Button { Content = "Update", Width = 100, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Left };
            update.Click += new RoutedEventHandler(update_Click);
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_Text);
            panel.Children.Add(update);
            Content = panel;

            // 表示される度に読み直す
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(UsrLicenseCtrl_IsVisibleChanged);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// ログインしたサーバ（Server\Login Server 1:BackupIPA、他:MainIPA）の XML 設定
        /// </summary>
        /// <returns>XML設定</returns>
        public static XMLServerInfo LoginServerInfo()
        {
            const string key = @"SOFTWARE\Lorvolin\ASM970\Server";
            ClsRegAccess reg = new ClsRegAccess();
            XMLServerInfo info = new XMLServerInfo();
            // The inner read decides which value to use: when Login Server is "1" the backup
            // address is read, and any other value selects the main address.
            info.IpAddr = reg.getRegIpData(key, (reg.getRegIpData(key, "Login Server") == "1") ? "BackupIPA" : "MainIPA");
            info.PortNo = XmlPortNo;
            info.makePathXMLFiles();
            return info;
        }

        /// <summary>
        /// ライセンスを読んで表示し、表示中のものから変わっていれば onForceLogout を通知する
        /// </summary>
        private void showLicense()
        {
            XMLServerInfo info = LoginServerInfo();
            string text = "Fire alarm: " + info.IsFireAlarmControl.ToString() + "\n"
                + "Face matching: " + info.IsFaceMatchingControl.ToString() + "\n"
                + "Face registration: " + info.IsFaceRegControl.ToString() + "\n"
                + "Face search: " + info.IsFaceSearchControl.ToString() + "\n"
                + "Fisheye: " + info.IsFisheyeControl.ToString() + "\n"
                + "Visibility enhancement: " + info.IsVisibilityEnhancementLicense.ToString();
            // m_Shown is null right after showing, so that read only records the text; if Update
            // later finds, for example, Fisheye changed from False to True, the texts differ and
            // the event is raised.
            bool changed = (m_Shown != null && m_Shown != text);
            // The server address is added only for display and is not stored in m_Shown, so a
            // change of server alone does not count as a license change.
            m_Text.Text = "Server: " + info.IpAddr + "\n" + text;
            m_Shown = text;
            if (changed)
            {
                if (onForceLogout != null)
                {
                    onForceLogout(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 更新ボタン
        /// </summary>
        private void update_Click(object sender, RoutedEventArgs e)
        {
            showLicense();
        }

        /// <summary>
        /// 表示された：読み直す
        /// </summary>
        private void UsrLicenseCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Clearing m_Shown before the read makes each showing a fresh baseline, instead of
                // comparing against what was seen on the last visit.
                m_Shown = null;
                showLicense();
            }
        }
        #endregion
    }
}
