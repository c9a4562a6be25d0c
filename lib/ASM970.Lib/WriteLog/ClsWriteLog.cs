/*
 * Appends timestamped, level-tagged lines to one file per local day inside a folder, creating the
 * folder on demand. ControllerLog is a shared instance that writes to Log under the application
 * base folder.
 */
using System;
using System.IO;
using System.Text;

namespace ASM970.Lib.WriteLog
{
    /// <summary>
    /// ログファイル出力クラス（フォルダ内に日毎のファイルへ追記する）
    /// </summary>
    public class ClsWriteLog
    {
        #region メンバ
        /// <summary>
        /// 全インスタンス共通の排他（複数スレッドから同じファイルへ書くため）
        /// </summary>
        private static readonly object m_lock = new object();

        /// <summary>
        /// コントローラログ（実行フォルダのLog、ファイル名の先頭 Controller）
        /// </summary>
        public static readonly ClsWriteLog ControllerLog = new ClsWriteLog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), "Controller");

        /// <summary>
        /// ログフォルダ
        /// </summary>
        private readonly string m_strLogDir;

        /// <summary>
        /// ファイル名の先頭（日付と拡張子が付く）
        /// </summary>
        private readonly string m_strFileName;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logDir">ログフォルダ</param>
        /// <param name="fileName">ファイル名の先頭</param>
        public ClsWriteLog(string logDir, string fileName)
        {
            m_strLogDir = logDir;
            m_strFileName = fileName;
        }

        /// <summary>
        /// ログフォルダ
        /// </summary>
        public string LogDir
        {
            get { return m_strLogDir; }
        }

        /// <summary>
        /// 1行を日時とレベル付きで当日のファイルへ追記する
        /// </summary>
        /// <param name="text">出力文字列</param>
        /// <param name="level">ログレベル</param>
        public void WriteLog(string text, LogLevel level)
        {
            // One timestamp feeds both the file name and the line prefix, so a line written at
            // midnight lands in the file for the date it carries.
            DateTime now = DateTime.Now;
            // The name is the prefix, an underscore, eight digits in yyyyMMdd form and .log, so a
            // new file starts at each local midnight.
            string path = Path.Combine(m_strLogDir, m_strFileName + "_" + now.ToString("yyyyMMdd") + ".log");
            // The level is written as its number, so Info, INFO and Normal all appear as [LV2].
            string line = now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [LV" + ((int)level).ToString() + "] " + text + Environment.NewLine;
            // The lock is static, so all instances, ControllerLog included, serialize their writes
            // even when they write to different folders.
            lock (m_lock)
            {
                // Recreates the folder if it was removed while running, and does nothing when it
                // already exists.
                Directory.CreateDirectory(m_strLogDir);
                File.AppendAllText(path, line, Encoding.UTF8);
            }
        }
    }
}
