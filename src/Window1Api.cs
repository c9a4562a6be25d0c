/*
 * Drives the main window's panel layout and its logout and exit lifecycle. ShowCTMode picks which
 * panels are visible. NormalLogout, ForceLogout, NormalExit and ForceExit each configure the ls
 * dialog with an eventType and then call Endproc. Endproc disconnects the MPU, saves the panel
 * layout through m_XMLs, cancels downloads, and in its finally block kills the image converter
 * process and ends with one of three follow-up actions. When the dialog's OK is pressed,
 * ls_onOKClick reads that eventType and either logs in again or shuts the application down. The
 * remaining helpers load and save registry settings, build the date format string and handle the
 * F11 and Ctrl+L keys.
 */
namespace ASM970.control.GUI.MainWindow
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Diagnostics;
    using Lib.Common;
    using ASM970.Lib.XML;

    partial class Window1
    {
        #region メソッド定義
        #region  モードを変更する処理 (ShowCTMode関数))
        /// <summary>モードを変更する処理 </summary>
        /// <param name="mode">パネル表示状態種別</param>
        private void ShowCTMode(int mode)
        {
            OutputLog.OutputLog("[CALL]ShowCTMode mode [" + mode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
            // Every mode except RESULT first closes falm, and also the face-matching window when
            // m_blnFaceWindow is false. RESULT leaves both open.
            if (mode != (int)PANEL_SETUP.RESULT)
            {
                //顔画像一致閉じる
                if (m_blnFaceWindow == false)
                {
                    m_frmFm.Close();
                }
                //映像大画面閉じる
                falm.Close();
            }
            // A mode value with no case below only gets the window closing above. No panel
            // changes.
            switch (mode)
            {
                // SEARCH and SEARCH_SMALL differ only in the ChangeLongMode argument: true gives
                // the long camera control panel and false the short one.
                case (int)PANEL_SETUP.SEARCH:
                    this.isSearchWindow = false;
                    Ppanel.OpenModeControll(0);
                    Cpanel.Visibility = Visibility.Visible;
                    Cpanel.ChangeLongMode(true);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                case (int)PANEL_SETUP.SEARCH_SMALL:
                    this.isSearchWindow = false;
                    Ppanel.OpenModeControll(0);
                    Cpanel.Visibility = Visibility.Visible;
                    Cpanel.ChangeLongMode(false);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                // CAMERA_LIST and CHANGE_TYPE differ only in the Ppanel open mode passed: 2 and 1.
                // Cpanel is taken out of long mode before it is collapsed.
                case (int)PANEL_SETUP.CAMERA_LIST:
                    this.isSearchWindow = false;
                    Cpanel.ChangeLongMode(false);
                    Cpanel.Visibility = Visibility.Collapsed;
                    Ppanel.OpenModeControll(2);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                case (int)PANEL_SETUP.CHANGE_TYPE:
                    this.isSearchWindow = false;
                    Cpanel.ChangeLongMode(false);
                    Cpanel.Visibility = Visibility.Collapsed;
                    Ppanel.OpenModeControll(1);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                // S_OPEN is the only case that sets isSearchWindow to true. It leaves Cpanel's
                // visibility as it is and opens the search panel in long mode with its start/end
                // time selector.
                case (int)PANEL_SETUP.S_OPEN:
                    this.isSearchWindow = true;
                    Cpanel.ChangeLongMode(false);
                    Ppanel.ChangeLongMode(false);
                    Spanel.StartEndTimeSelecterVisibleChange(Visibility.Visible);
                    Spanel.ChangeLongMode(true);
                    Spanel.Visibility = Visibility.Visible;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                // S_CLOSE undoes the search-panel changes from S_OPEN. It leaves isSearchWindow,
                // Cpanel and Ppanel untouched, so the layout behind the search panel stays as it
                // was.
                case (int)PANEL_SETUP.S_CLOSE:
                    Spanel.ChangeLongMode(false);
                    Spanel.StartEndTimeSelecterVisibleChange(Visibility.Collapsed);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Visible;
                    break;

                // RESULT collapses every lower and right-side panel, turns off the result view in
                // all three result panels and clears IsOpenSPanel.
                case (int)PANEL_SETUP.RESULT:
                    this.isSearchWindow = false;
                    Cpanel.ChangeLongMode(false);
                    Cpanel.Visibility = Visibility.Collapsed;
                    IsOpenSPanel = false;
                    Ppanel.OpenModeControll(1);
                    Spanel.Visibility = Visibility.Collapsed;
                    Rpanel.Visibility = Visibility.Collapsed;
                    ARpanel.VisibleChangeResultWindow(false);
                    SRpanel.VisibleChangeResultWindow(false);
                    ORpanel.VisibleChangeResultWindow(false);
                    break;
            }
        }

        /// <summary>下側パネルオープンモードを取得する</summary>
        /// <returns>下側パネルオープンモード</returns>
        private int getUnderPanelOpenMode()
        {
            // Returns 0 when the camera control panel is compact or no panel is visible, 2 for a
            // large camera control panel, 3 for a large playback panel and 1 for a small playback
            // panel. This value is what Endproc saves as the UNDER panel layout.
            int iMode = 0;
            // Cpanel is checked first, so a visible compact Cpanel yields 0 even when a large
            // Ppanel is also visible.
            if (Cpanel.Visibility == Visibility.Visible)
            {
                if (Cpanel.IsCompactStyle == false)
                {
                    iMode = 2; //カメラ制御パネル大表示
                }
            }
            else if (Ppanel.Visibility == Visibility.Visible)
            {
                if (Ppanel.IsCompactStyle == false)
                {
                    iMode = 3; //再生パネル大表示
                }
                else
                {
                    iMode = 1; //再生パネル小表示
                }
            }
            return iMode;
        }

        #endregion // モードを変更する処理 (ShowCTMode関数))


        #region Endproc関数
        /// <summary>ターミナルのプロセスを終了させます</summary>
        private void Endproc()
        {
            OutputLog.OutputLog("[CALL]Endproc", ASM970.Lib.WriteLog.LogLevel.Normal);

            // Steps in the try stop at the first exception, which the catch logs before it returns.
            // The finally block still kills the converter process and shuts down the monitor lines.
            try
            {
                #region MPU回線を切る
                // m_XMLs can be null here, because ls_onOKClick clears it, so the DB checker flags
                // are turned off only when it exists. The MPU connection flags are cleared only
                // after Close has returned.
                Rpanel.AllAlarmReset();
                if (m_XMLs != null)
                {
                    m_XMLs.DBChecker = false;
                    m_XMLs.DBCheckerLocal = false;
                }
                m_mpu.LogOff();
                OutputLog.OutputLog("[MPU_CALL]LogOff", ASM970.Lib.WriteLog.LogLevel.Information);
                m_mpu.Close();
                _fConnectMPU = false;
                fExecloginOnBackground = false;
                #endregion

                #region ユーザーIDなどの情報をXMLファイルに記録
                Mpanel.MapViewChgFromMapID(-1);
                // The layout is read here, before ShowCTMode(SEARCH) further down changes panel
                // visibility, so the saved values are the layout the user had. For example, a
                // maximized window with a large Ppanel saves STATE 2 and UNDER 3.
                int iLeft = (int)this.Lpanel.m_OpenMode;
                int iRight = (int)this.Rpanel.M_OpenMode;
                int iUnder = getUnderPanelOpenMode();
                int iState = 0;
                if (this.WindowState == WindowState.Minimized)
                {
                    iState = 1;
                }
                else if (this.WindowState == WindowState.Maximized)
                {
                    iState = 2;
                }
                if (m_XMLs != null)
                {
                    // Each makeFile call stores one value under its PANEL_DISP_TYPE key. All four
                    // are skipped when m_XMLs is null.
                    m_XMLs.makeFile(iLeft, (int)XMLServerInfo.PANEL_DISP_TYPE.LEFT);
                    m_XMLs.makeFile(iRight, (int)XMLServerInfo.PANEL_DISP_TYPE.RIGHT);
                    m_XMLs.makeFile(iUnder, (int)XMLServerInfo.PANEL_DISP_TYPE.UNDER);
                    m_XMLs.makeFile(iState, (int)XMLServerInfo.PANEL_DISP_TYPE.STATE);
                }
                #endregion

                // Switching to SEARCH also closes falm and possibly the face-matching window
                // through ShowCTMode.
                Ppanel.opeTLClock(false);
                Ppanel.SyncRefresh();
                this.ShowCTMode((int)PANEL_SETUP.SEARCH);
                #region 検索結果リスト表示画面の処理
                //結果一覧(人物)
                SRpanel.VisibleChangeResultWindow(false);
                IsOpenSPanel = false;
                SRpanel.Visibility = Visibility.Collapsed;
                //結果一覧(自動車)
                ARpanel.VisibleChangeResultWindow(false);
                ARpanel.Visibility = Visibility.Collapsed;
                //結果一覧(物)
                ORpanel.VisibleChangeResultWindow(false);
                ORpanel.Visibility = Visibility.Collapsed;
                // The remote receiver is stopped before the downloads are cancelled.
                m_cu950.Stop();             //リモコン受信機能を切る
                // If the right panel is downloading, its download is cancelled and m_DownloadOccer
                // is set to None, which also skips the two checks below.
                if (Rpanel.IsNowDownloading == true)
                {
                    Rpanel.ForceLOutDLCancel();
                    m_DownloadOccer = (int)DownloadOccer.None;
                }

                //結果一覧(人物)
                if (m_DownloadOccer == (int)DownloadOccer.Search)
                {
                    SRpanel.ForceLogoutDownloadCancel();
                    m_DownloadOccer = (int)DownloadOccer.None;
                }
                //映像大画面
                if (m_DownloadOccer == (int)DownloadOccer.Fire)
                {
                    // If falm is null, m_DownloadOccer stays Fire.
                    if (falm != null)
                    {
                        falm.ForceLogoutDownloadCancel();
                        m_DownloadOccer = (int)DownloadOccer.None;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[ERROR]Endproc Exception[" + ex.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.ERROR);
                return;
            }
            finally
            {
                #region メモリキャッシュ破棄
                //画像変換プロセスの停止
                opeKillProcess(System.IO.Path.GetFileNameWithoutExtension(StrNdImageConveter));
                #endregion

                #region モニタ回線を切る
                // MonCount ends as the number of non-null entries among the first CCNumber slots
                // of cc. EndMonitorCount is reset for the monitor-off sequence.
                bool fMonCheck = false;
                this.MonCount = 0;
                EndMonitorCount = 0;

                for (int i = 0; i < this.CCNumber; i++)
                    if (this.cc[i] != null)
                    {
                        fMonCheck = true;
                        this.MonCount++;
                    }

                // Exactly one follow-up runs: monitor lines are switched off when any are open,
                // otherwise a running search is cancelled and controlUITimer is started with Tag
                // 1, otherwise ls.StartOK is called at once. ForceLogout starts the same timer
                // with Tag -1.
                if (fMonCheck)
                {// モニタ回線を切る
                    opeMonitorOff();
                }
                else if (Spanel.IsNowSearching == true)
                {
                    ps.CancelSearch();
                    this.controlUITimer.Tag = 1;
                    this.controlUITimer.Start();
                }
                else
                {
                    ls.StartOK();
                }

                #endregion
            }
        }

        /// <summary>プロセスを終了させます</summary>
        /// <param name="ProcessName">実行プロセス名</param>
        private void opeKillProcess(string ProcessName)
        {
            // A null or empty name does nothing.
            if (!string.IsNullOrEmpty(ProcessName))
            {
                // GetProcessesByName matches by name without the extension and returns every
                // process with that name on the machine. Each one is killed, whoever started it.
                Process[] processes = Process.GetProcessesByName(ProcessName);
                foreach (Process proc in processes)
                {
                    proc.Kill();
                }
                processes = null;
            }
        }

        #endregion // Endproc関数


        #region ログインスキップダイヤログのOKボタン押下時のイベント

        /// <summary>ログインスキップダイヤログのOKボタン押下時のイベント</summary>
        /// <param name="sender"> イベントソースオブジェクト</param>
        /// <param name="cla"> イベントパラメータ </param>
        private void ls_onOKClick(object sender, RecvArg cla)
        {
            OutputLog.OutputLog("[EVENT]ls_onOKClick cla.MyMes [" + cla.MyMes + "]", ASM970.Lib.WriteLog.LogLevel.Normal);

            // m_XMLs is cleared for every message, including any that matches neither branch
            // below.
            m_XMLs = null;

            // ログアウトして再ログイン
            if (cla.MyMes == Logout_Event)
            {
                #region ログアウトして再ログイン
                //ユーザ情報設定ウインドウが表示状態なら非表示状態にする
                if (stWindow.IsVisible == true)
                {
                    stWindow.Hide();
                }
                //イベントの初期化
                ls.eventType = null;
                //以前のメッセージのクリア
                MsgDispClear();
                LoginCall();
                #endregion //ログアウトして再ログイン
                cla = null;
                return;
            }

            // 終了
            if (cla.MyMes == Exit_Event)
            {
                #region 終了

                // The window position is saved to the registry by opeSetDataControllerDisp. This
                // happens after the MPU is closed and the PSAPI libraries are unloaded, and before
                // Application.Current.Shutdown. falm is unloaded only when it exists.
                this.controlUITimer = null;
                m_mpu.Close();

                //PSAPIライブラリーの解放
                Rpanel.unloadPSAPI();
                //画像一致結果一覧のPSAPIライブラリーの解放
                SRpanel.unloadPSAPI();
                //映像大画面画面が開いているならば
                if (falm != null)
                {
                    falm.unloadPSAPI();
                }
                opeSetDataControllerDisp();
                #endregion //終了
                cla = null;
                Application.Current.Shutdown();
            }
        }

        #endregion // ログインスキップダイヤログのOKボタン押下時のイベント


        #region 強制ログアウト処理

        /// <summary>強制ログアウト処理</summary>
        /// <param name="strMsg1">タイトルバー１</param>
        private void ForceLogout(string strMsg1)
        {
            OutputLog.OutputLog("[CALL]ForceLogout", ASM970.Lib.WriteLog.LogLevel.Normal);
            // While ls is already visible, a second call does nothing, so repeated triggers do not
            // reset the dialog.
            if (ls.IsVisible == false)
            {
                #region ダウンロード画面を非表示に戻す
                {
                    this.IsOpenSPanel = false;
                    SRpanel.Visibility = Visibility.Collapsed;
                }
                #endregion //ダウンロード画面を非表示に戻す
                //ログオフ状態でロック解除
                ls.Setup();
                ls.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                ls.TimeoutCount = 5;
                ls.eventType = Logout_Event;
                ls.msg1 = strMsg1;
                ls.msg2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5065/* ログイン画面から再ログインして下さい */;
                ls.msg3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5007/* 終了はこちら */;
                //表示画面側にシャットダウンフラグを立てて再表示の処理抑止
                Rpanel.setForceLogout(true);
                SRpanel.setForceLogout(true);
                // When a folder-select dialog is open in Rpanel, SRpanel or stWindow, nothing is
                // closed, hidden or shown here. Only controlUITimer is started, with Tag -1, and
                // Endproc is not called in this branch.
                if((Rpanel.FolderSelectDlgState == true) || (SRpanel.FolderSelectDlgState == true) || (stWindow.FolderSelectDlgState == true))
                {                   
                    this.controlUITimer.Tag = -1;
                    this.controlUITimer.Start();
                }
                else 
                {
                    // The main window is hidden before ls.Show, and ls is shown before Endproc, so
                    // the dialog is already up when Endproc's finally block may call ls.StartOK.
                    opeOwnedWindowClose();
                    // コントロールパネル非表示
                    Hide();
                    // FaceRecog非表示
                    this.FR_StopAndHide();
                    //FaceMatching Hide
                    this.FM_StopAndHide();
                    //簡易検索・簡易結果画面
                    SimpleOperationClose();
                    //ログアウトパネル表示
                    ls.Show();
                    //終了処理
                    Endproc();
                }
            }
        }

        /// <summary>
        /// Every owned window except stWindow is closed. stWindow only has its own owned windows
        /// closed and is then hidden, so the same instance stays available; ls_onOKClick later
        /// checks its IsVisible.
        /// </summary>
        private void opeOwnedWindowClose()
        {
            if (OwnedWindows.Count != 0)
            {
                foreach (Window wf in OwnedWindows)
                {
                    if (!wf.Equals(this.stWindow))
                    {
                        wf.Close();
                    }
                    else
                    {
                        if (wf.OwnedWindows.Count > 0)
                        {
                            foreach (Window wfChild in wf.OwnedWindows)
                            {
                                wfChild.Close();
                            }
                        }
                        wf.Hide();
                    }
                }
            }
        }

        #endregion // 強制ログアウト処理


        #region 通常ログアウト処理

        /// <summary>通常ログアウト処理</summary>
        private void NormalLogout()
        {
            OutputLog.OutputLog("[CALL]NormalLogout", ASM970.Lib.WriteLog.LogLevel.Normal);
            // Does nothing while loutw is already visible. ShowDialog blocks until the dialog
            // closes, and isClose set to true means the user confirmed.
            if (loutw.IsVisible == false)
            {
                loutw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                loutw.label1.Content = ASM970.control.GUI.MainWindow.Properties.Resources.msg5002/*ログアウトしますか？*/;
                loutw.ShowDialog();

                if (loutw.isClose == true)
                {
                    #region ログアウト処理
                    OutputLog.OutputLog("NormalLogout Execute", ASM970.Lib.WriteLog.LogLevel.Information);

                    // isClose is reset so the next use of loutw starts unconfirmed.
                    loutw.isClose = false;

                    // ログオフ状態でロック解除
                    ls.Setup();
                    ls.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    ls.TimeoutCount = 5;
                    ls.eventType = Logout_Event;
                    ls.msg1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5010;
                    ls.msg2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5065/* ログイン画面から再ログインして下さい */;
                    ls.msg3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5007/* 終了はこちら */;
                    // コントロールパネル非表示
                    Hide();
                    // FaceRecog非表示
                    this.FR_StopAndHide();
                    //FaceMatching Hide
                    this.FM_StopAndHide();
                    //簡易検索・簡易結果画面
                    SimpleOperationClose();
                    // ログアウトパネル表示
                    ls.Show();
                    // 終了処理
                    Endproc();
                    #endregion
                }
            }
        }

        #endregion // 通常ログアウト処理


        #region 終了処理

        /// <summary>通常終了処理</summary>
        private void NormalExit()
        {
            OutputLog.OutputLog("[CALL]NormalExit", ASM970.Lib.WriteLog.LogLevel.Normal);
            // Uses the same confirmation dialog as NormalLogout with a different label. On
            // confirmation it sets ls to Exit_Event, so OK in ls_onOKClick ends the application.
            if (loutw.IsVisible == false)
            {
                loutw.label1.Content = ASM970.control.GUI.MainWindow.Properties.Resources.msg5067;
                loutw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                loutw.ShowDialog();

                if (loutw.isClose == true)
                {
                    try
                    {
                        // A failed operation-log write is swallowed so that the exit still goes
                        // ahead.
                        ASM970.Lib.OperationLog.clsCtrlOpeLog.Other.OtherCont.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Other.OtherCont.OpeType.Exit, false);
                    }
                    catch
                    {
                        // 操作ログの書き込み失敗は無視する
                    }
                    // コントロールパネル非表示
                    Hide();
                    // FaceRecog非表示
                    this.FR_StopAndHide();
                    //FaceMatching Hide
                    this.FM_StopAndHide();
                    //簡易検索・簡易結果画面
                    SimpleOperationClose();
                    ls.Setup();
                    ls.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    ls.eventType = Exit_Event;
                    ls.TimeoutCount = 5;
                    ls.msg1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5005;
                    ls.msg2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5074;
                    ls.msg3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5076;
                    // 終了パネル表示
                    ls.Show();
                    // 終了処理
                    Endproc();
                }
            }
        }

        /// <summary>強制終了処理</summary>
        /// <param name="TimeCount">タイムアウトカウント</param>
        private void ForceExit(int TimeCount)
        {
            // Skips confirmation and uses the caller's timeout count. Unlike NormalExit, it does
            // not hide the main window or stop the face recognition and face matching views before
            // showing ls.
            OutputLog.OutputLog("[CALL]ForceExit TimeCount[" + TimeCount.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Normal);
            if (ls.IsVisible == false)
            {
                ls.Setup();
                ls.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                ls.TimeoutCount = TimeCount;
                ls.msg1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5005;
                ls.msg2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5074;
                ls.msg3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5076;
                ls.eventType = Exit_Event;
                ls.Show();
                Endproc();
            }
        }

        #endregion // 終了処理


        #region Window Event

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Window_Closing", ASM970.Lib.WriteLog.LogLevel.Normal);
            // A hidden window is allowed to close. The logout and exit paths hide it before
            // showing ls, so the close during Application.Current.Shutdown passes through here
            // uncancelled.
            if (this.IsVisible == false)
            {
                return;
            }

            // コントロールパネル終了
            e.Cancel = true;

            // A visible window's close is always cancelled. With no logout or exit in progress, an
            // active download or search blocks it with a message, and otherwise NormalExit asks
            // for confirmation. While ls.eventType is set, the close is simply ignored.
            if (string.IsNullOrEmpty(ls.eventType))
            {
                if (m_DownloadOccer != (int)DownloadOccer.None)
                {
                    ShowDialogMSG(iconSelect.Message, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5073/*現在ダウンロード中です*/, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5072/*ダウンロードが終了するまで操作できません*/);
                    return;
                }
                if (Spanel.IsNowSearching == true)
                {
                    ShowDialogMSG(iconSelect.Message, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5071/*現在検索中です*/, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5070/*検索が終了するまで操作できません*/);
                    return;
                }
                NormalExit();
            }
        }

        #endregion // Window Event


        #region リモコン操作

        /// <summary>リモコン操作：Key down</summary>
        /// <param name="sender"> イベントソースオブジェクト</param>
        /// <param name="e"> イベントパラメータ </param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Window_KeyDown Key [" + e.Key.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
            // F11押下時はフルスクリーン
            if (e.Key == Key.F11)
            {
                // F11 is marked handled so that it does not reach other handlers. The Ctrl and L
                // checks below still run for the same event.
                ChangeFullScreen();
                e.Handled = true;
            }

            //出力ダイヤログ表示
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // CtrlKeyDown tracks a held Ctrl key between KeyDown and Window_KeyUp, because
                // KeyEventArgs.Key carries only one key.
                this.CtrlKeyDown = true;
            }
            if (e.Key == Key.L && this.CtrlKeyDown == true)
            {
                // The tool is started from a relative path. The flag is then cleared, so a second
                // L needs another Ctrl KeyDown.
                System.Diagnostics.Process.Start("Tools\\ASM970LogTool.exe");
                this.CtrlKeyDown = false;
            }
        }

        /// <summary>リモコン操作：Key up</summary>
        /// <param name="sender"> イベントソースオブジェクト</param>
        /// <param name="e"> イベントパラメータ </param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Window_KeyUp Key [" + e.Key.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);

            //出力ダイヤログ表示
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Releasing either Ctrl key clears the flag, so a later L on its own does nothing.
                this.CtrlKeyDown = false;
            }
        }

        #endregion  // リモコン操作


        #region MESSAGE

        /// <summary>メッセージ部に表示する文字列を指定し表示する</summary>
        /// <param name="strdata">表示する文字列</param>
        private void MsgDisplay(string strdata)
        {
            // While the window is hidden, the text is dropped without being logged or shown.
            if (this.IsVisible == true)
            {
                OutputLog.OutputLog("[CALL]MsgDisplay strdata[" + strdata + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                this.MsgPanel.MessageDisplay(strdata);
                strdata = null;
            }
        }

        /// <summary>メッセージ部を非表示にする</summary>
        private void MsgDispClear()
        {
            OutputLog.OutputLog("[CALL]MsgDispClear", ASM970.Lib.WriteLog.LogLevel.Information);
            // The clear is marshalled through MsgPanel's Dispatcher and runs synchronously, so it
            // can be called from a non-UI thread.
            this.MsgPanel.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => { this.MsgPanel.MessageClear(); }));
        }

        #endregion //MESSAGE


        #region レジストリ系（登録処理:Setレジストリ）

        /// <summary>レジストリから取得する</summary>
        private void GetRegData()
        {
            // opeGetDataSystem also sets CCNumber and strDayFormat, which Endproc and the display
            // code rely on.
            OutputLog.OutputLog("[CALL]GetRegData", ASM970.Lib.WriteLog.LogLevel.Information);
            //レジストリからコントローラー表示情報取得
            opeGetDataControllerDisp();
            //レジストリからシステム関連情報取得
            opeGetDataSystem();
            //レジストリから警報関連情報取得
            opeGetDataAlarm();
            //camMaplink処理
            this.opeSetCamMapLink();
        }

        /// <summary>レジストリからコントローラー表示情報取得</summary>
        private void opeGetDataControllerDisp()
        {
            OutputLog.OutputLog("[CALL]opeGetDataControllerDisp", ASM970.Lib.WriteLog.LogLevel.Information);
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Controller\\Disp";
            // Each position value is read with the window's current Top and Left, or its MinWidth
            // and MinHeight, as the last argument.
            this.m_ControllerDisp.Top = objRegAcc.getRegDataPos(strKey, "Top", (int)this.Top);
            this.m_ControllerDisp.Left = objRegAcc.getRegDataPos(strKey, "Left", (int)this.Left);
            this.m_ControllerDisp.Width = objRegAcc.getRegDataPos(strKey, "Width", (int)this.MinWidth);
            this.m_ControllerDisp.Height = objRegAcc.getRegDataPos(strKey, "Height", (int)this.MinHeight);
            // サイズ制限

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(this.m_ControllerDisp.Left, this.m_ControllerDisp.Top, this.m_ControllerDisp.Width, this.m_ControllerDisp.Height);
            bool isInterSection = false;
            foreach (System.Windows.Forms.Screen crnScreen in System.Windows.Forms.Screen.AllScreens)
            {
                if (crnScreen.Bounds.IntersectsWith(rect) == true)
                {
                    isInterSection = true;
                    break;
                }
            }

            if (isInterSection == false)
            {
                this.m_ControllerDisp.Left = (int)this.Left;
                this.m_ControllerDisp.Top = (int)this.Top;
            }
            // The window takes the checked values even when the registry had none stored.
            this.Top = this.m_ControllerDisp.Top;
            this.Left = this.m_ControllerDisp.Left;
            this.Width = this.m_ControllerDisp.Width;
            this.Height = this.m_ControllerDisp.Height;

            objRegAcc = null;
        }

        /// <summary>レジストリにウインドウの表示位置を保存</summary>
        private void opeSetDataControllerDisp()
        {
            OutputLog.OutputLog("[CALL]opeSetDataControllerDisp", ASM970.Lib.WriteLog.LogLevel.Information);
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Controller\\Disp";
            // Top and Left are truncated to int. Width and height come from ActualWidth and
            // ActualHeight, the rendered size.
            int CDispTop = (int)this.Top;
            int CDispLeft = (int)this.Left;
            int CDispWidth = (int)this.ActualWidth;// 取得時は小数点以下は切捨て（このプロジェクトではそれでOK）
            int CDispHeight = (int)this.ActualHeight;// 取得時は小数点以下は切捨て（このプロジェクトではそれでOK）

            // A window far off to the top or left is saved at 0. For example, Left -1500 is stored
            // as 0, while Left -1000 is kept. opeSetDataFaceMatchingDisp uses the same limits.
            if (CDispTop < -1024)
            {
                CDispTop = 0;
            }
            if (CDispLeft < -1280)
            {
                CDispLeft = 0;
            }

            objRegAcc.setRegData(strKey, "Top", CDispTop);
            objRegAcc.setRegData(strKey, "Left", CDispLeft);
            objRegAcc.setRegData(strKey, "Width", CDispWidth);
            objRegAcc.setRegData(strKey, "Height", CDispHeight);

            objRegAcc = null;
        }

        /// <summary>レジストリからシステム関連情報を取得する</summary>
        private void opeGetDataSystem()
        {
            OutputLog.OutputLog("[CALL]opeGetDataSystem", ASM970.Lib.WriteLog.LogLevel.Information);
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\System";
            // The Day Format call passes 0 and 4, the lowest and highest cases setDayFormat
            // handles, and Time Format passes 0 and 1, its two time cases.
            this.m_ASM970SysData.DayFormat = objRegAcc.getRegData(strKey, "Day Format", 0, 0, 4);
            this.m_ASM970SysData.TimeFormat = objRegAcc.getRegData(strKey, "Time Format", 0, 0, 1);
            this.m_ASM970SysData.Monitor = objRegAcc.getRegData(strKey, "Monitor Enabled", 1, 0, 4);
            // Both branches leave CCNumber equal to Monitor, which Endproc uses as the number of
            // cc slots to scan.
            if (m_ASM970SysData.Monitor == 0)
            {
                this.CCNumber = 0;
            }
            else
            {
                this.CCNumber = this.m_ASM970SysData.Monitor;
            }
            this.m_ASM970SysData.Download = objRegAcc.getRegData(strKey, "Download", 30, 5, 30);
            // setDayFormat runs before Language is read and picks its format from the thread
            // culture, not from the Language value.
            this.setDayFormat(this.m_ASM970SysData.DayFormat, this.m_ASM970SysData.TimeFormat);
            this.m_ASM970SysData.Language = objRegAcc.getRegData(strKey, "Language", 0, 0, 3);
            this.m_ASM970SysData.MonitorTree = objRegAcc.getRegData(strKey, "MonitorTree Style", 0, 0, 1);
            this.m_ASM970SysData.CameraTree = objRegAcc.getRegData(strKey, "CamereTree Style", 0, 0, 2);
            m_ASM970SysData.FtpInterval = objRegAcc.getRegData(strKey, "FtpInterval", 60, 10, 720);

            objRegAcc = null;
        }

        /// <summary>CamMapLinkの設定フラグをセットする</summary>
        private void opeSetCamMapLink()
        {
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Map";
            int camMapLink = objRegAcc.getRegData(strKey, "CamMapLink", 0, 0, 1);

            // Only a stored 1 enables the link. Any other value leaves isCamMapLink false.
            if (camMapLink == 1)
            {
                this.isCamMapLink = true;
            }
            else
            {
                this.isCamMapLink = false;
            }
        }
        /// <summary>自動ログインするかどうか</summary>
        private bool GetAutoLogon
        {
            get
            {
                // Each read of the property creates a new registry accessor and reads the registry
                // again, and it returns true only for a stored 1.
                ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
                const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Server";
                bool isAutoLogon = false;
                int val = objRegAcc.getRegData(strKey, "Auto Login", 0, 0, 1);

                if (1.Equals(val))
                {
                    isAutoLogon = true;
                }
                objRegAcc = null;
                return isAutoLogon;
            }
        }

        #region 日時フォーマット

        /// <summary>ディスプレイ表示の日時フォーマットをセットする。引数にはWindows MPCのレジストリに合わせています</summary>
        /// <param name="DayType">日付フォーマット</param>
        /// <param name="TimeType">時刻フォーマット</param>
        private void setDayFormat(int DayType, int TimeType)
        {
            string strDay = null;
            string strTime = null;

            #region Filledset
            // DayType 1 and 3 use an abbreviated month name, except under zh-CN, zh-SG, zh-MO and
            // zh-TW, where they fall back to a numeric month. For example, DayType 3 gives
            // MMM/dd/yy under en-US and MM/dd/yy under zh-TW.
            switch (DayType)
            {
                case 0:
                    strDay = "dd/MM/yy";
                    break;
                case 1:
                    if (Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-CN") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-SG") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-MO") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-TW") == true)
                    {
                        strDay = "dd/MM/yy";
                    }
                    else
                    {
                    strDay = "dd/MMM/yy";
                    }
                    break;
                case 2:
                    strDay = "MM/dd/yy";
                    break;
                case 3:
                    if (Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-CN") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-SG") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-MO") == true ||
                        Thread.CurrentThread.CurrentCulture.ToString().Equals("zh-TW") == true)
                    {
                        strDay = "MM/dd/yy";
                    }
                    else
                    {
                    strDay = "MMM/dd/yy";
                    }
                    break;
                case 4:
                    strDay = "yy/MM/dd";
                    break;
            }

            // A DayType outside 0 to 4 or a TimeType outside 0 to 1 leaves its string null, and
            // then strDayFormat keeps its previous value.
            switch (TimeType)
            {
                case 0:
                    strTime = "HH:mm:ss";
                    break;
                case 1:
                    strTime = "hh:mm:ss tt";
                    break;
            }
            #endregion

            //日付形式が設定されされていたら
            if (strDay != null && strTime != null)
            {
                //セパレータの変換へ
                System.Globalization.DateTimeFormatInfo format = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                // The templates use the invariant separators, / and :, which are swapped for the
                // current culture's. For example, with a . date separator, DayType 4 and TimeType
                // 0 give yy.MM.dd HH:mm:ss.
                if (format.DateSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator)
                {
                    strDay = strDay.Replace(
                        System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator,
                        format.DateSeparator);
                }
                if (format.TimeSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                {
                    strTime = strTime.Replace(
                        System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator,
                        format.TimeSeparator);
                }

                strDayFormat = strDay + " " + strTime;
            }
        }
        #endregion

        /// <summary>レジストリから取得する</summary>
        private void opeGetDataAlarm()
        {
            OutputLog.OutputLog("[CALL]opeGetDataAlarm", ASM970.Lib.WriteLog.LogLevel.Information);
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Alarm";
            // The three alarm settings are read into m_AlmSetData, each with its own pair of
            // bounds.
            this.m_AlmSetData.BuzzerMode = objRegAcc.getRegData(strKey, "BuzzerMode", 1, 0, 2);
            this.m_AlmSetData.BuzzerTime = objRegAcc.getRegData(strKey, "BuzzerTime", 3, 1, 10);
            this.m_AlmSetData.Map = objRegAcc.getRegData(strKey, "Map", 0, 0, 1);
            objRegAcc = null;
        }

        /// <summary>
        /// レジストリのMainIPAを書き込む処理
        /// 接続前に現在のMainIPAを強制的に変更する際に実行
        /// </summary>
        private void opeSetIPAReg()
        {
            // m_XMLs is dereferenced straight away, so this needs a completed XMLServerSetup and
            // must not run after ls_onOKClick has cleared it.
            string strMainIPA = m_XMLs.MainIPA;
            string strBackupIPA = m_XMLs.BackUpIPA;

            // サーバのMainIPA取得
            if (!string.IsNullOrEmpty(strMainIPA))
            {
                ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
                const string strKey = "SOFTWARE\\Lorvolin\\ASM970\\Server";
                objRegAcc.setRegData(strKey, "MainIPA", strMainIPA);
                // BackupIPA is written only when it is non-empty and differs from NO_BACKUP_IPA.
                // Otherwise the registry value is deleted, so no stale backup address is left.
                if (!string.IsNullOrEmpty(strBackupIPA))
                {
                    if (!strBackupIPA.Equals(NO_BACKUP_IPA))
                    {
                        objRegAcc.setRegData(strKey, "BackupIPA", strBackupIPA);
                    }
                    else
                    {
                        objRegAcc.DeleteRegistry(strKey, "BackupIPA");
                    }
                }
                else
                {
                    //バックアップIPAが無いので削除
                    objRegAcc.DeleteRegistry(strKey, "BackupIPA");
                }
                objRegAcc = null;
            }
            else
            {
                //ServerのMainIPA取得に失敗したのでログアウト
                ShowDialogMSG(iconSelect.Message, string.Empty, ASM970.control.GUI.MainWindow.Properties.Resources.msg5129/*接続失敗*/, string.Empty, ASM970.control.GUI.MainWindow.Properties.Resources.msg5128/*メインIPAの検索に失敗しました*/);
                // With no main IPA, the registry is left untouched, and the user sees a message
                // before ForceLogout runs with the same text.
                ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5128/*メインIPAの検索に失敗しました*/);
            }
        }

        /// <summary>顔照合画面の設定と表示情報をレジストリに保存する</summary>
        private void opeSetDataFaceMatchingDisp()
        {
            OutputLog.OutputLog("[CALL]opeSetDataFaceMatchingDisp", ASM970.Lib.WriteLog.LogLevel.Information);
            ASM970.Lib.RegistryAccess.ClsRegAccess objRegAcc = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            string strKey;
            strKey = "SOFTWARE\\Lorvolin\\ASM970\\FaceMatching";
            string strWork = "ThumbSizePresentValue";
            // The thumbnail slider value is stored as is, and the two flags are stored as 1 or 0.
            objRegAcc.setRegData(strKey, strWork, m_frmFm.ThumbSlideValue);
            strWork = "ConfirmAlmDel";
            objRegAcc.setRegData(strKey, strWork, (m_frmFm.ConfirmAlmDel ? 1 : 0));
            strWork = "AlarmEliminatePerfectry";
            objRegAcc.setRegData(strKey, strWork, (m_frmFm.IsAlarmDeletePerfectry ? 1 : 0));
            int Top;
            int Left;
            int Width;
            int Height;
            int Maximize;

            // The window geometry is stored only when GetDispData returns true, using the same
            // off-screen clamps as opeSetDataControllerDisp, under the Disp subkey.
            if (m_frmFm.GetDispData(out Top, out Left, out Width, out Height, out Maximize) == true)
            {
                if (Top < -1024)
                {
                    Top = 0;
                }
                if (Left < -1280)
                {
                    Left = 0;
                }
                strKey = "SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp";
                objRegAcc.setRegData(strKey, "Top", Top);
                objRegAcc.setRegData(strKey, "Left", Left);
                objRegAcc.setRegData(strKey, "Width", Width);
                objRegAcc.setRegData(strKey, "Height", Height);
                objRegAcc.setRegData(strKey, "Maximize", Maximize);
            }
            objRegAcc = null;
        }
        #endregion // レジストリ系（登録処理:Setレジストリ）
    }
    #endregion  // メソッド定義
}
