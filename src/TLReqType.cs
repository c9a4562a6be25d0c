namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// タイムラインのデータベース要求の種類（再生パネルの要求中マーク）
    /// </summary>
    internal enum TLReqType : int
    {
        /// <summary>録画データ要求</summary>
        RECORD_QUERY_SUCCESS = 1,
        /// <summary>アラームデータ要求</summary>
        ALARM_QUERY_SUCCESS = 2,
    }
}
