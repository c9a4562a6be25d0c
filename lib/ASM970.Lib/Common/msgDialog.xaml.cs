/*
 * Builds a message window from an icon kind, a message and up to three button captions, and
 * remembers the caption of the button that closed it so the caller can read it through
 * isPushButton.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ASM970.Lib.Common
{
    /// <summary>
    /// メッセージダイアログ（アイコン、メッセージ、最大3つのボタン）
    /// </summary>
    public partial class msgDialog : Window
    {
        /// <summary>
        /// 押されたボタンの文字列
        /// </summary>
        private string m_strPushButton;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="selectedIcon">アイコン</param>
        /// <param name="btn_name1">左ボタンの文字列（null・空は非表示）</param>
        /// <param name="btn_name2">中央ボタンの文字列（null・空は非表示）</param>
        /// <param name="btn_name3">右ボタンの文字列（null・空は非表示）</param>
        /// <param name="str_msg">メッセージ</param>
        public msgDialog(iconSelect selectedIcon, string btn_name1, string btn_name2, string btn_name3, string str_msg)
        {
            InitializeComponent();

            Icon icon = SystemIcons.Information;
            // Because the iconSelect aliases share values, Critical or msgError take the Error
            // case and opemode the Warning case; Information and any value without a case keep the
            // information icon.
            switch (selectedIcon)
            {
                case iconSelect.Warning:
                    icon = SystemIcons.Warning;
                    break;
                case iconSelect.Error:
                    icon = SystemIcons.Error;
                    break;
                case iconSelect.question:
                    icon = SystemIcons.Question;
                    break;
            }
            // The GDI icon handle is converted to a WPF BitmapSource so that the Image control can
            // show it.
            imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            Button[] buttons = { button1, button2, button3 };
            string[] names = { btn_name1, btn_name2, btn_name3 };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Content = names[i];
                // A null or empty caption collapses the button, so it is neither shown nor given
                // layout space.
                buttons[i].Visibility = string.IsNullOrEmpty(names[i]) ? Visibility.Collapsed : Visibility.Visible;
            }
            txtMessage.Text = str_msg;
        }

        /// <summary>
        /// 押されたボタンの文字列（ボタンを押さずに閉じた場合はnull）
        /// </summary>
        public string isPushButton
        {
            get { return m_strPushButton; }
        }

        /// <summary>
        /// ボタン押下：文字列を覚えて閉じる
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The caller tells buttons apart by caption, so two buttons with the same caption
            // cannot be distinguished.
            m_strPushButton = (string)((Button)sender).Content;
            Close();
        }
    }
}
