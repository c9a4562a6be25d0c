/*
 * Turns playback panel events into DVR commands on m_mpu, keeps each monitor's play status on the
 * panel in step, and writes an operation record for each action. Play-control, step-set and
 * go-to-date events take one of two paths. The single-monitor path works from
 * m_Ipanel.MonitorNumber and logs through InstCtl. The synchronized path works on the monitors
 * selected on the SYNC tab. It either engages sync with DVRPlaySyncControl and a 16-character
 * monitor mask, or sends an EventObj through cc[0] while the first selected monitor is in
 * PLAYSTATUS_PAUSE, and it logs through SyncCtl using MonCamDvrStatusCache. Menu, search,
 * multi-screen and channel events pass straight to m_mpu unless flgErrorState is set.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using ASM970.control;
using ASM970.Lib;
using ASM970.Lib.Alarm;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using SX850Lib;
using ASM970.Lib.ipropsapi;
using System.Linq.Expressions;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1
    {
        /// <summary>
        /// Control codes arrive in the event argument's controlCode and are passed to
        /// DVRPlayControl. The sync path tests the same values to choose its command.
        /// </summary>
        private const short PLAYCTL_STOP = 0;
        private const short PLAYCTL_PAUSE = 1;
        private const short PLAYCTL_PLAY = 2;
        private const short PLAYCTL_FF = 3;
        private const short PLAYCTL_RW = 4;
        private const short PLAYCTL_NEXTFRAME = 5;
        private const short PLAYCTL_PREVFRAME = 6;
        private const short PLAYCTL_VIEWSELECT = 11;
        private const short PLAYCTL_BPLAY = 12;

        /// <summary>
        /// Values of lSelPly.SelectMode that send play and go-to-date through the cut-selection
        /// route instead of the plain play command.
        /// </summary>
        private const int SELECT_MODE_NEXT_CUT = 1;
        private const int SELECT_MODE_PREV_CUT = 2;

        /// <summary>
        /// First argument to m_mpu.DVRSelect when the recorder is chosen by camera ID in the
        /// view-select case.
        /// </summary>
        private const short DVRSELECT_BY_CAMID = 3;

        /// <summary>
        /// Any arg.SyncMode other than SYNC runs the single-monitor path, which ends in an explicit
        /// return. SYNC falls through to the synchronized path at the bottom.
        /// </summary>
        private void Ppanel_onPlayCtlElemEvent(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg arg)
        {
            OutputLog.OutputLog("[CALL]Ppanel_onPlayCtlElemEvent", LogLevel.LOG_TRACE);
            if (arg.SyncMode != (int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC)
            {
                int tab;
                ASM970.control.GUI.PBPanel.PlayStatus checkPS;

                OutputLog.OutputLog("ToInstancePlay", LogLevel.LOG_TRACE);

                // tab is the monitor number and is used as the panel index for status and speed.
                // With the default monitor number, tab is -1 and the status is NONE, so later
                // panel calls receive -1. int.Parse throws on non-numeric text, and nothing in
                // this handler catches that.
                if (m_Ipanel.MonitorNumber != m_Ipanel.DEFAULT_MON_NUM)
                {
                    tab = int.Parse(m_Ipanel.MonitorNumber);
                    checkPS = Ppanel.getPlayStatus(tab);
                }
                else
                {
                    tab = -1;
                    checkPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_NONE;
                }

                // Adjusts the speed before the command goes out. In SPEED_UP, pressing FF again
                // passes true. In SPEED_DW, RW does the same. PAUSE leaves the speed alone, and
                // any other code, or any other status, passes false. For example, in SPEED_UP a
                // press of RW calls SpeedUp(tab, false), and the RW case below then reads
                // getSpeed(tab) after that call.
                switch (checkPS)
                {
                    case ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_UP:
                        if (arg.controlCode == PLAYCTL_FF)
                        {
                            Ppanel.SpeedUp(tab, true);
                        }
                        else if (arg.controlCode != PLAYCTL_PAUSE)
                        {
                            Ppanel.SpeedUp(tab, false);
                        }
                        break;
                    case ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_DW:
                        if (arg.controlCode == PLAYCTL_RW)
                        {
                            Ppanel.SpeedUp(tab, true);
                        }
                        else if (arg.controlCode != PLAYCTL_PAUSE)
                        {
                            Ppanel.SpeedUp(tab, false);
                        }
                        break;
                    default:
                        Ppanel.SpeedUp(tab, false);
                        break;
                }

                // Each control code picks the status that is stored for the monitor at the end. An
                // unknown code maps to NONE and sends nothing to the DVR.
                ASM970.control.GUI.PBPanel.PlayStatus nextPS;
                switch (arg.controlCode)
                {
                    case PLAYCTL_STOP:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_NONE;
                        m_mpu.DVRPlayControl(arg.controlCode, 0);
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_PAUSE:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_STILL;
                        m_mpu.DVRPlayControl(arg.controlCode, 0);
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_PLAY:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_REVERSE_PLAY;
                        // Cut-selection playback targets lSelPly.camID rather than the camera
                        // shown on the monitor.
                        short unit;
                        int camera;
                        m_Ipanel.getCameraNumber(out unit, out camera);
                        int cutMode = lSelPly.SelectMode;
                        // If the cut's camera differs from the monitor's camera, that camera is
                        // selected first, and m_DVRSelectFor is set to REVERSE_PLAY to mark why
                        // the selection was made. If it is the same camera, playGotoDate runs at
                        // once. Outside the two cut modes, the plain play code is sent.
                        if (cutMode == SELECT_MODE_NEXT_CUT || cutMode == SELECT_MODE_PREV_CUT)
                        {
                            if (lSelPly.camID != camera)
                            {
                                this.m_DVRSelectFor = (int)SELECT_FOR.REVERSE_PLAY;
                                m_mpu.CameraSelect(0, S_UnitID, lSelPly.camID);
                                OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + S_UnitID.ToString("D2") + "] CameraID [" + lSelPly.camID.ToString("D5") + "]", LogLevel.LOG_TRACE);
                            }
                            else
                            {
                                playGotoDate();
                            }
                        }
                        else
                        {
                            m_mpu.DVRPlayControl(arg.controlCode, 0);
                            OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        }
                        break;
                    case PLAYCTL_FF:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_UP;
                        // FF and RW send the panel speed read after the adjustment above as
                        // control data. The other codes send 0.
                        m_mpu.DVRPlayControl(arg.controlCode, Ppanel.getSpeed(tab));
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_RW:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_DW;
                        m_mpu.DVRPlayControl(arg.controlCode, Ppanel.getSpeed(tab));
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_NEXTFRAME:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_NEXTFRAME;
                        m_mpu.DVRPlayControl(arg.controlCode, 0);
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_PREVFRAME:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PREVFRAME;
                        m_mpu.DVRPlayControl(arg.controlCode, 0);
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_BPLAY:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_BPLAY;
                        // BPLAY goes to the DVR as the RW code with control data 1, while the log
                        // line still prints the incoming code 12.
                        m_mpu.DVRPlayControl(PLAYCTL_RW, 1);
                        OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        break;
                    case PLAYCTL_VIEWSELECT:

                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_VIEWSELECT;

                        // The view select is routed through a recorder selection by camera
                        // whenever the monitor shows a camera.
                        short curCamUnit;
                        int curCamID;
                        m_Ipanel.getCameraNumber(out curCamUnit, out curCamID);

                        // A camera ID of -1 means no camera is known, so the plain control code is
                        // sent instead. Otherwise the code and data are stored on the window, and
                        // m_DVRSelectFor records the purpose, so both stay available after this
                        // handler returns.
                        if (curCamID != -1)
                        {
                            this.m_DVRSelectFor = (int)SELECT_FOR.CAMERA_SEARCH_VIEWSELECT;
                            m_PlayControlCode = arg.controlCode;
                            m_PlayControlData = 0;
                            // With a global configuration, unit 0 is passed instead of the
                            // monitor's unit. The camera ID is logged with the D2 format.
                            if (m_XMLs.isGlobal)
                            {
                                m_mpu.DVRSelect(DVRSELECT_BY_CAMID, 0, curCamID);
                                OutputLog.OutputLog("[MPU-CALL]DVRSelectbyCamID UnitID[0] CameraID [" + curCamID.ToString("D2"), LogLevel.LOG_TRACE);
                            }
                            else
                            {
                                m_mpu.DVRSelect(DVRSELECT_BY_CAMID, curCamUnit, curCamID);
                                OutputLog.OutputLog("[MPU-CALL]DVRSelectbyCamID UnitID[" + curCamUnit.ToString("D2") + "] CameraID [" + curCamID.ToString("D2"), LogLevel.LOG_TRACE);
                            }
                        }
                        else
                        {
                            m_mpu.DVRPlayControl(arg.controlCode, 0);
                            OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
                        }

                        break;
                    default:
                        nextPS = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_NONE;
                        break;

                }

                // An operation record is written only when GetSelectedCameraID returns something
                // other than -1. VIEWSELECT and unknown codes write none. The empty catch keeps
                // any exception here from skipping the status update below.
                try
                {
                    int selCameraID = this.GetSelectedCameraID();

                    if (selCameraID != -1)
                    {
                        switch (arg.controlCode)
                        {
                            case PLAYCTL_STOP:
                                InstCtl.Write(InstCtl.OpeType.PlayStop, selCameraID, false); break;
                            case PLAYCTL_PAUSE:
                                InstCtl.Write(InstCtl.OpeType.PlayReversePlay, selCameraID, false); break;
                            case PLAYCTL_PLAY:
                                InstCtl.Write(InstCtl.OpeType.PlayPlay, selCameraID, false); break;
                            case PLAYCTL_FF:
                                InstCtl.Write(InstCtl.OpeType.PlayFF, selCameraID, false); break;
                            case PLAYCTL_RW:
                                InstCtl.Write(InstCtl.OpeType.PlayRW, selCameraID, false); break;
                            case PLAYCTL_NEXTFRAME:
                                InstCtl.Write(InstCtl.OpeType.PlayNextFrame, selCameraID, false); break;
                            case PLAYCTL_PREVFRAME:
                                InstCtl.Write(InstCtl.OpeType.PlayPrevFrame, selCameraID, false); break;
                            case PLAYCTL_BPLAY:
                                InstCtl.Write(InstCtl.OpeType.PlayRev, selCameraID, false); break;
                        }
                    }
                }
                catch { }

                // The status is stored only after the DVR command and the record, using the tab
                // computed at the top (possibly -1).
                Ppanel.setPlayStatus(tab, nextPS);

                return;
            }

            // Synchronized path: it acts on every monitor selected on the SYNC tab.
            OutputLog.OutputLog("ToSyncPlay arg.controlCode[" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);

            int[] selectedMon = Ppanel.getSelectedMonID((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC);	//	for SYNC Playback
            // With nothing selected, the handler returns without any DVR call, message, status
            // change or record.
            if (selectedMon.Length == 0)
            {
                selectedMon = null;
                return;
            }

            // If cc[0] is null, the whole sync block is skipped, including the operation records.
            if ((cc[0] != null))
            {
                bool flg_Send = false;
                EventObj evt_Play = new EventObj();
                evt_Play.EventNo = 0;
                evt_Play.FunctionNo = (int)RemoteTransObject.EventId.EventId_SyncPlay;
                evt_Play.SyncPlayCmdNotice = new clsSyncPlayCmdNotification();

                // The first selected monitor's status stands for the group. Every per-code
                // decision below tests only this value.
                ASM970.control.GUI.PBPanel.PlayStatus PSS =
                    Ppanel.getPlayStatus(selectedMon[0]);

                OutputLog.OutputLog("[Call]Ppanel_onPlayCtlElemEvent onSync ps[" + PSS.ToString() + "]", LogLevel.LOG_TRACE);

                // Sixteen ASCII '0' characters, one per slot. Selected slots are turned to '1' to
                // build the mask string.
                byte[] cmdKind = { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 };
                switch (arg.controlCode)
                {
                    case PLAYCTL_STOP:

                        // STOP sends a mask of all ones whatever the selection. It then locks the
                        // slider in stop mode for the SYNC tab, sets only the selected monitors to
                        // NONE, and clears SyncFFStatus.
                        m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                        OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.LOG_TRACE);

                        Ppanel.opeSliderLock(Ppanel.PLAYSTATUS_STOP, (int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC);
                        foreach (var id in selectedMon)
                        {
                            Ppanel.setPlayStatus(id, ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_NONE);
                        }
                        Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        break;

                    case PLAYCTL_PAUSE:

                        // PAUSE is broadcast only when the group is already in PLAYSTATUS_PAUSE.
                        // Otherwise this code sends nothing.
                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            evt_Play.SyncPlayCmdNotice.PlayCmd = "PAUSE";
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                            flg_Send = true;
                        }
                        break;

                    case PLAYCTL_PLAY:

                        // When the group is not in PLAYSTATUS_PAUSE, PLAY engages sync for the
                        // selected monitors through DVRPlaySyncControl(1, mask) and marks them
                        // PAUSE. Once they are in that status, a later PLAY sends a "PLAY" message
                        // through cc[0] instead.
                        if (PSS != ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            foreach (var eachMon in selectedMon)
                            {
                                // Each selected monitor is marked in the 16-entry command string
                                // by its offset from the first home monitor. Offsets below 0 or
                                // past MAX_SEARCH_ERROR_CAM - 1 are skipped here.
                                int slot = eachMon - homeMonitorID[0];
                                // For example, with homeMonitorID[0] = 10 and monitors 10 and 12
                                // selected, slots 0 and 2 are set, giving "1010000000000000".
                                // Monitor 9 would give -1 and be skipped.
                                if (slot >= 0 && slot <= MAX_SEARCH_ERROR_CAM - 1)
                                {
                                    cmdKind[slot] = 0x31;
                                }
                            }

                            string sendSyncCtll = System.Text.Encoding.ASCII.GetString(cmdKind);

                            foreach (var eachMon in selectedMon)
                            {
                                Ppanel.setPlayStatus(eachMon, ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE);

                            }
                            // The statuses are set to PAUSE before the DVR call, so the panel
                            // shows them in that state even if the call does not complete.
                            m_mpu.DVRPlaySyncControl(1, sendSyncCtll);
                            OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(1," + sendSyncCtll + ")", LogLevel.LOG_TRACE);
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        }
                        else
                        {
                            evt_Play.SyncPlayCmdNotice.PlayCmd = "PLAY";
                            flg_Send = true;
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        }

                        break;
                    case PLAYCTL_FF:

                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            // The speed is adjusted first and STEP is read afterwards, so the
                            // message carries the adjusted value. RW does the same with -1. Both
                            // apply only in PLAYSTATUS_PAUSE.
                            Ppanel.SyncSpeedUp(1);

                            evt_Play.SyncPlayCmdNotice.PlayCmd = "FF";
                            evt_Play.SyncPlayCmdNotice.STEP = Ppanel.SyncSpeed;
                            flg_Send = true;
                        }
                        break;
                    case PLAYCTL_RW:

                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            Ppanel.SyncSpeedUp(-1);

                            evt_Play.SyncPlayCmdNotice.PlayCmd = "REW";
                            evt_Play.SyncPlayCmdNotice.STEP = Ppanel.SyncSpeed;
                            flg_Send = true;
                        }
                        break;
                    case PLAYCTL_NEXTFRAME:

                        // NEXTFRAME and BPLAY fill in PlayCmd before the status test. The message
                        // is sent only when flg_Send is set, so outside PLAYSTATUS_PAUSE nothing
                        // goes out.
                        evt_Play.SyncPlayCmdNotice.PlayCmd = "NEXTFRAME";
                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            flg_Send = true;
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        }
                        break;
                    case PLAYCTL_PREVFRAME:

                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            evt_Play.SyncPlayCmdNotice.PlayCmd = "PREVFRAME";
                            flg_Send = true;
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        }
                        break;
                    case PLAYCTL_BPLAY:
                        evt_Play.SyncPlayCmdNotice.PlayCmd = "BPLAY";
                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            flg_Send = true;
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                        }
                        break;
                }

                // The time comes from getDateTime(SYNC).ToString(), which uses the current
                // culture's format. The step-set and go-to-date handlers use getProcTime instead.
                if (flg_Send == true)
                {
                    evt_Play.SyncPlayCmdNotice.PlayDateTime = Ppanel.getDateTime((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC).ToString();

                    cc[0].sendmessage(evt_Play);
                    OutputLog.OutputLog("[Call]Ppanel_onPlayCtlElemEvent onSync SendMes[" + evt_Play.SyncPlayCmdNotice.PlayCmd + "]", LogLevel.LOG_TRACE);

                    // The references are cleared once the message has been handed to cc[0].
                    evt_Play.SyncPlayCmdNotice = null;
                    evt_Play = null;
                }

                cmdKind = null;

                // For each selected monitor, row 0 of MonCamDvrStatusCache is scanned for the
                // entry with that monitor ID, and the first match ends the scan. A camera ID of -1
                // ends it with no record. Exceptions are swallowed, so a failure here does not
                // escape the handler.
                try
                {
                    foreach (var eachMon in selectedMon)
                    {
                        for (int i = 0; i < MAX_SEARCH_ERROR_CAM; i++)
                        {
                            if (eachMon == MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_MonitorID])
                            {
                                int camID_forWrite = MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID];

                                if (camID_forWrite == -1)
                                {
                                    break;
                                }

                                int unitID_forWrite = MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID];
                                // Outside a global configuration, the record ID packs the unit and
                                // camera as unit * 100000 + camera. For example, unit 3 and camera
                                // 42 give 300042. A global configuration keeps the logical camera
                                // ID.
                                if (!m_XMLs.isGlobal)
                                {

                                    camID_forWrite = (unitID_forWrite * 100000) + camID_forWrite;

                                }

                                // One SyncCtl type is written per code, and VIEWSELECT writes
                                // none. It is written whether or not a message was sent, so a
                                // PAUSE outside PLAYSTATUS_PAUSE is still recorded.
                                switch (arg.controlCode)
                                {
                                    case PLAYCTL_STOP:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncStop, camID_forWrite, false); break;
                                    case PLAYCTL_PAUSE:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncReversePlay, camID_forWrite, false); break;
                                    case PLAYCTL_PLAY:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncPlay, camID_forWrite, false); break;
                                    case PLAYCTL_FF:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncFF, camID_forWrite, false); break;
                                    case PLAYCTL_RW:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncRW, camID_forWrite, false); break;
                                    case PLAYCTL_NEXTFRAME:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncNextFrame, camID_forWrite, false); break;
                                    case PLAYCTL_PREVFRAME:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncPrevFrame, camID_forWrite, false); break;
                                    case PLAYCTL_BPLAY:
                                        SyncCtl.Write(SyncCtl.OpeType.SyncRev, camID_forWrite, false); break;
                                }

                                break;
                            }
                        }
                    }
                }
                catch { }
            }

            // Clears the selection reference. This point is reached only through the sync path.
            selectedMon = null;
        }

        /// <summary>
        /// Applies a playback speed step. The path is chosen by the tab currently selected on the
        /// panel, not by a field of the event argument.
        /// </summary>
        private void Ppanel_onStepSetEvent(object sender, ASM970.control.GUI.PBPanel.STEPSETArgs e)
        {
            OutputLog.OutputLog("[CALL]Ppanel_onStepSetEvent", LogLevel.LOG_TRACE);

            if (Ppanel.isSelectedTabIndex != (int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC)
            {
                int tab = -1;
                // TryParse leaves tab at 0 when the text is not numeric, rather than throwing as
                // int.Parse does in the play handler.
                if (m_Ipanel.MonitorNumber != m_Ipanel.DEFAULT_MON_NUM)
                {
                    int.TryParse(m_Ipanel.MonitorNumber, out tab);
                }
                else
                {
                    tab = -1;
                }

                // RW yields SPEED_DW, and any other code yields SPEED_UP. The step is sent as
                // control data and then saved as the monitor's speed.
                ASM970.control.GUI.PBPanel.PlayStatus next;
                next = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_UP;
                if (e.controlCode == PLAYCTL_RW)
                {
                    next = ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_SPEED_DW;
                }
                m_mpu.DVRPlayControl(e.controlCode, e.Step);
                OutputLog.OutputLog("[MPU-CALL]DVRPlayControl ControlCode[" + e.controlCode + "] controlData[" + e.Step + "]", LogLevel.LOG_TRACE);
                Ppanel.setPlayStatus(tab, next);
                Ppanel.setSpeed(tab, e.Step);
            }
            else
            {

                int[] selectedMon = Ppanel.getSelectedMonID((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC);	//	for SYNC Playback
                // A sync step is sent only with a non-empty selection, a non-null cc[0] and the
                // first monitor in PLAYSTATUS_PAUSE. No DVRPlaySyncControl call or operation
                // record is made here.
                if (selectedMon.Length != 0)
                {
                    if ((cc[0] != null))
                    {
                        ASM970.control.GUI.PBPanel.PlayStatus PSS =
                            Ppanel.getPlayStatus(selectedMon[0]);

                        if (PSS == ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                        {
                            EventObj evt_Play = new EventObj();
                            evt_Play.EventNo = 0;
                            evt_Play.FunctionNo =
                                (int)RemoteTransObject.EventId.EventId_SyncPlay;

                            evt_Play.SyncPlayCmdNotice =
                                new clsSyncPlayCmdNotification();

                            evt_Play.SyncPlayCmdNotice.PlayDateTime =
                                Ppanel.getProcTime((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC).ToString();

                            // SyncFFStatus becomes -1 for REW and 1 for FF, and SyncSpeed takes
                            // the step, so the panel's sync state matches the step just sent.
                            if (e.controlCode == PLAYCTL_RW)
                            {
                                evt_Play.SyncPlayCmdNotice.PlayCmd = "REW";
                                Ppanel.SyncFFStatus = -1;
                            }
                            else
                            {
                                evt_Play.SyncPlayCmdNotice.PlayCmd = "FF";
                                Ppanel.SyncFFStatus = 1;
                            }
                            evt_Play.SyncPlayCmdNotice.STEP = e.Step;
                            Ppanel.SyncSpeed = e.Step;	//	Sync FF Set
                            cc[0].sendmessage(evt_Play);
                            OutputLog.OutputLog("[Call]Ppanel_onStepSetEvent onSync SendMes[" + evt_Play.SyncPlayCmdNotice.PlayCmd + "]", LogLevel.LOG_TRACE);

                            evt_Play.SyncPlayCmdNotice = null;
                            evt_Play = null;
                        }
                    }
                }
                selectedMon = null;
            }
        }

        /// <summary>
        /// Forwards the menu code while flgErrorState is false. Nothing is sent or logged while it
        /// is set, and the search, multi-screen and channel handlers below follow the same rule.
        /// </summary>
        private void Ppanel_onDVRMenuElemEvent(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg arg)
        {
            if (flgErrorState == false)
            {
                m_mpu.DVRSetupMenu(arg.controlCode);
                OutputLog.OutputLog("[EVENT]DVRSetupMenu [MenuCode:" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
            }
        }

        private void Ppanel_onDVRSearchElemEvent(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg arg)
        {
            if (flgErrorState == false)
            {
                m_mpu.DVRSearchControl(arg.controlCode);
                OutputLog.OutputLog("[EVENT]DVRSearchControl [ControlCode:" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
            }
        }

        private void Ppanel_onDVRMultiScreenElemEvent(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg arg)
        {
            if (flgErrorState == false)
            {
                // The multi-screen and channel selections pass 0 as the second argument.
                m_mpu.DVRMultiscreenSelect(arg.controlCode, 0);
                OutputLog.OutputLog("[EVENT]DVRMltiScreenSelect [ControlCode:" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
            }
        }

        private void Ppanel_onDVRChannelElemEvent(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg arg)
        {
            if (flgErrorState == false)
            {
                m_mpu.DVRChannelSelect(arg.controlCode, 0);
                OutputLog.OutputLog("[EVENT]DVRChannelSelect [ControlCode:" + arg.controlCode.ToString() + "]", LogLevel.LOG_TRACE);
            }
        }

        /// <summary>
        /// Jumps playback to the panel's date and time. INSTANT runs single-monitor playback and
        /// returns, SYNC falls through to the code after the switch, and any other mode returns.
        /// </summary>
        private void Ppanel_onGoToDateClick(object sender, ASM970.control.GUI.PBPanel.PlayCtlElemEventArg e)
        {
            if (flgErrorState == false)
            {
                // SyncMode INSTANT is single-monitor playback and SYNC is synchronized playback.
                // Any other value is ignored.
                switch (e.SyncMode)
                {
                    case (int)ASM970.control.GUI.PBPanel.TabIndexes.INSTANT:
                        OutputLog.OutputLog("[EVENT]Ppanel_onGoToDateClick To Instance", LogLevel.LOG_TRACE);
                        short camera_Unit;
                        int camera;
                        m_Ipanel.getCameraNumber(out camera_Unit, out camera);

                        // Uses the same cut-selection camera switch as the PLAY code in the play
                        // handler. Outside the cut modes, playGotoDateNormal runs.
                        int cutMode = lSelPly.SelectMode;
                        if (cutMode == SELECT_MODE_NEXT_CUT || cutMode == SELECT_MODE_PREV_CUT)
                        {
                            if (lSelPly.camID != camera)
                            {
                                this.m_DVRSelectFor = (int)SELECT_FOR.REVERSE_PLAY;
                                m_mpu.CameraSelect(0, S_UnitID, lSelPly.camID);
                                OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + S_UnitID.ToString("D2") + "] CameraID [" + lSelPly.camID.ToString("D5") + "]", LogLevel.LOG_TRACE);
                            }
                            else
                            {
                                playGotoDate();
                            }
                        }
                        else
                        {
                            playGotoDateNormal();
                        }
                        // PLAYSTATUS_PLAY is set only when a real monitor number is present.
                        // int.Parse throws here on non-numeric text.
                        if (m_Ipanel.MonitorNumber != m_Ipanel.DEFAULT_MON_NUM)
                        {
                            Ppanel.setPlayStatus(int.Parse(m_Ipanel.MonitorNumber), ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PLAY);
                        }

                        // PlayDisp is recorded for the selected camera when its ID is not -1. The
                        // following return keeps the sync code from running.
                        try
                        {
                            int selCameraID = this.GetSelectedCameraID();

                            if (selCameraID != -1)
                            {
                                InstCtl.Write(InstCtl.OpeType.PlayDisp, selCameraID, false);
                            }
                        }
                        catch { }
                        return;
                    case (int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC:
                        break;
                    default:
                        return;
                }

                // flgErrorState is read again before the sync work.
                if (flgErrorState == false)
                {
                    OutputLog.OutputLog("[CALL]Ppanel_onGoToDateClick To Sync", LogLevel.LOG_TRACE);
                    if ((cc[0] != null))
                    {
                        int[] selectedMon = Ppanel.getSelectedMonID((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC);	//	for SYNC Playback
                        if (selectedMon.Length != 0)
                        {
                            ASM970.control.GUI.PBPanel.PlayStatus PSS =
                                Ppanel.getPlayStatus(selectedMon[0]);

                            OutputLog.OutputLog("[CALL]Ppanel_onGoToDateClick To Sync ps[" + PSS.ToString() + "]", LogLevel.LOG_TRACE);

                            // SyncFFStatus is cleared in both branches below.
                            Ppanel.SyncFFStatus = 0;	//	Sync FF Clear
                            // When the group is not yet in PLAYSTATUS_PAUSE, sync is engaged with
                            // the monitor mask exactly as for PLAY, and no GOTODATE message is
                            // sent.
                            if (PSS != ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE)
                            {
                                byte[] cmdKind = { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 };
                                foreach (var eachMon in selectedMon)
                                {
                                    // Each selected monitor's offset from the first home monitor
                                    // selects its slot in the command string. Offsets outside the
                                    // 16 slots are skipped, as in the play case.
                                    int slot = eachMon - homeMonitorID[0];
                                    if (slot >= 0 && slot <= MAX_SEARCH_ERROR_CAM - 1)
                                    {
                                        cmdKind[slot] = 0x31;
                                    }
                                }

                                string sendSyncCtll = System.Text.Encoding.ASCII.GetString(cmdKind);
                                foreach (var eachMon in selectedMon)
                                {
                                    Ppanel.setPlayStatus(eachMon, ASM970.control.GUI.PBPanel.PlayStatus.PLAYSTATUS_PAUSE);
                                }

                                m_mpu.DVRPlaySyncControl(1, sendSyncCtll);
                                OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(1," + sendSyncCtll + ")", LogLevel.LOG_TRACE);
                                cmdKind = null;
                            }
                            else
                            {
                                // When the group is in PLAYSTATUS_PAUSE, a GOTODATE message
                                // carrying the target time goes through cc[0].
                                EventObj evt_Play = new EventObj();
                                evt_Play.EventNo = 0;
                                evt_Play.FunctionNo =
                                    (int)RemoteTransObject.EventId.EventId_SyncPlay;

                                evt_Play.SyncPlayCmdNotice =
                                    new clsSyncPlayCmdNotification();

                                evt_Play.SyncPlayCmdNotice.PlayCmd = "GOTODATE";

                                // Seconds are dropped, so 12:34:56 becomes 12:34:00.
                                // ToUniversalTime then converts the result, treating an
                                // Unspecified kind as local time.
                                DateTime dt = Ppanel.getProcTime((int)ASM970.control.GUI.PBPanel.TabIndexes.SYNC);
                                if (dt.Second != 0)
                                {
                                    dt = dt.AddSeconds(dt.Second * -1);
                                }
                                dt = dt.ToUniversalTime();

                                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
                                // Formatting with en-US gives a date part and a time part, which
                                // are split on the single space.
                                string[] dts = dt.ToString("yyyy/MM/dd HH:mm:ss", ci).Split(' ');

                                System.Globalization.DateTimeFormatInfo dtInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;

                                // If the current culture's date or time separator differs from the
                                // invariant "/" or ":", that separator is replaced in the matching
                                // part.
                                if (dtInfo.DateSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                {
                                    dts[0] = dts[0].Replace(dtInfo.DateSeparator, System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                }

                                if (dtInfo.TimeSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                {
                                    dts[1] = dts[1].Replace(dtInfo.TimeSeparator, System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                }

                                // The parts are joined by "U", giving the shape
                                // yyyy/MM/ddUHH:mm:00.
                                evt_Play.SyncPlayCmdNotice.PlayDateTime = dts[0] + "U" + dts[1];

                                cc[0].sendmessage(evt_Play);

                                dts = null;
                            }

                            // SyncDisp is recorded for each selected monitor using the same cache
                            // lookup and unit packing as the play handler, after either branch
                            // above.
                            try
                            {
                                foreach (var eachMon in selectedMon)
                                {
                                    for (int i = 0; i < MAX_SEARCH_ERROR_CAM; i++)
                                    {
                                        if (eachMon == MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_MonitorID])
                                        {
                                            int camID_forWrite = MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID];

                                            if (camID_forWrite == -1)
                                            {
                                                break;
                                            }

                                            int unitID_forWrite = MonCamDvrStatusCache[0, i, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID];
                                            if (!m_XMLs.isGlobal)
                                            {
                                                camID_forWrite = (unitID_forWrite * 100000) + camID_forWrite;
                                            }

                                            SyncCtl.Write(SyncCtl.OpeType.SyncDisp, camID_forWrite, false);
                                            break;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                        // Clears the selection reference once the sync work is done.
                        selectedMon = null;
                    }
                }
            }
        }
    }
}
