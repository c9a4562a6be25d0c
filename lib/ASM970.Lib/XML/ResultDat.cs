// Placeholder until issue 4 (ASM970.Lib.XML) lands: the alarm-log search takes the XML result type
// its callers pass. Drop this file in favour of issue 4's ResultDat when the branches are merged.
namespace ASM970.Lib.XML
{
    /// <summary>
    /// XML取得結果
    /// </summary>
    public class ResultDat
    {
        /// <summary>エラーコード（-1:取得失敗）</summary>
        public int ErrorCode { get; set; }

        /// <summary>取得したXML</summary>
        public string XmlData { get; set; }
    }
}
