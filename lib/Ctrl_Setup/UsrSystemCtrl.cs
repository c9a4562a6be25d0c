/*
 * Builds the system settings page on top of the shared registry settings page, with submit and
 * reset forwarding to the base page.
 */
using System.Windows;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// システム設定画面（言語・日時書式・モニタ数・ダウンロード・ツリー形式・FTP送信間隔）
    /// </summary>
    public class UsrSystemCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrSystemCtrl() : base(ClsSetupItems.Sys())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void SysSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void SysResetClick()
        {
            ShowRegData();
        }

        /// <summary>
        /// ダウンロードの範囲表示を隠す
        /// </summary>
        public void hideLableDownload()
        {
            // Requires a Download item that is a number shown in a text box, otherwise no range
            // label exists under that name and the indexer throws.
            m_Warnings["Download"].Visibility = Visibility.Collapsed;
        }
    }
}
