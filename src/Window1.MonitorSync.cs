/*
 * Handles the sync tab's monitor panes, a shared UI timer, home monitor selection, client shutdown
 * and termination from m_mpu. opeGetDivideStatusForSync turns a monitor division and pattern into
 * pane indexes. For each pane it reads MonCamDvrStatusCache, looks the camera or recorder up in
 * structure XML from m_XMLs, and pushes a title and a no-signal text to Ppanel before redrawing
 * the timeline. controlUITimer_Tick branches on the timer's Tag and restarts the timer while it
 * must keep waiting. Several methods share the cc client array and the cs server, releasing each
 * entry and setting it to null.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;
using ASM970.Lib.RegistryAccess;
using System.Collections.Specialized;
using System.Xml.Linq;
using SX850Lib;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.FMPanel;
using System.Collections;
using System.Globalization;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.MapCtrl;
using ASM970.control.GUI.SRPanel;
using ASM970.control.GUI.SPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.RPanel;
using System.Security.Principal;
using ASM970.control.GUI.ARPanel;


namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Refreshes every pane of the divided source monitor on the sync tab. MDiv picks how panes
        /// are numbered. For example, MDiv 2 with MPtn 1 gives panes 2 and 3, and MDiv 3 with MPtn
        /// 2 gives panes 6, 7 and 8.
        /// </summary>
        private void opeGetDivideStatusForSync(short MDiv, short MPtn)
        {
            OutputLog.OutputLog("[Call]opeGetDivideStatusForSync MDiv[" + MDiv.ToString(CultureInfo.InvariantCulture) +
                                "] MPtn[" + MPtn.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.INFO);

            Ppanel.opeTLClock(false);
            // SourceMonitorNumber counts from 1 while the cache's first index counts from 0, so
            // monitor 1 reads row 0.
            int MonitorSearchNumber = SourceMonitorNumber - 1;
            // Clears the sync tab's pane information first, so a pane not refilled by the loop
            // below stays blank.
            Ppanel.setUpdateStringObj(0, 0, null, 0, (int)TabIndexes.SYNC, ""); //画像ゾーン他情報クリア

            ArrayList window_array = new ArrayList();
            short chnl;
            // For MDiv 1 the pattern itself is the single pane. For MDiv 2 to 4 the pattern
            // selects a block of MDiv consecutive panes. For the larger listed divisions all panes
            // from 0 are used and MPtn is ignored.
            switch (MDiv)
            {
                case 1:
                    window_array.Add(MPtn);
                    break;
                    
                case 2:
                    for (short n = 0; n < 2; n++)
                    {
                        chnl = (short)((MPtn * 2) + n);
                        window_array.Add(chnl);
                    }
                    break;

                case 3:
                    for (short n = 0; n < 3; n++)
                    {
                        chnl = (short)((MPtn * 3) + n);
                        window_array.Add(chnl);
                    }
                    break;
                    
                case 4:
                    for (short n = 0; n < 4; n++)
                    {
                        // Only this case wraps the pattern with modulo 4. For example, MDiv 4 with
                        // MPtn 5 gives 5 % 4 = 1, and so panes 4 to 7.
                        chnl = (short)((MPtn % 4 * 4) + n);
                        window_array.Add(chnl);
                    }
                    break;
                    
                case 5:
                case 6:
                case 7:
                case 9:
                case 10:
                case 13:
                case 16:
                    // For example, MDiv 9 adds panes 0 to 8.
                    for (short n = 0; n < MDiv; n++)
                    {
                        window_array.Add(n);
                    }
                    break;
                    
                // Any other MDiv leaves the list empty. The loop below then does nothing, but the
                // timeline is still redrawn.
                default:
                    break;
            }
            // Collects, for panes that are shown with a signal, the camera ID formatted with
            // CAMERA_ID_FORMAT and wrapped in single quotes.
            StringCollection ssv = new StringCollection();                            //SSV取得ColumnID
            // The ArrayList holds boxed shorts: MPtn is a short and the loops add short values.
            // Unboxing to short here needs that. A boxed int would throw InvalidCastException.
            foreach (short paneIndex in window_array)                                     //指定したFunction[GetVideoStatus]のEventArgsデータからデータを取得し、描画する共通メソッド
            {
                // Cache columns read here are 0 for the monitor channel, 1 for the camera's unit, 2 for
                // the camera, 3 for the recorder's unit and 4 for the recorder. A value of -1
                // means none.
                int MonitorCh = MonCamDvrStatusCache[MonitorSearchNumber, paneIndex, (int)StatusCacheOffset.StatusCacheOffset_MonitorID];
                int UnitID = MonCamDvrStatusCache[MonitorSearchNumber, paneIndex, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID];
                int CameraID = MonCamDvrStatusCache[MonitorSearchNumber, paneIndex, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID];
                int RecorderID = MonCamDvrStatusCache[MonitorSearchNumber, paneIndex, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID];
                string CameraTitle = string.Empty;
                string RecorderTitle = null;
                bool flgNoSignal = false;
                int ssvLID = -1; //SSV取得の際に使用するLID変数
                int digitalLID = -1;
                if (CameraID == -1)  //カメラが存在しない場合
                {
                    // A pane with neither a camera nor a recorder gets no text and is skipped.
                    if (RecorderID == -1) continue; //どちらも無い場合は無視
                    // UnitID is replaced with the recorder's unit, so the structure lookup below
                    // reads the recorder's unit.
                    UnitID = MonCamDvrStatusCache[MonitorSearchNumber, paneIndex, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID];
                    // A recorder-only pane is keyed by unit * 100000 + recorder. For example,
                    // unit 2 and recorder 15 give 200015. Such a pane is always shown as no
                    // signal.
                    digitalLID = UnitID * 100000 + RecorderID;
                    flgNoSignal = true;
                }
                else //カメラが存在する場合
                {
                    // ssvLID stays -1 for recorder-only panes. That -1 later routes them to
                    // setUpdateStringObjRec.
                    ssvLID = CameraID;
                    // Camera IDs are made unique across units the same way, except in global
                    // mode or for unit 0, where the bare CameraID is used.
                    if (!m_XMLs.isGlobal && UnitID != 0)
                    {
                        ssvLID = ssvLID + (UnitID * 100000);
                    }
                }

                // The lookup is repeated for every pane. If ErrorCode is -1 the XML is not read. A
                // camera pane then keeps flgNoSignal false and an empty title, and a recorder-only
                // pane keeps the true set above and a null title.
                ResultDat MsgDat = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, UnitID);
                if (MsgDat.ErrorCode != -1)
                {
                    if (CameraID != -1)//カメラが存在する場合
                    {
                        XElement xStructure = XElement.Parse(MsgDat.XmlData);
                        var Channel = 
                            xStructure.Descendants("VideoChnl").
                            Where(n => (string)n.Attribute("CameraLID") == CameraID.ToString());
                        if (Channel.Count() > 0)
                        {
                            XElement ChannelElement = Channel.First();
                            // A camera whose parent recorder is not SWType "4" is marked no
                            // signal. If it is type 4 and the model, or a missing Model, matches
                            // none of the listed recorder names, it is also marked no signal. A
                            // channel missing from the list entirely is marked no signal too.
                            if ((string)ChannelElement.Parent.Attribute("SWType") == "4") //フォーマットバージョン1.18以下のデータについては、Modelが欠落している場合があるのでSWTypeを確認する。
                            {
                                string model = (string)(Channel.First().Parent.Attribute("Model")) ?? string.Empty;
                                // string.Contains is an ordinal, case-sensitive substring test, so
                                // the model only has to contain one of the listed names.
                                if (!(model.Contains(RecorderTypeName[(int)RecorderType.DX850])) && //DR1-NS
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.DX850_0])) && //DR3
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.DX850R])) && //DR4
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.DX850R_0])) && //DRMini
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.DX850R_ASM])) && //NVR3000
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.DX850R_0_ASM])) && //NVR4000
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.Azone_RecBoard])) && //NVR3100
                                    !(model.Contains(RecorderTypeName[(int)RecorderType.Azone_RecBoard850R]))) //NVR5000XR 
                                {
                                    flgNoSignal = true;
                                }
                            }
                            else
                            {
                                flgNoSignal = true;
                            }
                        }
                        else
                        {
                            flgNoSignal = true;
                        }
                        MsgDat = null;
                        // Replaces the first result. The STRUCTURE_EN_2 XML has already been
                        // parsed into xStructure, so it is no longer needed.
                        MsgDat = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, UnitID);
                        if (MsgDat.ErrorCode != -1)
                        {
                            XElement CameraStructure = XElement.Parse(MsgDat.XmlData);
                            var Camera = CameraStructure.Descendants("Camera");
                            // The camera title comes from a separate structure list (STRUCTURE_EN_3)
                            // from the one used for the signal check (STRUCTURE_EN_2).
                            Camera = Camera.Where(n => (string)n.Attribute("LogicalID") == CameraID.ToString());
                            if (Camera.Count() > 0)
                            {
                                XElement CameraElement = Camera.First();
                                // Title stays null if the attribute is missing, and is trimmed
                                // only when it has text.
                                CameraTitle = (string)CameraElement.Attribute("Title");
                                if (!string.IsNullOrEmpty(CameraTitle))
                                {
                                    CameraTitle = CameraTitle.Trim();
                                }
                            }
                        }
                        MsgDat = null; //解放
                    }
                    else //カメラが存在しない場合
                    {
                        // For a recorder-only pane, the same STRUCTURE_EN_2 list of the recorder's
                        // unit is searched for its Recorder element by LogicalID.
                        XElement xStructure = XElement.Parse(MsgDat.XmlData);
                        var Recorder =
                            xStructure.Descendants("Recorder").
                            Where(n => (string)n.Attribute("LogicalID") == RecorderID.ToString());
                        if (Recorder.Count() > 0)
                        {
                            XElement RecorderDvr = Recorder.First();
                            RecorderTitle = (string)RecorderDvr.Attribute("Title");
                            if (!string.IsNullOrEmpty(RecorderTitle))
                            {
                                RecorderTitle = RecorderTitle.Trim();
                            }
                        }
                    }
                }
                // Camera panes and recorder panes are sent to different Ppanel methods with
                // different keys. Both show the msg1419 resource text when there is no signal.
                if (flgNoSignal) //映像タイトル表示するかどうかのFlag 不正データが返ってきた場合、取得できなかった場合（XMLファイルに存在しないなど）にはtrueが入っている
                {
                    if (ssvLID != -1)
                    {
                        // A camera without a signal is keyed by the unit-adjusted ssvLID and still
                        // shows its title.
                        Ppanel.setUpdateStringObj(MonitorCh, ssvLID, CameraTitle, 1, (int)TabIndexes.SYNC, ASM970.control.GUI.MainWindow.Properties.Resources.msg1419);
                    }
                    else
                    {
                        // A recorder-only pane is keyed by digitalLID, built earlier from unit and
                        // recorder.
                        Ppanel.setUpdateStringObjRec(MonitorCh, digitalLID, RecorderTitle, 1, (int)TabIndexes.SYNC, ASM970.control.GUI.MainWindow.Properties.Resources.msg1419);
                    }
                }
                else
                {
                    // Clears the no-signal text for this pane. This runs only for camera panes,
                    // because recorder-only panes are always flagged.
                    Ppanel.setUpdateStringObj(MonitorCh, ssvLID, CameraTitle, 1, (int)TabIndexes.SYNC, string.Empty);//無信号であることを明示したTextを空白にする
                    ssv.Add("'" + ssvLID.ToString(CAMERA_ID_FORMAT) + "'");
                }
                MsgDat = null;
            }
            // Runs once after all panes are set. It takes the tab's processing time from Ppanel
            // and uses the same date both to redraw and to reload the timeline.
            DateTime merge_min_date = Ppanel.getProcTime((int)TabIndexes.SYNC);
            Ppanel.TLReDraw(merge_min_date, (int)TabIndexes.SYNC);
            Ppanel_onTLReload((int)TabIndexes.SYNC, merge_min_date);

            window_array.Clear();
            window_array = null;
        }
        // MsgTimer用
        private void controlUITimer_Tick(object sender, EventArgs e)
        {
            // Tag values select the job: 1 waits for a search to end and then releases the server,
            // -1 waits for folder dialogs and then closes the window, 0 retries the map view, and
            // -2 releases clients and the server. Tag.Equals compares boxed values, so only a
            // boxed int matches.
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                // The timer is stopped on every tick, so each branch runs once per Start. A branch
                // that must keep waiting sets its Tag again and restarts the timer.
                timer.Stop();
                if (timer.Tag != null)
                {
                    if (timer.Tag.Equals(1))
                    {
                        if (Spanel.IsNowSearching)
                        {
                            // While a search is running, this checks again every second.
                            timer.Interval = TimeSpan.FromMilliseconds(1000);
                            timer.Tag = 1;
                            timer.Start();
                        }
                        else
                        {
                            if (cs != null)
                            {
                                // The handler is removed before the server is deleted and the
                                // field is nulled, so cs_MyProcRecved receives no more messages
                                // from it.
                                cs.SendReceiveMessage -= cs_MyProcRecved;
                                cs.Delete_server();
                                cs = null;
                            }
                            // ls.StartOK is reached only after any existing server is gone.
                            ls.StartOK();
                        }
                    }
                    else if (timer.Tag.Equals(-1))
                    {
                        // While any of the three folder selection dialogs is open, this re-arms
                        // with the current interval and checks again.
                        if (Rpanel.FolderSelectDlgState || SRpanel.FolderSelectDlgState || stWindow.FolderSelectDlgState)
                        {
                            timer.Tag = -1;
                            timer.Start();
                        }
                        else
                        {
                            // Owned windows are closed and this window hidden before the other
                            // views are stopped, ls is shown and Endproc runs last.
                            opeOwnedWindowClose();
                            this.Hide();
                            FR_StopAndHide();
                            FM_StopAndHide();
                            SimpleOperationClose();
                            ls.Show();
                            Endproc();
                        }
                    }
                    else if (timer.Tag.Equals(0))
                    {
                        if (!isMap)
                        {
                            // A successful map change sets isMap and leaves the timer stopped. A
                            // failed change retries on the next tick. If isMap is already true,
                            // nothing happens and the timer stays stopped.
                            if (Mpanel.MapViewChgFromMapID(m_Local_Default_MapID))
                            {
                                isMap = true;
                                return;
                            }
                            else
                            {
                                timer.Tag = 0;
                                timer.Start();
                            }
                        }
                    }
                    else if (timer.Tag.Equals(-2)) //終了時待ちタイマー
                    {
                        // Releases every client slot still in use and nulls it, so a later pass
                        // over cc skips it.
                        for (int i = 0; i < CCNumber; i++)
                        {
                            if (cc[i] != null)
                            {
                                cc[i].Delete_Client();
                                cc[i] = null;
                            }
                        }
                        if (cs != null)
                        {
                            cs.SendReceiveMessage -= cs_MyProcRecved;
                            cs.Delete_server();
                            cs = null;
                        }
                    }
                }
            }
        }

        private void SelectMonitorFromMonitor(int MonCh)
        {
            // HomeMonitorId returns -1 when there is no monitor to select. Nothing is selected in
            // that case, and nothing is selected while flgErrorState is set.
            short mon_id = Lpanel.HomeMonitorId(MonCh, SelectMonitorWindowNumber);
            if (mon_id != -1 && !flgErrorState)
            {
                // MonitorTree 0 selects the "HOME_MONITOR" group name, and any other value selects
                // "MonitorStyle".
                if (m_ASM970SysData.MonitorTree == 0)
                {
                    current_group = "HOME_MONITOR";
                }
                else
                {
                    current_group = "MonitorStyle";
                }
                // The ID is padded to four digits, so monitor 7 becomes "0007".
                current_monid = mon_id.ToString("0000");

                m_mpu.MonitorSelect(0, mon_id);
                OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + mon_id.ToString() + "]", LogLevel.INFO);
                // A failure while writing the operation log is swallowed, so it cannot undo or
                // interrupt the selection already sent to m_mpu.
                try
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.OpeType.MONITOR_SELECT, false, (int)mon_id);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Sends an event with EventNo 0 and FunctionNo 1 to each connected client in cc, then
        /// deletes that client and clears its slot. Empty slots are skipped.
        /// </summary>
        private void opeMonitorOff()
        {
            for (int i = 0; i < CCNumber; i++)
            {
                if (cc[i] != null)//接続していない場合、モニタ終了をスキップする
                {
                    OutputLog.OutputLog("[CALL]opeMonitorOff", LogLevel.INFO);
                    EventObj obj = new EventObj();
                    obj.EventNo = 0;
                    obj.FunctionNo = 1;
                    bool ret = cc[i].sendmessage(obj);
                    // If a send fails, Environment.Exit(-1) ends the process at once, and the
                    // remaining clients are not processed.
                    if (ret == false) Environment.Exit(-1);
                    obj = null;
                    cc[i].Delete_Client();
                    cc[i] = null;
                }
            }
        }

        /// <summary>
        /// Called when m_mpu reports termination. It clears the connection and background-login
        /// flags for every reason code.
        /// </summary>
        private void m_mpu_Termination(short ReasonCode, string ReasonDescription)
        {
            OutputLog.OutputLog("[CALL]m_mpu_Termination", LogLevel.INFO);
            _fConnectMPU = false;
            fExecloginOnBackground = false;
            // Only codes 58 and 57 force a logout. Code 58 writes "1" to the registry force-login
            // flag with msg5064, and code 57 writes "0" with msg5006. Other codes only clear the
            // flags.
            if (ReasonCode == 58)
            {
                setForceLoginFlgToRegistry("1");
                ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5064);
            }
            else if (ReasonCode == 57)
            {
                setForceLoginFlgToRegistry("0");
                ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5006);
            }
        }
    }
}
