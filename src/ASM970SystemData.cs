namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// システム設定（レジストリ System から読む値）
    /// </summary>
    public class ASM970SystemData
    {
        /// <summary>言語（0:英語 1:中国語 3:英語(GB)）</summary>
        public int Language { get; set; }
        /// <summary>日付の書式</summary>
        public int DayFormat { get; set; }
        /// <summary>時刻の書式</summary>
        public int TimeFormat { get; set; }
        /// <summary>有効なモニタ数（Monitor Enabled）</summary>
        public int Monitor { get; set; }
        /// <summary>ダウンロードの分割時間（分）</summary>
        public int Download { get; set; }
        /// <summary>モニタツリーの表示形式</summary>
        public int MonitorTree { get; set; }
        /// <summary>カメラツリーの表示形式</summary>
        public int CameraTree { get; set; }
        /// <summary>操作ログのFTP送信間隔（分）</summary>
        public int FtpInterval { get; set; }
    }
}
