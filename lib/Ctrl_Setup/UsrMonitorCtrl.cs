namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// モニタ表示設定画面
    /// </summary>
    public class UsrMonitorCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrMonitorCtrl() : base(ClsSetupItems.Mon())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void MonSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void MonResetClick()
        {
            ShowRegData();
        }
    }
}
