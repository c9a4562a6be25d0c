namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 視認性向上カメラ制御の種類（CU950のキー対）。CamSwitch の種別なので、ほかの CamSwitch の種別
    /// （0, 1, 6～9, 16, 25 と Window1 の CAMSWITCH_FISHEYE_VIEW 2・CAMSWITCH_REC_TEL 3）と重ならない値
    /// </summary>
    internal enum VSControlType : int
    {
        /// <summary>NEXT / PRE</summary>
        NEXT_PRE = 10,
        /// <summary>UPDOWN / DOWNUP</summary>
        DOWN_UP,
        /// <summary>MODE / RESET</summary>
        RESET_MODE,
    }
}
