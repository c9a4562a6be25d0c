/*
 * Records operator actions as one CSV-style line each and periodically uploads the day-file logs
 * to the control PC. Every nested `Write` funnels into `WriteRecord`, which stamps machine name,
 * user name and the enum's declaring class before handing the line to the shared writer. The
 * static constructor starts a thread-pool timer on first use of the class. Each tick runs
 * `SendLogFiles`, which tries the main host and then the backup host. The time of the last
 * successful send is shared between ticks, so anything written since then goes out again on the
 * next tick.
 */
using System;
using System.IO;
using System.Threading;
using ASM970.Lib.LogSearch;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.WriteLog;

namespace ASM970.Lib.OperationLog
{
    /// <summary>
    /// 操作ログ。
    /// 操作ごとに1行 "日時 [LV2] クライアント,操作者,操作種別,操作,対象,結果(OK/NG)" を操作ログフォルダの
    /// 日毎ファイル OpeLog_yyyyMMdd.log へ書き、FtpInterval 分ごとに制御PC（レジストリ Server\MainIPA、
    /// 送れなければ BackupIPA）の OpeLog/クライアント名/ へFTPで送る。
    /// 操作種別は入れ子クラスで分かれ、clsCtrlOpeLog.Alarm.AlmPanel.Write(...) の様に書く
    /// </summary>
    public static class clsCtrlOpeLog
    {
        #region 定数
        /// <summary>操作ログのフォルダ名（ローカル・サーバ共通）</summary>
        internal const string FTP_DIR = "OpeLog";

        /// <summary>操作ログのファイル名の先頭</summary>
        internal const string FILE_NAME = "OpeLog";

        /// <summary>システム設定キー</summary>
        private const string SYSTEM_KEY = "SOFTWARE\\Lorvolin\\ASM970\\System";

        /// <summary>サーバ設定キー</summary>
        private const string SERVER_KEY = "SOFTWARE\\Lorvolin\\ASM970\\Server";
        #endregion

