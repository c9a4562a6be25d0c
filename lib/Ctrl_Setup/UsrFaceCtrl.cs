/*
 * Builds the face matching settings page on top of the shared registry settings page, and enables
 * it only when the login server's XML settings report the face matching license. The license is
 * read the first time the page becomes visible and kept in m_License until CloseLicense clears it,
 * so the next showing reads it again.
 */
using System.Windows;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// 顔照合設定画面。顔照合のライセンスが無い場合は変更できない
    /// </summary>
    public class UsrFaceCtrl : UsrSetupPage
    {
        #region 変数
        /// <summary>読んだ顔照合ライセンス（null:未読込）</summary>
        private bool? m_License;
        #endregion

        #region プロパティ
        /// <summary>未登録の変更があるか</summary>
        public bool AllChgFlg
        {
            get { return blnAllChgFlg; }
            set { blnAllChgFlg = value; }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 表示された時にライセンスを読む
        /// </summary>
        public UsrFaceCtrl() : base(ClsSetupItems.Face())
        {
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(UsrFaceCtrl_IsVisibleChanged);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 登録
        /// </summary>
        public void OpeRegData()
        {
            opeRegData();
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void FaceSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void FaceResetClick()
        {
            ShowRegData();
        }

        /// <summary>
        /// 読んだライセンスを捨てる（設定画面を閉じる時。次に表示した時に読み直す）
        /// </summary>
        public void CloseLicense()
        {
            m_License = null;
        }

        /// <summary>
        /// 表示された：ライセンスを読んでいなければ読む
        /// </summary>
        private void UsrFaceCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged also fires when the page is hidden, so IsVisible is checked first;
            // while a value is cached, no server read is made and the IsEnabled set earlier stays
            // as it is.
            if (IsVisible && m_License == null)
            {
                m_License = UsrLicenseCtrl.LoginServerInfo().IsFaceMatchingControl;
                IsEnabled = m_License.Value;
            }
        }
        #endregion
    }
}
