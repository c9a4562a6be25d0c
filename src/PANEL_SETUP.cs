namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// パネル表示状態種別（ShowCTMode の引数。先頭6つは CPS_Mode と同じ並び）
    /// </summary>
    internal enum PANEL_SETUP : int
    {
        /// <summary>カメラ制御パネル大（カメラ制御画面）</summary>
        SEARCH = (int)CPS_Mode.CAM_FULL,
        /// <summary>カメラ制御パネル小</summary>
        SEARCH_SMALL = (int)CPS_Mode.CAM_SMALL,
        /// <summary>再生パネル大</summary>
        CAMERA_LIST = (int)CPS_Mode.PB_FULL,
        /// <summary>再生パネル小</summary>
        CHANGE_TYPE = (int)CPS_Mode.PB_SMALL,
        /// <summary>履歴検索展開</summary>
        S_OPEN = (int)CPS_Mode.SEARCH_OPEN,
        /// <summary>履歴検索折りたたみ</summary>
        S_CLOSE = (int)CPS_Mode.SEARCH_CLOSE,
        /// <summary>結果表示（顔照合・火災画面は閉じない）</summary>
        RESULT,
    }

    /// <summary>
    /// 画面遷移時の CT モード（ShowCTMode へそのまま渡す値）
    /// </summary>
    internal static class CTMode
    {
        /// <summary>カメラ制御画面へ移行中</summary>
        public const int カメラ制御_カメラ制御画面移行中CT_モードの取得 = (int)PANEL_SETUP.SEARCH;

        /// <summary>DVR選択・検索パネル表示中</summary>
        public const int DVR選択_検索_SearchPanel表示中CT_モードの取得 = (int)PANEL_SETUP.S_OPEN;
    }

    /// <summary>
    /// メイン画面の選択画面名
    /// </summary>
    internal enum MainCtlSelectName : int
    {
        /// <summary>火災・顔認識画面（表示中の画面を閉じない）</summary>
        FaceRecognition = (int)PANEL_SETUP.RESULT,
    }
}
