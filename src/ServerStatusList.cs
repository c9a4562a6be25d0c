namespace ASM970.control.GUI.MainWindow 
{
    /// <summary>
    /// サーバー状態一覧
    /// </summary>
    internal enum ServerStatusList : int {
	    /// <summary>
	    /// 正常
	    /// </summary>
	    NORMAL,		        //正常
	    /// <summary>
	    /// カメラビジー
	    /// </summary>
	    CAMERA_BUSY,        //カメラビジー
	    /// <summary>
	    /// 監視中
	    /// </summary>
	    MONITOR_BUSY,       //監視中
	    /// <summary>
	    /// 不正
	    /// </summary>
	    INVALID,	        //不正
	    /// <summary>
	    /// 拒否
	    /// </summary>
	    PROHIBIT,	        //拒否
    }
}
