/*
 * Handles each status notice that the control PC pushes through m_mpu, choosing a branch by the
 * RequestType code of a COSYS_STATUS3. Each branch updates the window's panels (Ipanel, Lpanel,
 * Rpanel, Ppanel, Cpanel), the per-home-window monitor/camera/recorder cache and shared fields
 * such as AlarmState, C_CameraID, nowSelectedMonitorID and m_DVRSelectFor. Several branches send
 * follow-up requests back through m_mpu, so the answers arrive as later notices; the 0x0000000C
 * branch uses this to run the start-up monitor selection one step per notice. Work queued in
 * m_DVRSelectFor is carried out when a 0x00000006 or 0x00000022 notice arrives. Codes in the no-op
 * list are ignored, and any other code is logged as an error.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Resources;

using ASM970.control.GUI.GroupSeqPanel;
using ASM970.control.GUI.IPanel;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.SPanel;
using ASM970.control.GUI.TourSeqPanel;
using ASM970.control.GUI.WriteLog;
//Log & ManualLog
using ASM970.Lib.Alarm;
using ASM970.Lib.Common;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
//Registry & Const
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.ResolveHost;
using ASM970.Lib.XML;
using ASM970.Lib.OpeLogSearch;

using ASM970.Lib.Cu950;
using ASM970.Lib.ipropsapi;

using SX850Lib;

//注意注意注意注意！！！！Lib_Common　は直接的に参照してはいけません！
//必ず、Lib_xxxxx(独自のクラスライブラリ)経由で使ってください




namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {

        #region m_mpu_SystemStatus
        /// <summary>
        /// (制御PC→GUI)ステータス通知
        /// </summary>
        private void m_mpu_SystemStatus(COSYS_STATUS3 SysStatus)
        {
            // Both indexes start at 0 on every call. When GetHomeMonitorPosition finds no home
            // window, IndexHome stays 0, and the 0x0000000C branch below still uses it.
            int IndexMonitorPos = 0;
            int IndexHome = 0;
            // The request type is logged in hexadecimal without padding, so a settings-change
            // notice with value 0x0000000C appears as "[C]".
            OutputLog.OutputLog("[CALL]m_mpu_SystemStatus e.sysStatus.RequestType [" + SysStatus.RequestType.ToString("X") + "]", LogLevel.LOG_LV3);

            //MPU->GUI統合デバックログ
            CU950ReceiveMpuStatus(SysStatus);

            // Every case ends with break, so one notice runs exactly one branch; the order of the
            // statements inside a branch matters because later assignments to ServerStatus
            // overwrite earlier ones.
            switch (SysStatus.RequestType)
            {
                #region 0x00000001　監視状態から各状態通知
                // Return to the monitoring state: any pending alarm state is settled here and then
                // AlarmState is reset, so the next alarm notice starts from 0.
                case 0x00000001:
                    // Only states 2 and 3 trigger opeAlarmCheck; states 1 and 4 to 7, and any
                    // value not listed, just fall through to the reset below.
                    switch (AlarmState)
                    {
                        case 2: opeAlarmCheck(); break;
                        case 3: opeAlarmCheck(); break;
                        case 1: break;
                        case 4: break;
                        case 5: break;
                        case 6: break;
                        case 7: break;//GroupSoloPanel実装に伴い特別に追加
                    }
                    // The reset happens for every AlarmState value, including ones the switch
                    // above does not list.
                    AlarmState = 0;
                    // The release runs only when the description text contains "Alarm Deselect"
                    // and Rpanel reports a selected alarm ID other than 0.
                    if (SysStatus.RequestDescr.Contains("Alarm Deselect") && Rpanel.selectedAlmID() != 0)
                        Rpanel.opeAlarmSelectRelease();
                    break;
                #endregion
                #region 0x00000002　(MPU)ALARM選択通知
                case 0x00000002:
                    // Only the last five decimal digits of AlarmID are passed on, e.g. an AlarmID
                    // of 1200345 selects alarm 345.
                    opeAlarmSelect(SysStatus.AlarmID % 100000);
                    break;
                #endregion
                #region 0x00000006　(MPU)カメラ選択通知
                case 0x00000006:
                    if (GetHomeMonitorPosition(SysStatus.MonitorID, ref IndexMonitorPos, ref IndexHome))
                    {
                        // The cache keeps the last monitor, camera and recorder per home window
                        // and monitor position. It is written only when the monitor resolves to a
                        // home position.
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_MonitorID] = SysStatus.MonitorID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID] = SysStatus.CameraUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID] = SysStatus.CameraID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID] = SysStatus.DVRUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID] = SysStatus.DVRID;
                    }

                    // A CamConnectState of 0 is shown as ServerStatus CAMERA_BUSY. Any other value
                    // resets the status to NORMAL.
                    if (SysStatus.CamConnectState == 0)
                        m_Ipanel.ServerStatus = (int)ServerStatusList.CAMERA_BUSY;
                    else m_Ipanel.ServerStatus = (int)ServerStatusList.NORMAL;

                    // C_CameraID keeps the last camera reported by the control PC; the 0x0000000C
                    // and 0x0000F000 branches overwrite it the same way.
                    C_CameraID = SysStatus.CameraID;
                    // The camera number shown in Ipanel, the step-speed window and the play state
                    // of the reported monitor all follow the newly selected camera.
                    m_Ipanel.setCameraNumber(SysStatus.CameraUnitID, SysStatus.CameraID);
                    setStepSpeedWindowVisible(SysStatus.CameraUnitID, SysStatus.CameraID); 
                    Ppanel.setPlayStatus(SysStatus.MonitorID, PlayStatus.PASUE);
                    // With global camera numbering set to "1", the camera item is hidden only when
                    // the camera's unit is the unit currently selected in Lpanel; otherwise -1
                    // values are passed for camera, recorder and unit.
                    if (m_XMLs.GlobalCamNumbering.Equals("1"))
                    {
                        if (SysStatus.CameraUnitID == Lpanel.getNowSelectUnitID)//L=DVR
                            Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.CameraUnitID, false);
                        else
                            Lpanel.setCamItemVisibility(-1, -1, -1, false);//L=DVR
                    }
                    else
                        Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.CameraUnitID, false);

                    // The preset combo box is rebuilt for the new camera and receives the current
                    // CameraBusy flag from Ipanel.
                    Lpanel.setCameraSelected();
                    Cpanel.SetPresetComboBox((int)(SysStatus.CameraUnitID), SysStatus.CameraID, m_Ipanel.CameraBusy);
                    //====================================
                    if (m_DVRSelectFor == (int)GetCamSendData.SEND_TIME_ST)
                    {
                        // A pending jump-to-time request is completed here only when no error
                        // state is set; with flgErrorState set, m_DVRSelectFor keeps SEND_TIME_ST
                        // and stays pending for a later notice.
                        if (!flgErrorState)
                        {
                            // Thread.Sleep blocks the thread running this handler for WAIT_TIME
                            // milliseconds before playGotoDate is called.
                            System.Threading.Thread.Sleep(WAIT_TIME);
                            playGotoDate();
                            // Clearing the pending request stops playGotoDate from running again
                            // on the next camera-select notice.
                            m_DVRSelectFor = -1;
                        }
                    }
                    break;
                #endregion

                #region 0x00000007（MPU)初期設定通知
                case 0x00000007:
                    // The initial-settings notice is answered with a status request using the same
                    // request string that ends the start-up monitor selection below.
                    m_mpu.MonCamDVRRequest("1111111111111111");
                    break;
                #endregion

                #region 0x0000000A　(MPU)接続状態通知
                case 0x0000000A:
                    // A connection notice first stores "0" as the force-login flag in the registry
                    // and clears both IP logon flags.
                    setForceLoginFlgToRegistry("0");

                    mainIPALogonFlg = false;//CC-FVT2で実施
                    backIPALogonFlg = false;//CC-FVT2で実施

                    // The server-switch handling and the log-search flags depend on both the XML
                    // settings and the MPU connection objects existing; _fConnectMPU below is set
                    // even when they do not.
                    if ((m_XMLs != null) && (m_mpu != null))
                    {
                        if (!string.IsNullOrEmpty(this.m_mpu.IPLocalAddress))
                        {
                            // A remote address that differs from the configured IpAddr means the
                            // connection went to another server, so the server settings are
                            // recovered and the new address is remembered.
                            if (m_XMLs.IpAddr != m_mpu.IPRemoteAddress)
                            {
                                XMLServerRecover();
                                RemoteIPAddress = m_mpu.IPRemoteAddress;

                                //ログインサーバ保存
                                int LoginServerSave = 0;
                                // The saved login server is 1 when the remote address equals the
                                // configured backup address and 0 otherwise; connecting to
                                // BackUpIPA therefore writes 1.
                                if (m_XMLs.BackUpIPA == m_mpu.IPRemoteAddress) LoginServerSave = 1;
                                ClsRegAccess ra = new ClsRegAccess();
                                // The choice is written under SERVER_KEY as the value "Login
                                // Server".
                                ra.setRegData(SERVER_KEY,
                                    "Login Server", LoginServerSave);
                                ra = null;

                                // The new server address is passed on to the monitor side after
                                // the registry is updated.
                                SendServerIPAtoMon(m_mpu.IPRemoteAddress);
                            }
                        }
                        
                        m_XMLs.DBChecker = true;//ログ検索用Flg
                        m_XMLs.DBCheckerLocal = true;
                    }
                    
                    _fConnectMPU = true;

                    // A non-zero nowSelectedMonitorID means a monitor was selected before the
                    // reconnect, so it is selected again in mode 0.
                    if (nowSelectedMonitorID != 0)//1以上だったらモニタID選択中という事to CC-FVT2で実施
                        if (m_mpu != null) m_mpu.MonitorSelect(0, nowSelectedMonitorID);

                    // While the window is hidden, only the start-up area number is recorded and
                    // messages are cleared, and only if the window is not minimized; a visible
                    // window re-selects the home monitor instead.
                    if (!this.IsVisible)
                    {
                        if (WindowState != WindowState.Minimized)//初回Login時かつAsocia起動時以外(最小化されている状態では走らせない)
                        {
                            StartupAreaNumber = SysStatus.AreaNumber;
                            MsgDispClear();
                        }
                    }
                    else
                    {
                        opeHomeMonitorSelect();
                        // The auto-logon message is built from msg4150, the user ID in invariant
                        // culture and msg4151, and is shown only after an auto logon that did not
                        // run in the background.
                        if (mExcutedAutoLogon && (fExecloginOnBackground == false))
                            MsgDisplay(Properties.Resources.msg4150 + " " + UserID.ToString(CultureInfo.InvariantCulture) + " " + Properties.Resources.msg4151);

                    }
                    // The background-login flag is cleared on every connection notice, whichever
                    // path above was taken.
                    fExecloginOnBackground = false;
                    break;
                #endregion
                #region 0x0000000C　(MPU)セッティング変更通知
                // Settings-change notice; besides showing the selected monitor, it drives the
                // start-up monitor selection held in lMon, SelectMonFirst and SelectMonSecond.
                case 0x0000000C:
                    //全てのLoginCountをクリアする為HomeMonitor選択及びMon情報を再読み込み

                    nowSelectedMonitorID = SysStatus.MonitorID;

                    // The notice is processed only when StartMonitorCount equals CCNumber;
                    // otherwise the logon check timer is started instead (see the else branch
                    // below).
                    if (StartMonitorCount == CCNumber)
                    {
                        if (GetHomeMonitorPosition(SysStatus.MonitorID, ref IndexMonitorPos, ref IndexHome))
                        {
                            MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_MonitorID] = SysStatus.MonitorID;
                            MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID] = SysStatus.CameraUnitID;
                            MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID] = SysStatus.CameraID;
                            MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID] = SysStatus.DVRUnitID;
                            MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID] = SysStatus.DVRID;
                        }

                        // Here camera state wins over monitor state. ServerStatus becomes
                        // MONITOR_BUSY for a monitor in state 0, but is then overwritten with
                        // CAMERA_BUSY when the camera is connected and valid.
                        if (SysStatus.MonitorState == 0)
                            m_Ipanel.ServerStatus = (int)ServerStatusList.MONITOR_BUSY;
                        else m_Ipanel.ServerStatus = (int)ServerStatusList.NORMAL;

                        if (SysStatus.CamConnectState == 0 && SysStatus.CameraID != -1)
                            m_Ipanel.ServerStatus = (int)ServerStatusList.CAMERA_BUSY;

                        //モニター選択確定モードならここでロックON/Freeを送信する
                        if ((IsDClicked) && (!flgErrorState))
                        {
                            // The lock or free request is sent once per double click: IsDClicked
                            // is cleared afterwards. With flgErrorState set, IsDClicked stays true
                            // and the request is sent on a later notice.
                            if (IsLockReq)
                            {
                                m_mpu.MonitorLock(true);
                                OutputLog.OutputLog("[MPU_CALL]MonitorLock [Pram:true]", LogLevel.LOG_LV3);
                            }
                            else
                            {
                                m_mpu.MonitorLock(false);
                                OutputLog.OutputLog("[MPU_CALL]MonitorLock [Pram:false]", LogLevel.LOG_LV3);
                            }
                            IsDClicked = false;
                        }
                        // C_CameraID is updated before the -1 test below, so a monitor without a
                        // camera leaves it at -1.
                        C_CameraID = SysStatus.CameraID;

                        // With no camera on the monitor, Ipanel shows the default camera number
                        // and either the reported recorder or the default recorder number, plus
                        // the recorder connect state.
                        if (SysStatus.CameraID == -1)
                        {
                            m_Ipanel.setDefaultCameraNumber();
                            if (SysStatus.DVRID != -1)
                            {
                                m_Ipanel.setRecNumber(SysStatus.DVRUnitID, SysStatus.DVRID);
                            }
                            else
                            {
                                m_Ipanel.setDefaultRecNumber();
                            }
                            m_Ipanel.DVRConnectState(SysStatus.DVRConnectState);

                        }
                        else
                        {
                            // Only a valid camera ID replaces the camera number; the recorder
                            // number is left as it is in this path.
                            m_Ipanel.setCameraNumber(SysStatus.CameraUnitID, SysStatus.CameraID);
                        }
                        setStepSpeedWindowVisible(SysStatus.CameraUnitID, SysStatus.CameraID);

                        //カメラ番号でもまた同じLPanelのカメラ項目を非表示に
                        if (m_XMLs.GlobalCamNumbering.Equals("1"))//こっちはLPanel自体のカメラ項目の非表示なので、CPanelでの処理とかぶる事は無い
                        {
                            // With global numbering, the camera unit is passed when it is the unit
                            // selected in Lpanel; otherwise the recorder unit is passed, as it
                            // also is when the camera unit is -1.
                            if (SysStatus.CameraUnitID != -1)
                            {
                                if (SysStatus.CameraUnitID == Lpanel.getNowSelectUnitID)
                                    Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.CameraUnitID, false);
                                else
                                    Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                            }
                            else
                            {
                                Lpanel.setCamItemVisibility( SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                            }
                        }
                        else
                        {
                            Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                        }
                        // The preset combo box uses the CameraBusy flag as it stands after the
                        // status updates above.
                        Cpanel.SetPresetComboBox((int)(SysStatus.CameraUnitID), SysStatus.CameraID, m_Ipanel.CameraBusy);
                        // Each settings-change notice moves the start-up monitor selection forward
                        // by one step; lMon supplies the split count and display pattern for this
                        // home window.
                        if (flgStartMonSelect)
                        {
                            if (lMon != null)
                            {
                                // ViewDiv picks the branch: 1 finishes in one notice, 4 has its
                                // own monitor numbering, and every other value uses the 16-screen
                                // branch.
                                switch (lMon.ViewDiv[IndexHome])
                                {
                                        //モニター確定のためのコマンド処理
                                    case 1://1画面
                                        // The single-screen case clears the flag at once, so the
                                        // display block further down runs on this same notice.
                                        flgStartMonSelect = false;
                                        // SendPlayTimeRequest reads lMon before lMon is cleared on
                                        // the next line; clearing it first would make these reads
                                        // fail with a null reference.
                                        if (Ppanel.Visibility == Visibility.Visible) SendPlayTimeRequest(lMon.DispPatern[IndexHome], 0, IndexHome);//再生表示
                                        lMon = null;//最後はNULLにクリアしておく
                                        // After the selection ends, the monitor, camera and
                                        // recorder status is requested again and the DVR menu
                                        // opens when Ipanel has a recorder ID other than -1.
                                        m_mpu.MonCamDVRRequest("1111111111111111");

                                        //1/4分割・1/16分割を設定した場合、xmlに保存してある状態で再度リクエストしているように見えるので
                                        if (m_Ipanel.RecID != -1)
                                        {
                                            Ppanel.DVRMenuOpen();
                                        }
                                        // A start-up group preset is applied only when one is
                                        // configured, that is, when startupGPresetID is not 0.
                                        if ((m_XMLs != null) && (m_XMLs.startupGPresetID != 0)) m_mpu.GroupPreset(m_XMLs.startupGPresetID);
                                        break;
                                    case 4://4画面
                                        // SelectMonFirst counts how many monitors of the current
                                        // page were selected; each notice selects the next one
                                        // until it reaches ViewDiv.
                                        if (SelectMonFirst < lMon.ViewDiv[IndexHome])
                                        {
                                            //モニターを設定する
                                            short tmpMonitorID = (short)(homeMonitorID[IndexHome] + (lMon.DispPatern[IndexHome] * lMon.ViewDiv[IndexHome]) + SelectMonFirst);
                                            m_mpu.MonitorSelect(0, tmpMonitorID);//モニター選択確定
                                            OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + tmpMonitorID.ToString() + "]", LogLevel.LOG_LV3);
                                            SelectMonFirst++;
                                        }
                                        else if (SelectMonFirst == lMon.ViewDiv[IndexHome])
                                        {
                                            // When all monitors of the page are selected, the next
                                            // notice selects the page's first monitor again (108
                                            // in the example) and applies the start-up group
                                            // preset; SelectMonSecond marks that this step is
                                            // done.
                                            if (SelectMonSecond == 0)
                                            {
                                                SelectMonSecond++;
                                                m_mpu.MonitorSelect(0, (short)(homeMonitorID[IndexHome] + (lMon.DispPatern[IndexHome] * lMon.ViewDiv[IndexHome])));//モニター選択確定
                                                if ((m_XMLs != null) && (m_XMLs.startupGPresetID != 0)) m_mpu.GroupPreset(m_XMLs.startupGPresetID);
                                                OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + (homeMonitorID[IndexHome] + (lMon.DispPatern[IndexHome] * lMon.ViewDiv[IndexHome])).ToString() + "]", LogLevel.LOG_LV3);
                                            }
                                            else
                                            {
                                                // The notice after that resets both counters and the
                                                // flag, which ends the sequence and lets the display
                                                // block below run.
                                                SelectMonFirst = 0;
                                                SelectMonSecond = 0;
                                                flgStartMonSelect = false;
                                                // The play-time request receives the page offset
                                                // DispPatern * ViewDiv, e.g. 2 * 4 = 8.
                                                if (Ppanel.Visibility == Visibility.Visible) SendPlayTimeRequest(lMon.DispPatern[IndexHome] * lMon.ViewDiv[IndexHome], 0, IndexHome);//再生表示
                                                lMon = null;//最後はNULLにクリアしておく
                                                m_mpu.MonCamDVRRequest("1111111111111111");

                                                //1/4分割・1/16分割を設定した場合、xmlに保存してある状態で再度リクエストしているように見えるので
                                                if (m_Ipanel.RecID != -1)
                                                {
                                                    Ppanel.DVRMenuOpen();
                                                }
                                            }
                                        }
                                        break;
                                    default://16画面
                                        // The 16-screen branch ignores DispPatern and selects
                                        // homeMonitorID + SelectMonFirst, e.g. 100 to 115 for
                                        // ViewDiv 16, one per notice.
                                        if (SelectMonFirst < lMon.ViewDiv[IndexHome])
                                        {
                                            //モニターを設定する
                                            short tmpMonitorID = (short)(homeMonitorID[IndexHome] + SelectMonFirst);
                                            m_mpu.MonitorSelect(0, tmpMonitorID);//モニター選択確定
                                            OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + tmpMonitorID.ToString() + "]", LogLevel.LOG_LV3);
                                            SelectMonFirst++;
                                        }
                                        else if (SelectMonFirst == lMon.ViewDiv[IndexHome])
                                        {
                                            if (SelectMonSecond == 0)
                                            {
                                                SelectMonSecond++;
                                                // After the last monitor, the base home monitor
                                                // itself is selected again and the start-up group
                                                // preset is applied.
                                                m_mpu.MonitorSelect(0, homeMonitorID[IndexHome]);//モニター選択確定
                                                if ((m_XMLs != null) && (m_XMLs.startupGPresetID != 0)) m_mpu.GroupPreset(m_XMLs.startupGPresetID);
                                                OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + homeMonitorID[IndexHome].ToString() + "]", LogLevel.LOG_LV3);
                                            }
                                            else
                                            {
                                                // The next notice ends the sequence in the same way
                                                // as the four-screen branch, but the play-time
                                                // request uses offset 0.
                                                SelectMonFirst = 0;
                                                SelectMonSecond = 0;
                                                flgStartMonSelect = false;
                                                if (Ppanel.Visibility == Visibility.Visible) SendPlayTimeRequest(0, 0, IndexHome);//再生表示
                                                lMon = null;//最後はNULLにクリアしておく
                                                m_mpu.MonCamDVRRequest("1111111111111111");

                                                //1/4分割・1/16分割を設定した場合、xmlに保存してある状態で再度リクエストしているように見えるので
                                                if (m_Ipanel.RecID != -1)
                                                {
                                                    Ppanel.DVRMenuOpen();
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        // The monitor display and home-window notices are skipped while a start-up
                        // selection is still in progress.
                        if (!flgStartMonSelect)
                        {
                            m_Ipanel.MonitorNumber = SysStatus.MonitorID.ToString();
                            Lpanel.setMonItemBorderVisibility(m_Ipanel.MonitorNumber, false, m_Ipanel.AreaNumber.ToString());
                            // HomeMonitorChannel returns -1 when the monitor is not on a home
                            // monitor channel, which selects the deselect path below.
                            int homeCh = Lpanel.HomeMonitorChannel(m_Ipanel.MonitorNumber);
                            if (homeCh != -1)
                            {
                                // The select notice goes to every cc entry from 0 to CCNumber - 1,
                                // although only cc[IndexHome] is checked for null;
                                // MonitorWindowNumber is 1-based, so IndexHome 0 is sent as 1.
                                if (cc[IndexHome] != null)
                                {
                                    EventObj evnobj = new EventObj();
                                    evnobj.FunctionNo = 7;
                                    evnobj.MonSelectNotice = new clsMonSelectNotification();
                                    evnobj.MonSelectNotice.MonitorCh = homeCh;
                                    evnobj.MonSelectNotice.MonitorSelectState = 1;//選択
                                    evnobj.MonitorWindowNumber = IndexHome + 1;
                                    for (int i = 0; i < CCNumber; i++)
                                    {
                                        cc[i].sendmessage(evnobj);
                                    }
                                    evnobj.MonSelectNotice = null;
                                    evnobj = null;
                                }
                            }
                            else
                            {
                                // For a monitor outside the home channels, a deselect with channel
                                // 17 and state 0 goes only to cc[IndexHome].
                                if (cc[IndexHome] != null)
                                {
                                    EventObj evnobj = new EventObj();
                                    evnobj.FunctionNo = 7;
                                    evnobj.MonSelectNotice = new clsMonSelectNotification();
                                    evnobj.MonSelectNotice.MonitorCh = 17;
                                    evnobj.MonSelectNotice.MonitorSelectState = 0;//非選択
                                    cc[IndexHome].sendmessage(evnobj);
                                    evnobj.MonSelectNotice = null;
                                    evnobj = null;
                                }
                            }
                        }
                    }//Monitor読み込み完了してない時はCameraID = -1が来てしまうのでスルー
                    else if (logOnChTm == null)
                    {
                        // The timer is started only when no logon check timer exists, so repeated
                        // early notices do not start a second one.
                        LogOnCheckTimerRun(SysStatus);
                    }
                    break;
                #endregion
                #region 0x00000011　(MPU)エリア変更通知
                // Area-change notice: the area number is stored in Ipanel, then the Lpanel
                // selection and focus are reset and the monitor tree for that area and the camera
                // tree are rebuilt.
                case 0x00000011:
                    m_Ipanel.AreaNumber = SysStatus.AreaNumber;
                    Lpanel.releaseNotSelectedItem((int)SysStatus.AreaNumber);
                    Lpanel.focusSet((int)SysStatus.AreaNumber, 0);
                    Lpanel.ScreenBuild_MonitorTreePanel((int)SysStatus.AreaNumber, m_ASM970SysData.MonitorTree);
                    Lpanel.ScreenBuild_CameraTreePanel(m_ASM970SysData.CameraTree);
                    // The tour sequence panel is rebuilt only with global camera numbering set to
                    // "1"; the group sequence and group preset panels are rebuilt in every case.
                    if (m_XMLs.GlobalCamNumbering.Equals("1"))
                    {
                        Rpanel.ScreenBuild_TourSeqPanel((int)SysStatus.AreaNumber);
                    }
                    Rpanel.ScreenBuild_GroupSeqPanel((int)SysStatus.AreaNumber);
                    Rpanel.ScreenBuild_GroupPrePanel((int)SysStatus.AreaNumber);
                    // The deselect notice is sent only when the monitor is found in a home
                    // monitor window.
                    if (GetHomeMonitorPosition(SysStatus.MonitorID, ref IndexMonitorPos, ref IndexHome) && cc[IndexHome] != null)
                    {
                        EventObj evnobj = new EventObj();
                        evnobj.FunctionNo = 7;
                        evnobj.MonSelectNotice = new clsMonSelectNotification();
                        evnobj.MonSelectNotice.MonitorCh = 17;
                        evnobj.MonSelectNotice.MonitorSelectState = 0;//非選択
                        cc[IndexHome].sendmessage(evnobj);
                        evnobj = null;
                    }
                    break;
                #endregion
                #region 0x00000022　(MPU)録画機選択通知
                case 0x00000022:
                    // Recorder-select notice: the cache is updated as in the camera-select notice,
                    // then any queued recorder action is sent.
                    if (GetHomeMonitorPosition(SysStatus.MonitorID, ref IndexMonitorPos, ref IndexHome))
                    {
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_MonitorID] = SysStatus.MonitorID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID] = SysStatus.CameraUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID] = SysStatus.CameraID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID] = SysStatus.DVRUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID] = SysStatus.DVRID;
                    }

                    if (m_DVRSelectFor != -1 )
                    {
                        // Each handled case clears m_DVRSelectFor to -1, except NOSEND, which
                        // leaves the value in place.
                        switch (m_DVRSelectFor)
                        {
                            case (int)GetCamSendData.NOSEND:
                                break;
                            case (int)GetCamSendData.PLAYCONTROL:
                                // The playback control code and data stored by the caller are sent
                                // now that the recorder is selected.
                                m_mpu.DVRPlayControl(m_PlayControlCode, m_PlayControlData);
                                OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + m_PlayControlCode.ToString() + "] ControlData [" + m_PlayControlData.ToString(), LogLevel.LOG_LV3);
                                m_DVRSelectFor = -1;
                                break;
                            case (int)GetCamSendData.SEND_TIME_ST:
                                // The time from Ppanel is turned into UTC and then into local time
                                // by the XML settings; when that conversion fails, an error dialog
                                // is shown and the user is logged out.
                                DateTime time1 = Ppanel.getDateTime().ToUniversalTime();
                                DateTime time2;
                                if (m_XMLs.getLocalTimeFromXMLs(time1, out time2))
                                {
                                    // Each time component is passed as a short parsed from its
                                    // decimal text, so a Month of 7 is sent as 7.
                                    this.m_mpu.DVRPlayTime(short.Parse(time2.Year.ToString()), short.Parse(time2.Month.ToString()),
                                        short.Parse(time2.Day.ToString()), short.Parse(time2.Hour.ToString()),
                                        short.Parse(time2.Minute.ToString()), short.Parse(time2.Second.ToString()));
                                    OutputLog.OutputLog("[MPU_CALL]m_mpu.DVRPlayTime[" + time2.ToString() + "]", LogLevel.LOG_LV3);
                                }
                                else
                                {
                                    //エラー表示
                                    ShowDialogMSG(
                                        iconSelect.Error,
                                        null,
                                        Properties.Resources.msg5129 ,
                                        null,
                                        Properties.Resources.msg5128);

                                    ForceLogout(Properties.Resources.msg5128);
                                }
                                m_DVRSelectFor = -1;
                                break;
                            // Here the stored control code and data go to DVRControl instead of
                            // DVRPlayControl.
                            case (int)GetCamSendData.SEND_TIME_DT:
                                this.m_mpu.DVRControl(m_PlayControlCode, m_PlayControlData);
                                //ログ追加
                                OutputLog.OutputLog("[MPU-CALL]DVRControl ControlCode[" + m_PlayControlCode.ToString() + "] ControlData [" + m_PlayControlData.ToString(), LogLevel.LOG_LV3);
                                m_DVRSelectFor = -1;
                                break;
                            case (int)GetCamSendData.SEND_MULTY:
                                // A multiscreen select is sent in mode 1 with layout 0; if the
                                // camera shown in Ipanel differs from the notice's camera, Ipanel
                                // falls back to the default camera number.
                                m_mpu.DVRMultiscreenSelect(1, 0);
                                OutputLog.OutputLog("[MPU_CALL]DVRMultiscreenSelect [SelectMode:1] [Layout:0]", LogLevel.LOG_LV3);
                                m_DVRSelectFor = -1;
                                short tmpCameraUnitID;
                                int tmpCameraID;
                                m_Ipanel.getCameraNumber(out tmpCameraUnitID, out tmpCameraID);
                                if (tmpCameraID != SysStatus.CameraID)
                                {
                                    m_Ipanel.setDefaultCameraNumber();
                                }
                                break;
                            default:
                                m_DVRSelectFor = -1;
                                break;
                        }
                    }

                    // A recorder ID other than -1 is shown in Ipanel and its camera item is hidden
                    // in Lpanel; with -1 only the connect state below is updated.
                    if (SysStatus.DVRID != -1)
                    {
                        m_Ipanel.setRecNumber(SysStatus.DVRUnitID, SysStatus.DVRID);
                        Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                    }
                    m_Ipanel.DVRConnectState(SysStatus.DVRConnectState);
                    break;
                #endregion
                #region 0x00000023　(MPU)再生状態通知
                case 0x00000023:
                    // Playback-state notice: the monitors selected on the SYNC tab are read, and
                    // the first one's status decides for all of them.
                    int[] playMonitorID = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                    if (playMonitorID.Length > 0)
                    {
                        PlayStatus state = Ppanel.getPlayStatus(playMonitorID[0]);
                        // Only a WAITING status switches every selected monitor to PASUE and sends
                        // a sync-control request; an empty selection does nothing.
                        if (state == PlayStatus.WAITING)
                        {
                            foreach (int playMonitorID2 in playMonitorID)
                            {
                                Ppanel.setPlayStatus(playMonitorID2, PlayStatus.PASUE);
                            }
                            m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                            OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.LOG_LV3);
                        }
                    }
                    playMonitorID = null;
                    break;
                #endregion
                #region 0x0000F000　(MPU)モニター・カメラ・録画機状態通知
                case 0x0000F000:
                    // Without the global setting, the camera item is hidden using the camera unit
                    // when it is selected in Lpanel, otherwise the recorder unit when valid and
                    // selected, otherwise -1 values.
                    if (!m_XMLs.isGlobal)
                    {
                        if (SysStatus.CameraUnitID != -1)
                        {
                            if (SysStatus.CameraUnitID == Lpanel.getNowSelectUnitID)
                                Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.CameraUnitID, false);
                            else if (SysStatus.DVRUnitID != -1 && SysStatus.DVRUnitID == Lpanel.getNowSelectUnitID)
                                Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                            else
                                Lpanel.setCamItemVisibility(-1, -1, -1, false);
                        }
                        else
                        {
                            Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                        }
                    }
                    else
                    {
                        // With the global setting, the recorder unit is always passed, as in the
                        // no-camera case above.
                        Lpanel.setCamItemVisibility(SysStatus.CameraID, SysStatus.DVRID, SysStatus.DVRUnitID, false);
                    }

                    if (GetHomeMonitorPosition(SysStatus.MonitorID, ref IndexMonitorPos, ref IndexHome))
                    {
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_MonitorID] = SysStatus.MonitorID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID] = SysStatus.CameraUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID] = SysStatus.CameraID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID] = SysStatus.DVRUnitID;
                        MonCamDvrStatusCache[IndexHome, IndexMonitorPos, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID] = SysStatus.DVRID;
                    }

                    short curCameraUnitID;
                    int curCameraID;
                    // The camera shown in Ipanel is read before C_CameraID changes so that
                    // setCameraNumber runs only when the camera really changed.
                    m_Ipanel.getCameraNumber(out curCameraUnitID, out curCameraID);
                    C_CameraID = SysStatus.CameraID;
                    if (C_CameraID != -1)
                    {
                        if (curCameraID != SysStatus.CameraID)
                            m_Ipanel.setCameraNumber(SysStatus.CameraUnitID, SysStatus.CameraID);
                    }
                    else
                    {
                        // Without a camera, Ipanel shows the reported recorder or the default
                        // recorder number.
                        if (SysStatus.DVRID != -1)
                            m_Ipanel.setRecNumber(SysStatus.DVRUnitID, SysStatus.DVRID);
                        else
                            m_Ipanel.setDefaultRecNumber();
                        // The default camera number is set only when Ipanel does not already show
                        // camera ID 0.
                        if (curCameraID != 0)
                            m_Ipanel.setDefaultCameraNumber();
                    }
                    setStepSpeedWindowVisible(SysStatus.CameraUnitID, SysStatus.CameraID);

                    // Later assignments win. When both states are 0 and both IDs are valid, the
                    // final value is MONITOR_BUSY, so monitor state takes precedence over camera
                    // state in this notification, unlike in 0x0000000C.
                    if (SysStatus.CamConnectState != 0 && SysStatus.MonitorState != 0)
                    {
                        // Both the camera and the monitor report a non-zero state, so the server
                        // status returns to NORMAL.
                        m_Ipanel.ServerStatus = (int)ServerStatusList.NORMAL;
                    }
                    else
                    {
                        if (SysStatus.CamConnectState == 0 && C_CameraID != -1)
                        {
                            // This assignment of NORMAL is always overwritten by the CAMERA_BUSY on
                            // the following line.
                            if (SysStatus.MonitorState != 0 && m_Ipanel.ServerStatus == (int)ServerStatusList.MONITOR_BUSY)
                                m_Ipanel.ServerStatus = (int)ServerStatusList.NORMAL;
                            m_Ipanel.ServerStatus = (int)ServerStatusList.CAMERA_BUSY;
                        }
                        // Monitor state 0 counts as busy only for a real monitor ID; MonitorID -1
                        // leaves the status set by the camera check.
                        if (SysStatus.MonitorState == 0 && SysStatus.MonitorID != -1)
                        {
                            // Going from status CAMERA_BUSY to MONITOR_BUSY while the camera is
                            // disconnected also marks the camera busy. The preset combo box then
                            // receives that busy flag.
                            if (SysStatus.CamConnectState != 0 && m_Ipanel.ServerStatus == (int)ServerStatusList.CAMERA_BUSY)
                            {
                                m_Ipanel.ServerStatus = (int)ServerStatusList.NORMAL;
                                m_Ipanel.CameraBusy = true;
                            }
                            m_Ipanel.ServerStatus = (int)ServerStatusList.MONITOR_BUSY;
                        }
                    }
                    // The recorder connect state and the preset combo box are updated after the
                    // busy flags are settled, so the combo box sees the final CameraBusy value.
                    m_Ipanel.DVRConnectState(SysStatus.DVRConnectState);
                    Cpanel.SetPresetComboBox((int)(SysStatus.CameraUnitID), SysStatus.CameraID, m_Ipanel.CameraBusy);
                    break;
                #endregion
                #region 0x0000F002　終了通知
                case 0x0000F002:
                    // The termination notice is only logged; no state in the window changes.
                    OutputLog.OutputLog("Termination", LogLevel.LOG_LV3);
                    break;
                #endregion
                #region 処理なし
                // These request types are known but need no handling here.
                case 0x00000003:
                case 0x00000004:
                case 0x00000005:
                case 0x00000008:
                case 0x00000009:
                case 0x0000000B:
                case 0x0000000E:
                case 0x0000000F:
                case 0x00000014:
                case 0x00000015:
                case 0x00000016:
                case 0x00000017:
                case 0x00000018:
                case 0x00000019:
                case 0x0000001A:
                case 0x0000001B:
                case 0x0000001C:
                case 0x00000020:
                case 0x00000021:
                case 0x00000024:
                case 0x00000025:
                case 0x00000026:
                case 0x00000027:
                case 0x00000028:
                case 0x00000029:
                case 0x0000002A:
                case 0x00001000:
                case 0x00001002:
                case 0x00002000:
                case 0x00002001:
                case 0x00002002:
                case 0x00002003:
                case 0x00002004:
                case 0x00002005:
                case 0x00002006:
                case 0x00002007:
                case 0x00002008:
                case 0x0000F001:
                case 0x0000F004:
                    break;
                #endregion

                default:
                    // Unknown request types are logged at LOG_LV1 and otherwise ignored.
                    OutputLog.OutputLog("[ERROR]Request type Unknown...", LogLevel.LOG_LV1);
                    break;
            }
            // This only clears the parameter inside this method; the caller's reference to the
            // status object is not changed.
            SysStatus = null;
        }

        


        #endregion
    }
}
