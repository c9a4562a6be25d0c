using ASM970.Lib.WriteLog;

namespace ASM970.control.GUI.WriteLog
{
    /// <summary>
    /// コントローラログ出力クラス
    /// </summary>
    public class ClsOutputCtrLog
    {
        /// <summary>
        /// ログレベル3（デバッグ）
        /// </summary>
        public const LogLevel LOG_LEVEL_3 = LogLevel.LOG_LV3;

        /// <summary>
        /// コントローラログの書き込み先（実行フォルダのLog）
        /// </summary>
        private static readonly ClsWriteLog m_writer = ClsWriteLog.ControllerLog;

        /// <summary>
        /// ログを出力する
        /// </summary>
        /// <param name="text">出力文字列</param>
        /// <param name="level">ログレベル</param>
        public void OutputLog(string text, LogLevel level)
        {
            m_writer.WriteLog(text, level);
        }

        /// <summary>
        /// ログツールが読むコントローラログのフォルダを取得する
        /// </summary>
        /// <returns>ログフォルダ</returns>
        public string getToolLogDir()
        {
            return m_writer.LogDir;
        }
    }
}
