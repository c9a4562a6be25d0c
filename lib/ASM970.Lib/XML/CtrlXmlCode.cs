namespace ASM970.Lib.TransObject
{
    /// <summary>
    /// 制御XMLコード（ストラクチャリスト種別と同じ値）
    /// </summary>
    public enum CtrlXmlCode
    {
        /// <summary>録画装置構成 &lt;Recorder LogicalID Title&gt;</summary>
        STRUCTURE_EN_2 = 5,
        /// <summary>カメラ構成 &lt;Camera LogicalID Title&gt;</summary>
        STRUCTURE_EN_3 = 4,
        /// <summary>アラーム属性 &lt;Alarm LogicalID Display&gt;</summary>
        PLC_10_ALARM_ATTRIBUTE = 7,
    }
}
