using System;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// 再生対象の選択（0:通常 1:プレイバック 2:アラーム再生）
    /// </summary>
    internal class SelectPlay
    {
        /// <summary>選択モード</summary>
        public int SelectMode { get; set; }
        /// <summary>カメラID</summary>
        public int camID { get; set; }
        /// <summary>再生開始時刻</summary>
        public DateTime playTime { get; set; }
    }
}
