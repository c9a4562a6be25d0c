namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// コントローラ画面の表示位置（レジストリ Controller\Disp）
    /// </summary>
    internal class ControllerDisp
    {
        /// <summary>上端</summary>
        public int Top { get; set; }
        /// <summary>左端</summary>
        public int Left { get; set; }
        /// <summary>幅</summary>
        public int Width { get; set; }
        /// <summary>高さ</summary>
        public int Height { get; set; }
    }
}
