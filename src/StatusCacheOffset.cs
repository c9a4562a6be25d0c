namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// MonCamDvrStatusCache の第3添字（0x22通知で書かれる並び）
    /// </summary>
    internal enum StatusCacheOffset : int
    {
        /// <summary>モニタID</summary>
        StatusCacheOffset_MonitorID = 0,
        /// <summary>カメラのユニットID</summary>
        StatusCacheOffset_CamUnitID = 1,
        /// <summary>カメラID</summary>
        StatusCacheOffset_CamLogicalID = 2,
        /// <summary>録画装置のユニットID</summary>
        StatusCacheOffset_RecUnitID = 3,
        /// <summary>録画装置ID</summary>
        StatusCacheOffset_RecLogicalID = 4,
    }

    /// <summary>
    /// 同期再生で MonCamDvrStatusCache から読む項目（getRecorderInfo にユニットとカメラを渡す）
    /// </summary>
    internal enum DVR_STATUS_INFO : int
    {
        /// <summary>モニタID</summary>
        MonWndNo = (int)StatusCacheOffset.StatusCacheOffset_MonitorID,
        /// <summary>カメラのユニットID</summary>
        DevChNo = (int)StatusCacheOffset.StatusCacheOffset_CamUnitID,
        /// <summary>カメラID</summary>
        DevKind = (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID,
    }
}
