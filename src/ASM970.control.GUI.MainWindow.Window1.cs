/*
 * Reacts to the MPU link and the CU950 device for the main window. It selects home monitors in a
 * chain, turns MPU error reports into a server status, login recovery and user messages, feeds
 * alarm status into the panels, and works through a queue of pending alarms. opeHomeMonitorSelect
 * sends the first MonitorSelect. Each later one is sent from m_mpu_ErrorState when a report with
 * request type 12 arrives, driven by the shared fields SelectMonFirst, SelectMonSecond,
 * flgStartMonSelect and lMon. m_AlmList is shared by opeAlarmSelect, opeAlarmCheck and the error
 * handler, and stWindow is re-enabled when that queue empties or an error clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Animation;
using ASM970.Lib.Cu950;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.XML;
using ASM970.control.GUI.WriteLog;
using ASM970.control.GUI.IPanel;
using ASM970.Lib.WriteLog;
using ASM970.Lib.Alarm;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.MapCtrl;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.Lib.Common;
using ASM970.control.GUI.MainWindow.Properties;
using ASM970.Lib.RemoteTransObject;
using System.Windows.Threading;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// Starts the home monitor selection chain; it does nothing while lMon is null.
        /// </summary>
        private void opeHomeMonitorSelect()
        {
            if (lMon != null)
            {
                // Refreshes the home monitor ID of every CC window from Lpanel (window numbers
                // start at 1) and mirrors each value into Ppanel, so both panels agree before any
                // ID is derived from them.
                for (int i = 0; i < CCNumber; i++)
                {
                    homeMonitorID[i] = Lpanel.HomeMonitorId(0, i + 1);
                    Ppanel.homeMonitorID[i] = homeMonitorID[i];
                }

                // The first select targets window 0's home monitor, shifted by the display
                // pattern. With home 100 and DispPatern 2, ViewDiv 1 gives 101 and ViewDiv 4 gives
                // 108; any other split keeps 100.
                short monitorID = homeMonitorID[0];
                switch (lMon.ViewDiv[0])
                {
                    case 1:
                        monitorID = (short)(monitorID + lMon.DispPatern[0]);
                        break;
                    case 4:
                        monitorID = (short)(monitorID + (short)(lMon.DispPatern[0] * 4));
                        // Counting this first select lets the error handler continue with the next
                        // monitor of the group. ViewDiv 1 does not count, because its chain ends
                        // on the first report.
                        SelectMonFirst++;
                        break;
                    default:
                        SelectMonFirst++;
                        break;
                }

                // The select is sent only when no monitor is selected yet and window 0 has a home
                // monitor; -1 marks a missing one.
                if (nowSelectedMonitorID == 0 && homeMonitorID[0] != -1)
                {
                    m_mpu.MonitorSelect(0, monitorID);
                    OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + monitorID.ToString() + "]", LogLevel.Debug);
                }
            }
        }

        /// <summary>
        /// Finds the CC window whose home monitor range holds monitorID, taking the first window in
        /// index order where the offset lies between 0 and 15. With homes 100 and 200 and monitorID
        /// 203, window 0 gives 103 (out of range) and window 1 gives 3, so it returns true with
        /// monitorPos 3 and monitorWindowNumber 1.
        /// </summary>
        private bool GetHomeMonitorPosition(short monitorID, ref int monitorPos, ref int monitorWindowNumber)
        {
            bool found = false;
            for (int i = 0; i < CCNumber; i++)
            {
                // On a miss, monitorPos is left holding the offset from the last window checked
                // and monitorWindowNumber is untouched. With CCNumber 0 neither ref is written.
                monitorPos = monitorID - homeMonitorID[i];
                if (monitorPos <= 15 && monitorPos >= 0)
                {
                    found = true;
                    monitorWindowNumber = i;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Handles an MPU error report in two stages: first by the type of request that failed,
        /// then by error code, which sets the server status, a message and login recovery. The
        /// message display and stWindow recovery run last.
        /// </summary>
        private void m_mpu_ErrorState(int ErrorCode, string ErrorDescription, int RequestID, int RequestType, string RequestDescr)
        {
            OutputLog.OutputLog("[CALL]m_mpu_ErrorState ErrorCode [" + ErrorCode.ToString("X") + "] Error Description [ " + ErrorDescription + "]", LogLevel.Debug);

            // The codes 256, 29 and 277 skip the request-type stage entirely and go straight to
            // the error-code stage.
            if (ErrorCode != 256 && ErrorCode != 29 && ErrorCode != 277)
            {
                switch (RequestType)
                {
                    case 12:
                        // A type 12 report advances the home monitor chain that
                        // opeHomeMonitorSelect started, but only while flgStartMonSelect is set
                        // and lMon is present.
                        if (flgStartMonSelect && lMon != null)
                        {
                            switch (lMon.ViewDiv[0])
                            {
                                case 1:
                                    // A single-view layout finishes at once. The flag and lMon are
                                    // cleared so that later reports of this type are ignored, and
                                    // the fixed request string is sent to MonCamDVRRequest.
                                    flgStartMonSelect = false;
                                    lMon = null;
                                    m_mpu.MonCamDVRRequest("1111111111111111");
                                    OutputLog.OutputLog("[MPU_CALL]MonCamDVRRequest(1111111111111111)", LogLevel.Debug);
                                    // The DVR menu is opened only when the information panel has a
                                    // recorder ID, with -1 meaning none.
                                    if (m_Ipanel.RecID != -1)
                                    {
                                        Ppanel.DVRMenuOpen();
                                    }
                                    break;
                                case 4:
                                    // A four-way view selects every monitor of the pattern group
                                    // twice. With home 100, DispPatern 2 and ViewDiv 4, the first
                                    // pass sends 109, 110 and 111 (108 was sent already), and the
                                    // second pass sends 108 to 111.
                                    if (SelectMonFirst < lMon.ViewDiv[0])
                                    {
                                        short firstMonitorID = (short)(homeMonitorID[0] + (short)(lMon.DispPatern[0] * 4) + SelectMonFirst);
                                        m_mpu.MonitorSelect(0, firstMonitorID);
                                        OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + firstMonitorID.ToString() + "]", LogLevel.Debug);
                                        SelectMonFirst++;
                                    }
                                    else if (SelectMonFirst == lMon.ViewDiv[0])
                                    {
                                        if (SelectMonSecond < lMon.ViewDiv[0])
                                        {
                                            short secondMonitorID = (short)(homeMonitorID[0] + (short)(lMon.DispPatern[0] * 4) + SelectMonSecond);
                                            m_mpu.MonitorSelect(0, secondMonitorID);
                                            OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + secondMonitorID.ToString() + "]", LogLevel.Debug);
                                            SelectMonSecond++;
                                        }
                                        else
                                        {
                                            // Both passes are done, so the counters are reset for
                                            // the next chain before the flag and lMon are cleared
                                            // and the DVR request is sent.
                                            SelectMonFirst = 0;
                                            SelectMonSecond = 0;
                                            flgStartMonSelect = false;
                                            lMon = null;
                                            m_mpu.MonCamDVRRequest("1111111111111111");
                                            OutputLog.OutputLog("[MPU_CALL]MonCamDVRRequest(1111111111111111)", LogLevel.Debug);
                                            if (m_Ipanel.RecID != -1)
                                            {
                                                Ppanel.DVRMenuOpen();
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    // For other view splits, the first pass uses the pattern
                                    // offset like the four-way case, but the second pass counts up
                                    // from the bare home monitor ID.
                                    if (SelectMonFirst < lMon.ViewDiv[0])
                                    {
                                        short firstMonitorID = (short)(homeMonitorID[0] + (short)(lMon.DispPatern[0] * 4) + SelectMonFirst);
                                        m_mpu.MonitorSelect(0, firstMonitorID);
                                        OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + firstMonitorID.ToString() + "]", LogLevel.Debug);
                                        SelectMonFirst++;
                                    }
                                    else if (SelectMonFirst == lMon.ViewDiv[0])
                                    {
                                        if (SelectMonSecond < lMon.ViewDiv[0])
                                        {
                                            // With home 100 and ViewDiv 9, the second pass sends
                                            // 100 to 108.
                                            short secondMonitorID = (short)(homeMonitorID[0] + SelectMonSecond);
                                            m_mpu.MonitorSelect(0, secondMonitorID);
                                            OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + secondMonitorID.ToString() + "]", LogLevel.Debug);
                                            SelectMonSecond++;
                                        }
                                        else
                                        {
                                            SelectMonFirst = 0;
                                            SelectMonSecond = 0;
                                            flgStartMonSelect = false;
                                            lMon = null;
                                            m_mpu.MonCamDVRRequest("1111111111111111");
                                            OutputLog.OutputLog("[MPU_CALL]MonCamDVRRequest(1111111111111111)", LogLevel.Debug);
                                            if (m_Ipanel.RecID != -1)
                                            {
                                                Ppanel.DVRMenuOpen();
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case 37:
                        // A type 37 report marks every monitor selected on the SYNC tab as being
                        // in error.
                        int[] selectedMonitorIDs = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                        if (selectedMonitorIDs.Length == 0)
                        {
                            // When nothing is selected, the whole handler returns here. The
                            // error-code switch, the message display and the stWindow recovery are
                            // all skipped.
                            return;
                        }
                        foreach (int monitorNo in selectedMonitorIDs)
                        {
                            Ppanel.setPlayStatus(monitorNo, PlayStatus.Error);
                        }
                        break;
                }
            }

            // An empty message means nothing is shown; each case may set one from the resources.
            string message = "";
            switch (ErrorCode)
            {
                // These codes change neither the server status nor the message, though the steps
                // after the switch still run for them.
                case 0:
                case 34:
                case 36:
                case 37:
                case 38:
                case 48:
                case 49:
                case 50:
                case 51:
                case 57:
                case 58:
                case 257:
                case 258:
                case 259:
                case 260:
                case 261:
                case 512:
                case 513:
                case 515:
                case 516:
                case 517:
                case 769:
                case 770:
                case 771:
                case 772:
                case 773:
                case 774:
                case 1025:
                case 1026:
                case 1048:
                case 1049:
                case 1052:
                case 1053:
                case 1055:
                case 1056:
                case 1057:
                case 1058:
                case 1062:
                case 1063:
                case 1064:
                case 1065:
                case 1066:
                case 1070:
                case 1071:
                case 1072:
                case 1073:
                case 1075:
                case 1077:
                case 1078:
                case 1083:
                case 1084:
                    break;

                case 24:
                case 25:
                case 30:
                case 31:
                case 40:
                case 53:
                case 262:
                case 263:
                case 269:
                case 1040:
                case 1041:
                case 1042:
                case 1044:
                case 1046:
                case 1068:
                case 1086:
                    // These codes only mark the server as PROHIBIT and show no message.
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    break;
                case 27:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4524;
                    break;
                case 32:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4527;
                    break;
                case 33:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4528;
                    break;
                case 55:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4530;
                    break;
                case 59:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4531;
                    break;
                case 265:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4534;
                    break;
                case 266:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4535;
                    break;
                case 270:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    message = Properties.Resources.msg4537;
                    break;
                case 26:
                    {
                        m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                        message = Properties.Resources.msg4539;
                        // The CC window comes from GetHomeMonitorPosition and the channel from
                        // Lpanel.HomeMonitorChannel, which overwrites the offset that the lookup
                        // stored. short.Parse throws if MonitorNumber is not a number.
                        int monitorPos = -1;
                        int monitorWindowNumber = 0;
                        GetHomeMonitorPosition(short.Parse(m_Ipanel.MonitorNumber), ref monitorPos, ref monitorWindowNumber);
                        monitorPos = Lpanel.HomeMonitorChannel(m_Ipanel.MonitorNumber);
                        // When a channel is found, the owning CC window gets an event object with
                        // function number 7, carrying the channel and select state 0.
                        if (monitorPos != -1)
                        {
                            EventObj eventObj = new EventObj();
                            eventObj.FunctionNo = 7;
                            eventObj.MonSelectNotice = new clsMonSelectNotification();
                            eventObj.MonSelectNotice.MonitorCh = monitorPos;
                            eventObj.MonSelectNotice.MonitorSelectState = 0;
                            cc[monitorWindowNumber].sendmessage(eventObj);
                        }
                        break;
                    }
                case 268:
                    message = Properties.Resources.msg4540;
                    break;
                case 29:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
                    // Clears the connection flag and retries login only when ls has no event type.
                    // The early return skips the message display, the clearing of
                    // fExecloginOnBackground and the stWindow recovery.
                    _fConnectMPU = false;
                    if (string.IsNullOrEmpty(ls.eventType))
                    {
                        loginRetry();
                    }
                    return;
                case 256:
                    // Takes the connection fully down: the background-login flag and both XML DB
                    // checker flags are cleared, then the MPU is logged off with NotifyAlmChange
                    // set. It returns early like code 29.
                    _fConnectMPU = false;
                    fExecloginOnBackground = false;
                    if (m_XMLs != null)
                    {
                        m_XMLs.DBChecker = false;
                        m_XMLs.DBCheckerLocal = false;
                    }
                    if (m_mpu != null)
                    {
                        m_mpu.LogOff();
                        m_mpu.NotifyAlmChange = true;
                    }
                    return;
                case 277:
                    _fConnectMPU = false;
                    // Both IPA logon flags are reset only when both are set, and then a background
                    // login is started. Because this case breaks rather than returns, the later
                    // steps still run, but fExecloginOnBackground is left as is.
                    if (mainIPALogonFlg && backIPALogonFlg)
                    {
                        mainIPALogonFlg = false;
                        backIPALogonFlg = false;
                    }
                    loginOnBackground();
                    break;
                case 768:
                    // Same teardown as 256, but it falls through to the message and stWindow steps
                    // and leaves the server status unchanged.
                    _fConnectMPU = false;
                    if (m_XMLs != null)
                    {
                        m_XMLs.DBChecker = false;
                        m_XMLs.DBCheckerLocal = false;
                    }
                    if (m_mpu != null)
                    {
                        m_mpu.LogOff();
                        m_mpu.NotifyAlmChange = true;
                    }
                    fExecloginOnBackground = false;
                    break;
                case 1061:
                    message = Properties.Resources.msg4541;
                    break;
                case 1074:
                    message = Properties.Resources.msg4543;
                    break;

                case 5:
                    // These codes mark the server INVALID; 5 and 1028 share the same message.
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4552;
                    break;
                case 9:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4544;
                    break;
                case 60:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4545;
                    break;
                case 63:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4548;
                    break;
                case 271:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4549;
                    break;
                case 272:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4550;
                    break;
                case 1028:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4552;
                    break;
                case 1060:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4555;
                    break;
                case 1089:
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    message = Properties.Resources.msg4556;
                    break;
                default:
                    // Any code not listed also marks the server INVALID, with no message.
                    m_Ipanel.ServerStatus = (int)ServerStatusList.INVALID;
                    break;
            }

            // Codes 277 and 29 keep a background login that is running; every other code that
            // reaches here ends it.
            if (ErrorCode != 277 && ErrorCode != 29)
            {
                fExecloginOnBackground = false;
            }

            // The message is extended with the parameters from ErrorDescription. It goes to the
            // login window when linw exists, and otherwise to the main message display.
            if (message != null && message.Length >= 1)
            {
                message += replaceParameter(ErrorDescription);
                if (linw == null)
                {
                    MsgDisplay(message);
                }
                else
                {
                    linw.MSGOut(message);
                }
            }

            // A nonzero error while stWindow is disabled drops every queued alarm and re-enables
            // the window. Without this the window could stay locked, because opeAlarmCheck is then
            // left with no queued alarm to finish.
            if (ErrorCode != 0 && stWindow != null && !stWindow.IsEnabled)
            {
                m_AlmList.RemoveRange(0, m_AlmList.Count);
                stWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// Makes the readable parameter part of an MPU error description by keeping the text after
        /// the first colon and spelling out one-letter keys. For example "E:C=3 M=5" becomes
        /// "Camera=3 Monitor=5".
        /// </summary>
        private string replaceParameter(string orgMessage)
        {
            try
            {
                // A null description is returned as null, so the caller appends nothing.
                if (orgMessage != null)
                {
                    int pos = orgMessage.IndexOf(':');
                    if (pos < 0)
                    {
                        // A description without a colon has no parameter part and gives an empty
                        // string.
                        return "";
                    }
                    orgMessage = orgMessage.Substring(pos + 1, orgMessage.Length - pos - 1);
                    orgMessage = orgMessage.Replace("C=", "Camera=");
                    orgMessage = orgMessage.Replace("K=", "Controller=");
                    orgMessage = orgMessage.Replace("M=", "Monitor=");
                    orgMessage = orgMessage.Replace("A=", "Area=");
                    orgMessage = orgMessage.Replace("O=", "Operator=");
                    orgMessage = orgMessage.Replace("R=", "Recorder=");
                }
            }
            catch (Exception)
            {
                // Any exception during the rewrite gives an empty string instead of stopping the
                // error handler.
                return "";
            }
            return orgMessage;
        }

        /// <summary>
        /// A database change on the MPU side stores the force-login flag in the registry before the
        /// forced logout, so the flag is set even if logging out ends the session.
        /// </summary>
        private void m_mpu_DBChanged(ref Array DBCode, ref Array DBName)
        {
            OutputLog.OutputLog("[CALL]m_mpu_DBChanged", LogLevel.Debug);
            setForceLoginFlgToRegistry("1");
            ForceLogout(Properties.Resources.msg5064);
        }

        /// <summary>
        /// Applies an MPU alarm status report. The reply arrays are copied into typed arrays before
        /// they reach the CU950 code and the alarm model Alm.
        /// </summary>
        private void m_mpu_AlarmStatus(int RequestID, ref Array AlarmID, ref Array AlarmState, ref Array SourceType)
        {
            // Reports that arrive while the window is hidden are dropped, though the ref arrays
            // are still cleared below.
            if (this.IsVisible)
            {
                OutputLog.OutputLog("[CALL]m_mpu_AlarmStatus", LogLevel.Debug);
                int[] alarmIDs = new int[AlarmID.Length];
                AlarmID.CopyTo(alarmIDs, 0);
                short[] alarmStates = new short[AlarmState.Length];
                AlarmState.CopyTo(alarmStates, 0);
                short[] sourceTypes = new short[SourceType.Length];
                SourceType.CopyTo(sourceTypes, 0);

                CU950ReceiveAlarm(RequestID, alarmIDs, alarmStates);
                Alm.setAlarmState(alarmIDs, alarmStates, sourceTypes);

                // The panels are refreshed directly when the setup window is hidden or RequestID
                // is 0. Otherwise Alm is handed to the setup window, which suspends it into its
                // list. The alarm selected in Rpanel is read first so that Mpanel and
                // m_selectAlarmID keep that selection.
                if (!stWindow.IsVisible || RequestID == 0)
                {
                    int selectedAlarmID = Rpanel.selectedAlmID();
                    m_selectAlarmID = selectedAlarmID;
                    Mpanel.setReceivedAlarm(ref Alm, m_AlmSetData, selectedAlarmID);
                    Rpanel.setReceivedAlarm((long)RequestID, Alm, m_AlmSetData);
                }
                else
                {
                    stWindow.SetupWindow_SuspendAddList(Alm);
                }
            }
            // Setting the ref parameters to null releases the caller's array references once they
            // have been copied.
            AlarmID = null;
            AlarmState = null;
            SourceType = null;
        }

        /// <summary>
        /// Acts on a selected alarm. While alarms are queued in m_AlmList it only sends the head
        /// entry's control code. With no queue it applies the current AlarmState, selects the alarm
        /// in Rpanel and prepares or starts playback of that alarm's camera through lSelPly.
        /// </summary>
        private void opeAlarmSelect(int AlarmID)
        {
            OutputLog.OutputLog("[CALL]opeAlarmSelect", LogLevel.Debug);
            if (m_AlmList.Count > 0)
            {
                OutputLog.OutputLog("AlarmListCount != 0", LogLevel.Debug);
                // The head entry's state becomes the shared AlarmState. A state of 0 sends no
                // control and leaves the method with nothing else done.
                AlarmState = m_AlmList[0].nAlarmState;
                OutputLog.OutputLog("AlarmState[" + AlarmState.ToString() + "] BeforeAlarmCotrol", LogLevel.Debug);
                if (AlarmState != 0)
                {
                    m_mpu.AlarmControl(AlarmState);
                    OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", LogLevel.Debug);
                    return;
                }
            }
            else
            {
                OutputLog.OutputLog("AlarmState[" + AlarmState.ToString() + "]", LogLevel.Debug);
                // The alarm ID from the caller becomes the selected alarm before Rpanel is asked
                // to select it.
                m_selectAlarmID = AlarmID;
                OutputLog.OutputLog("AlarmState[" + AlarmState.ToString() + "] BeforeAlarmCotrol", LogLevel.Debug);
                if (AlarmState != 0)
                {
                    m_mpu.AlarmControl(AlarmState);
                    OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", LogLevel.Debug);
                }

                AlarmListPanelItem item;
                Rpanel.selectAlarm(m_selectAlarmID, out item);
                // If Rpanel has no list item for that ID, selection stops here and the playback
                // state is left unchanged.
                if (item == null)
                {
                    return;
                }

                // Mode 1 means the SR panel's list selection is active, so it is cleared before
                // the alarm selection takes over.
                if (lSelPly.SelectMode == 1)
                {
                    SRpanel.UnselectList();
                }

                // Selecting the same camera again while in mode 2 either switches the live camera
                // to it first or jumps straight to the stored playback time.
                if (lSelPly.SelectMode == 2 && lSelPly.camID == item.SrcLID)
                {
                    short unitID;
                    int cameraID;
                    m_Ipanel.getCameraNumber(out unitID, out cameraID);
                    // If the current camera differs, a camera select is sent and playback waits
                    // for its notice. Global systems use unit 0, and other systems use the
                    // information panel's current unit.
                    if (cameraID != lSelPly.camID)
                    {
                        // SEND_TIME_ST makes the camera-select notice jump to the stored alarm time.
                        m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;
                        if (m_XMLs.isGlobal)
                        {
                            m_mpu.CameraSelect(0, 0, lSelPly.camID);
                            OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + lSelPly.camID.ToString("D7") + "]", LogLevel.Debug);
                            return;
                        }
                        m_mpu.CameraSelect(0, unitID, lSelPly.camID);
                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + unitID.ToString("D2") + "] CameraID [" + lSelPly.camID.ToString("D5") + "]", LogLevel.Debug);
                        return;
                    }
                    // The camera already matches, so playback jumps to lSelPly.playTime straight
                    // away.
                    playGotoDate();
                    return;
                }

                // Only alarms with a time text, SrcDevType CAM, a SrcType other than 6, and a camera
                // that passes Rpanel's check are set up for playback.
                if (!string.IsNullOrEmpty(item.Dt_Text) && item.SrcDevType == (int)DevCmd.CAM && item.SrcType != 6 && Rpanel.opeAlarmCamCheck(item.SrcLID))
                {
                    // The alarm's camera and start time are stored, and the mode is set to 2 at
                    // the end. Playback itself starts on a later selection of the same alarm,
                    // through the branch above.
                    lSelPly.camID = item.SrcLID;
                    S_UnitID = 0;

                    DateTime alarmTime;
                    // Without a configured day format, the time text is parsed with the current
                    // culture's default rules.
                    if (string.IsNullOrEmpty(strDayFormat))
                    {
                        alarmTime = DateTime.Parse(item.Dt_Text);
                    }
                    else
                    {
                        // The text is split at spaces into date and time parts. Invariant
                        // separators are changed to the current culture's, because ParseExact with
                        // a null provider uses the current culture. With a current date separator
                        // of ".", "a/b/c" becomes "a.b.c" before parsing.
                        string[] parts = item.Dt_Text.Split(new char[] { ' ' });
                        System.Globalization.DateTimeFormatInfo currentInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                        System.Globalization.DateTimeFormatInfo invariantInfo = System.Globalization.DateTimeFormatInfo.InvariantInfo;
                        if (currentInfo.DateSeparator != invariantInfo.DateSeparator)
                        {
                            parts[0] = parts[0].Replace(invariantInfo.DateSeparator, currentInfo.DateSeparator);
                        }
                        if (currentInfo.TimeSeparator != invariantInfo.TimeSeparator)
                        {
                            parts[1] = parts[1].Replace(invariantInfo.TimeSeparator, currentInfo.TimeSeparator);
                        }
                        alarmTime = DateTime.ParseExact(string.Join(" ", parts), strDayFormat, null);
                    }

                    ClsRegAccess regAccess = new ClsRegAccess();
                    // The pre-roll in seconds comes from the registry value PlaybackPreTime, with
                    // 5, 0 and 30 passed as the remaining arguments.
                    int preTime = regAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Alarm", "PlaybackPreTime", 5, 0, 30);
                    try
                    {
                        // Playback starts preTime seconds before the alarm; an alarm at 10:00:20
                        // with a preTime of 5 starts at 10:00:15.
                        lSelPly.playTime = alarmTime.AddSeconds((double)(-preTime));
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("ASM970.control.GUI.MainWindow.Window1.opeAlarmSelect [" + ex.ToString() + "]");
                        // AddSeconds throws when the result falls outside the DateTime range, and
                        // playback then starts at the alarm time itself.
                        lSelPly.playTime = alarmTime;
                    }
                    lSelPly.SelectMode = 2;
                }
            }
        }

        /// <summary>
        /// Moves the alarm queue forward by one after the head entry has been handled.
        /// </summary>
        private void opeAlarmCheck()
        {
            Array alarmIDs = new int[1];
            OutputLog.OutputLog("[CALL]opeAlarmCheck", LogLevel.Debug);
            if (m_AlmList.Count > 0)
            {
                // The handled head is removed. If another alarm is waiting, it is selected on the
                // MPU and the method returns so that its reply drives the next step.
                m_AlmList.RemoveAt(0);
                if (m_AlmList.Count > 0)
                {
                    m_mpu.AlarmSelect(0, m_AlmList[0].nAlarmID);
                    OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + m_AlmList[0].nAlarmID.ToString() + "]", LogLevel.Debug);
                    return;
                }
                // The queue is empty now, so a fresh alarm status is requested and stWindow is
                // re-enabled. An empty queue on entry does nothing.
                m_mpu.AlarmStatusRequest(ref alarmIDs);
                OutputLog.OutputLog("[MPU_CALL]AlarmStatusRequest", LogLevel.Debug);
                stWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the local unit ID, the global flag and the MPU's controller ID and system version
        /// into the CU950 object before Start is called on it, so m_mpu must already hold those
        /// values.
        /// </summary>
        private void Cu950Setup()
        {
            OutputLog.OutputLog("[CALL]Cu950Setup", LogLevel.Debug);
            m_cu950.localUnitID = m_LocalUnitID;
            m_cu950.IsGlobal = m_XMLs.isGlobal;
            m_cu950.MyControllerID = m_mpu.ControllerID;
            m_cu950.ASC970Version = m_mpu.SystemVersion;
            m_cu950.Start();
        }

        /// <summary>
        /// Subscribes the window to the CU950 error, joystick and key events. Each call adds the
        /// handlers again, so calling it twice delivers every event twice.
        /// </summary>
        private void Cu950EventSetup()
        {
            OutputLog.OutputLog("[CALL]Cu950EventSetup", LogLevel.Debug);
            m_cu950.Error += new EventHandler<Cu950ErrorEventArgs>(m_cu950_Error);
            m_cu950.JoystickMove += new EventHandler<Cu950JoystickEventArgs>(m_cu950_JoystickMove);
            m_cu950.KeyDownEX += new EventHandler<Cu950KeyEventArgs>(m_cu950_KeyDownEX);
            m_cu950.KeyPressEX += new EventHandler<Cu950KeyEventArgs>(m_cu950_KeyPressEX);
            m_cu950.KeyUpEX += new EventHandler<Cu950KeyEventArgs>(m_cu950_KeyUpEX);
        }

        /// <summary>
        /// Shows a CU950 error to the user as the text of its error value.
        /// </summary>
        private void m_cu950_Error(object sender, Cu950ErrorEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_cu950_Error", LogLevel.Debug);
            MsgDisplay(e.Error.ToString());
        }
    }
}
