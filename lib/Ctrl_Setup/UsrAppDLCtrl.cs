/*
 * Builds the external application settings page on top of the shared registry settings page, and
 * adds a browse button beside the command line row and the icon row. A browse click reads the
 * row's item name from the button's Tag and opens a file dialog owned by owner. It writes the
 * chosen path into that row's text box, so the change then goes through the base page's input
 * handling just as typing would. Submit and reset only forward to the base page's register and
 * re-read methods.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// 外部アプリケーション設定画面（ボタン名・コマンドライン・アイコン、ファイルは選択ダイアログでも選べる）
    /// </summary>
    public class UsrAppDLCtrl : UsrSetupPage
    {
        #region プロパティ
        /// <summary>ファイル選択ダイアログの親ウィンドウ</summary>
        public Window owner { get; set; }

        /// <summary>ファイル選択ダイアログの表示中</summary>
        public bool IsDialogVisible { get; private set; }

        /// <summary>未登録の変更があるか</summary>
        public bool AllChgFlg
        {
            get { return blnAllChgFlg; }
            set { blnAllChgFlg = value; }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コマンドラインとアイコンの行に選択ボタンを付ける
        /// </summary>
        public UsrAppDLCtrl() : base(ClsSetupItems.App())
        {
            // Both names must be item names in ClsSetupItems.App(), because m_Rows and m_Inputs
            // are keyed by item name and the indexer throws for a name they do not hold.
            foreach (string name in new string[] { "AppFilePath", "IconFilePath" })
            {
                Button browse = new Button { Content = "...", Width = 30, Margin = new Thickness(5, 0, 0, 0), Tag = name };
                browse.Click += new RoutedEventHandler(browse_Click);
                m_Rows[name].Children.Add(browse);
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 登録
        /// </summary>
        public void AppSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void AppResetClick()
        {
            ShowRegData();
        }

        /// <summary>
        /// ファイルを選んで入力欄に入れる（空白を含むコマンドは引用符で囲む）
        /// </summary>
        private void selectFile(string name)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // IsDialogVisible stays true for the whole modal call, and the finally block clears it
            // even if the dialog throws.
            IsDialogVisible = true;
            try
            {
                if (dialog.ShowDialog(owner) == true)
                {
                    string file = dialog.FileName;
                    // Only the command line is quoted, so a path with a space such as C:\Program
                    // Files\a.exe is stored as "C:\Program Files\a.exe" and is not split at the
                    // space; an icon path is stored as chosen.
                    if (name == "AppFilePath" && file.Contains(" "))
                    {
                        file = "\"" + file + "\"";
                    }
                    ((TextBox)m_Inputs[name]).Text = file;
                }
            }
            finally
            {
                IsDialogVisible = false;
            }
        }

        /// <summary>
        /// 選択ボタン（Tag が入力欄の項目名）
        /// </summary>
        private void browse_Click(object sender, RoutedEventArgs e)
        {
            selectFile((string)((Button)sender).Tag);
        }
        #endregion
    }
}
