namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// マップ設定画面（カメラ連動・アイコン幅）
    /// </summary>
    public class UsrMapCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrMapCtrl() : base(ClsSetupItems.Map())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void MapSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void MapResetClick()
        {
            ShowRegData();
        }
    }
}
