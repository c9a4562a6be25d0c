namespace ASM970.control.GUI.MainWindow {
	/// <summary>
	/// 履歴検索もしくはアラーム検索からの画面遷移?
	/// </summary>
	internal enum GOTOSELECT : int {
		/// <summary>
		/// 未選択
		/// </summary>
		NONE,//なし
		/// <summary>
		/// 履歴検索からの遷移
		/// </summary>
		SEARCH,//履歴検索から
		/// <summary>
		/// アラーム検索からの遷移
		/// </summary>
		ALARM//アラーム検索から
	}
}
