/*
 * Builds the main window's layout in code and provides helpers that send requests to client
 * connections and forward system status. InitializeComponent builds a two-row grid with the info
 * bar on top and a grid of three columns and five rows below it. The map and the log and search
 * result views share the top centre cell, the face-matching view covers the right panel's column,
 * and the fire alarm panel lies over everything. Most helpers first run GetHomeMonitorPosition
 * synchronously on the UI thread to find a client slot in cc and a monitor position, then send
 * that client an EventObj. A polling timer waits until every client has started before it replays
 * a saved status, and the CU950 helpers copy incoming status, errors and alarms to m_cu950
 * whenever it exists.
 */
using System;
using SX850Lib;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms.Integration;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.IPanel;
using ASM970.Lib.RemoteTransObject;
using System.Diagnostics;
using ASM970.control.GUI.WriteLog;
using ASM970.control.GUI.MapCtrl;
using System.IO;
using ASM970.control.GUI.SPanel;
using ASM970.control.GUI.ORPanel;
using ASM970.control.GUI.ARPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.MsgPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.CPanel;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.Lib.Cu950;
using ASM970.Lib.RegistryAccess;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, IDisposable
    {
        #region 接続種別取得処理関連変数

        //接続種別名称
        private static string[] RecorderTypeName = new String[]{"ND", "HD6", "HD7", "NV", "HD3", "ASR", "VideoInsight", "NX4"};

        private static readonly object syncObject = new object();
        private static System.Collections.ArrayList ErrCamList = new System.Collections.ArrayList();
        #endregion

        /// <summary>
        /// 画面レイアウトの初期化
        /// </summary>
        public void InitializeComponent()
        {
            this.Closed += new EventHandler(Window_Closed);
            this.Closing += new CancelEventHandler(Window_Closing);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(Window_KeyDown);
            this.KeyUp += new System.Windows.Input.KeyEventHandler(Window_KeyUp);
            this.StateChanged += new EventHandler(Window_StateChanged);

            // 初回（レジストリに位置・サイズが無い）はこの位置と最小サイズで開く
            this.Top = 0;
            this.Left = 0;
            this.MinWidth = 1024;
            this.MinHeight = 700;

            // 行：情報バー・各パネル
            Grid_Main = new Grid();
            Grid_Main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Main.RowDefinitions.Add(new RowDefinition());

            windowsFormsHost1 = new WindowsFormsHost();
            wflabel = new System.Windows.Forms.Label();
            windowsFormsHost1.Child = wflabel;
            // WinForms の子ウインドウは WPF の表示の上に描かれるので見せない
            windowsFormsHost1.Visibility = Visibility.Collapsed;
            Grid_Main.Children.Add(windowsFormsHost1);

            m_Ipanel = new UserCtrlInfoPart();
            Grid_Main.Children.Add(m_Ipanel);

            // 列：左パネル・中央・右パネル　中央の行：地図（結果一覧も）・メッセージ・カメラ制御・再生・検索
            Grid_Parts = new Grid();
            Grid.SetRow(Grid_Parts, 1);
            Grid_Parts.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            Grid_Parts.ColumnDefinitions.Add(new ColumnDefinition());
            Grid_Parts.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
            Grid_Parts.RowDefinitions.Add(new RowDefinition());
            Grid_Parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid_Parts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Lpanel = new MainLeftPanel();
            Grid.SetRowSpan(Lpanel, 5);
            Grid_Parts.Children.Add(Lpanel);
            this.MsgPanel = new MessagePanel();
            Grid.SetColumn(this.MsgPanel, 1);
            Grid.SetRow(this.MsgPanel, 1);
            Grid_Parts.Children.Add(this.MsgPanel);
            Mpanel = new MainMap();
            Grid.SetColumn(Mpanel, 1);
            Grid_Parts.Children.Add(Mpanel);
            SRpanel = new SearchResultMain();
            Grid.SetColumn(SRpanel, 1);
            Grid_Parts.Children.Add(SRpanel);
            ARpanel = new AlarmlogResultMain();
            Grid.SetColumn(ARpanel, 1);
            Grid_Parts.Children.Add(ARpanel);
            ORpanel = new OperationlogResultMain();
            Grid.SetColumn(ORpanel, 1);
            Grid_Parts.Children.Add(ORpanel);
            Spanel = new SearchPanel();
            Grid.SetColumn(Spanel, 1);
            Grid.SetRow(Spanel, 4);
            Grid_Parts.Children.Add(Spanel);
            Ppanel = new PlayBackPanel();
            Grid.SetColumn(Ppanel, 1);
            Grid.SetRow(Ppanel, 3);
            Grid_Parts.Children.Add(Ppanel);
            Cpanel = new CameraControlPanel();
            Grid.SetColumn(Cpanel, 1);
            Grid.SetRow(Cpanel, 2);
            Grid_Parts.Children.Add(Cpanel);
            Rpanel = new UsrCtrlRightPanelMain();
            Grid.SetColumn(Rpanel, 2);
            Grid.SetRowSpan(Rpanel, 5);
            Grid_Parts.Children.Add(Rpanel);
            // 組み込み表示の顔照合は右パネルの位置（RESULT で右パネルを隠す）
            uc_Face = new UCFaceMatchingBase();
            Grid.SetColumn(uc_Face, 2);
            Grid.SetRowSpan(uc_Face, 5);
            Grid_Parts.Children.Add(uc_Face);
            Grid_Main.Children.Add(Grid_Parts);

            // 火災報知パネルは各パネルの上に重ねる
            falm = new FireAlarmWindow();
            // 閉じた幅（0）から開く：SetWidth のアニメーションは幅 NaN からは動かない
            falm.Width = 0;
            Grid.SetRow(falm, 1);
            Grid_Main.Children.Add(falm);

            this.Content = Grid_Main;
        }

        /// <summary>
        /// Sends camera control info to the client that shows the monitor numbered in the info
        /// panel. short.Parse throws if MonitorNumber is not numeric, and this method does not
        /// catch that, so the exception reaches the caller. Dispatcher.Invoke rethrows it from the
        /// UI thread.
        /// </summary>
        void NotifyCameraControl(ClsCameraControlInfo info)
        {

            OutputLog.OutputLog("[CALL]NotifyCameraControl", LogLevel.DEBUG);
            int monWinNum = 0;
            int monPos = 0;
            bool ret = false;
            // GetHomeMonitorPosition reads UI state, so it must run on the UI thread.
            // Dispatcher.Invoke is synchronous, so monPos and monWinNum are filled by the time the
            // code below reads them. If the lookup finds nothing, nothing is sent.
            if (this.Dispatcher.CheckAccess())
            {
                // アクセス権が良ければ直接呼び出す
                ret = GetHomeMonitorPosition(short.Parse(m_Ipanel.MonitorNumber), ref monPos, ref monWinNum);
            }
            else
            {
                // 他スレッドのオブジェクトにアクセスする場合、UI Threadで行わなければならない
                Action action = delegate()
                {
                    ret = GetHomeMonitorPosition(short.Parse(m_Ipanel.MonitorNumber), ref monPos, ref monWinNum);
                };
                Dispatcher.Invoke(action);
            }
            // monWinNum picks the client slot in cc. A null slot means that client is not running,
            // so the info is dropped without logging.
            if (ret && cc[monWinNum] != null)
            {
                EventObj eventMsg = new EventObj();

                try
                {
                    eventMsg.EventNo = 0;
                    eventMsg.FunctionNo = 42;                               // イベント番号設定
                    eventMsg.CameraControlInfo = info;
                    // A failed send is only traced. The caller is not told, because the exception
                    // stops here.
                    cc[monWinNum].sendmessage(eventMsg);            // カメラ制御情報のメッセージの送信
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("NotifyCameraControl() Exeption:" + ex.ToString());
                }
                // メモリ解放
                eventMsg.CameraControlInfo = null;
                eventMsg = null;
            }
        }

        /// <summary>
        /// 正規位置変換カメラ制御実行
        /// </summary>
        /// <param name="pan"></param>
        /// <param name="tilt"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        Boolean opeFisheyeCropCameraControl(int pan, int tilt, Int16 zoom)
        {
            OutputLog.OutputLog("[CALL]opeFisheyeCropCameraControl [pan:" + pan + "][tilt:" + tilt + "][zoom:" + zoom + "]", LogLevel.DEBUG);
            Boolean rtn = false;
            try
            {
                // Only pan, tilt and zoom are filled in, and the other fields of the info keep
                // their defaults.
                ClsCameraControlInfo info = new ClsCameraControlInfo();

                info.Pan = pan;
                info.Tilt = tilt;
                info.Zoom = zoom;

                // NotifyCameraControl handles a missing client and a failed send itself, so rtn
                // becomes true in those cases too. False comes only from an exception that escapes
                // it, such as a non-numeric monitor number.
                NotifyCameraControl(info);

                info = null;

                rtn = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("opeFisheyeCropCameraControl() Exeption:" + ex.ToString());
            }
            return rtn;
        }


        /// <summary>
        /// Saves part of the status and starts a timer that fires at once and then every 100 ms on
        /// a thread-pool thread. The saved status is replayed through m_mpu_SystemStatus once all
        /// clients have started.
        /// </summary>
        public void LogOnCheckTimerRun(COSYS_STATUS3 SysStatus)
        {
            // allMonitorsStarted stays false until the callback sees that all clients have started.
            allMonitorsStarted = false;
            
            // Only these eight fields are copied, and every other field of the replayed status
            // keeps the default of a new object. A field the replay needs must be added here.
            SysStatus_MonSel = new COSYS_STATUS3();
            SysStatus_MonSel.MonitorID       = SysStatus.MonitorID;             
			SysStatus_MonSel.CameraUnitID    = SysStatus.CameraUnitID;         
			SysStatus_MonSel.CameraID        = SysStatus.CameraID;             
			SysStatus_MonSel.DVRUnitID       = SysStatus.DVRUnitID;            
			SysStatus_MonSel.DVRID           = SysStatus.DVRID;                
			SysStatus_MonSel.MonitorState    = SysStatus.MonitorState;          
			SysStatus_MonSel.CamConnectState = SysStatus.CamConnectState;       
			SysStatus_MonSel.RequestType     = SysStatus.RequestType; 

            // retryCount must be reset before the timer starts. TimerCallbackMethod treats 1 as
            // already done and would otherwise never replay again.
            retryCount = 0;
            TimerCallback timerDelegate = new TimerCallback(TimerCallbackMethod);
            logOnChTm = new System.Threading.Timer(timerDelegate, null, 0, 100);

            SysStatus = null;
        }

        /// <summary>
        /// ログオンチェックタイマーを停止します
        /// </summary>
        public void LogOnCheckTimerStop()
        {
            if (logOnChTm != null)
            {
                logOnChTm.Dispose();
                logOnChTm = null;
            }
        }

        /// <summary>
        /// 全クライアントの監視開始完了を確認します
        /// </summary>
        /// <param name="state"></param>
        private void TimerCallbackMethod(Object state)
        {
            // Each tick does nothing until StartMonitorCount equals CCNumber. For example, with
            // CCNumber 4, ticks pass while 0 to 3 clients have started. Once retryCount is 1, any
            // tick that runs afterwards fails this test and does nothing.
            if (StartMonitorCount == CCNumber && retryCount != 1)
            {
                retryCount = 1;
                allMonitorsStarted = true;
                // The timer is disposed before the replay, which blocks on the UI thread, so
                // polling ends once the start condition is met.
                LogOnCheckTimerStop();

                retryMpu_SystemStatus(SysStatus_MonSel);
                // The snapshot is cleared after the replay, and LogOnCheckTimerRun builds a new
                // one for the next round.
                SysStatus_MonSel = null;
            }
        }

        /// <summary>
        /// Runs on the timer's thread, so it hands m_mpu_SystemStatus to the UI thread and waits
        /// until it returns. It calls Dispatcher.Invoke without a CheckAccess test because its only
        /// caller shown is the timer callback.
        /// </summary>
        private void retryMpu_SystemStatus(COSYS_STATUS3 SysStatus)
        {
            OutputLog.OutputLog("◇◆◇retryMpu_SystemStatus Start", LogLevel.DEBUG);
            Action action = delegate()
            {
                m_mpu_SystemStatus(SysStatus);
            };
            Dispatcher.Invoke(action);

            SysStatus = null;
        }

        /// <summary>
        /// Decides from the registry whether the info panel shows the external application button.
        /// An empty or missing AppFilePath hides the button, and in that case the title and icon
        /// are never read.
        /// </summary>
        private void setupExternalApplication()
        {
            //レジストリ読込用オブジェクト
            ClsRegAccess regObj = new ClsRegAccess();

            // レジストリの読み込み(AppFilePathの取得)
            String AppFilePath = regObj.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Application", "AppFilePath", string.Empty);
            // レジストリから起動アプリケーション設定を取得
            if (AppFilePath.Length > 0)
            {   // レジストリから起動アプリケーション設定が取得出来た場合
                // レジストリの読み込み(ExtAppTitleの取得)
                String ExtAppTitle = regObj.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Application", "ExtAppTitle", string.Empty);

                // レジストリの読み込み(IconFilePathの取得)
                String IconFilePath = regObj.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Application", "IconFilePath", string.Empty);
                // Values stored with surrounding quotes are trimmed first, so "icon.ico" in quotes
                // becomes icon.ico before the existence check.
                if (IconFilePath.Length > 0)
                {
                    // 値の両端のダブルクォートを取り払う
                    IconFilePath = IconFilePath.Trim(new Char[] { '\"' });
                }
                // A path that names no existing file is passed on as empty, so the button still
                // appears with its title but no icon path.
                if ((IconFilePath.Length > 0) && (!File.Exists(IconFilePath)))
                {   // IconFilePathが設定されており、アイコンファイルが実在しない場合
                    // アイコンファイルパスを未設定に戻す
                    IconFilePath = string.Empty;
                }

                // 外部アプリケーション起動ボタンを表示する
                m_Ipanel.DispExternalAppButton(true, ExtAppTitle, IconFilePath);
            }
            else
            {   // レジストリから起動アプリケーション設定が取得出来なかった場合
                // 外部アプリケーション起動ボタンを非表示にする
                m_Ipanel.DispExternalAppButton(false, "", "");
            }

        }

        /// <summary>
        /// Asks the client that shows MonitorID for a snapshot of that monitor. The client receives
        /// monPos, the monitor's position within that client, together with Mode, while monWinNum
        /// only selects the connection.
        /// </summary>
        private void RequestMonitorSnapShot(short MonitorID, Int32 Mode)
        {
            OutputLog.OutputLog("[CALL]RequestMonitorSnapShot(" + MonitorID + "," + Mode + ")", LogLevel.DEBUG);

            int monWinNum = 0;
            int monPos = 0;
            bool ret = false;
            // The lookup has to run on the UI thread. The Invoke is synchronous, so the out values
            // are ready before cc is indexed. A monitor outside the home monitors gets no request.
            if (this.Dispatcher.CheckAccess())
            {
                ret = GetHomeMonitorPosition(MonitorID, ref monPos, ref monWinNum);
            }
            else
            {
                Action action = delegate()
                {
                    ret = GetHomeMonitorPosition(MonitorID, ref monPos, ref monWinNum);
                };
                Dispatcher.Invoke(action);
            }

            if (ret && cc[monWinNum] != null)     // クライアントが起動しているか、チェック
            {
                EventObj eventMsg = new EventObj();

                try
                {
                    eventMsg.EventNo = 0;
                    eventMsg.FunctionNo = 44;      // イベント番号設定
                    // A new snapshot object is made for each request and released after the send,
                    // whether the send succeeded or not.
                    eventMsg.MonitorImageSnapShot = new ClsMonitorImageSnapShot();
                    eventMsg.MonitorImageSnapShot.MonitorPos = monPos;
                    eventMsg.MonitorImageSnapShot.SnapShotMode = Mode;
                    cc[monWinNum].sendmessage(eventMsg);            // メッセージの送信
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("RequestMonitorSnapShot() Exeption:" + ex.ToString());
                }
                // メモリ解放
                eventMsg.MonitorImageSnapShot = null;
                eventMsg = null;
            }
        }
        /// <summary>
        /// クロッピング設定を通知する
        /// </summary>
        private void NotifyCroppingSetting()
        {
            OutputLog.OutputLog("[CALL]NotifyCroppingSetting()", LogLevel.DEBUG);
            // Every client slot from 0 to CCNumber - 1 gets a message carrying
            // CroppingSettings.Infos, and null slots are skipped. A failed send is traced and the
            // loop goes on to the next client.
            for (int i = 0; i < CCNumber; i++)
            {
                if (cc[i] != null)     // クライアントが起動しているか、チェック
                {
                    EventObj eventMsg = new EventObj();

                    try
                    {
                        eventMsg.EventNo = 0;
                        eventMsg.FunctionNo = 45;      // イベント番号設定
                        eventMsg.CroppingInfos = CroppingSettings.Infos;
                        cc[i].sendmessage(eventMsg);            // メッセージの送信
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("NotifyCroppingSetting() Exeption:" + ex.ToString());
                    }
                    // メモリ解放
                    eventMsg.CroppingInfos = null;
                    eventMsg = null;
                }
            }
        }

        /// <summary>
        /// 指定されたモニターのクロッピング設定を表示する
        /// </summary>
        /// <param name="MonitorID"></param>
        private void CheckDisplayableCroppingSetting(short MonitorID)
        {
            // Tells the client that shows MonitorID to display cropping for that monitor. A
            // monitor that no home client shows is only logged at debug level.
            OutputLog.OutputLog("[CALL]CheckDisplayableCroppingSetting(" + MonitorID + ")", LogLevel.DEBUG);
            int monWinNum = 0;
            int monPos = 0;
            bool ret = false;
            if (this.Dispatcher.CheckAccess())
            {
                ret = GetHomeMonitorPosition(MonitorID, ref monPos, ref monWinNum);
            }
            else
            {
                Action action = delegate()
                {
                    ret = GetHomeMonitorPosition(MonitorID, ref monPos, ref monWinNum);
                };
                Dispatcher.Invoke(action);
            }

            if (ret)
            {
                if (cc[monWinNum] != null)     // クライアントが起動しているか、チェック
                {
                    EventObj eventMsg = new EventObj();

                    try
                    {
                        eventMsg.EventNo = 0;
                        eventMsg.FunctionNo = 46;      // イベント番号設定
                        // Only MonitorPos is set on this snapshot object. SnapShotMode keeps its
                        // default, unlike in RequestMonitorSnapShot.
                        eventMsg.MonitorImageSnapShot = new ClsMonitorImageSnapShot();
                        eventMsg.MonitorImageSnapShot.MonitorPos = monPos;
                        cc[monWinNum].sendmessage(eventMsg);            // メッセージの送信
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("CheckDisplayableCroppingSetting() Exeption:" + ex.ToString());
                    }
                    // メモリ解放
                    eventMsg.MonitorImageSnapShot = null;
                    eventMsg = null;
                }
            }
            else
            {
                // ホームモニタに割り当てられていないクライアントのクロッピングに対して表示を行おうとした
                // 表示処理をとめるのみとする
                OutputLog.OutputLog("[CALL] Cropping is not support. Target is not HomeMonitorGroup", LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// 簡易操作パネルを閉じる
        /// </summary>
        private void SimpleOperationClose()
        {
            // Dispatcher.Invoke is synchronous, so a caller on another thread resumes only after
            // the panel has been hidden. Lpanel is checked again inside the delegate because the
            // test runs on the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                // アクセス権が良ければ直接呼び出す
                if (Lpanel != null)
                {
                    Lpanel.hideSimpleOperation();
                }
            }
            else
            {
                // 他スレッドのオブジェクトにアクセスする場合、UI Threadで行わなければならない
                Action action = delegate()
                {
                    if (Lpanel != null)
                    {
                        Lpanel.hideSimpleOperation();
                    }
                };
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Called from another thread, this method calls itself through Dispatcher.Invoke. On the
        /// UI thread CheckAccess is true, so that inner call reads m_Ipanel.AreaNumber directly,
        /// and Invoke returns the value to the waiting thread.
        /// </summary>
        private int GetAreaNumber()
        {
            if (this.Dispatcher.CheckAccess())
            {
                // アクセス権が良ければ直接呼び出す
                return m_Ipanel.AreaNumber;
            }
            else
            {
                // 他スレッドのオブジェクトにアクセスする場合、UI Threadで行わなければならない
                return this.Dispatcher.Invoke(new Func<int>(() => GetAreaNumber()));
            }
        }



        /// <summary>
        /// モニターウォール操作情報　レジストリデータ取得
        /// </summary>
        private void MonitorWallOperationRegData()
        {
            // Sets the simple operation window's monitor fit mode from the registry each time it
            // runs.
            ClsRegAccess regObj = new ClsRegAccess();

            // FitMode取得
            int Fit_Flg = regObj.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "FitMode", 0, 0, 1);
            // Only a returned value of 1 turns fit mode on, and any other value turns it off. The
            // flag is written in both cases, so an earlier setting never survives.
            if (Fit_Flg == 1)
            {
                Lpanel.SimpleOperationWindowMonitorControlSettings.CustomInfo.MonitorFitMode = true;
            }
            else
            {
                Lpanel.SimpleOperationWindowMonitorControlSettings.CustomInfo.MonitorFitMode = false;
            }
        }

        /// <summary>
        /// MPUステータスの情報を通知する
        /// </summary>
        /// <param name="SysStatus">ステータス情報</param>
        private void CU950ReceiveMpuStatus(COSYS_STATUS3 SysStatus)
        {
            try
            {    
                // When there is no CU950 link, the status is dropped without logging. The error
                // and alarm forwarders below return early in the same way.
                if (m_cu950 == null)
                {
                    return;
                }

                // Copies the status field by field into the CU950 type. A field added to
                // COSYS_STATUS3 reaches CU950 only if a line is added here.
                Cu950MpuStatus info = new Cu950MpuStatus();

                info.ActiveAlarmState = SysStatus.ActiveAlarmState;
                info.AlarmID = SysStatus.AlarmID;
                info.AlmActionID = SysStatus.AlmActionID;
                info.AlmConnectState = SysStatus.AlmConnectState;
                info.AlmControlState = SysStatus.AlmControlState;
                info.AlmTriggerState = SysStatus.AlmTriggerState;
                info.AreaNumber = SysStatus.AreaNumber;
                info.Aux1State = SysStatus.Aux1State;
                info.Aux2State = SysStatus.Aux2State;
                info.CamConnectState = SysStatus.CamConnectState;
                info.CameraID = SysStatus.CameraID;
                info.CameraType = SysStatus.CameraType;
                info.CameraUnitID = SysStatus.CameraUnitID;
                info.CamMenuState = SysStatus.CamMenuState;
                info.DefrosterState = SysStatus.DefrosterState;
                info.DVRAlarmStatus = SysStatus.DVRAlarmStatus;
                info.DVRConnectState = SysStatus.DVRConnectState;
                info.DVRID = SysStatus.DVRID;
                info.DVRListedState = SysStatus.DVRListedState;
                info.DVRPlayStatus = SysStatus.DVRPlayStatus;
                info.DVRRecordState = SysStatus.DVRRecordState;
                info.DVRSearchStatus = SysStatus.DVRSearchStatus;
                info.DVRSetupState = SysStatus.DVRSetupState;
                info.DVRUnitID = SysStatus.DVRUnitID;
                info.GroupSequenceID = SysStatus.GroupSequenceID;
                info.GroupSequenceState = SysStatus.GroupSequenceState;
                info.MonitorID = SysStatus.MonitorID;
                info.MonitorState = SysStatus.MonitorState;
                info.MonLockState = SysStatus.MonLockState;
                info.OperatorID = SysStatus.OperatorID;
                info.OperatorLevel = SysStatus.OperatorLevel;
                info.OperatorState = SysStatus.OperatorState;
                info.OSDCamera = SysStatus.OSDCamera;
                info.OSDDateTime = SysStatus.OSDDateTime;
                info.OSDGeneral = SysStatus.OSDGeneral;
                info.OSDMonitor = SysStatus.OSDMonitor;
                info.RequestID = SysStatus.RequestID;
                info.RequestType = SysStatus.RequestType;
                info.ServiceType = SysStatus.ServiceType;
                info.TourSequenceArea = SysStatus.TourSequenceArea;
                info.TourSequenceID = SysStatus.TourSequenceID;
                info.TourSequenceState = SysStatus.TourSequenceState;
                info.TourSeqUnitID = SysStatus.TourSeqUnitID;
                info.UnitID = SysStatus.UnitID;
                info.WiperState = SysStatus.WiperState;

                info.NDRFlag = SysStatus.NDRFlag;

                m_cu950.RecvMpuStatus(info);
            }
            catch (System.Exception ex)
            {
                // Only the exception message is traced here, while the camera helpers above trace
                // the full exception text.
                System.Diagnostics.Trace.WriteLine("In CU950ReceiveMpuStatus():Error:" + ex.Message);
            }
        }
        /// <summary>
        /// エラーの情報を通知する
        /// </summary>
        /// <param name="ErrorCode">エラー情報</param>
        /// <param name="ErrorDescription">エラーの説明（渡さない）</param>
        /// <param name="RequestID">リクエストID</param>
        /// <param name="RequestType">リクエストタイプ</param>
        /// <param name="RequestDescr">リクエストの説明（渡さない）</param>
        private void CU950ReceiveMpuError(int ErrorCode, string ErrorDescription, int RequestID, int RequestType, string RequestDescr)
        {
            try
            {
                if (m_cu950 == null)
                {
                    return;
                }

                // Only the code, request ID and request type go into the CU950 error, and the two
                // description strings stay here.
                Cu950MpuError info = new Cu950MpuError(ErrorCode, RequestID, RequestType);

                m_cu950.RecvMpuError(info);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("In CU950ReceiveMpuError():Error:" + ex.Message);
            }
        }
        /// <summary>
        /// アラームの情報を通知する
        /// </summary>
        /// <param name="RequestID">リクエストID</param>
        /// <param name="nAlarmIDList">アラームID</param>
        /// <param name="nAlarmStateList">アラーム状態</param>
        private void CU950ReceiveAlarm(int RequestID, int[] nAlarmIDList, short[] nAlarmStateList)
        {
            try
            {
                if (m_cu950 == null)
                {
                    return;
                }

                // Both arrays are passed through as given, with no length or null check here.
                // Anything m_cu950 throws while reading them is caught and traced below.
                m_cu950.RecvMpuAlarm(RequestID, nAlarmIDList, nAlarmStateList);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("In CU950ReceiveAlarm():Error:" + ex.Message);
            }
        }

    }
}
