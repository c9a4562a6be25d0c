namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// タイムライン表示できる録画装置（RecorderTypeName の添字）
    /// </summary>
    internal enum RecorderType : int
    {
        /// <summary>ND</summary>
        DX850,
        /// <summary>HD6</summary>
        DX850_0,
        /// <summary>HD7</summary>
        DX850R,
        /// <summary>NV</summary>
        DX850R_0,
        /// <summary>HD3</summary>
        DX850R_ASM,
        /// <summary>ASR</summary>
        DX850R_0_ASM,
        /// <summary>VideoInsight</summary>
        Azone_RecBoard,
        /// <summary>NX4</summary>
        Azone_RecBoard850R,
    }
}
