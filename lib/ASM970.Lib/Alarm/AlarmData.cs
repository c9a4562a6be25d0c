namespace ASM970.Lib.Alarm
{
    /// <summary>
    /// アラーム1件のデータ（アラームID・状態・発生元種別）
    /// 留保リストでは nAlarmState に送出する制御コード（AlarmControl）を持つ
    /// </summary>
    public class AlarmData
    {
        /// <summary>アラームID</summary>
        public int nAlarmID { get; set; }

        /// <summary>アラーム状態（AlarmStatus）または制御コード（AlarmControl）</summary>
        public short nAlarmState { get; set; }

        /// <summary>発生元種別（SourceType）</summary>
        public short nSourceType { get; set; }
    }
}
