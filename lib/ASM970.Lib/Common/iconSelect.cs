namespace ASM970.Lib.Common
{
    /// <summary>
    /// メッセージダイアログのアイコン種別（同じアイコンの別表記は同じ値を持つ）
    /// </summary>
    public enum iconSelect : int
    {
        #region 情報
        /// <summary>情報</summary>
        Information = 0,
        /// <summary>情報</summary>
        INFO = Information,
        /// <summary>メッセージ</summary>
        Message = Information,
        #endregion

        #region 警告
        /// <summary>警告</summary>
        Warning = 1,
        /// <summary>警告</summary>
        icoWarning = Warning,
        /// <summary>操作の警告</summary>
        opemode = Warning,
        #endregion

        #region エラー
        /// <summary>エラー</summary>
        Error = 2,
        /// <summary>エラー</summary>
        ERROR = Error,
        /// <summary>エラー</summary>
        error = Error,
        /// <summary>エラー</summary>
        msgError = Error,
        /// <summary>重大なエラー</summary>
        Critical = Error,
        /// <summary>重大なエラー</summary>
        icoCritical = Error,
        #endregion

        #region 問い合わせ
        /// <summary>問い合わせ</summary>
        question = 3,
        /// <summary>選択の問い合わせ</summary>
        kind = question,
        #endregion
    }
}