        #region メンバ
        /// <summary>操作ログの書き込み先（実行フォルダのOpeLog）</summary>
        private static readonly ClsWriteLog m_writer = new ClsWriteLog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FTP_DIR), FILE_NAME);

        /// <summary>FTP送信タイマー</summary>
        private static readonly Timer m_timer;

        /// <summary>前回送信を始めた時刻（これ以後に書かれたファイルを送る）</summary>
        private static DateTime m_lastSent = DateTime.MinValue;
        #endregion

        /// <summary>
        /// 送信間隔をレジストリ System\FtpInterval（分、既定60）から読んで送信を始める
        /// </summary>
        static clsCtrlOpeLog()
        {
            // The registry value is in minutes and is turned into timer milliseconds: 60 gives
            // 3,600,000 ms. The static field `m_writer` is already initialised here, because field
            // initialisers run before this body.
            int interval = new ClsRegAccess().getRegData(SYSTEM_KEY, "FtpInterval", 60, 10, 720) * 60000;
            // The due time equals the period, so the first upload happens one full interval after
            // first use, not at start-up.
            m_timer = new Timer(state => SendLogFiles(), null, interval, interval);
        }

        #region メソッド
        /// <summary>
        /// 操作ログフォルダ（末尾に区切り文字付き）
        /// </summary>
        public static string GetOpeLogFolderPath()
        {
            // The trailing separator lets callers append a file name directly.
            return m_writer.LogDir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 別プロセス（高速画像移出・モニタ）が同じ操作ログを書くための引数 "クライアント,操作者"
        /// </summary>
        public static string GetNDConvProcParam()
        {
            // Gives the same first two columns that `WriteRecord` writes, so lines from the other
            // process match this process's lines.
            return Environment.MachineName + "," + Environment.UserName;
        }

        /// <summary>
        /// FTP送信間隔を変える
        /// </summary>
        /// <param name="minutes">送信間隔（分）</param>
        public static void SetFtpTransmissionIntervalSetting(int minutes)
        {
            // Uses `System.Threading.Timer` rules. 0 fires one send at once and then stops
            // repeating. -1 (`Timeout.Infinite`) stops sending. Other negative values throw. The
            // new interval is not saved to the registry.
            m_timer.Change(minutes * 60000, minutes * 60000);
        }

        /// <summary>
        /// 1操作を書く（操作種別は OpeType を入れ子に持つクラスの名前）
        /// </summary>
        internal static void WriteRecord(Enum ope, bool isError, object target)
        {
            // Example: `AlmPanel.OpeType.Reset` with target "12" and no error gives
            // "MACHINE,USER,AlmPanel,Reset,12,OK". `string.Join` writes the enum member's name, so
            // renaming a member changes the logged text, and a null target becomes an empty
            // column.
            m_writer.WriteLog(string.Join(",", Environment.MachineName, Environment.UserName, ope.GetType().DeclaringType.Name,
                                          ope, target, isError ? "NG" : "OK"), LogLevel.INFO);
        }

        /// <summary>
        /// 前回から書かれた操作ログファイルをサーバへ送る（両系とも送れなければ次回に送り直す）
        /// </summary>
        private static void SendLogFiles()
        {
            // Timer callbacks can overlap when a send runs longer than the interval. This lock
            // keeps two sends from running at once and racing on `m_lastSent`.
            lock (m_writer)
            {
                // Taken before listing files, so a file written during the upload has a later
                // write time and is sent again next tick rather than skipped.
                DateTime started = DateTime.Now;
                ClsRegAccess reg = new ClsRegAccess();
                // Order matters: the backup host is used only after the main host is empty or
                // fails.
                foreach (string name in new string[] { "MainIPA", "BackupIPA" })
                {
                    string host = reg.getRegIpData(SERVER_KEY, name);
                    // An unset host is skipped without counting as a failure. If both are unset,
                    // nothing is sent and `m_lastSent` stays put.
                    if (string.IsNullOrEmpty(host))
                    {
                        continue;
                    }
                    try
                    {
                        // A missing log folder throws here and is handled like an upload failure
                        // for that host.
                        foreach (string file in Directory.GetFiles(m_writer.LogDir, FILE_NAME + "_*.log"))
                        {
                            // `>=` resends a file written exactly at the previous start time.
                            // Because `m_lastSent` starts at `DateTime.MinValue`, the first tick
                            // after start-up sends every existing log file.
                            if (File.GetLastWriteTime(file) >= m_lastSent)
                            {
                                // Files go to the remote folder "OpeLog/<machine name>", so each
                                // client's logs stay apart on the server.
                                ClsLogFtp.Upload(host, FTP_DIR + "/" + Environment.MachineName, file);
                            }
                        }
                        // Updated only after every matching file uploaded. If the main host fails
                        // midway, the backup host receives the whole set again, including files
                        // the main host already took.
                        m_lastSent = started;
                        // Returning here stops the loop, so the backup host is not also sent to
                        // after a main-host success.
                        return;
                    }
                    catch (Exception)
                    {
                        // 次のサーバ（予備系）へ
                    }
                }
            }
        }
        #endregion

        #region 操作種別
        /// <summary>アラーム</summary>
        public static class Alarm
        {
            /// <summary>アラームパネル</summary>
            public static class AlmPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { AllReset, Reset, Suspend, ACK, Select, ARMED }

                /// <summary>書く（対象はアラームID）</summary>
                public static void Write(OpeType ope, bool isError, string target = "") { WriteRecord(ope, isError, target); }
            }
        }

        /// <summary>顔照合</summary>
        public static class Face
        {
            /// <summary>顔照合画面</summary>
            public static class FaceMon
            {
                /// <summary>操作</summary>
                public enum OpeType { FaceMon, ImgPlay }

                /// <summary>書く</summary>
                public static void Write(OpeType ope, string target = "") { WriteRecord(ope, false, target); }
            }
        }

        /// <summary>録画制御</summary>
        public static class RecCtl
        {
            /// <summary>レコーダーメニュー</summary>
            public static class DvrMenu
            {
                /// <summary>操作</summary>
                public enum OpeType { ManualRec_Start, ManualRec_Stop }

                /// <summary>書く（対象はレコーダーID）</summary>
                public static void Write(OpeType ope, bool isError, int target) { WriteRecord(ope, isError, target); }
            }
        }

        /// <summary>検索</summary>
        public static class Srh
        {
            /// <summary>検索結果</summary>
            public static class DVREvent
            {
                /// <summary>操作</summary>
                public enum OpeType { CameraThumbnailClick }

                /// <summary>書く（対象はカメラID）</summary>
                public static void Write(OpeType ope, int target, bool isError) { WriteRecord(ope, isError, target); }
            }
        }

        /// <summary>エリア</summary>
        public static class Area
        {
            /// <summary>エリアパネル</summary>
            public static class AreaPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { ChangeArea }

                /// <summary>書く</summary>
                public static void Write(OpeType ope, bool isError) { WriteRecord(ope, isError, ""); }
            }
        }

        /// <summary>モニタ制御</summary>
        public static class MonCtl
        {
            /// <summary>モニタ制御パネル</summary>
            public static class MonCtlPanel
            {
                /// <summary>操作</summary>
                public enum OpeType
                {
                    /// <summary>
                    /// Values are logged by name, so reordering members leaves existing log text
                    /// unchanged, but renaming them does not.
                    /// </summary>
                    LOCK, UNLOCK, TEXT_INFO_ON, TEXT_INFO_OFF, SCREEN_ID_ON, SCREEN_ID_OFF, CAMERA_TITLE_ON, CAMERA_TITLE_OFF,
                    TIME_DATE_ON, TIME_DATE_OFF, AUDIO_START, AUDIO_STOP, ChangeStyle, ChangeDvrScreen
                }

                /// <summary>書く（対象はモニタ番号）</summary>
                public static void Write(OpeType ope, bool isError, int target) { WriteRecord(ope, isError, target); }

                /// <summary>書く（対象は画面分割）</summary>
                public static void Write(OpeType ope, bool isError, string target) { WriteRecord(ope, isError, target); }

                /// <summary>書く（対象はカメラID）</summary>
                public static void Write(OpeType ope, int target, bool isError) { WriteRecord(ope, isError, target); }
            }
        }

        /// <summary>モニタ選択</summary>
        public static class MonSep
        {
            /// <summary>モニタパネル</summary>
            public static class MonPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { Select, MONITOR_SELECT }

                /// <summary>書く（対象はモニタID）</summary>
                public static void Write(OpeType ope, bool isError, int target) { WriteRecord(ope, isError, target); }
            }
        }

        /// <summary>その他</summary>
        public static class Other
        {
            /// <summary>アプリケーション</summary>
            public static class OtherCont
            {
                /// <summary>操作</summary>
                public enum OpeType { Exit }

                /// <summary>書く</summary>
                public static void Write(OpeType ope, bool isError) { WriteRecord(ope, isError, ""); }
            }
        }

        /// <summary>シーケンス</summary>
        public static class Seq
        {
            /// <summary>ツアーパネル</summary>
            public static class TourPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { PLAY, PAUSE, SKIP, STOP }

                /// <summary>書く（対象はシーケンスID）</summary>
                public static void Write(OpeType ope, bool isError, string target) { WriteRecord(ope, isError, target); }
            }

            /// <summary>グループシーケンスパネル</summary>
            public static class GrpSeqPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { PLAY, PAUSE, SKIP, STOP }

                /// <summary>書く（対象はシーケンスID）</summary>
                public static void Write(OpeType ope, bool isError, string target) { WriteRecord(ope, isError, target); }
            }

            /// <summary>グループプリセットパネル</summary>
            public static class GrpPresetPanel
            {
                /// <summary>操作</summary>
                public enum OpeType { PLAY }

                /// <summary>書く（対象はプリセットID）</summary>
                public static void Write(OpeType ope, bool isError, string target) { WriteRecord(ope, isError, target); }
            }
        }
        #endregion
    }
}
