namespace ASM970.control.GUI.MainWindow 
{
    /// <summary>
    /// パネルの状態
    /// </summary>
    internal enum CPS_Mode : int {
	    /// <summary>
	    /// カメラ画像大
	    /// </summary>
	    CAM_FULL,
	    /// <summary>
	    /// カメラ画像小
	    /// </summary>
	    CAM_SMALL,
	    /// <summary>
	    /// 再生画像大
	    /// </summary>
	    PB_FULL,
	    /// <summary>
	    /// 再生画像小
	    /// </summary>
	    PB_SMALL,
	    /// <summary>
	    /// 履歴検索展開中
	    /// </summary>
	    SEARCH_OPEN,
	    /// <summary>
	    /// 履歴検索折りたたみ中
	    /// </summary>
	    SEARCH_CLOSE
    }
}
