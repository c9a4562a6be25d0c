namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 視認性向上カメラ制御の種類（CU950のキー対）
    /// </summary>
    internal enum VSControlType : int
    {
        /// <summary>NEXT / PRE</summary>
        NEXT_PRE,
        /// <summary>UPDOWN / DOWNUP</summary>
        DOWN_UP,
        /// <summary>MODE / RESET</summary>
        RESET_MODE,
    }
}
