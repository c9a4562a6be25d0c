namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>
    /// 録画装置1チャネル分の接続情報
    /// </summary>
    public class clsRecorder
    {
        /// <summary>録画装置のチャネル</summary>
        public int ChNo { get; set; }
        /// <summary>録画装置の種類（ASM970.Lib.XML.DeviceType）</summary>
        public int DeviceType { get; set; }
        /// <summary>録画装置の機種名（Recorder@Model）</summary>
        public string Model { get; set; }
        /// <summary>IPアドレス</summary>
        public string IPAddr { get; set; }
        /// <summary>ポート番号</summary>
        public int PortNo { get; set; }
        /// <summary>ユーザ名</summary>
        public string UserName { get; set; }
        /// <summary>パスワード</summary>
        public string PassWD { get; set; }
    }
}
