namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// デコード性能設定画面
    /// </summary>
    public class UsrPerformanceCtrl : UsrSetupPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UsrPerformanceCtrl() : base(ClsSetupItems.Perf())
        {
        }

        /// <summary>
        /// 登録
        /// </summary>
        public void PerfSubmitClick()
        {
            opeRegData();
        }

        /// <summary>
        /// リセット（レジストリの値に戻す）
        /// </summary>
        public void PerfResetClick()
        {
            ShowRegData();
        }
    }
}
