namespace ASM970.Lib.WriteLog
{
    /// <summary>
    /// ログレベル（同じレベルの別表記は同じ値を持つ）
    /// </summary>
    public enum LogLevel : int
    {
        #region エラー
        /// <summary>エラー</summary>
        ERROR = 1,
        /// <summary>エラー</summary>
        Error = ERROR,
        /// <summary>エラー（レベル1）</summary>
        LOG_LV1 = ERROR,
        #endregion

        #region 情報
        /// <summary>情報</summary>
        INFO = 2,
        /// <summary>情報</summary>
        Info = INFO,
        /// <summary>情報</summary>
        Information = INFO,
        /// <summary>情報</summary>
        INFORMATION = INFO,
        /// <summary>通常</summary>
        Normal = INFO,
        #endregion

        #region デバッグ
        /// <summary>デバッグ</summary>
        DEBUG = 3,
        /// <summary>デバッグ</summary>
        Debug = DEBUG,
        /// <summary>デバッグ</summary>
        DBG = DEBUG,
        /// <summary>デバッグ</summary>
        DEBUGLOG = DEBUG,
        /// <summary>デバッグ（レベル3）</summary>
        LOG_LV3 = DEBUG,
        #endregion

        #region トレース
        /// <summary>トレース</summary>
        TRACE = 4,
        /// <summary>トレース</summary>
        LOG_TRACE = TRACE,
        /// <summary>メソッドの出入り</summary>
        Debug_MethodIn_Out = TRACE,
        #endregion

        /// <summary>詳細デバッグ（レベル5）</summary>
        Debug5 = 5,
    }
}
