namespace ASM970.control.GUI.MainWindow {
	/// <summary>
	/// DVRをねらう本拠点の制御が何をする処理の為なのか?
	/// </summary>
	internal enum DVRSELECTFOR { 
		/// <summary>
		/// DVRを選択(変更)の為
		/// </summary>
		CHANNELSELECT,
		/// <summary>
		/// DVR制御の為
		/// </summary>
		DVRPLAYCONTROL,
		/// <summary>
		/// DVR再生の為
		/// </summary>
		DVRPLAYTIME,
		/// <summary>
		/// DVR制御の為
		/// </summary>
		DVRCONTROL,
		/// <summary>
		/// マルチ画面の変更の為
		/// </summary>
		SELECT_MULTISCREEN
	}
}
