namespace ASM970.Lib.XML
{
    /// <summary>
    /// モニタウィンドウ毎の画面分割状態（添字はモニタウィンドウ番号-1）
    /// </summary>
    public class MonitorState
    {
        /// <summary>
        /// モニタウィンドウの最大数
        /// </summary>
        public const int MaxMonitorWindow = 4;

        /// <summary>
        /// 画面分割数（1, 4 …）
        /// </summary>
        public short[] ViewDiv { get; } = new short[MaxMonitorWindow];

        /// <summary>
        /// 表示パターン（分割画面の何面目か）
        /// </summary>
        public short[] DispPatern { get; } = new short[MaxMonitorWindow];
    }
}
