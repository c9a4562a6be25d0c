/*
 * Dispatches every notice that a monitor window sends back to the main window. opeMyProcRecved
 * splits first on EventNo, which is a monitor event or an error report, and then on FunctionNo,
 * and each case works on state shared across Window1: the per-monitor connections in cc, the
 * homeMonitorID channel offsets, the start and end monitor counters, the cropping settings and the
 * Ppanel, Lpanel and Spanel panels. Most cases test Dispatcher.CheckAccess and either run on the
 * spot or repeat the same steps inside a blocking Dispatcher.Invoke, so the receiving thread waits
 * until the UI work has finished. Replies go back over cc[index].sendmessage, and only the start
 * notice is retried.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using ASM970.Lib.Common;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.PBPanel;


namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {

        /// <summary>
        /// opeMyProcRecved
        /// </summary>
        /// <param name="eventMsg">EventObj</param>
        private void opeMyProcRecved(EventObj eventMsg)
        {
            //Eventハンドラで受信したイベントのEventNoで処理を分割する
            //0：ASM970Monitorから発生したイベントを通知する場合
            //1：ASM970Monitorのエラー発生を通知する場合
            int MonSelNum = eventMsg.MonitorWindowNumber - 1;
            // Sent flag and retry counter shared by both send loops in function 0; only one of the two
            // loops runs per call, so each starts from false and zero.
            bool bSent = false;
            int i = 0;
            // monlist receives the channel IDs returned by Ppanel.getSelectedMonID in functions
            // 14, 15 and 18. It is set back to null at the end of the method on every path.
            int[] monlist = null;

            // One-based monitor window number as sent by the monitor; MonSelNum above is the
            // zero-based index into cc, homeMonitorID, ClientMonPortNo and the lMon arrays.
            SourceMonitorNumber = eventMsg.MonitorWindowNumber;

            // errIPAdd stays null unless the message carries an ErrorNotice. Only the PSAPI branch
            // of EventNo 1 reads it, passing it with the error code to the error text lookup.
            string errIPAdd = null;
            // The null check on eventMsg comes after eventMsg.MonitorWindowNumber has already been
            // read, so a null message throws before this line.
            if (eventMsg != null && eventMsg.ErrorNotice != null)//ERROR情報
            {
                errIPAdd = eventMsg.ErrorNotice.IPAddress;
            }
            // EventNo 0 carries a monitor event chosen by FunctionNo; EventNo 1 carries an error
            // report in ErrorNotice. Any other value only clears the locals at the end.
            switch (eventMsg.EventNo)
            {
                case 0://ASM970Monitorから発生したイベントの通知
                    // Every EventNo 0 notice is logged first with its function number and its
                    // one-based window number, so any branch below can be matched in the log to
                    // the notice that started it.
                    OutputLog.OutputLog("[CALL]cs_MyProcRecved FunctionNo." + eventMsg.FunctionNo.ToString()
                        + "_MonitorWindowNo." + eventMsg.MonitorWindowNumber.ToString(), LogLevel.Info);
                    // FunctionNo selects the request. Numbers with no case here, and the cases
                    // that hold only a break (24, 25, 26, 31 and 42), reach a bare break and
                    // change nothing.
                    switch (eventMsg.FunctionNo)
                    {
                        // Function 0 is the monitor asking for its start settings. When
                        // ls.eventType is set, only a bare FunctionNo 1 reply is sent; otherwise
                        // the full start notice is built and sent.
                        case 0:
                            // Event_state is created before the ls.eventType test so that both
                            // reply paths fill the same object. When cc has no connection for this
                            // monitor, the object is dropped without being sent.
                            EventObj Event_state = new EventObj();
                            // Waits WAIT_TIME before replying, whichever branch follows.
                            System.Threading.Thread.Sleep(WAIT_TIME);

                            // Any non-null ls.eventType, even an empty string, takes the short
                            // reply path here. Functions 2 and 22 test String.IsNullOrEmpty
                            // instead, so an empty eventType counts as set in this test but as
                            // unset in those.
                            if (ls.eventType != null)
                            {
                                // MonSelNum indexes cc directly, so MonitorWindowNumber is
                                // expected to be at least 1 and no larger than the length of cc. A
                                // value of 0 gives index -1.
                                if (cc[MonSelNum] != null)
                                {
                                    // FunctionNo 1 is the short reply. None of the start notice
                                    // fields are attached, so the monitor receives only the two
                                    // numbers.
                                    Event_state.EventNo = 0;
                                    Event_state.FunctionNo = 1;
                                    while (bSent != true)
                                    {
                                        // Gives up after 1000 failed sends. At 10 ms per sleep
                                        // that is at least 10 seconds of retrying; the failure is
                                        // not reported.
                                        if (i == 1000) break;
                                        // sendmessage returns true on success, which ends the
                                        // loop; the event is sent again unchanged on each retry.
                                        bSent = cc[MonSelNum].sendmessage(Event_state);
                                        // The counter rises and the thread sleeps after every
                                        // attempt, including the one that succeeds, so a send that
                                        // works on the first try still costs one 10 ms sleep
                                        // before the loop exits.
                                        i++;
                                        System.Threading.Thread.Sleep(10);
                                    }
                                    //データの開放
                                    Event_state = null;
                                }

                            }
                            else
                            {
                                ///情報通知
                                if (cc[MonSelNum] != null)
                                {
                                    // FunctionNo 0 marks the full start notice. StartNotice and
                                    // MultiCastAutoStart are created new for this one send and set
                                    // to null again in the cleanup after it.
                                    Event_state.EventNo = 0;
                                    Event_state.FunctionNo = 0;
                                    Event_state.StartNotice = new clsStartNotification();
                                    Event_state.MultiCastAutoStart = new clsMultiCastAutoStart();

                                    //User名情報をASM970Monitor通知情報にセットする。
                                    Event_state.StartNotice.UserID = UserID;
                                    // The port text comes from ClientMonPortNo for this monitor;
                                    // if it does not parse as an Int32, port 80 is used.
                                    int PortNo;
                                    // For example, a port text of "8080" parses to 8080 and is
                                    // sent. An empty text, a non-numeric text such as "abc", or a
                                    // null entry fails TryParse, and 80 is sent instead.
                                    if (Int32.TryParse(ClientMonPortNo[MonSelNum], out PortNo) == true)
                                    {
                                        Event_state.StartNotice.PortNo = PortNo;
                                    }
                                    else
                                    {
                                        Event_state.StartNotice.PortNo = 80;
                                    }


                                    //RemoteIPAdressをASM970Monitor通知情報にセットする。
                                    Event_state.StartNotice.ASC970ServerIPAddress = RemoteIPAddress;

                                    //LocalIPadressをASM970Monitor通知情報にセットする。
                                    Event_state.StartNotice.LocalIPAddress = LocalIPAddress;

                                    // The screen division and display pattern are sent only when
                                    // lMon exists; otherwise MonDivNotice stays null in the start
                                    // notice.
                                    if (lMon != null)
                                    {
                                        // The division notice holds only this monitor's entries,
                                        // read from lMon.ViewDiv and lMon.DispPatern at the
                                        // zero-based index. Those arrays are expected to cover
                                        // every window number a monitor can send.
                                        Event_state.MonDivNotice = new clsMonitorDivNotification();

                                        Event_state.MonDivNotice.MonitorDivID = lMon.ViewDiv[MonSelNum];
                                        Event_state.MonDivNotice.MonitorDispPattern = lMon.DispPatern[MonSelNum];

                                    }

                                    //MultiCastAutoStart情報(ModelCode)をASM970Monitor通知情報にセットする。
                                    Event_state.MultiCastAutoStart.MultiCastAS = m_XMLs.MultiCastAutoStart;

                                    // IPROSUPPORT is sent inside the MultiCastAutoStart object
                                    // rather than as a separate event field, so the monitor gets
                                    // both values from that one object.
                                    Event_state.MultiCastAutoStart.IPROSUPPORT = m_XMLs.getIPROSUPPORT;

                                    //AudioRecep情報をASM970Monitor通知情報にセットする。
                                    Dictionary<string, string> AudioRecep = new Dictionary<string, string>();
                                    Dictionary<string, string> AudioTrans = new Dictionary<string, string>();

                                    // Fills both dictionaries in one call; they are owned here and
                                    // cleared after sending.
                                    m_XMLs.getIPROAudio(ref AudioRecep, ref AudioTrans);
                                    // The event holds the same dictionary instances that
                                    // getIPROAudio filled, because these are plain reference
                                    // assignments. Clearing the locals after the send therefore
                                    // also empties what the event points at.
                                    Event_state.AudioRecep = AudioRecep;

                                    Event_state.AudioTrans = AudioTrans;

                                    // These feature flags and lists are read from m_XMLs when the
                                    // reply is built, so a monitor gets whatever the XML holds at
                                    // the moment it starts. uc_Face supplies the only flag here
                                    // that does not come from m_XMLs.
                                    Event_state.PrivacyMask = m_XMLs.getPrivacyMask;
                                    Event_state.IproForDragzoom = m_XMLs.getIProForDragzoom;
                                    Event_state.IsFace = m_XMLs.IsFaceMatchingControl;
                                    Event_state.IsFaceReg = m_XMLs.IsFaceRegControl;
                                    Event_state.IsFaceSearch = m_XMLs.IsFaceSearchControl;
                                    Event_state.IsFaceKnowWho = uc_Face.IsKnowWhoServerEnabled;
                                    Event_state.IsFisheyeCamera = m_XMLs.IsFisheyeControl;

                                    // Any exception from the operation log settings is swallowed,
                                    // so the start notice is still sent with whatever of the two
                                    // fields was set before the throw.
                                    try
                                    {
                                        Event_state.OperationLogParam = clsCtrlOpeLog.GetNDConvProcParam();
                                        Event_state.OpeLogFolderPath = clsCtrlOpeLog.GetOpeLogFolderPath();
                                    }
                                    catch
                                    {

                                    }

                                    // The recorder camera table is rebuilt from the XML each time
                                    // a monitor starts; it is only sent when the whole rebuild
                                    // finishes, and on an exception ASR500CamID stays null.
                                    if (nowASR500Recorder != null)//ASR500情報
                                    {
                                        // Clear runs before the rebuild, so repeated starts never
                                        // carry units left over from an earlier start. If the
                                        // rebuild throws, nowASR500Recorder keeps whatever units
                                        // were added before the throw, but the event is left
                                        // without it.
                                        nowASR500Recorder.Clear();
                                        try
                                        {
                                            // makeUnitListFromXML fills UnitList through ref. When
                                            // the list comes back empty, no units are added, yet
                                            // the empty table is still attached to the event,
                                            // because the loop finishes normally.
                                            List<int> UnitList = new List<int>();
                                            makeUnitListFromXML(ref UnitList);
                                            foreach (int unitNo in UnitList)
                                            {
                                                // Units whose structure lookup returns error code -1
                                                // are skipped; the others are added to
                                                // nowASR500Recorder.
                                                ResultDat TempResultDat = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, unitNo);
                                                if (TempResultDat.ErrorCode != -1)
                                                {
                                                    // The unit number is cast to Int16, so a number
                                                    // above 32767 would wrap.
                                                    createASR500CameraDataTable((Int16)unitNo, TempResultDat.XmlData);
                                                }

                                            }
                                            // The shared table object is attached by reference,
                                            // not copied. The cleanup after sending only sets the
                                            // event field to null, so nowASR500Recorder keeps its
                                            // rebuilt contents for the rest of the window.
                                            Event_state.ASR500CamID = nowASR500Recorder;
                                        }
                                        catch (Exception e)
                                        {
                                            // The full exception text is logged at error level.
                                            // The start notice is then built and sent as usual,
                                            // without recorder camera data.
                                            OutputLog.OutputLog("[ERROR]opeMyProcRecved ASR500CamID Exception[" + e.ToString() + "]", LogLevel.ERROR);
                                        }

                                    }
                                    // Same rebuild as above for the VISVR recorder table, using
                                    // the same unit list and structure lookup.
                                    if (nowVISVRRecorder != null)//visvr情報
                                    {
                                        // Cleared before the rebuild in the same way as the
                                        // recorder table above, so this table too reflects only
                                        // the current XML.
                                        nowVISVRRecorder.Clear();
                                        try
                                        {
                                            // The unit list is built again here because the list
                                            // from the block above is declared inside that try
                                            // block and is not in scope at this point.
                                            List<int> UnitList = new List<int>();
                                            makeUnitListFromXML(ref UnitList);
                                            foreach (int unitNo in UnitList)
                                            {
                                                // This is the same STRUCTURE_EN_2 lookup with 0 as
                                                // the second argument, and units that return error
                                                // code -1 are skipped exactly as in the block above.
                                                ResultDat TempResultDat = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, unitNo);
                                                if (TempResultDat.ErrorCode != -1)
                                                {
                                                    createVISVRCameraDataTable((Int16)unitNo, TempResultDat.XmlData);
                                                }

                                            }
                                            Event_state.VISVRCamID = nowVISVRRecorder;
                                        }
                                        catch (Exception e)
                                        {
                                            // As above, the failure is only logged, and the notice
                                            // goes out with VISVRCamID still null.
                                            OutputLog.OutputLog("[ERROR]opeMyProcRecved VISVRCamID Exception[" + e.ToString() + "]", LogLevel.ERROR);
                                        }

                                    }
                                    // Image information, the fisheye support models and the two
                                    // visibility enhancement flags are copied as they stand. The
                                    // cleanup after the send nulls the two lists but leaves the
                                    // two flags on the object.
                                    Event_state.ImageInfoList = m_XMLs.getImageInfoList;

                                    Event_state.FisheyeSupportModelList = m_XMLs.getFisheyeSupportModel;

                                    Event_state.IsVisibilityEnhancementLicense = m_XMLs.IsVisibilityEnhancementLicense;
                                    Event_state.IsVisibilityEnhancementAuthority = m_XMLs.IsVisibilityEnhancementAuthority;

                                    // The cropping settings are loaded only once, by the first
                                    // monitor start that finds them empty. If the monitor sends a
                                    // directory, both settings objects read from it.
                                    if (CroppingSettings.Infos.Count < 1)
                                    {
                                        // When IniFileDirPath is null, both settings objects keep
                                        // their existing SpecifiedDirPath, and Load reads from
                                        // that.
                                        if (eventMsg.IniFileDirPath != null)
                                        {
                                            CroppingSettings.SpecifiedDirPath = eventMsg.IniFileDirPath;
                                            Lpanel.CroppingCommonSettings.SpecifiedDirPath = eventMsg.IniFileDirPath;
                                        }
                                        // Both Load calls run whether or not a directory was sent.
                                        // If Load still leaves Infos empty, the count test stays
                                        // true, and the next monitor start tries the load again.
                                        CroppingSettings.Load();
                                        Lpanel.CroppingCommonSettings.Load();
                                    }
                                    // The live Infos dictionary is put into the event, not a copy;
                                    // function 45 sends the same dictionary to every monitor.
                                    Event_state.CroppingInfos = CroppingSettings.Infos;
                                    // The common cropping Info is attached by reference in the
                                    // same way, so the monitor receives the object that Lpanel
                                    // holds.
                                    Event_state.CroppingCommonInfo = Lpanel.CroppingCommonSettings.Info;

                                    // The monitor-wall settings are loaded once.
                                    // MonitorWallOperationRegData runs only right after that load,
                                    // so it runs once per load and not on every monitor start.
                                    if (Lpanel.SimpleOperationWindowMonitorControlSettings.IsLoaded == false)
                                    {
                                        if (eventMsg.IniFileDirPath != null)
                                        {
                                            Lpanel.SimpleOperationWindowMonitorControlSettings.SpecifiedDirPath = eventMsg.IniFileDirPath;
                                        }
                                        Lpanel.SimpleOperationWindowMonitorControlSettings.Load();
                                        // MonitorWallOperationRegData is called only after Load,
                                        // so it works on the settings that were just loaded rather
                                        // than on an empty object.
                                        MonitorWallOperationRegData();
                                    }

                                    //ASM970Monitorにリモートトランザクション通知情報を送信する。
                                    while (bSent != true)
                                    {
                                        // The same limit of 1000 attempts applies as for the short
                                        // reply. The counter i is still zero here, because the
                                        // short-reply loop does not run on this path.
                                        if (i == 1000) break;
                                        bSent = cc[MonSelNum].sendmessage(Event_state);
                                        i++;
                                        System.Threading.Thread.Sleep(10);
                                    }

                                    ///データの開放
                                    AudioRecep.Clear();
                                    // The dictionaries are cleared after the send finishes, so
                                    // whatever sendmessage used is emptied here; a send that still
                                    // held them would see empty data.
                                    AudioRecep = null;
                                    AudioTrans.Clear();
                                    AudioTrans = null;
                                    // Several reference fields are set to null before the object
                                    // is dropped. OperationLogParam, OpeLogFolderPath,
                                    // CroppingInfos and CroppingCommonInfo are left in place, and
                                    // setting a field to null never clears the shared object it
                                    // pointed to.
                                    Event_state.AudioRecep = null;
                                    Event_state.AudioTrans = null;
                                    Event_state.PrivacyMask = null;
                                    Event_state.IproForDragzoom = null;
                                    Event_state.MonDivNotice = null;
                                    Event_state.StartNotice = null;
                                    Event_state.MultiCastAutoStart = null;
                                    Event_state.ASR500CamID = null;
                                    Event_state.VISVRCamID = null;
                                    Event_state.ImageInfoList = null;
                                    Event_state.FisheyeSupportModelList = null;
                                    Event_state = null;
                                }
                                else
                                {
                                    // No connection exists for this monitor, so no start notice is
                                    // sent.
                                    Event_state = null;
                                }


                            }
                            break;

                        // Function 1 is the monitor reporting that a layout change has finished.
                        // Any running search is cancelled first.
                        case 1:
                            // スキャン中がキャンセルされない不具合が有るため、対応いたしました。
                            if (Spanel.IsNowSearching == true)
                            {
                                // Invoke blocks this thread until CancelSearch has run on the UI
                                // thread.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.Spanel.CancelSearch();
                                }));
                            }

                            // Sleep(0) gives up the rest of this thread's time slice, so other
                            // ready threads can run before the layout is saved.
                            System.Threading.Thread.Sleep(0);

                            // A fresh MonitorState gets only this monitor's entry, and makeFile
                            // writes it using the MonitorWindowNumber and CCNumber set on m_XMLs
                            // just before.
                            if (eventMsg.MonDivNotice != null)//ASM970Monitorから割当変更完了の通知を受けた時の処理
                            {
                                //画面情報保存
                                ASM970.Lib.XML.MonitorState MonitorStateTemp = new ASM970.Lib.XML.MonitorState();
                                // Only the entry at MonSelNum is filled. The other entries of the
                                // new MonitorState keep the values its constructor gave them, and
                                // makeFile writes the object that way.
                                MonitorStateTemp.ViewDiv[MonSelNum] = eventMsg.MonDivNotice.MonitorDivID;
                                MonitorStateTemp.DispPatern[MonSelNum] = eventMsg.MonDivNotice.MonitorDispPattern;

                                if (m_XMLs != null)
                                {
                                    // Both values are set on the shared m_XMLs object rather than
                                    // passed to makeFile, so makeFile has to run after these two
                                    // assignments to pick them up.
                                    m_XMLs.MonitorWindowNumber = eventMsg.MonitorWindowNumber;//新アーキ対応モニタウィンドウ対応
                                    m_XMLs.CCNumber = CCNumber;

                                    m_XMLs.makeFile(MonitorStateTemp);
                                }

                                // Counts monitors that have saved their layout. The counter is
                                // only increased here and is compared with MonCount below.
                                EndMonitorCount++;

                                // MonDivNotice is released once it has been saved. The count check
                                // below runs whether or not a notice came, so a notice without
                                // division data can still start the timer if the count already
                                // matches.
                                eventMsg.MonDivNotice = null;
                            }

                            // Only the notice that brings the count to exactly MonCount starts the
                            // UI timer, with tag 1. A count that goes past MonCount never matches
                            // again.
                            if (EndMonitorCount == MonCount)
                            {
                                // The tag is the function number, 1, which differs from the tag -2
                                // set in the monitor creation error branch. The timer therefore
                                // starts with a different tag value in each of the two cases.
                                controlUITimer.Tag = eventMsg.FunctionNo;
                                controlUITimer.Start();
                            }

                            break;

                        // Function 2 is a monitor start notice. The decoder logon is sent only for
                        // the first monitor to start, or when m_ASM970SysData.Monitor is 0, and
                        // only when ls.eventType is empty.
                        case 2://Monitor Start通知の通知
                            OutputLog.OutputLog("★★★We will add StartMonitorCount", LogLevel.Info);
                            // StartMonitorCount only ever rises here, so only the notice that
                            // brings it to exactly 1 meets the first-start test below.
                            StartMonitorCount++;
                            OutputLog.OutputLog("★★★[StartMonitorCount]=" + StartMonitorCount, LogLevel.Info);
                            // Both branches run the same steps; the else branch moves them to the
                            // UI thread at Render priority.
                            if (this.Dispatcher.CheckAccess())
                            {
                                // A minimized main window is left minimized. In any other state,
                                // Activate brings the window to the foreground when a monitor
                                // reports that it has started.
                                if (this.WindowState != System.Windows.WindowState.Minimized)
                                {
                                    this.Activate();
                                }
                                if (String.IsNullOrEmpty(ls.eventType))
                                {
                                    // For example, with three monitors and m_ASM970SysData.Monitor
                                    // not 0, the first start notice sees a count of 1 and logs on.
                                    // The second and third see 2 and 3 and skip the logon.
                                    if ((StartMonitorCount == 1) || (m_ASM970SysData.Monitor == 0))
                                    {
                                        // UserID and PassWD are this window's stored credentials.
                                        // UserID is formatted with D5 in the log, so a UserID of
                                        // 42 prints as 00042.
                                        m_mpu.LogOn(this.UserID, this.PassWD);
                                        // The password is written to the log only as a fixed mask.
                                        OutputLog.OutputLog("[MPU_CALL]LogOn(UserID[" + this.UserID.ToString("D5") + "] PassWD["
                                           + "****" + "]", LogLevel.Info);
                                    }
                                }
                            }
                            else
                            {
                                // Invoke at Render priority blocks the calling thread until the
                                // lambda has run. StartMonitorCount was already increased on the
                                // calling thread, so the lambda reads the new count.
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                                  new System.Action(() =>
                                  {
                                      if (this.WindowState != System.Windows.WindowState.Minimized)
                                      {
                                          this.Activate();
                                      }
                                      if (String.IsNullOrEmpty(ls.eventType))
                                      {
                                          if ((StartMonitorCount == 1) || (m_ASM970SysData.Monitor == 0))
                                          {
                                              m_mpu.LogOn(this.UserID, this.PassWD);
                                              OutputLog.OutputLog("[MPU_CALL]LogOn(UserID[" + this.UserID.ToString("D5") + "] PassWD["
                                                   + "****" + "]", LogLevel.Info);
                                          }
                                      }
                                  }));
                            }
                            break;

                        // Function 3 reports the play state of one monitor channel. The channel
                        // the monitor sends is relative to that window; adding homeMonitorID gives
                        // the panel's absolute channel. For example, channel 2 on a window whose
                        // home ID is 16 gives 18.
                        case 3://MPU制御「MonitorStateNotice」イベント情報受信通知
                            if (eventMsg.MonitorStateNotice != null)
                            {
                                // A home ID of -1 means this window has no channel range, so the
                                // state is dropped.
                                if (homeMonitorID[MonSelNum] != -1)
                                {
                                    int nCh = eventMsg.MonitorStateNotice.chNo + homeMonitorID[MonSelNum];

                                    // Only LIVE, PLAY and SYNC change the panel; any other state
                                    // text is ignored. A null state string would throw here.
                                    if (eventMsg.MonitorStateNotice.MonitorState.Equals("LIVE"))
                                    {
                                        // LIVE sets WAITINGLIVE rather than a live state and
                                        // leaves the timeline clock alone, while PLAY and SYNC
                                        // both also switch it with opeTLClock(true).
                                        Ppanel.setPlayStatus(nCh, PlayStatus.WAITINGLIVE);
                                    }
                                    else if (eventMsg.MonitorStateNotice.MonitorState.Equals("PLAY"))
                                    {
                                        Ppanel.setPlayStatus(nCh, PlayStatus.PLAY);
                                        Ppanel.opeTLClock(true);
                                    }
                                    else if (eventMsg.MonitorStateNotice.MonitorState.Equals("SYNC"))
                                    {
                                        Ppanel.setPlayStatus(nCh, PlayStatus.SYNC);
                                        Ppanel.opeTLClock(true);
                                    }
                                }

                                //データの開放
                                eventMsg.MonitorStateNotice = null;
                            }
                            break;

                        // Function 4 is a decoder error caused by the selection key. The dialog is
                        // shown only while stWindow is visible and owns no other window, so two
                        // dialogs never stack; only the first button logs the user out.
                        case 4:
                            //ASM970/SX850 選択キー操作によるMPU異常通知
                            if (this.Dispatcher.CheckAccess())
                            {
                                //stWindowのVisibility.Visible時のみ
                                if (stWindow.IsVisible && stWindow.OwnedWindows.Count == 0)
                                {
                                    // The three button texts come from resources. btn1 is both
                                    // passed to the dialog and compared with its result
                                    // afterwards, so the pressed button is identified by its text.
                                    string btn1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5036;
                                    string btn2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5037;
                                    string btn3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5038;
                                    // ShowDialog does not return until the dialog closes. Owning
                                    // it by stWindow makes OwnedWindows nonzero while it is open,
                                    // which keeps a second notice from opening another dialog.
                                    msgDialog box = new msgDialog(iconSelect.Warning, btn1, null, btn2, btn3);
                                    box.Owner = stWindow;
                                    box.ShowDialog();

                                    // isPushButton is compared with btn1 by string equality.
                                    // Either of the other two buttons closes the dialog and leaves
                                    // stWindow shown, with nothing else done.
                                    if (box.isPushButton == btn1)
                                    {
                                        // stWindow is hidden before ForceLogout, so the start
                                        // window is no longer on screen while the logout runs.
                                        stWindow.Hide();
                                        ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5010);
                                    }
                                }
                            }
                            else
                            {
                                // The off-thread copy repeats the same visibility check and dialog
                                // inside a blocking Invoke, so the receiving thread waits until
                                // the user has answered.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    //stWindowのVisibility.Visible時のみ
                                    if (stWindow.IsVisible && stWindow.OwnedWindows.Count == 0)
                                    {
                                        string btn1 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5036;
                                        string btn2 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5037;
                                        string btn3 = ASM970.control.GUI.MainWindow.Properties.Resources.msg5038;
                                        msgDialog box = new msgDialog(iconSelect.Warning, btn1, null, btn2, btn3);
                                        box.Owner = stWindow;
                                        box.ShowDialog();

                                        if (box.isPushButton == btn1)
                                        {
                                            stWindow.Hide();
                                            ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5010);
                                        }
                                    }
                                }));
                            }
                            break;

                        // Function 7 is a user selecting a screen on a monitor. The window number
                        // is always recorded, but the selection is acted on only when no startup
                        // monitor selection is running and a channel was sent.
                        case 7://ユーザー操作によるMonitorからの画面選択通知
                            // SelectMonitorWindowNumber is set even when the selection below is
                            // ignored, so it always holds the last window that reported a
                            // selection.
                            SelectMonitorWindowNumber = eventMsg.MonitorWindowNumber;
                            // started in the back ground
                            // wait until the monitor is seleced
                            if (!flgStartMonSelect && eventMsg.MonSelectNotice != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    // MonitorCh is passed as the monitor sent it, with no
                                    // homeMonitorID offset added, unlike the channels in functions
                                    // 3, 15, 28 and 29.
                                    SelectMonitorFromMonitor(eventMsg.MonSelectNotice.MonitorCh);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        // The lambda reads eventMsg while it runs on the UI
                                        // thread. Invoke waits for it, and eventMsg is set to null
                                        // only at the end of this method, so the notice is still
                                        // present.
                                        SelectMonitorFromMonitor(eventMsg.MonSelectNotice.MonitorCh);
                                    }));
                                }
                            }
                            break;

                        // Function 9 is a click on a monitor. The coordinates are passed with 640
                        // as the third argument, the same fixed value that the drag zoom call
                        // labels as its resolution in the log.
                        case 9://Monitor座標位置指示の通知

                            if (eventMsg.SelectPosNotice != null)
                            {
                                // The coordinates are copied into locals, so the lambda below
                                // captures these two values rather than the notice object.
                                short posX = eventMsg.SelectPosNotice.PosX;
                                short posY = eventMsg.SelectPosNotice.PosY;
                                if (this.Dispatcher.CheckAccess())
                                {
                                    // ClickCenter runs on the UI thread in both branches. The log
                                    // line follows the call, so it is written only when
                                    // ClickCenter returns without throwing.
                                    m_mpu.ClickCenter(posX, posY, 640);
                                    OutputLog.OutputLog("[MPU_CALL]ClickCenter [x:" + posX.ToString() + "], [y:" + posY.ToString() + "]", LogLevel.Info);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          m_mpu.ClickCenter(posX, posY, 640);
                                          OutputLog.OutputLog("[MPU_CALL]ClickCenter [x:" + posX.ToString() + "], [y:" + posY.ToString() + "]", LogLevel.Info);
                                      }));
                                }
                            }
                            break;

                        // Function 10 forwards the screen division and pattern chosen on a monitor
                        // to the decoder.
                        case 10://Monitor上で表示される画面の指示の通知

                            if (eventMsg.MonDivNotice != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    // The division ID and pattern are forwarded unchanged. Unlike
                                    // function 1, nothing is saved to the XML and no counter
                                    // changes.
                                    m_mpu.MonitorMultiScreenSelect(eventMsg.MonDivNotice.MonitorDivID, eventMsg.MonDivNotice.MonitorDispPattern);
                                    OutputLog.OutputLog("[MPU_CALL]MonitorMultiScreenSelect [Screen:" + eventMsg.MonDivNotice.MonitorDivID.ToString() +
                                       "] [Layout:" + eventMsg.MonDivNotice.MonitorDispPattern.ToString() + "]", LogLevel.Info);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          m_mpu.MonitorMultiScreenSelect(eventMsg.MonDivNotice.MonitorDivID, eventMsg.MonDivNotice.MonitorDispPattern);
                                          OutputLog.OutputLog("[MPU_CALL]MonitorMultiScreenSelect [Screen:" + eventMsg.MonDivNotice.MonitorDivID.ToString() +
                                             "] [Layout:" + eventMsg.MonDivNotice.MonitorDispPattern.ToString() + "]", LogLevel.Info);
                                      }));
                                }
                            }
                            break;

                        // Function 11 applies the monitor lock on or off through the decoder.
                        case 11://Monitor制御のモニタロック/ロック解除通知
                            // OnOff is read once into a local, and the Invoke lambda captures that
                            // copy.
                            bool monlock = eventMsg.OnOff;
                            if (this.Dispatcher.CheckAccess())
                            {
                                m_mpu.MonitorLock(monlock);
                                OutputLog.OutputLog("[MPU_CALL]MonitorLock [Param:" + monlock.ToString() + "]", LogLevel.Info);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                 new System.Action(() =>
                                 {
                                     m_mpu.MonitorLock(monlock);
                                     OutputLog.OutputLog("[MPU_CALL]MonitorLock [Param:" + monlock.ToString() + "]", LogLevel.Info);
                                 }));
                            }
                            break;

                        // Function 12 sets all four overlay items on or off together from one
                        // flag.
                        case 12://Monitor制御のOSD表示On/Off
                            bool osd = eventMsg.OnOff;

                            if (this.Dispatcher.CheckAccess())
                            {
                                // All four arguments get the same flag, so a monitor notice can
                                // only switch the four items on or off together. The log names
                                // them in the order they are passed.
                                m_mpu.MonitorControl(osd, osd, osd, osd);
                                OutputLog.OutputLog("[MPU_CALL]MonitorControl [CameraTitle:" + osd.ToString() + "] [TextInfo:" + osd.ToString() + "]] [ScreenID:" + osd.ToString() + "]] [TimeDate:" + osd.ToString() + "]", LogLevel.Info);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                  new System.Action(() =>
                                  {
                                      m_mpu.MonitorControl(osd, osd, osd, osd);
                                      OutputLog.OutputLog("[MPU_CALL]MonitorControl [CameraTitle:" + osd.ToString() + "] [TextInfo:" + osd.ToString() + "]] [ScreenID:" + osd.ToString() + "]] [TimeDate:" + osd.ToString() + "]", LogLevel.Info);
                                  }));
                            }
                            break;

                        // Function 13 sets all five motion detection items on or off together from
                        // one flag.
                        case 13://Monitor制御のAVMD機能On/Off通知
                            bool avmd = eventMsg.OnOff;
                            if (this.Dispatcher.CheckAccess())
                            {
                                m_mpu.AVMDControl(avmd, avmd, avmd, avmd, avmd);
                                // The log line names the five items in the order they are passed,
                                // each with the same flag value.
                                OutputLog.OutputLog("[MPU_CALL]AVMDControl [BeforeDetermined:" + avmd.ToString() + "] [Intruder:" + avmd.ToString() + "]] [IntruderTrack:" + avmd.ToString() + "]] [ObjectAbandoment:" + avmd.ToString() + "]] [FaceDetect:" + avmd.ToString() + "]", LogLevel.Info);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                  new System.Action(() =>
                                  {
                                      m_mpu.AVMDControl(avmd, avmd, avmd, avmd, avmd);
                                      OutputLog.OutputLog("[MPU_CALL]AVMDControl [BeforeDetermined:" + avmd.ToString() + "] [Intruder:" + avmd.ToString() + "]] [IntruderTrack:" + avmd.ToString() + "]] [ObjectAbandoment:" + avmd.ToString() + "]] [FaceDetect:" + avmd.ToString() + "]", LogLevel.Info);
                                  }));
                            }
                            break;

                        // Function 14 starts synchronized playback. Each target channel is matched
                        // to its recorder, and only networked recorders are kept. A channel
                        // already listed for the same recorder address is skipped, so each
                        // recorder channel is requested only once.
                        case 14://Monitor制御の同期再生の実行通知
                            // SyncTargetMonList is read without a null check.
                            if (eventMsg.SyncTargetMonList.Count > 0)
                            {
                                // sendEventMsg is the reply to the monitor, with FunctionNo 14 and
                                // an empty list. EventNo is not set here.
                                EventObj sendEventMsg = new EventObj();
                                sendEventMsg.SyncPlayNoticeList = new List<clsSyncPlaySetNotification>();
                                sendEventMsg.FunctionNo = 14;
                                // DevCh maps a recorder IP address to the recorder channel numbers
                                // already requested in this notice. It exists only to drop
                                // duplicates and is not kept after the notice.
                                Dictionary<string, List<int>> DevCh = new Dictionary<string, List<int>>();
                                for (int i2 = 0; i2 < eventMsg.SyncTargetMonList.Count; i2++)
                                {
                                    // Each entry in the list is a channel on this monitor window,
                                    // and it is used as the second index into the cache.
                                    int nMon = eventMsg.SyncTargetMonList[i2];
                                    // MonCamDvrStatusCache is indexed by [monitor index, channel,
                                    // field]; the channel comes straight from the monitor and is
                                    // not range-checked.
                                    int nMonWndNo = MonCamDvrStatusCache[MonSelNum, nMon, (int)DVR_STATUS_INFO.MonWndNo];
                                    int nCamUnitID = MonCamDvrStatusCache[MonSelNum, nMon, (int)DVR_STATUS_INFO.DevChNo];
                                    int nCamID = MonCamDvrStatusCache[MonSelNum, nMon, (int)DVR_STATUS_INFO.DevKind];
                                    // nCamUnitID and nCamID, read from the DevChNo and DevKind
                                    // fields of the cache, resolve the recorder. A null recorder,
                                    // or one of type UNKNOWN or Analog, skips the channel without
                                    // adding an entry.
                                    clsRecorder tmpRec = m_XMLs.getRecorderInfo(nCamUnitID, nCamID);
                                    if (tmpRec != null &&
                                         tmpRec.DeviceType != (int)ASM970.Lib.XML.DeviceType.UNKNOWN &&
                                         tmpRec.DeviceType != (int)ASM970.Lib.XML.DeviceType.Analog)
                                    {
                                        // For example, if two monitor channels both show channel 3
                                        // of the recorder at one address, the first adds 3 under
                                        // that address and gets an entry. The second finds 3
                                        // already listed and continues, so only one entry is sent.
                                        if (DevCh.ContainsKey(tmpRec.IPAddr))
                                        {
                                            if (DevCh[tmpRec.IPAddr].Contains(tmpRec.ChNo))
                                            {
                                                OutputLog.OutputLog("### 同期再生　Contain: Mon:" + nMonWndNo.ToString() + ", Ch:" + tmpRec.ChNo.ToString(), LogLevel.Info);
                                                // continue skips the rest of the loop body, so no
                                                // play setting is built for the duplicate channel.
                                                continue;
                                            }
                                            else
                                            {
                                                OutputLog.OutputLog("### 同期再生　Add: Mon:" + nMonWndNo.ToString() + ", Ch:" + tmpRec.ChNo.ToString(), LogLevel.Info);
                                                DevCh[tmpRec.IPAddr].Add(tmpRec.ChNo);
                                            }
                                        }
                                        else
                                        {
                                            OutputLog.OutputLog("### 同期再生　Add: IPA:" + tmpRec.IPAddr.ToString() +
                                               " Mon:" + nMonWndNo.ToString() + ",Ch:" + tmpRec.ChNo.ToString(), LogLevel.Info);
                                            DevCh.Add(tmpRec.IPAddr, new List<int>() { tmpRec.ChNo });
                                        }
                                        clsSyncPlaySetNotification sendPlaySetMsg = new clsSyncPlaySetNotification();
                                        // ChNo carries the monitor channel from the request list,
                                        // while DispCH carries the recorder's own channel number.
                                        sendPlaySetMsg.ChNo = eventMsg.SyncTargetMonList[i2];
                                        sendPlaySetMsg.IPAddress = tmpRec.IPAddr;
                                        sendPlaySetMsg.DeviceType = tmpRec.DeviceType;
                                        sendPlaySetMsg.PortNum = tmpRec.PortNo;
                                        // The recorder's user name and password are copied into
                                        // each entry and sent to the monitor as part of the reply.
                                        sendPlaySetMsg.UserName = tmpRec.UserName;
                                        sendPlaySetMsg.PassWD = tmpRec.PassWD;
                                        sendPlaySetMsg.DispCH = tmpRec.ChNo;
                                        // The start time is cut to whole minutes. For example,
                                        // 10:15:42 becomes 10:15:00.
                                        DateTime PlayTime = Ppanel.getProcTime((int)TabIndexes.SYNC);
                                        // getProcTime for the SYNC tab supplies the start time.
                                        // Subtracting whole seconds leaves the milliseconds as
                                        // they were, so 10:15:42.500 becomes 10:15:00.500.
                                        if (PlayTime.Second != 0)
                                        {
                                            PlayTime = PlayTime.AddSeconds(PlayTime.Second * -1);
                                        }

                                        /* ロケールによって日付時間の編集をかえます */
                                        PlayTime = PlayTime.ToUniversalTime();
                                        // ToUniversalTime has already run on the line above. A
                                        // Local or Unspecified Kind is converted from local time,
                                        // and a value whose Kind is Utc is left unchanged.
                                        CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                        // In a custom pattern, "/" and ":" stand for the culture's
                                        // separators, and these are "/" and ":" for en-US.
                                        // Splitting on the space gives the date part at index 0
                                        // and the time part at index 1.
                                        string[] PlayDateTimeArray = PlayTime.ToString("yyyy/MM/dd HH:mm:ss", culture).Split(' ');
                                        // When the current culture's date or time separator
                                        // differs from the invariant one, any occurrence of it in
                                        // that part is replaced with the invariant separator, "/"
                                        // for dates and ":" for times.
                                        DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;
                                        if (info.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                        {
                                            PlayDateTimeArray[0] = PlayDateTimeArray[0].Replace(info.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                        }
                                        if (info.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                        {
                                            PlayDateTimeArray[1] = PlayDateTimeArray[1].Replace(info.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                        }
                                        // The sent form joins the two parts with the letter U, as
                                        // yyyy/MM/ddUHH:mm:ss. For example, a time part of
                                        // 01:15:00 ends the string in U01:15:00.
                                        sendPlaySetMsg.PlayDateTime = PlayDateTimeArray[0] + "U" + PlayDateTimeArray[1];

                                        sendEventMsg.SyncPlayNoticeList.Add(sendPlaySetMsg);
                                        sendPlaySetMsg = null;
                                        PlayDateTimeArray = null;
                                    }
                                }
                                // An entry exists only for each networked recorder channel that
                                // was not a duplicate. When none remain, the monitor gets no
                                // reply, and synchronized playback is stopped locally instead.
                                if (sendEventMsg.SyncPlayNoticeList.Count > 0)
                                {
                                    if (cc[MonSelNum] != null)
                                    {
                                        // The send result is not checked and the send is not
                                        // retried, unlike the start notice.
                                        cc[MonSelNum].sendmessage(sendEventMsg);
                                        // The list is cleared only after sendmessage returns. When
                                        // cc has no connection for this monitor, the built list is
                                        // dropped without being sent.
                                        sendEventMsg.SyncPlayNoticeList.Clear();
                                        sendEventMsg.SyncPlayNoticeList = null;
                                        sendEventMsg = null;
                                    }
                                }
                                else
                                {
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4149);
                                        // This is the same fixed DVRPlaySyncControl call that
                                        // function 18 makes. After it, every channel selected on
                                        // the SYNC tab is set back to WAITINGLIVE.
                                        m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                                        OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.Info);

                                        monlist = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                                        foreach (int nCh in monlist)
                                        {
                                            Ppanel.setPlayStatus(nCh, PlayStatus.WAITINGLIVE);
                                        }
                                    }
                                    else
                                    {
                                        // The off-thread copy shows the message, makes the m_mpu
                                        // call and resets the statuses in the same order.
                                        this.Dispatcher.Invoke(
                                         new System.Action(() =>
                                         {
                                             MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4149);
                                             m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                                             OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.Info);

                                             monlist = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                                             foreach (int nCh in monlist)
                                             {
                                                 Ppanel.setPlayStatus(nCh, PlayStatus.WAITINGLIVE);
                                             }
                                         }));
                                    }
                                }
                                sendEventMsg = null;
                            }
                            break;

                        // Function 15 is a playback position update. Sync mode 0 is single
                        // playback; any other value is synchronized playback.
                        case 15://再生位置情報更新通知
                            if (eventMsg.PlayTimeNotice != null)
                            {
                                // SyncMode selects the tab whose selected channels are read, so
                                // the same value decides both the channel list and which branch
                                // below runs.
                                monlist = Ppanel.getSelectedMonID(eventMsg.PlayTimeNotice.SyncMode); // PlaybackType
                                if (eventMsg.PlayTimeNotice.SyncMode == (int)TabIndexes.INSTANT)
                                {
                                    // With no selected channel in single mode, only the timeline
                                    // is redrawn with the reported time.
                                    if (monlist.Length > 0)
                                    {
                                        // monlist.Length is read directly, so getSelectedMonID is
                                        // expected to return an array here, possibly an empty one.
                                        switch (eventMsg.PlayTimeNotice.PlayMode)
                                        {
                                            case (int)PLAY_MODE.STOP:
                                            // Mode 2 locks the slider the same way as STOP.
                                            case 2:
                                                // Ppanel calls in this branch are made straight from
                                                // the calling thread with no dispatcher step, unlike
                                                // the timeline redraw in the empty-selection branch.
                                                Ppanel.opeSliderLock(Ppanel.PLAYSTATUS_STOP, (int)TabIndexes.INSTANT);
                                                break;

                                            case (int)PLAY_MODE.PLAY:
                                                // The reported channel is shifted by homeMonitorID
                                                // in the same way as in function 3, and
                                                // MonCamDvrStatusCache is passed as a whole.
                                                Ppanel.setPlayTimeUpdate(eventMsg.PlayTimeNotice.chNo + homeMonitorID[MonSelNum],
                                                    eventMsg.PlayTimeNotice.PlayDateTime,
                                                    eventMsg.PlayTimeNotice.PlayMode,
                                                    eventMsg.PlayTimeNotice.SyncMode,
                                                    MonCamDvrStatusCache);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        if (this.Dispatcher.CheckAccess())
                                        {
                                            // Only the reported time goes to Ppanel_onTLRenew,
                                            // since no channel is selected that could take a
                                            // status update.
                                            Ppanel_onTLRenew((int)TabIndexes.INSTANT, eventMsg.PlayTimeNotice.PlayDateTime);
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(
                                              new System.Action(() =>
                                              {
                                                  Ppanel_onTLRenew((int)TabIndexes.INSTANT, eventMsg.PlayTimeNotice.PlayDateTime);
                                              }));
                                        }
                                    }
                                }
                                else
                                {
                                    switch (eventMsg.PlayTimeNotice.PlayMode)
                                    {
                                        // In synchronized mode, STOP and plain PLAY both lock the
                                        // slider; only a SYNC report moves the time.
                                        case (int)PLAY_MODE.STOP:
                                        case (int)PLAY_MODE.PLAY:
                                            // Both modes lock the slider on the SYNC tab with
                                            // PLAYSTATUS_STOP, the same call that the INSTANT
                                            // branch makes for its own tab.
                                            Ppanel.opeSliderLock(Ppanel.PLAYSTATUS_STOP, (int)TabIndexes.SYNC);
                                            break;

                                        case (int)PLAY_MODE.SYNC:
                                            Ppanel.setPlayTimeUpdate(eventMsg.PlayTimeNotice.chNo + homeMonitorID[MonSelNum],
                                                eventMsg.PlayTimeNotice.PlayDateTime,
                                                eventMsg.PlayTimeNotice.PlayMode,
                                                eventMsg.PlayTimeNotice.SyncMode,
                                                MonCamDvrStatusCache);
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                // The notice is released after either branch. The lambdas above
                                // ran under a blocking Invoke, so they have finished reading it
                                // before this line.
                                eventMsg.PlayTimeNotice = null;
                            }
                            break;

                        // Function 17 comes from the alarm history playback key. MonDivNotice is
                        // used without a null check.
                        case 17://アラーム履歴再生キーを押下して別GUIから通知を受けた場合。
                            // The division ID and pattern are copied into locals before the
                            // dispatch, so the lambda works from the values read here.
                            var MDiv = eventMsg.MonDivNotice.MonitorDivID; var MPtn = eventMsg.MonDivNotice.MonitorDispPattern;
                            if (this.Dispatcher.CheckAccess())
                            {
                                opeGetDivideStatusForSync(MDiv, MPtn);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                  new System.Action(() =>
                                  {
                                      opeGetDivideStatusForSync(MDiv, MPtn);
                                  }));
                            }
                            break;

                        // Function 18 is a full-screen change. It always ends synchronized
                        // playback on all 16 channels and resets the panel to live with
                        // fast-forward cleared. The notice message is shown only when the flag is
                        // on.
                        case 18://全画面表示時の情報通知(へ変更)
                            if (this.Dispatcher.CheckAccess())
                            {
                                if (eventMsg.OnOff == true)
                                {
                                    //同期再生しますから、「再生時刻の制御変更中です。画面の全的表示しまゐ。しばらくお待ちください。」と言うようにメッセージを追加すると要望されました。
                                    MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4149);
                                }
                                // The DVRPlaySyncControl call and the status reset run whether or
                                // not OnOff is set. The flag only decides whether msg4149 is shown
                                // first.
                                m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                                OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.Info);
                                //アイコンを「ライブ状態」と設定
                                monlist = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                                // Every channel selected on the SYNC tab is set to WAITINGLIVE. An
                                // empty selection changes no status, and SyncFFStatus is still set
                                // to 0.
                                foreach (int nCh in monlist)
                                {
                                    Ppanel.setPlayStatus(nCh, PlayStatus.WAITINGLIVE);
                                }
                                Ppanel.SyncFFStatus = 0;
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                   new System.Action(() =>
                                   {
                                       if (eventMsg.OnOff == true)
                                       {
                                           //同期再生しますから、「再生時刻の制御変更中です。画面の全的表示しまゐ。しばらくお待ちください。」と言うようにメッセージを追加すると要望されました。
                                           MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4149);
                                       }
                                       m_mpu.DVRPlaySyncControl(0, "1111111111111111");
                                       OutputLog.OutputLog("[MPU_CALL]DVRPlaySyncControl(0, 1111111111111111)", LogLevel.Info);
                                       //アイコンを「ライブ状態」と設定
                                       monlist = Ppanel.getSelectedMonID((int)TabIndexes.SYNC);
                                       foreach (int nCh in monlist)
                                       {
                                           Ppanel.setPlayStatus(nCh, PlayStatus.WAITINGLIVE);
                                       }

                                       Ppanel.SyncFFStatus = 0;
                                   }));
                            }
                            break;

                        // Function 19 maps the on/off flag to the audio code: 1 for on, 0 for off.
                        case 19://カメラの音声通知。
                            if (this.Dispatcher.CheckAccess())
                            {
                                short nControlCode;
                                // For example, OnOff true sends 1 and logs controlCode:[1], and
                                // false sends 0.
                                if (eventMsg.OnOff == true)
                                {
                                    nControlCode = 1;
                                }
                                else
                                {
                                    nControlCode = 0;
                                }
                                m_mpu.NWCameraAudio(nControlCode);
                                OutputLog.OutputLog("[MPU_CALL]NWCameraAudio controlCode:[" + nControlCode.ToString() + "]", LogLevel.Info);
                            }
                            else
                            {
                                // The UI-thread copy works out the code from eventMsg.OnOff inside
                                // the lambda, which Invoke runs before it returns.
                                this.Dispatcher.Invoke(
                                   new System.Action(() =>
                                   {
                                       short nControlCode;
                                       if (eventMsg.OnOff == true)
                                       {
                                           nControlCode = 1;
                                       }
                                       else
                                       {
                                           nControlCode = 0;
                                       }
                                       m_mpu.NWCameraAudio(nControlCode);
                                       OutputLog.OutputLog("[MPU_CALL]NWCameraAudio controlCode:[" + nControlCode.ToString() + "]", LogLevel.Info);
                                   }));
                            }

                            break;

                        // Function 20 sends a one-step zoom. Only the sign of Zoom matters, so any
                        // positive value becomes +1, any negative value -1, and 0 sends 0.
                        case 20://Zoomボタン通知を受信した際の処理
                            {
                                // controlType and extValue are always 0, and only controlValue
                                // varies. For example, a Zoom of 5 sends 1, a Zoom of -3 sends -1,
                                // and 0 sends 0.
                                short controlType = 0;
                                short controlValue = 0;
                                short extValue = 0;
                                if (eventMsg.Zoom > 0)
                                {
                                    controlValue = 1;
                                }
                                else if (eventMsg.Zoom < 0)
                                {
                                    controlValue = -1;
                                }


                                if (this.Dispatcher.CheckAccess())
                                {
                                    m_mpu.CameraOneShotZoom(controlType, controlValue, extValue);
                                    OutputLog.OutputLog("[MPU_CALL]CameraOneShotZoom Value:[" + controlValue.ToString() + "]", LogLevel.Info);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          m_mpu.CameraOneShotZoom(controlType, controlValue, extValue);
                                          OutputLog.OutputLog("[MPU_CALL]CameraOneShotZoom Value:[" + controlValue.ToString() + "]", LogLevel.Info);
                                      }));
                                }
                            }
                            break;

                        // Function 21 is a drag zoom. The positions are cast to short, so values
                        // outside the short range wrap. The resolution is fixed at 640.
                        case 21://DragZoom通知を受信した際の処理
                            // All three objects must be present. A missing start or end position
                            // drops the notice without any log line.
                            if (eventMsg.DragZoomData != null &&
                                eventMsg.DragZoomData.StartPosition != null &&
                                eventMsg.DragZoomData.EndPosition != null)
                            {
                                short StartPosX = (short)eventMsg.DragZoomData.StartPosition.PosX;
                                short StartPosY = (short)eventMsg.DragZoomData.StartPosition.PosY;
                                short EndPosX = (short)eventMsg.DragZoomData.EndPosition.PosX;
                                short EndPosY = (short)eventMsg.DragZoomData.EndPosition.PosY;

                                // The positions are logged once before the call and again, with
                                // the resolution, after the call returns.
                                OutputLog.OutputLog("DragZoom StartPosition x:" + StartPosX.ToString() + " y:" + StartPosY.ToString() +
                                                   " EndPosition x:" + EndPosX.ToString() + " y:" + EndPosY.ToString(), LogLevel.Info);
                                if (this.Dispatcher.CheckAccess())
                                {
                                    m_mpu.CameraDragZoom(StartPosX, StartPosY, EndPosX, EndPosY, 640);
                                    OutputLog.OutputLog("[MPU_CALL]CameraDragZoom StartPosX:[" + StartPosX.ToString() + "] StartPosY:[" + StartPosY.ToString() +
                                                "] EndPosX:[" + EndPosX.ToString() + "] EndPosY:[" + EndPosY.ToString() + "] Resolution[640]", LogLevel.Info);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          m_mpu.CameraDragZoom(StartPosX, StartPosY, EndPosX, EndPosY, 640);
                                          OutputLog.OutputLog("[MPU_CALL]CameraDragZoom StartPosX:[" + StartPosX.ToString() + "] StartPosY:[" + StartPosY.ToString() +
                                                "] EndPosX:[" + EndPosX.ToString() + "] EndPosY:[" + EndPosY.ToString() + "] Resolution[640]", LogLevel.Info);
                                      }));
                                }
                            }
                            break;

                        // Function 22 is an end request from a monitor. It is ignored unless this
                        // window is visible and ls.eventType is empty. A running video export,
                        // then a running search, block it with an error dialog; otherwise the end
                        // reason decides between logout and exit.
                        case 22://ASM970MonitorからEND通知を受信した際の処理分け
                            if (IsVisible == true && String.IsNullOrEmpty(ls.eventType))
                            {
                                // An export in progress, meaning m_DownloadOccer is not None,
                                // blocks the end with msg5073 and msg5072. The search check is
                                // reached only when no export is running, so the export check
                                // comes first.
                                if (m_DownloadOccer != (int)DownloadOccer.None)//映像エクスポートダウンロード中
                                {
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        // Nothing records a blocked request, so once the dialog
                                        // closes, ending needs a new notice from the monitor.
                                        ShowDialogMSG(iconSelect.Error, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5073, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5072);
                                    }
                                    else
                                    {
                                        this.Dispatcher.Invoke(
                                          new System.Action(() =>
                                          {
                                              ShowDialogMSG(iconSelect.Error, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5073, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5072);
                                          }));
                                    }
                                }
                                else
                                {
                                    // A running search blocks the end with msg5071 and msg5070, in
                                    // the same dialog form as the export check.
                                    if (Spanel.IsNowSearching == true)
                                    {
                                        if (this.Dispatcher.CheckAccess())
                                        {
                                            ShowDialogMSG(iconSelect.Error, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5071, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5070);
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(
                                              new System.Action(() =>
                                              {
                                                  ShowDialogMSG(iconSelect.Error, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5071, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5070);
                                              }));
                                        }
                                    }
                                    else
                                    {
                                        // An end reason other than NORMAL_LOGOUT or NORMAL_END
                                        // does nothing.
                                        if (eventMsg.EndFromMonitor == EndReason.NORMAL_LOGOUT)
                                        {
                                            if (this.Dispatcher.CheckAccess())
                                            {
                                                // Owned windows are closed before NormalLogout runs,
                                                // so no child window of this window is still open
                                                // during the logout.
                                                opeOwnedWindowClose();
                                                NormalLogout();
                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(
                                                  new System.Action(() =>
                                                  {
                                                      opeOwnedWindowClose();
                                                      NormalLogout();
                                                  }));
                                            }
                                        }
                                        else if (eventMsg.EndFromMonitor == EndReason.NORMAL_END)
                                        {
                                            if (this.Dispatcher.CheckAccess())
                                            {
                                                opeOwnedWindowClose();
                                                // NORMAL_END follows the same order, closing owned
                                                // windows first, but ends with NormalExit instead of
                                                // NormalLogout.
                                                NormalExit();
                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(
                                                  new System.Action(() =>
                                                  {
                                                      opeOwnedWindowClose();
                                                      NormalExit();
                                                  }));
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // Function 23 copies the health check address and port list into
                        // _HlsIPAPortList, replacing the old contents, then empties the incoming
                        // list.
                        case 23://ヘルスチェック通知(ParthNoLoginGUIからヘルスチェック画面表示要求)
                            if (eventMsg.GetHealthStatusReq != null)
                            {
                                // Clear runs first, so an empty incoming list leaves
                                // _HlsIPAPortList empty. IPAPortList is enumerated without a
                                // check, so it is expected to be non-null whenever
                                // GetHealthStatusReq is present.
                                _HlsIPAPortList.Clear();
                                foreach (string ipaPort in eventMsg.GetHealthStatusReq.IPAPortList)
                                {
                                    _HlsIPAPortList.Add(ipaPort);
                                }

                                // The incoming list is emptied after the copy, so from here on the
                                // address and port strings are held only in _HlsIPAPortList.
                                eventMsg.GetHealthStatusReq.IPAPortList.Clear();
                                eventMsg.GetHealthStatusReq.IPAPortList = null;
                                eventMsg.GetHealthStatusReq = null;
                            }
                            break;

                        // Functions 24, 25 and 26 are accepted and change nothing.
                        case 24://バージョン情報通知
                            break;

                        case 25://VISVRバックアップ中断,実行中ダイアログ
                            break;

                        case 26://シーケンス操作
                            break;

                        // Function 28 stops playback. It acts only when the reported view, shifted
                        // by homeMonitorID, is the channel now selected; requests for other
                        // channels are dropped.
                        case 28://カメラ帯域配信の制御 (停止)
                            // m_mpu is checked for null here and in functions 29 to 37, but not in
                            // function 41, which sets ScreenPosition directly.
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    // For example, MonViewNum 2 on a window whose home ID is 16
                                    // gives 18. Playback is stopped and channel 18 set to
                                    // WAITINGLIVE only if 18 is nowSelectedMonitorID.
                                    Int16 monId = (Int16)eventMsg.MonViewNum;
                                    // Int16 addition; a sum above 32767 would wrap.
                                    monId += homeMonitorID[MonSelNum];
                                    if (monId == this.nowSelectedMonitorID)
                                    {
                                        // PLAYCTL_STOP goes to m_mpu with 0 as the second
                                        // argument, and the panel status is changed only after
                                        // that call returns.
                                        m_mpu.DVRPlayControl(PLAYCTL_STOP, 0);
                                        Ppanel.setPlayStatus(monId, PlayStatus.WAITINGLIVE);
                                        OutputLog.OutputLog("[MPU_CALL]DVRPlayControl Stop monId=" + monId, LogLevel.Info);
                                    }
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          Int16 monId = (Int16)eventMsg.MonViewNum;
                                          monId += homeMonitorID[MonSelNum];
                                          if (monId == this.nowSelectedMonitorID)
                                          {
                                              m_mpu.DVRPlayControl(PLAYCTL_STOP, 0);
                                              Ppanel.setPlayStatus(monId, PlayStatus.WAITINGLIVE);
                                              OutputLog.OutputLog("[MPU_CALL]DVRPlayControl Stop monId=" + monId, LogLevel.Info);
                                          }
                                      }));
                                }
                            }
                            break;

                        // Function 29 starts playback, with the same selected-channel check as
                        // function 28.
                        case 29://カメラ帯域配信の制御 (開始)
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Int16 monId = (Int16)eventMsg.MonViewNum;
                                    monId += homeMonitorID[MonSelNum];
                                    if (monId == this.nowSelectedMonitorID)
                                    {
                                        // This uses the same shift and selected-channel check as
                                        // function 28, but sends PLAYCTL_PLAY and sets the channel
                                        // to PLAY.
                                        m_mpu.DVRPlayControl(PLAYCTL_PLAY, 0);
                                        Ppanel.setPlayStatus(monId, PlayStatus.PLAY);
                                        OutputLog.OutputLog("[MPU_CALL]DVRPlayControl Start monId=" + monId, LogLevel.Info);
                                    }
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          Int16 monId = (Int16)eventMsg.MonViewNum;
                                          monId += homeMonitorID[MonSelNum];
                                          if (monId == this.nowSelectedMonitorID)
                                          {
                                              m_mpu.DVRPlayControl(PLAYCTL_PLAY, 0);
                                              Ppanel.setPlayStatus(monId, PlayStatus.PLAY);
                                              OutputLog.OutputLog("[MPU_CALL]DVRPlayControl Start monId=" + monId, LogLevel.Info);
                                          }
                                      }));
                                }
                            }
                            break;

                        // Function 30 sends the fixed camera control for the home position.
                        case 30://カメラのホームボジションへの移動
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    // The arguments are fixed, and nothing from the notice is
                                    // used.
                                    m_mpu.CameraControl(0, 0, 0, 1000, 10, 0);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                      new System.Action(() =>
                                      {
                                          m_mpu.CameraControl(0, 0, 0, 1000, 10, 0);
                                      }));
                                }
                            }
                            break;

                        // Function 31 is accepted and changes nothing.
                        case 31://ユーザーGUIからの連動再生通知
                            break;

                        /// 再生・ＦＦ・ＦＲ・Ｒ通知設定
                        case 32:
                            // Functions 32 to 37 call Ppanel's play, fast-forward, rewind,
                            // reverse, pause and stop click handlers directly. Each call passes
                            // this window as the sender and null as the event arguments, and runs
                            // on the UI thread.
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnPlay_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnPlay_Click(this, null);
                                    }));
                                }
                            }
                            break;
                        case 33:
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnFF_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnFF_Click(this, null);
                                    }));
                                }
                            }
                            break;
                        case 34:
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnRew_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnRew_Click(this, null);
                                    }));
                                }
                            }
                            break;
                        case 35:
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnReverse_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnReverse_Click(this, null);
                                    }));
                                }
                            }
                            break;
                        case 36:
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnPause_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnPause_Click(this, null);
                                    }));
                                }
                            }
                            break;
                        case 37:
                            if (this.m_mpu != null)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    Ppanel.btnStop_Click(this, null);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        Ppanel.btnStop_Click(this, null);
                                    }));
                                }
                            }
                            break;

                        // Function 38 registers a face. SelectedFace is used without a null check.
                        case 38://顔登録通知
                            if (this.Dispatcher.CheckAccess())
                            {
                                // The face image, the operation number and the X, Y, W and H of
                                // the face rectangle are passed unchanged to UCRegistFaceImageCall
                                // on the UI thread.
                                UCRegistFaceImageCall(eventMsg.SelectedFace.SelectedFaceImage, eventMsg.SelectedFace.OperateNo, eventMsg.SelectedFace.FacePosX, eventMsg.SelectedFace.FacePosY, eventMsg.SelectedFace.FacePosW, eventMsg.SelectedFace.FacePosH);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                new System.Action(() =>
                                {
                                    UCRegistFaceImageCall(eventMsg.SelectedFace.SelectedFaceImage, eventMsg.SelectedFace.OperateNo, eventMsg.SelectedFace.FacePosX, eventMsg.SelectedFace.FacePosY, eventMsg.SelectedFace.FacePosW, eventMsg.SelectedFace.FacePosH);

                                }));
                            }
                            break;

                        case 41://PCの全画面表示の表示位置通知
                            // Function 41 is applied straight from the calling thread, with no
                            // dispatcher step.
                            m_mpu.ScreenPosition = eventMsg.ScreenPosition;
                            break;

                        case 42:
                            break;

                        case 43://自動追尾魚眼潜望鏡魚眼設定
                            // Function 43 copies OnOff into AvailableFisheyeCropCameraControl on
                            // the calling thread, with no dispatcher step.
                            m_Ipanel.AvailableFisheyeCropCameraControl = eventMsg.OnOff;
                            break;

                        case 44:
                            // Function 44 hands MonitorImageSnapShot to Lpanel.SetImage on the UI
                            // thread exactly as received, with no check for null.
                            if (this.Dispatcher.CheckAccess())
                            {
                                Lpanel.SetImage(eventMsg.MonitorImageSnapShot);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(
                                new System.Action(() =>
                                {
                                    Lpanel.SetImage(eventMsg.MonitorImageSnapShot);
                                }));
                            }
                            break;
                        // Function 45 merges cropping settings from a monitor. Only keys already
                        // known here are taken. A setting whose base resolution is outside the
                        // supported range is removed instead of kept.
                        case 45:
                            if (eventMsg.CroppingInfos != null)
                            {
                                // SendAllMonitor becomes true once at least one incoming key
                                // matches a known key, whether that entry was then stored or
                                // removed.
                                bool SendAllMonitor = false;
                                // For example, with incoming keys A and B where only A is already
                                // known, A is checked and then stored or removed, and B is
                                // skipped. SendAllMonitor becomes true because of A.
                                foreach (string key in eventMsg.CroppingInfos.Keys)
                                {
                                    // Base width and height are read from Crop5A_ID1 of the
                                    // incoming entry.
                                    if (CroppingSettings.Infos.ContainsKey(key) == true)
                                    {
                                        int baseWidth = eventMsg.CroppingInfos[key].Crop5A_ID1.BaseWidth;
                                        int baseHeight = eventMsg.CroppingInfos[key].Crop5A_ID1.BaseHeight;
                                        if (ClsCroppingFunc.IsSupportCroppingResolution(baseWidth, baseHeight, Lpanel.CroppingCommonSettings.Info.SuportResolutionWidth, Lpanel.CroppingCommonSettings.Info.SuportResolutionHeight) == true)
                                        {
                                            // The incoming entry object replaces the stored one by
                                            // reference, so Infos now holds the object that
                                            // arrived with the notice.
                                            CroppingSettings.Infos[key] = eventMsg.CroppingInfos[key];
                                        }
                                        else
                                        {
                                            //対応範囲外だった設定は捨てる
                                            CroppingSettings.Infos.Remove(key);
                                        }
                                        // A key of the form "a b" is saved to the microSD target
                                        // using its two parts; keys with any other shape are
                                        // changed in memory but not saved.
                                        string[] splitKey = key.Split(' ');
                                        // For example, a key "x y" is saved with "x" and "y",
                                        // while a key containing two spaces splits into three
                                        // parts and is not saved. Save is called after a removal
                                        // as well as after a store.
                                        if (splitKey != null && splitKey.Length == 2)
                                        {
                                            CroppingSettings.Save(splitKey[0], splitKey[1], ASM970.control.GUI.LPanel.ClsCroppingSettings.SaveTargetType.microSDOnly);
                                        }
                                        SendAllMonitor = true;
                                    }
                                }
                                if (SendAllMonitor == true)
                                {
                                    // The display update runs only when a known key arrived, and
                                    // it runs before CheckDisplayableCroppingSetting.
                                    Lpanel.UpdateCroppingSettingDisp();
                                }
                                // Runs on every function 45 notice, even when no known key
                                // arrived.
                                Lpanel.CheckDisplayableCroppingSetting();
                                if (SendAllMonitor == true)
                                {
                                    // When anything changed, the full settings are sent to every
                                    // connected monitor, including the one that sent them, so all
                                    // monitors show the same cropping settings.
                                    for (int monIndex = 0; monIndex < CCNumber; monIndex++)
                                    {
                                        // CCNumber bounds the loop, so cc is expected to have at
                                        // least CCNumber entries. Monitors with no connection are
                                        // skipped.
                                        if (cc[monIndex] != null)
                                        {
                                            EventObj cropEventState = new EventObj();
                                            try
                                            {
                                                cropEventState.EventNo = 0;
                                                cropEventState.FunctionNo = 45;
                                                // Each monitor receives the whole live Infos
                                                // dictionary, with all replacements and removals
                                                // applied, not only the keys that changed.
                                                cropEventState.CroppingInfos = CroppingSettings.Infos;
                                                cc[monIndex].sendmessage(cropEventState);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failed send to one monitor is only traced; the
                                                // loop goes on to the next monitor.
                                                Trace.WriteLine("NotifyCroppingSetting() Exeption:" + ex.ToString());
                                            }
                                            cropEventState.CroppingInfos = null;
                                            cropEventState = null;
                                        }
                                    }
                                }
                            }
                            break;
                        case 46:
                            // Function 46 shows or hides the cropping tab of the simple operation
                            // view from IsDisplayableCroppingSetup, on the calling thread.
                            if (eventMsg.IsDisplayableCroppingSetup == true)
                            {
                                Lpanel.showSimpleOperationCroppingTab();
                            }
                            else
                            {
                                Lpanel.hideSimpleOperationCroppingTab();
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                // An error report from a monitor. Network API errors get a text from m_Error, and
                // an empty text is not shown; other errors show the monitor's own message.
                case 1://ASM970Monitorからのエラー通知の場合
                    if (eventMsg.ErrorNotice != null)
                    {
                        // An OccurredError equal to PSAPI takes the lookup path. When m_Error is
                        // null, nothing is shown for that error.
                        if (eventMsg.ErrorNotice.OccurredError == (int)ErrorType.PSAPI)//PSAPIError通知
                        {
                            if (m_Error != null)
                            {
                                // opeOutputPSAPIError turns the error code and the address read
                                // before the switch into display text.
                                string msg = m_Error.opeOutputPSAPIError(eventMsg.ErrorNotice.ErrorCode, errIPAdd);
                                if (!String.IsNullOrEmpty(msg))
                                {
                                    MsgDisplay(msg);
                                }
                                msg = null;
                            }
                        }
                        else
                        {
                            //ERROR情報取得
                            OutputLog.OutputLog("errorDescription:" + eventMsg.ErrorNotice.ErrorMes, LogLevel.Error);
                            // Every error other than PSAPI is both logged and shown, using the
                            // monitor's own message text.
                            MsgDisplay(eventMsg.ErrorNotice.ErrorMes);
                            // When the monitor window could not be created, any leftover monitor
                            // process is killed. The UI timer is then started with tag -2.
                            if (eventMsg.ErrorNotice.ErrorCode == (Int32)ErrorDetail.MONITOR_INIT_ERROR)//monitorの作成に失敗の場合
                            {
                                //念のために、個体に「ASM970Monitor」プロセスの削除を実施する
                                opeKillProcess(Path.GetFileNameWithoutExtension(STR_ASM970MONITOR));

                                // The process is killed using the monitor executable constant's
                                // file name without its extension, which is the form that process
                                // names take. Only after that is the timer started with tag -2,
                                // which differs from the tag 1 used after layout saves.
                                controlUITimer.Tag = -2;
                                controlUITimer.Start();
                            }
                        }
                        //データの開放
                        eventMsg.ErrorNotice = null;
                    }
                    break;
                default:
                    break;
            }
            // Both locals are set to null on every path. This drops only the method's own
            // references, because the caller's reference to the message is a separate copy of the
            // reference.
            monlist = null;
            eventMsg = null;//データの開放
        }
    }
}
