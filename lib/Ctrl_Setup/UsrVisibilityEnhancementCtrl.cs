namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// 視認性改善設定画面
    /// </summary>
    public class UsrVisibilityEnhancementCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrVisibilityEnhancementCtrl() : base(ClsSetupItems.VE())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void SubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void ResetClick()
        {
            ShowRegData();
        }
    }
}
