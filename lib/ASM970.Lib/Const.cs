namespace ASM970.Lib
{
    /// <summary>
    /// 共通定数
    /// </summary>
    public class Const
    {
        /// <summary>
        /// 補助定数
        /// </summary>
        public class Const_Sub
        {
            /// <summary>
            /// アラーム発生元種別（SourceType）のうち名前で扱うもの。
            /// 1・3（接点）、6、71（顔照合）は呼び出し側が数値で扱う
            /// </summary>
            public enum SourceTypes : int
            {
                /// <summary>手動発報</summary>
                SOURCE_MANUAL_ALARM_INITH = 7,
                /// <summary>内部クロスアラーム</summary>
                SOURCE_INNER_CROSS_ALARM_INITH = 8,
                /// <summary>SCP発報</summary>
                SOURCE_SCP_ALARM_INITH = 9,
                /// <summary>VMD検知（範囲の先頭）</summary>
                SOURCE_VMD_B_DETECT = 50,
                /// <summary>VMD顔検知（範囲の末尾）</summary>
                SOURCE_VMD_FACE_DETECT = 70,
            }
        }
    }
}
