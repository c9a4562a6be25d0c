namespace ASM970.Lib.Common
{
    /// <summary>
    /// シーケンス種別（シーケンス一覧ボタン・シーケンスパネルの SeqType、MPU の SequenceSelect / SequenceControl の種別）
    /// </summary>
    public enum SeqType
    {
        /// <summary>ツアー</summary>
        TOUR = 1,
        /// <summary>グループシーケンス</summary>
        GROUP = 2,
        /// <summary>グループプリセット</summary>
        GROUPPRESET = 3,
    }

    /// <summary>
    /// CU950 のシーケンスキーが MPU に送るシーケンス種別
    /// </summary>
    public enum SequenceType
    {
        /// <summary>グループシーケンス（SEQ IN）</summary>
        Group = SeqType.GROUP,
        /// <summary>次のシーケンス（SEQ STOP）</summary>
        NEXT = 4,
    }

    /// <summary>
    /// MPU の SequenceControl の制御コード。
    /// 0～4 はシーケンスパネルのボタン（再生・一時停止・前・次・停止）と同じ値
    /// </summary>
    public enum SequenceControlCode
    {
        /// <summary>再開</summary>
        RESUME = 0,
        /// <summary>一時停止</summary>
        PAUSE = 1,
        /// <summary>前のステップ</summary>
        REQUEST_PRE = 2,
        /// <summary>次のステップ</summary>
        REQUEST_NEXT = 3,
        /// <summary>自動に戻る</summary>
        RETURN_AUTO = 5,
        /// <summary>手動から戻る</summary>
        RETURN_MANUAL = 6,
    }
}
