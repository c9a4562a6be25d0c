namespace ASM970.Lib
{
    /// <summary>
    /// 制御PCとの受け渡し定数
    /// </summary>
    public class TransObject
    {
        /// <summary>
        /// XML構造リストの番号（XMLServerInfo.getStructureList の第1引数）
        /// </summary>
        public enum CtrlXmlCode : int
        {
            /// <summary>カメラ（Camera@LogicalID,Title）</summary>
            STRUCTURE_EN_3 = 4,
            /// <summary>レコーダー（Recorder@LogicalID,Title と VideoChnl）</summary>
            STRUCTURE_EN_2 = 5,
            /// <summary>アラーム属性（Alarm@LogicalID,Display）</summary>
            PLC_10_ALARM_ATTRIBUTE = 7,
        }
    }
}
