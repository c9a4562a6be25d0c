namespace ASM970.Lib.XML
{
    /// <summary>
    /// XMLサーバ問い合わせ結果（ストラクチャリスト）
    /// </summary>
    public class ResultDat
    {
        /// <summary>
        /// 結果コード（0:正常、-1:取得できない）。生成直後は-1
        /// </summary>
        public int ErrorCode { get; set; } = -1;

        /// <summary>
        /// 取得したXML文字列（取得できない場合は空文字）
        /// </summary>
        public string XmlData { get; set; } = string.Empty;
    }
}
