namespace ASM970.Lib.XML
{
    /// <summary>
    /// XML定数
    /// </summary>
    public static class ClsConstXML
    {
        /// <summary>
        /// ストラクチャリスト種別（XMLServerInfo.getStructureList の第1引数）
        /// </summary>
        public enum XmlStructurType
        {
            /// <summary>ユニット構成 &lt;Unit UnitID MainIPA BackupIPA&gt;</summary>
            UnitStructure = 0,
            /// <summary>火災表示器構成 &lt;FireAlarmUnit UnitID ASC970UnitID&gt;</summary>
            FireAlarmUnitStructure = 8,
        }
    }
}
