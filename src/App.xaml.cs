/*
 * Starts the application. When it is launched as a network deployment with an activation URI, it
 * reads a model code from the URI query and seeds model-specific registry settings. It then sets
 * the thread culture from the stored language value and uses a named mutex so only one instance
 * runs. The mutex sits in a static field from startup until Application_Exit releases it, and a
 * second instance shows an error dialog and shuts down. Any exception that reaches the UI
 * dispatcher is logged with its stack traces and ends the process with exit code -1.
 */
using System;
using System.Threading; 
using System.Windows;
using System.Globalization;
using System.Deployment.Application;
using System.Web;
using ASM970.Lib.Common;

using ASM970.control.GUI.WriteLog;

using wlc = ASM970.Lib.WriteLog;





namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// App クラスです。
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Held for the whole process lifetime once acquired in Application_Startup. It is set to
        /// null when acquisition fails, so Application_Exit knows there is nothing to release.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// スタートアップイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int ret = 0;
            string model = null;            // 機種区分
            
            // アクティベーションの場合
            if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment.ActivationUri != null)
            {
                // Only reached for a network deployment launched through a URI. A local launch
                // skips model parsing and registry seeding and goes straight to the language and
                // mutex steps.
                string path = ApplicationDeployment.CurrentDeployment.ActivationUri.AbsoluteUri;
                Uri uri = new Uri(path);

                // Uri.Query keeps the leading '?', e.g. '?model=CH&x=1', which is why the first
                // key is stripped of '?' below. An empty query means there are no parameters at
                // all, and the code falls back to the P model.
                string query = uri.Query;

                // モデル指定のデータがない場合、P機種設定になる
                if (string.IsNullOrEmpty(query))
                {
                    // パラメータがない場合、P
                    model = "P";
                }
                else
                {
                    // パラメータを分ける
                    string [] paramAll = query.Split(new char[] { '&' });
                    // Example: '?model=CH&x=1' splits into '?model=CH' and 'x=1'. The first
                    // becomes key 'model', matched ignoring case so 'MODEL' also works, with value
                    // 'CH' after URL decoding. If model appears more than once, the last one wins.
                    // A query that has parameters but no model key leaves model null, so
                    // SetInitRegistry does nothing.
                    foreach (string param in paramAll)
                    {
                        // パラメータを分ける
                        string [] data = param.Split(new char[] { '=' });

                        // modelデータはない場合
                        if (data.Length != 2)
                        {
                            // Pieces without exactly one '=' are skipped, e.g. 'flag' or 'a=b=c'.
                            continue;
                        }

                        // パスの先頭の「?」を取り除く
                        data[0] = data[0].Replace("?", "");

                        // インストールタイプ判断
                        if (string.Compare(data[0], "model", true) == 0)
                        {
                            // モデルデータ取得
                            model = HttpUtility.UrlDecode(data[1]);
                        }
                    }
                }

                // 初期レジストリ設定
                SetInitRegistry(model);

            }

            // 言語切替（レジスタを読み込み日本語か中国語かを設定する。
            ret = GetRegLanguge();
            // The culture is applied before the mutex check so that the duplicate-instance dialog
            // looks up its resource strings in the chosen UI language.
            SetLang(ret);

            // A second instance reaches this point only after its own URI parsing and
            // SetInitRegistry have already run, because those steps come first.
            mutex = new Mutex(false, "ASM970Controller.exe");

            // A zero timeout makes WaitOne return at once. It returns true when this process now
            // owns the mutex and false when another running instance holds it.
            if (!mutex.WaitOne(0, false))
            {
                // メッセージを表示する
                msgDialog msg = new msgDialog(iconSelect.msgError, null, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5053, ASM970.control.GUI.MainWindow.Properties.Resources.msg5052);
                msg.ShowDialog();

                // Closing and nulling the mutex here keeps Application_Exit from calling
                // ReleaseMutex on a mutex this thread never owned, which would throw.
                mutex.Close();
                mutex = null;

                // Shutdown still raises the Exit event, which then finds the field null and skips
                // the release.
                this.Shutdown();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                // ReleaseMutex must run on the thread that acquired the mutex. Both Startup and
                // Exit run on the application's dispatcher thread.
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        #region 言語切替

        /// <summary>
        /// 言語種類を取得します。(GetRegLanguge)
        /// </summary>
        /// <returns>言語種類</returns>
        private int GetRegLanguge()
        {
            ASM970.Lib.RegistryAccess.ClsRegAccess regi = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            // Runs after SetInitRegistry in Application_Startup, so a URI launch touches the same
            // System key and Language value there first. The returned number is the only input to
            // SetLang.
            int LangType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Language", 0, 0, 3);
            regi = null;

            return LangType;
        }

        /// <summary>
        /// 言語を設定します。(SetLang)
        /// </summary>
        /// <param name="lng">設定値
        /// 0:英語
        /// 1:中国語
        /// 3:英語(GB)
        /// </param>
        private void SetLang(int lng)
        {
            // Mapping: 1 gives zh-cn and 3 gives en-GB. Every other value, including 0, 2 and
            // out-of-range numbers, falls back to en.
            string langName = "en";
            if (lng == 1) { langName = "zh-cn"; }//中国語
            else if (lng == 3) { langName = "en-GB"; } // 英語(GB)
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(langName);
            // Culture and UI culture are set to the same object on the startup thread, so number
            // and date formatting and resource lookups follow one language.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
        }
        #endregion

        /// <summary>
        /// 各機種の初期レジストリ設定を行う
        /// </summary>
        /// <param name="model">機種区分</param>
        private void SetInitRegistry(string model)
        {
            // モデルがNULLか空の場合
            if (string.IsNullOrEmpty(model))
            {
                // A null model occurs when the URI query has parameters but no model key. No
                // registry access happens in that case.
                return;
            }

            // Each branch requests the same four values: Language, Day Format and Time Format
            // under System, and H264ColorRangeMode under Monitor. Only the third argument differs
            // per model: P uses 0, 2, 1, 0; E uses 0, 0, 0, 0; CH uses 1, 4, 0, 1. The model code
            // is compared case-sensitively, so 'p' or 'ch' matches no branch.
            ASM970.Lib.RegistryAccess.ClsRegAccess regi = new ASM970.Lib.RegistryAccess.ClsRegAccess();

            // P機種の場合
            if (model.Equals("P"))
            {
                // 言語の設定
                int LangType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Language",
                                                        0,
                                                        0,
                                                        1);
                // 年の書式の設定
                int DayFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Day Format",
                                                        2,
                                                        0,
                                                        4);
                // 時刻の書式の設定
                int TimeFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Time Format",
                                                        1,
                                                        0,
                                                        1);
                // カラーレンジの設定
                int H264ColorRange = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor",
                                                        "H264ColorRangeMode",
                                                        0,
                                                        0,
                                                        1);

            }
            // E機種の場合
            else if (model.Equals("E"))
            {
                // 言語の設定
                int LangType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Language",
                                                        0,
                                                        0,
                                                        1);
                // 年の書式の設定
                int DayFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Day Format",
                                                        0,
                                                        0,
                                                        4);
                // 時刻の書式の設定
                int TimeFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Time Format",
                                                        0,
                                                        0,
                                                        1);
                // カラーレンジの設定
                int H264ColorRange = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor",
                                                        "H264ColorRangeMode",
                                                        0,
                                                        0,
                                                        1);
            }
            // CH機種の場合
            else if (model.Equals("CH"))
            {
                // 言語の設定
                int LangType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Language",
                                                        1,
                                                        0,
                                                        1);
                // 年の書式の設定
                int DayFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Day Format",
                                                        4,
                                                        0,
                                                        4);
                // 時刻の書式の設定
                int TimeFormatType = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System",
                                                        "Time Format",
                                                        0,
                                                        0,
                                                        1);
                // カラーレンジの設定
                int H264ColorRange = regi.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor",
                                                        "H264ColorRangeMode",
                                                        1,
                                                        0,
                                                        1);
            }

        }

        /// <summary>
        /// Only exceptions thrown on the UI dispatcher thread arrive here.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF's default crash handling, so the log below
            // is written before the controlled shutdown.
            e.Handled = true;

            // ログを出力する
            ClsOutputCtrLog oCLog = new ClsOutputCtrLog();

            // inner exceptionがあれば、追加する
            if (e.Exception.InnerException != null)
            {
                // Only the inner exception's stack trace is appended here, not its message.
                oCLog.OutputLog("[Error]Application_DispatcherUnhandledException ExceptionMessage:" + e.Exception.Message
                                                + " ExceptionStackTrace:" + e.Exception.StackTrace
                                                + " InnerExceptionStackTrace:" + e.Exception.InnerException.StackTrace,
                                                wlc.LogLevel.ERROR);
            }
            else
            {
                oCLog.OutputLog("[Error]Application_DispatcherUnhandledException ExceptionMessage:" + e.Exception.Message
                                                + " ExceptionStackTrace:" + e.Exception.StackTrace,
                                                wlc.LogLevel.ERROR);
            }
            oCLog = null;
            // Exit code -1 marks this as an error shutdown. Application_Exit still runs and
            // releases the mutex if it is held.
            this.Shutdown(-1);
        }
    }
}
