namespace ASM970.Lib.XML
{
    /// <summary>
    /// 録画装置情報の機器種別
    /// </summary>
    public enum DeviceType
    {
        /// <summary>不明（録画装置が見つからない）</summary>
        UNKNOWN = -1,
        /// <summary>アナログ（通常カメラ）</summary>
        Analog = 0,
    }
}
