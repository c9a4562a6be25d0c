namespace ASM970.control.GUI.MainWindow {
	/// <summary>
	/// ダウンロード状態
	/// </summary>
	internal enum DownloadOccer{
		/// <summary>
		/// 何もシテイナイ
		/// </summary>
		None,
		/// <summary>
		/// ダウンロード中
		/// </summary>
		Download,
		/// <summary>
		/// ダウンロードをする為の検索中
		/// </summary>
		Search,
		/// <summary>
		/// ファイヤーして再生中
		/// </summary>
		Fire
	}
}
