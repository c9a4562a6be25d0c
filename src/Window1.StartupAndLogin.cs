/*
 * Prepares the main window at startup and runs the login sequence against the control PC.
 * LoginCall blocks on a modal login dialog while startLogOn, the dialog's events and a polling
 * timer drive the connection attempt, including starting monitor processes and falling back to the
 * backup server. Once connected, it builds the panels from the server XML settings, restores the
 * saved layout, asks the server for current alarms and starts the background checks. The file also
 * forwards CU950 key operations to the control PC, hands database timeline results to the playback
 * panel on the UI thread, and stops communication in Dispose.
 */
namespace ASM970.control.GUI.MainWindow
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using ASM970.Lib.Common;
    using ASM970.Lib.Cu950;
    using ASM970.Lib.RegistryAccess;
    using ASM970.Lib.RemoteTransObject;
    using ASM970.Lib.XML;
    using ASM970.control.GUI.CPanel;
    using SX850Lib;
    using ASM970.Lib.WriteLog;
    using ASM970.control.GUI.FMPanel.FaceMatching;
    
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, IDisposable
    {
        #region 定数
        /// <summary>サーバ設定のレジストリキー</summary>
        private const string SERVER_KEY = "SOFTWARE\\Lorvolin\\ASM970\\Server";
        /// <summary>接続待ちの確認間隔（ミリ秒）</summary>
        private const int LOGIN_CHECK_INTERVAL = 100;
        /// <summary>CamSwitch の種別：魚眼の表示モード（ほかの CamSwitch の種別 0, 1, 6～9, 16, 25 と VSControlType の 10～12 以外）</summary>
        private const int CAMSWITCH_FISHEYE_VIEW = 2;
        /// <summary>CamSwitch の種別：録画中の電話切替</summary>
        private const int CAMSWITCH_REC_TEL = 3;
        #endregion

        #region メンバ
        /// <summary>ログイン中の接続確認タイマ</summary>
        private DispatcherTimer m_LoginTimer;
        /// <summary>破棄済み</summary>
        private bool m_Disposed;

        /// <summary>CU950の補助キーの操作先（カメラ制御パネル）</summary>
        private CameraControlPanel m_CurrentCPanel
        {
            // The CU950 auxiliary keys always act on the single camera control panel, Cpanel, so
            // this property never returns a different panel.
            get { return Cpanel; }
        }
        #endregion

        #region 起動時の準備
        /// <summary>
        /// 制御PCのイベントを受けるハンドラを登録する
        /// </summary>
        private void MPUsdkSetup()
        {
            OutputLog.OutputLog("[CALL]MPUsdkSetup", LogLevel.Information);
            // Handlers must be attached before any logon is sent so that no status, alarm or error
            // events from the control PC are missed.
            m_mpu.SystemStatus += new SystemStatusEventHandler(m_mpu_SystemStatus);
            m_mpu.AlarmStatus += new AlarmStatusEventHandler(m_mpu_AlarmStatus);
            m_mpu.ErrorState += new ErrorStateEventHandler(m_mpu_ErrorState);
            // ErrorState has two subscribers, and multicast delegates run in subscription order:
            // m_mpu_ErrorState first, then CU950ReceiveMpuError.
            m_mpu.ErrorState += new ErrorStateEventHandler(CU950ReceiveMpuError);
            m_mpu.DBChanged += new DBChangedEventHandler(m_mpu_DBChanged);
            m_mpu.Termination += new TerminationEventHandler(m_mpu_Termination);
            //アラーム受信の有効化（モニタ画面の起動通知からログオンする場合も）
            m_mpu.NotifyAlmChange = true;
        }

        /// <summary>
        /// 情報パネルのボタンのハンドラを登録する
        /// </summary>
        private void IPanelSetup()
        {
            OutputLog.OutputLog("[CALL]IPanelSetup", LogLevel.Information);
            // Subscribes each information panel button event to its handler in this window; a
            // button whose event is not attached here does nothing.
            m_Ipanel.onCameraClick += new RoutedEventHandler(m_Ipanel_onCameraClick);
            m_Ipanel.onOperatorEnableChange += new ASM970.control.GUI.IPanel.OperatorEnableChangeEventHandler(m_Ipanel_onOperatorEnableChange);
            m_Ipanel.onNdImageConverterClick += new RoutedEventHandler(m_Ipanel_onNdImageConverterClick);
            m_Ipanel.onFireAlarmButtonClick += new RoutedEventHandler(m_Ipanel_onFireAlarmButtonClick);
            m_Ipanel.onFaceMatchingButtonClick += new RoutedEventHandler(m_Ipanel_onFaceMatchingButtonClick);
            m_Ipanel.onExternalAppButtonClick += new RoutedEventHandler(m_Ipanel_onExternalAppButtonClick);
            m_Ipanel.onSetupClick += new RoutedEventHandler(m_Ipanel_onSetupClick);
            m_Ipanel.onSearchClick += new RoutedEventHandler(m_Ipanel_onSearchClick);
        }

        /// <summary>
        /// 情報パネルの検索ボタン：検索パネルを開く
        /// </summary>
        private void m_Ipanel_onSearchClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onSearchClick", LogLevel.INFO);
            // Opening the search panel and setting IsOpenSPanel go together, so other code reading
            // the flag sees the panel as open.
            ShowCTMode((int)PANEL_SETUP.S_OPEN);
            IsOpenSPanel = true;
        }

        /// <summary>
        /// 情報パネルの設定ボタン：設定画面を開く（閉じても隠すだけで再利用する）
        /// </summary>
        private void m_Ipanel_onSetupClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onSetupClick", LogLevel.INFO);
            // While the error state is set, the settings window is not opened at all.
            if (flgErrorState)
            {
                return;
            }
            // The window is shown modelessly and reused, so the owner is set on every open to keep
            // it above this window and have it minimize with it.
            stWindow.Owner = this;
            stWindow.Show();
            stWindow.Activate();
        }
        #endregion

        #region ログイン
        /// <summary>
        /// ログイン：ログイン画面で利用者を受け取り、制御PCへ接続できたら各パネルを準備して表示する。
        /// 同じ利用者での再ログインは、自動ログイン設定なら入力を省く
        /// </summary>
        private void LoginCall()
        {
            OutputLog.OutputLog("[CALL]LoginCall", LogLevel.Information);
            // The registry data must be loaded before GetAutoLogon and UserID are read on the next
            // lines.
            GetRegData();
            mBlnAutoLogon = GetAutoLogon;
            // Automatic logon needs both the setting and a nonzero UserID; with UserID 0 the user
            // must always type in the login dialog.
            mExcutedAutoLogon = mBlnAutoLogon && UserID != 0;
            StartMonitorCount = 0;
            // Both arrays are recreated for each login and sized to the maximum number of monitor
            // windows, not to CCNumber.
            homeMonitorID = new short[MAX_MONITOR_WINDOW];
            ClientMonPortNo = new string[MAX_MONITOR_WINDOW];

            linw = new LoginWindow();
            // The dialog starts with the main server address last saved under SERVER_KEY;
            // startLogOn compares against this value again.
            linw.ServerIPA = new ClsRegAccess().getRegIpData(SERVER_KEY, "MainIPA");
            linw.onLogOnClick += new EventHandler(linw_onLogOnClick);
            if (mExcutedAutoLogon)
            {
                // Loaded is subscribed only for automatic logon, so linw_Loaded starts the logon
                // as soon as the dialog appears.
                linw.Loaded += new RoutedEventHandler(linw_Loaded);
            }
            // ShowDialog blocks here while startLogOn, the timer and loginRetry run through the
            // dialog's events.
            bool? connected = linw.ShowDialog();
            if (m_LoginTimer != null)
            {
                // Stops polling, which matters when the dialog closed without a successful
                // connection.
                m_LoginTimer.Stop();
            }
            // Clearing linw tells loginRetry and the timer that the dialog is closed, so later
            // failures go to loginOnBackground instead of the dialog.
            linw = null;
            // ログインをやめた場合は終了する（起動中のウインドウは表示しない。起動したモニタ画面も止める）
            if (connected != true)
            {
                // A null result counts as a cancel too, because only true passes this check.
                opeKillProcess(Path.GetFileNameWithoutExtension(STR_ASM970MONITOR));
                Environment.Exit(0);
            }

            // 接続後の準備（XML設定が先、パネルはその後）
            XMLServerSetup();
            // opeSetIPAReg can force a logout, which leaves ls.eventType set and is checked next.
            opeSetIPAReg();
            // 主系IPAが取れず強制ログアウトした場合はここで止める
            if (!string.IsNullOrEmpty(ls.eventType))
            {
                // Returning here leaves the window hidden and no panels or background checks
                // started.
                return;
            }
            m_XMLs.DBChecker = true;
            m_XMLs.DBCheckerLocal = true;
            // Monitor state is read after the DB checker flags are turned on and before the panels
            // that depend on it are set up.
            lMon = m_XMLs.getMonitorState();
            LeftPanelSetup();
            Cu950Setup();
            RightPanelSetup();
            SPanelSetup();
            SRPanelSetup();
            PBPanelNormalSetup();
            CameraControlPanelXmlSetup();
            MapPanelXMLSetup();
            SetupWindowSetup();
            FR_InitialSetup();
            FR_StartClient();
            FM_InitialSetup();
            setupExternalApplication();

            // 前回終了時（Endproc）の下側パネル（getUnderPanelOpenMode の値）とウィンドウの状態に戻す
            switch (m_XMLs.getOpenMode((int)XMLServerInfo.PANEL_DISP_TYPE.UNDER))
            {
                // Saved modes 1, 2 and 3 open their matching lower panel; any other value,
                // including 0, falls back to the small search panel.
                case 1:
                    ShowCTMode((int)PANEL_SETUP.CHANGE_TYPE);
                    break;
                case 2:
                    ShowCTMode((int)PANEL_SETUP.SEARCH);
                    break;
                case 3:
                    ShowCTMode((int)PANEL_SETUP.CAMERA_LIST);
                    break;
                default:
                    ShowCTMode((int)PANEL_SETUP.SEARCH_SMALL);
                    break;
            }
            // The stored number is cast straight to WPF WindowState, where 0 is Normal, 1
            // Minimized and 2 Maximized.
            WindowState = (WindowState)m_XMLs.getOpenMode((int)XMLServerInfo.PANEL_DISP_TYPE.STATE);

            Show();
            // サーバが既に持っているアラームを表示する（opeAlarmCheck と同じ要求）
            Array alarmIDs = new int[1];
            // A one-element int array is passed by reference as the request argument.
            m_mpu.AlarmStatusRequest(ref alarmIDs);
            OutputLog.OutputLog("[MPU_CALL]AlarmStatusRequest", LogLevel.Debug);
            // 起動時のモニタ確定（0x0C・ErrorState で1段ずつ進む）を始める
            flgStartMonSelect = true;
            SelectMonFirst = 0;
            opeHomeMonitorSelect();
            // Each worker starts only if it is not already running, so a repeated LoginCall does
            // not throw from RunWorkerAsync.
            if (!HealthCheckThread.IsBusy)
            {
                HealthCheckThread.RunWorkerAsync();
            }
            if (!ASC970CheckThread.IsBusy)
            {
                ASC970CheckThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// ログオンを始める：接続先をレジストリへ残し、モニタを起動する（ログオンは最初のモニタの起動通知で送る）。
        /// モニタを使わない場合は直接ログオンする。接続できたらログイン画面を閉じる
        /// </summary>
        private void startLogOn()
        {
            OutputLog.OutputLog("[CALL]startLogOn UserID[" + UserID.ToString("D5") + "]", LogLevel.Information);
            ClsRegAccess reg = new ClsRegAccess();
            // When the user enters a different server, its address becomes the new main address
            // and the old backup entry is deleted.
            if (linw.ServerIPA != reg.getRegIpData(SERVER_KEY, "MainIPA"))
            {
                // 別のサーバでは前の予備系は使えない（接続後に opeSetIPAReg が書き直す）
                reg.setRegData(SERVER_KEY, "MainIPA", linw.ServerIPA);
                reg.DeleteRegistry(SERVER_KEY, "BackupIPA");
            }
            RemoteIPAddress = linw.ServerIPA;
            m_mpu.IPRemoteAddress = linw.ServerIPA;
            LocalIPAddress = Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.ToString()).DefaultIfEmpty(IPAddress.Loopback.ToString()).First();

            // Connection and attempt flags are cleared before every attempt, so the timer and
            // loginRetry see only the result of this one.
            _fConnectMPU = false;
            fExecloginOnBackground = false;
            mainIPALogonFlg = false;
            backIPALogonFlg = false;
            if (cs == null)
            {
                // The receive server is created only once and is kept for later retries.
                cs_Setup();
            }
            // モニタを使わない、またはモニタが起動済み（入力し直した再試行）なら直接ログオンする
            if (CCNumber == 0 || StartMonitorCount > 0)
            {
                loginOnBackground();
            }
            else
            {
                startMonitors();
            }

            if (m_LoginTimer == null)
            {
                // The timer is created once and reused; each attempt only restarts it, so Tick is
                // never subscribed twice.
                m_LoginTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(LOGIN_CHECK_INTERVAL) };
                m_LoginTimer.Tick += new EventHandler(m_LoginTimer_Tick);
            }
            m_LoginTimer.Start();
        }

        /// <summary>
        /// ログイン画面のOK：入力された利用者でログオンを始める
        /// </summary>
        private void linw_onLogOnClick(object sender, EventArgs e)
        {
            // Saves the entered credentials in the fields that the logon path reads later.
            UserID = linw.UserID;
            PassWD = linw.PassWD;
            startLogOn();
        }

        /// <summary>
        /// 自動ログオン：ログイン画面が開いたらそのままログオンを始める
        /// </summary>
        private void linw_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the UserID and PassWD already loaded from the registry, with no input from the
            // dialog.
            startLogOn();
        }

        /// <summary>
        /// 接続できたらログイン画面を閉じる
        /// </summary>
        private void m_LoginTimer_Tick(object sender, EventArgs e)
        {
            // Polls every LOGIN_CHECK_INTERVAL milliseconds; the timer stops before LoginOK, so
            // LoginOK is called once per successful attempt.
            if (_fConnectMPU && linw != null)
            {
                m_LoginTimer.Stop();
                linw.LoginOK();
            }
        }

        /// <summary>
        /// 接続できない（エラー29）：ログイン画面を開いている間は、予備系があれば次に予備系を試し、
        /// 試し尽くしたらログイン画面にエラーを出して入力し直せるようにする。ログイン後は loginOnBackground が繰り返す
        /// </summary>
        private void loginRetry()
        {
            // After the dialog has closed, failures are retried in the background only, with no
            // message shown.
            if (linw == null)
            {
                loginOnBackground();
                return;
            }
            if (!backIPALogonFlg)
            {
                // 主系へは送った（モニタの起動通知・loginOnBackground）：予備系が無ければ試した印だけが付く
                mainIPALogonFlg = true;
                // Clears the flag so the check below can tell whether loginOnBackground actually
                // sent a logon to the backup server.
                fExecloginOnBackground = false;
                loginOnBackground();
                if (fExecloginOnBackground)
                {
                    // A backup attempt was sent, so the error message waits for the result of that
                    // attempt.
                    return;
                }
            }
            OutputLog.OutputLog("[ERROR]loginRetry " + linw.ServerIPA, LogLevel.ERROR);
            // Main and backup have both been tried, or only the main one was available; the dialog
            // stays open so the user can enter the data again.
            linw.MSGOut(Properties.Resources.msg5165 + " [" + linw.ServerIPA + "]");
        }

        /// <summary>
        /// 有効なモニタの数だけモニタ画面（ASM970.monitor.exe）を起動し、送信用のクライアントを作る。
        /// 引数は モニタ番号 受信ポート コントローラのポート
        /// </summary>
        private void startMonitors()
        {
            for (int i = 0; i < CCNumber; i++)
            {
                // A monitor that already has a client is skipped, so a retry does not start a
                // second process for it.
                if (cc[i] != null)
                {
                    continue;
                }
                // Each monitor gets its own port above the default; for example, with i=0 the
                // arguments are "1", DEFAULT_PORT_NO+1 and DEFAULT_PORT_NO.
                int port = ClsServer.DEFAULT_PORT_NO + i + 1;
                ClientMonPortNo[i] = port.ToString();
                try
                {
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, STR_ASM970MONITOR),
                                  (i + 1).ToString() + " " + ClientMonPortNo[i] + " " + ClsServer.DEFAULT_PORT_NO.ToString());
                    // The client is created only after the process starts, so a failed start
                    // leaves cc[i] null and the monitor is tried again on the next attempt.
                    cc[i] = new ClsClient(port);
                }
                catch (Exception ex)
                {
                    OutputLog.OutputLog("[ERROR]startMonitors " + STR_ASM970MONITOR + " " + ex.Message, LogLevel.ERROR);
                    linw.MSGOut(STR_ASM970MONITOR + ": " + ex.Message);
                    // The first failure ends the loop, so later monitors are not started in this
                    // attempt.
                    return;
                }
            }
        }
        #endregion

        #region タイムラインのデータベース結果
        /// <summary>
        /// 録画データの結果を再生パネルへ渡す（失敗はメッセージを出して要求を消す）
        /// </summary>
        private void m_PostgreAcc_onRecordDataReturn(int mode, string ipa, DataTable dt)
        {
            // Adds the record-query type to the result and sends it through the same path as alarm
            // data.
            onTLDataReturn(mode, ipa, (int)TLReqType.RECORD_QUERY_SUCCESS, dt);
        }

        /// <summary>
        /// アラームデータの結果を再生パネルへ渡す（作業スレッドから届く）
        /// </summary>
        private void m_PostgreAcc_onAlmDataReturn(int mode, string ipa, DataTable dt)
        {
            onTLDataReturn(mode, ipa, (int)TLReqType.ALARM_QUERY_SUCCESS, dt);
        }

        /// <summary>
        /// データベースの結果を画面のスレッドで再生パネルへ渡す
        /// </summary>
        private void onTLDataReturn(int mode, string ipa, int reqType, DataTable dt)
        {
            // BeginInvoke runs the work on the UI thread without waiting, so the database thread
            // does not block on the panel.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A null table means the query failed: the message is shown and the pending
                // request is removed so it is not left waiting.
                if (dt == null)
                {
                    MsgDisplay(Properties.Resources.msg4148 + ipa + "]");
                    Ppanel.DelRecordIDS(mode, ipa, reqType);
                }
                else
                {
                    Ppanel.setTLResult(mode, ipa, reqType, dt);
                }
            }));
        }
        #endregion

        #region CU950のキー操作
        /// <summary>入力番号のモニタを選ぶ</summary>
        private void mtMONselect()
        {
            // Mode 0 selects the monitor directly by the number typed on the CU950.
            m_mpu.MonitorSelect(0, (short)m_cu950.KeyNumber);
        }

        /// <summary>入力番号のカメラを選ぶ（全体番号では前2桁がユニット、後5桁がカメラ。それ以外はツリー・地図と同じくユニット0）</summary>
        private void mtCAMselect()
        {
            int number = m_cu950.KeyNumber;
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                // With global numbering, a key number of 1200345 selects unit 12 and camera 345.
                m_mpu.CameraSelect(0, number / 100000, number % 100000);
            }
            else
            {
                m_mpu.CameraSelect(0, 0, number);
            }
        }

        /// <summary>選択中のモニタから次(1)・前(2)へ</summary>
        private void mtMONselectChg(short direction)
        {
            m_mpu.MonitorSelect(direction, (short)m_cu950.CurrentSelID);
        }

        /// <summary>選択中のカメラから次(1)・前(2)へ</summary>
        private void mtCAMselectChg(short direction)
        {
            short unit;
            int camera;
            m_Ipanel.getCameraNumber(out unit, out camera);
            // The unit comes from the information panel and the camera from the CU950's current
            // selection; direction 1 means next and 2 means previous.
            m_mpu.CameraSelect(direction, unit, m_cu950.CurrentSelID);
        }

        /// <summary>選択中の録画装置から次・前へ</summary>
        private void mtDVRselect(bool forward)
        {
            short unit;
            int dvr;
            m_Ipanel.getRecNumber(out unit, out dvr);
            // Forward maps to select mode 1 and backward to mode 2, within the unit and recorder
            // shown on the information panel.
            m_mpu.DVRSelect(forward ? 1 : 2, unit, dvr);
            OutputLog.OutputLog("[MPU_CALL]DVRSelect [SelectMode:" + (forward ? "1" : "2") + "][UnitID:" + unit.ToString() + "][DVRID:" + dvr.ToString() + "]", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>入力番号のプリセット（呼出・登録）</summary>
        private void mtPresetPosition(int presetMode, bool positionSet)
        {
            // Uses the number typed on the CU950 as the preset number; positionSet decides between
            // store and recall.
            m_mpu.CameraPreset(presetMode, m_cu950.KeyNumber, positionSet);
            OutputLog.OutputLog("[MPU_CALL]CameraPreset [presetMode:" + presetMode.ToString() + "][presetNumber:" + m_cu950.KeyNumber.ToString() + "][positionSet:" + positionSet.ToString() + "]", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>シーケンスを選ぶ</summary>
        private void mtSeqOperation(int seqType, int areaNum, int unitNum, int logiNum)
        {
            // The sequence is selected by area, unit and logical number only, with no direction
            // given.
            m_mpu.SequenceSelect(seqType, (short)SelectMode.SEQUENCE_ONLY, (short)Direction.NOT_DESIGNATED, areaNum, unitNum, logiNum);
        }

        /// <summary>シーケンスを制御する</summary>
        private void mtSequenceControl(int seqType, int contCode)
        {
            m_mpu.SequenceControl(seqType, contCode);
        }

        /// <summary>魚眼の表示モード</summary>
        private void mtFisheyeViewMode(bool on)
        {
            // The switch type is fixed to the fisheye view mode, and the flag turns it on or off.
            m_mpu.CamSwitch(CAMSWITCH_FISHEYE_VIEW, on);
            OutputLog.OutputLog("[MPU_CALL]CamSwitch(" + CAMSWITCH_FISHEYE_VIEW.ToString() + "," + on.ToString() + ")", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>魚眼PTZの表示モード</summary>
        private void mtFisheyePtzViewMode(int contType, bool controlCode)
        {
            // The caller supplies the CamSwitch type itself, unlike mtFisheyeViewMode.
            m_mpu.CamSwitch(contType, controlCode);
            OutputLog.OutputLog("[MPU_CALL]CamSwitch(" + contType.ToString() + "," + controlCode.ToString() + ")", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>視認性向上カメラの制御</summary>
        private void mtVScamControl(int contType, bool contCode)
        {
            m_mpu.CamSwitch(contType, contCode);
            OutputLog.OutputLog("[MPU_CALL]CamSwitch(" + contType.ToString() + "," + contCode.ToString() + ")", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>本局呼出のパネル制御：その時刻から再生する</summary>
        private void mtReMotePreSerch(int year, int month, int day, int hour, int minute, int second)
        {
            // The playback time goes to the control PC as separate date and time fields.
            m_mpu.DVRPlayTime(year, month, day, hour, minute, second);
            OutputLog.OutputLog("[MPU_CALL]DVRPlayTime [" + year.ToString() + "/" + month.ToString() + "/" + day.ToString() + " " + hour.ToString() + ":" + minute.ToString() + ":" + second.ToString() + "]", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>モニタの保護・解除</summary>
        private void mtLockControl(bool lockControl)
        {
            m_mpu.MonitorLock(lockControl);
            OutputLog.OutputLog("[MPU_CALL]MonitorLock [" + lockControl.ToString() + "]", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>録画中の電話切替</summary>
        private void mtRecTelSw()
        {
            // This switch is always sent as on; there is no off call here.
            m_mpu.CamSwitch(CAMSWITCH_REC_TEL, true);
            OutputLog.OutputLog("[MPU_CALL]CamSwitch(" + CAMSWITCH_REC_TEL.ToString() + ",True)", LogLevel.Debug_MethodIn_Out);
        }

        /// <summary>画面表示（カメラ名・文字情報・画面ID・日時）</summary>
        private void mtOsdDisplayMode(bool cameraTitle, bool textInfo, bool screenID, bool timeDate)
        {
            // Each flag turns one on-screen display item on or off in a single request.
            m_mpu.MonitorControl(cameraTitle, textInfo, screenID, timeDate);
            OutputLog.OutputLog("[MPU_CALL]MonitorControl [" + cameraTitle.ToString() + "," + textInfo.ToString() + "," + screenID.ToString() + "," + timeDate.ToString() + "]", LogLevel.Debug_MethodIn_Out);
        }
        #endregion

        #region 破棄
        /// <summary>
        /// 通信とキーボードを止める（ウインドウが閉じた時）
        /// </summary>
        /// <param name="disposing">Dispose からの呼び出し</param>
        private void Dispose(bool disposing)
        {
            // The flag is set before any cleanup, so a second or reentrant call returns
            // immediately.
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            if (disposing)
            {
                if (controlUITimer != null)
                {
                    controlUITimer.Stop();
                }
                // Loops over the maximum number of monitor windows, not CCNumber, so every client
                // created is released.
                for (int i = 0; i < MAX_MONITOR_WINDOW; i++)
                {
                    if (cc[i] != null)
                    {
                        cc[i].Delete_Client();
                        cc[i] = null;
                    }
                }
                if (cs != null)
                {
                    // The handler is removed before the server is deleted, so no message arrives
                    // while teardown is in progress.
                    cs.SendReceiveMessage -= cs_MyProcRecved;
                    cs.Delete_server();
                    cs = null;
                }
                // The keyboard stops before the control PC connection closes, so no key can send a
                // request over a closed link.
                m_cu950.Stop();
                m_mpu.Close();
            }
        }
        #endregion
    }
}
