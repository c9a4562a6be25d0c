/*
 * Writes each nonzero recorder API error code, together with the recorder address, to a shared
 * "Error" log kept in the controller's tool log folder, and returns the same text for display.
 */
using ASM970.Lib.WriteLog;

namespace ASM970.control.GUI.WriteLog
{
    /// <summary>
    /// エラーログ出力クラス（モニタから通知されたエラーを記録し、表示文字列を返す）
    /// </summary>
    public class ClsOutputError
    {
        /// <summary>
        /// エラーログの書き込み先（コントローラログと同じフォルダ）
        /// </summary>
        private static readonly ClsWriteLog m_writer = new ClsWriteLog(new ClsOutputCtrLog().getToolLogDir(), "Error");

        /// <summary>
        /// レコーダAPI（PSAPI）のエラーを記録し、メッセージ表示用の文字列を返す
        /// </summary>
        /// <param name="errorCode">エラーコード（0はエラーなし）</param>
        /// <param name="ipAddress">エラーが起きたレコーダのIPアドレス</param>
        /// <returns>表示文字列（エラーなしは空文字）</returns>
        public string opeOutputPSAPIError(int errorCode, string ipAddress)
        {
            // Code 0 means no error, so nothing is logged and the caller gets an empty string to
            // show.
            if (errorCode == 0)
            {
                return string.Empty;
            }
            // For example, code 12 at address A produces "PSAPI Error[12] IPA[A]", which is both
            // logged and returned.
            string msg = "PSAPI Error[" + errorCode.ToString() + "] IPA[" + ipAddress + "]";
            m_writer.WriteLog(msg, LogLevel.ERROR);
            return msg;
        }
    }
}
