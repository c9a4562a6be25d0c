/*
 * Writes caught face-matching exceptions to the controller log at error level through one shared
 * logger.
 */
using System;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.FMPanel.FaceMatching.Utilitys
{
    /// <summary>
    /// 捕えた例外の後処理
    /// </summary>
    public static class ExceptionAfterProc
    {
        /// <summary>コントローラログ</summary>
        private static readonly ClsOutputCtrLog m_Log = new ClsOutputCtrLog();

        /// <summary>
        /// 例外をコントローラログに書く
        /// </summary>
        /// <param name="ex">例外</param>
        public static void AfterProc(Exception ex)
        {
            // The concatenation uses the exception's ToString, so the type, message and stack
            // trace are all logged.
            m_Log.OutputLog("[ERROR]FaceMatching " + ex, LogLevel.ERROR);
        }
    }
}
