namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// カメラ・DVR選択の完了通知を受けた後に送る処理（m_DVRSelectFor の値。DVRSELECTFOR と同じ並び）
    /// </summary>
    internal enum GetCamSendData : int
    {
        /// <summary>送らない</summary>
        NOSEND = (int)DVRSELECTFOR.CHANNELSELECT,
        /// <summary>DVR再生制御（DVRPlayControl）</summary>
        PLAYCONTROL = (int)DVRSELECTFOR.DVRPLAYCONTROL,
        /// <summary>再生時刻へ移動（DVRPlayTime）</summary>
        SEND_TIME_ST = (int)DVRSELECTFOR.DVRPLAYTIME,
        /// <summary>DVR制御（DVRControl）</summary>
        SEND_TIME_DT = (int)DVRSELECTFOR.DVRCONTROL,
        /// <summary>マルチ画面選択</summary>
        SEND_MULTY = (int)DVRSELECTFOR.SELECT_MULTISCREEN,
    }

    /// <summary>
    /// 再生操作でカメラ・DVRを選択する理由
    /// </summary>
    internal enum SELECT_FOR : int
    {
        /// <summary>DVR選択後に再生制御を送る</summary>
        CAMERA_SEARCH_VIEWSELECT = (int)GetCamSendData.PLAYCONTROL,
        /// <summary>カメラ選択後にカットの時刻から再生する</summary>
        REVERSE_PLAY = (int)GetCamSendData.SEND_TIME_ST,
    }
}
