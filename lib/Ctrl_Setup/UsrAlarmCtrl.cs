namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// アラーム設定画面（ブザー・マップ切替・再生の前時間）
    /// </summary>
    public class UsrAlarmCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrAlarmCtrl() : base(ClsSetupItems.Alm())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void AlmSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void AlmResetClick()
        {
            ShowRegData();
        }
    }
}
