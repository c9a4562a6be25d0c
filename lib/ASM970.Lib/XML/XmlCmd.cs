namespace ASM970.Lib.XML
{
    /// <summary>
    /// XMLサーバ問い合わせコマンド（ストラクチャリスト種別と同じ値）
    /// </summary>
    public enum XmlCmd
    {
        /// <summary>ユニット構成</summary>
        XMCUnit = 0,
        /// <summary>アラーム検索先のユニット構成（MainIPA/BackupIPA）</summary>
        XMCAlarmRoot = 0,
        /// <summary>火災表示器構成</summary>
        XMCFireAlarmUnit = 8,
    }
}
