namespace ASM970.Lib.Alarm
{
    /// <summary>
    /// アラーム設定値（レジストリ Alarm キーから読む）
    /// </summary>
    public class AlarmSettingData
    {
        /// <summary>ブザー鳴動方式（0..2）</summary>
        public int BuzzerMode { get; set; }

        /// <summary>ブザー鳴動時間（1..10）</summary>
        public int BuzzerTime { get; set; }

        /// <summary>アラーム時のマップ切替（0:しない 1:する）</summary>
        public int Map { get; set; }
    }
}
