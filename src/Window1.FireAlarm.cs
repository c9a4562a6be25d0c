/*
 * Manages the main window's fire alarm and face matching side: full-screen toggling, a background
 * poll that keeps the MPU connection alive, relaying data to connected monitors, and handling the
 * fire alarm window's events. ASC970CheckThread_DoWork waits about 60 seconds, then either reads
 * the controller date or starts a logon on the UI thread through loginOnBackground. The completion
 * handler restarts the poll until ls.eventType is set. mainIPALogonFlg, backIPALogonFlg and
 * fExecloginOnBackground are shared by these methods and decide whether the main or backup address
 * is tried next. Events from falm and m_frmFm are marshalled to the dispatcher before they touch
 * panels or the MPU.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FRPanel;
using ASM970.control.GUI.RPanel;
using ASM970.Lib.Alarm;
using ASM970.Lib.FireAlarmPaser;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;
using SX850Lib;
using OutputCtrLog = ASM970.Lib.WriteLog;
namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, IDisposable
    {

#region 初期化
        /// <summary>
        /// Toggles between a borderless maximized window and a bordered normal window, then resizes
        /// the child windows to the new ActualWidth. Nothing happens while the folder select dialog
        /// is open. A window maximized with its border still shown is not Normal, so it also
        /// returns to the bordered Normal state.
        /// </summary>
        private void ChangeFullScreen()
        {
            // Skipping the toggle while the dialog is open keeps the window state unchanged
            // underneath it.
            if (Rpanel.FolderSelectDlgState == false)
            {
                // Only the Normal state becomes full screen. The maximize/minimize icon flag is
                // passed as false in full screen and true otherwise.
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.WindowState = WindowState.Maximized;
                    m_Ipanel.setWindowMaxMinIcon(false);
                }
                else
                {
                    this.WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;
                    this.WindowState = WindowState.Normal;
                    m_Ipanel.setWindowMaxMinIcon(true);
                }

                //Jumping対応
                this.Mpanel.SetReArrangeIcon();

                // A zero Width marks the face matching window as not yet laid out, so SetWidth is
                // skipped for it. The second flag tells SetWidth whether the window is now in the
                // Normal state.
                if (!m_blnFaceWindow)
                {
                    if (m_frmFm.Width != 0.0)
                    {
                        m_frmFm.SetWidth(this.ActualWidth, this.WindowState == WindowState.Normal);
                    }
                }

                if (m_frmFm.Width != 0.0)
                {
                    m_frmFm.SetWidth(this.ActualWidth, this.WindowState == WindowState.Normal);
                }
                // The fire alarm window is resized on every toggle, whatever its width.
                falm.SetWidth(this.ActualWidth, this.WindowState == WindowState.Normal);
            }
        }

        /// <summary>
        /// Pairs with ASC970CheckThread_DoWork. The Result it sets (null, 0 or the controller date)
        /// decides here whether ASC970CheckThread is started again.
        /// </summary>
        private void ASC970CheckThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null Result ends polling for good. Any other result, or an exception thrown by the
            // poll (Result is then not read, as reading it would rethrow), restarts the worker only
            // while no event type is set. RunWorkerAsync is allowed here because the worker is no
            // longer busy when this handler runs.
            if ((e.Error != null || e.Result != null) && (ls != null))
            {
                // A 0 result means the poll found no MPU connection and may have started a logon.
                // Any other result is the controller date from a successful read. Both cases
                // restart the poll the same way.
                if (e.Error != null || e.Result.Equals(0))
                {
                    // エラーが発生したとき
                    if (string.IsNullOrEmpty(ls.eventType))
                    {
                        // 意図して停止させたとき、もしくはログアウト処理中はここを通らない
                        ASC970CheckThread.RunWorkerAsync();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ls.eventType))
                    {
                        ASC970CheckThread.RunWorkerAsync();
                    }
                }
            }
            e = null;

        }

        /// <summary>
        /// Runs on the worker thread. It waits 30 × 2 s, about 60 s, checking ls.eventType before
        /// each sleep so a stop request ends the wait within 2 s. It then reads the controller date
        /// if connected, or starts a reconnect.
        /// </summary>
        private void ASC970CheckThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Counts the sleeps during which a background logon was still marked as running. The
            // count is used only after the loop.
            int trial_cnt = 0;

            for (int i = 30; i > 0; i--)
            {
                if (!string.IsNullOrEmpty(ls.eventType))
                {
                    e.Result = null;
                    return;
                }
                Thread.Sleep(2000);

                //ログオン試行中は約60秒までログオンの試行を行う
                if (fExecloginOnBackground)
                {
                    trial_cnt++;
                }
            }

            //ログオン試行が30回(約60秒）を越えても失敗している場合は、強制的にログオン試行を停止する。
            if (trial_cnt >= 30)
            {
                fExecloginOnBackground = false;
            }

            // When m_XMLs is null but the link is up, the else branch neither reads the date nor
            // reconnects. It just returns 0, so polling continues.
            if ((m_XMLs != null) && this._fConnectMPU)
            {
                e.Result = m_XMLs.getControllerDate;
            }
            else
            {
                //再接続を試みる。
                if (this._fConnectMPU == false)
                {
                    // A second check here, because ls.eventType may have been set during the final
                    // sleep.
                    if (!string.IsNullOrEmpty(ls.eventType))
                    {
                        e.Result = null;
                        return;
                    }

                    // loginOnBackground changes MPU settings and shared flags, so it always runs
                    // on the dispatcher thread. Dispatcher.Invoke blocks the worker until the
                    // logon call returns.
                    if (this.Dispatcher.CheckAccess())
                    {
                        // When both addresses have been tried, both flags are cleared so the cycle
                        // starts again with the main address. Example with a backup set: poll 1
                        // logs on to main, poll 2 to backup, poll 3 resets and logs on to main
                        // again.
                        if (this.mainIPALogonFlg && this.backIPALogonFlg)
                        {
                            //ログオン済みのフラグがセットされている場合はOFF
                            this.mainIPALogonFlg = false;
                            this.backIPALogonFlg = false;
                        }
                        loginOnBackground();
                    }
                    else
                    {
                        Action action = () =>
                        {
                            if (this.mainIPALogonFlg && this.backIPALogonFlg)
                            {
                                //ログオン済みのフラグがセットされている場合はOFF
                                this.mainIPALogonFlg = false;
                                this.backIPALogonFlg = false;
                            }
                            loginOnBackground();
                        };
                        this.Dispatcher.Invoke(action);
                    }
                }

                // 0 tells the completion handler that no date was read, and the worker is
                // restarted.
                e.Result = 0;
            }
        }

#endregion

        /// <summary>
        /// Calls the Dispose(bool) overload, then suppresses finalization because cleanup has
        /// already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closing the window triggers disposal.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Writes mode into the LoginAfterForceLogout value under the server key in the registry.
        /// </summary>
        private void setForceLoginFlgToRegistry(string mode)
        {
            // 書き換える
            ClsRegAccess RegOBJ = new ClsRegAccess();
            RegOBJ.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Server", "LoginAfterForceLogout", mode);
            RegOBJ = null;
        }

        /// <summary>
        /// Sends one logon to the main address or, if main has already been tried, to the backup
        /// address. The flags record which addresses were tried. Only one logon may be pending:
        /// while fExecloginOnBackground is true, further calls only log and return.
        /// </summary>
        private void loginOnBackground()
        {
            if (fExecloginOnBackground == true)
            {
                this.OutputLog.OutputLog("[CALL] loginOnBackground Duplicate logon. ignore.", OutputCtrLog.LogLevel.INFO);
                return;
            }

            ClsRegAccess RegOBJ = new ClsRegAccess();
            // Both addresses are read from the registry on every call, so changed settings take
            // effect on the next attempt.
            string strIPA_Main = RegOBJ.getRegIpData("SOFTWARE\\Lorvolin\\ASM970\\Server", "MainIPA");
            string strIPA_Back = RegOBJ.getRegIpData("SOFTWARE\\Lorvolin\\ASM970\\Server", "BackupIPA");
            RegOBJ = null;

            // ControllerID is set to 0 before each logon.
            this.m_mpu.ControllerID = 0;

            // With no backup address, the backup counts as already tried. Example: main tried,
            // then the next DoWork round sees both flags set, clears them, and this line sets
            // backup again, so only main is ever retried.
            if (string.IsNullOrEmpty(strIPA_Back))
            {
                // バックアップ系が未設定の場合はスキップ
                this.backIPALogonFlg = true;
            }

            // Main comes first. Alarm change notification is enabled before LogOn is sent, and the
            // main flag and the pending flag are both set once the logon is sent.
            if (this.mainIPALogonFlg == false)
            {
                this.m_mpu.IPRemoteAddress = strIPA_Main;

                //アラーム受信の有効化
                this.m_mpu.NotifyAlmChange = true;

                //ログオン送出
                this.m_mpu.LogOn(UserID, PassWD);
                this.mainIPALogonFlg = true;
                this.fExecloginOnBackground = true;

                this.OutputLog.OutputLog("[CALL] loginOnBackground LogOn to main IPRemoteAddress = " + m_mpu.IPRemoteAddress, OutputCtrLog.LogLevel.INFO);
            }
            else if ((this.backIPALogonFlg == false) && !string.IsNullOrEmpty(strIPA_Back))
            {
                this.m_mpu.IPRemoteAddress = strIPA_Back;

                //アラーム受信の有効化
                m_mpu.NotifyAlmChange = true;

                //ログオン送出
                this.m_mpu.LogOn(UserID, PassWD);
                this.backIPALogonFlg = true;
                this.fExecloginOnBackground = true;

                this.OutputLog.OutputLog("[CALL] loginOnBackground LogOn to backup IPRemoteAddress = " + m_mpu.IPRemoteAddress, OutputCtrLog.LogLevel.INFO);
            }
        }

        /// <summary>
        /// IPAドレスをクライアントに通知 
        /// </summary>
        private void SendServerIPAtoMon(string ServerIPA)
        {
            // Each slot below CCNumber whose cc entry is not null receives its own message.
            for (int i = 0; i < CCNumber; i++)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj msg = new ASM970.Lib.RemoteTransObject.EventObj();
                    // A send failure is swallowed per monitor, so one failed send does not stop
                    // delivery to the rest.
                    try
                    {
                        msg.EventNo = 0;
                        msg.FunctionNo = 26;
                        msg.ServerIPA = ServerIPA;

                        //モニタへ送信
                        cc[i].sendmessage(msg);
                    }
                    catch (Exception)
                    {
                    }
                    msg = null;

                }
            }
        }

        /// <summary>
        /// Forwards recorder status, history and backup recorder XML, together with the unit's
        /// structure XML, to every connected monitor as function number 27.
        /// </summary>
        private void RecRdd_NotifyMonitor(Int16 unitId, string xmlStr_RecRddStatus, string xmlStr_RecRddHistory, string xmlStr_BackupRecorder)
        {
            // レスポンスからUnitXMLを取得
            string xmlStr_MainRecorder;

            ResultDat rslt = m_XMLs.getStructureList((int)XmlCmd.XMCUnit, 0, unitId);
            // If the unit structure is empty, nothing is sent to any monitor.
            if (string.IsNullOrEmpty(rslt.XmlData))
            {
                rslt = null;
                return;
            }
            xmlStr_MainRecorder = rslt.XmlData;
            rslt = null;

            //モニタをみつけて、結果を返す 
            for (int i = 0; i < CCNumber; i++)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj msg = new ASM970.Lib.RemoteTransObject.EventObj();
                    msg.EventNo = 0;
                    msg.FunctionNo = 27; // 録画装置情報
                    msg.RecRddNotify = new ASM970.Lib.RemoteTransObject.ClsRecRddNotify();
                    try
                    {
                        msg.RecRddNotify.xml_unitNumber         = unitId;
                        msg.RecRddNotify.xmlStr_MainRecorder    = xmlStr_MainRecorder;
                        msg.RecRddNotify.xmlStr_RecRddStatus    = xmlStr_RecRddStatus;
                        msg.RecRddNotify.xmlStr_RecRddHistory   = xmlStr_RecRddHistory;
                        msg.RecRddNotify.xmlStr_BackupRecorder  = xmlStr_BackupRecorder;

                        //モニタへ送信
                        cc[i].sendmessage(msg);
                    }
                    catch (Exception)
                    {
                    }
                    msg.RecRddNotify = null;
                    msg = null;

                }
            }

            xmlStr_MainRecorder = null;
        }

        /// <summary>
        /// Sets Ppanel.canShowStepWindow for the given camera. It is false only when the recorder
        /// lookup succeeds and returns DeviceType 0. A cameraID of -1, a null recorder or a lookup
        /// exception leaves it true.
        /// </summary>
        private void setStepSpeedWindowVisible(Int16 UnitID, int cameraID)
        {
            bool canshow = true;
            if(cameraID != -1)
            {
                try
                {
                    // This lookup throws or returns null for unknown cameras, and both cases keep
                    // canshow true.
                    clsRecorder rec = m_XMLs.getRecorderInfo(UnitID, cameraID);
                    if (rec != null)
                    {
                        if (rec.DeviceType == 0)
                        {
                            // 通常カメラ
                            canshow = false;
                        }

                        rec = null;
                    }
                }
                catch (Exception)
                {}
            }

            try
            {
                this.Ppanel.canShowStepWindow = canshow;
            }
            catch (Exception)
            {}

        }

        /// <summary>
        /// Wires the fire alarm window's events, plus fireLog's end-of-search event, to the
        /// handlers below. When falm is null nothing is subscribed, including fireLog. Each call
        /// adds every handler again, so a second call would make each event run its handler twice.
        /// </summary>
        private void FR_SetupEvent()
        {
            OutputLog.OutputLog("[CALL]FR_SetupEvent", OutputCtrLog.LogLevel.INFO);
            if (falm == null)
            {
                OutputLog.OutputLog("[CALL]FR_SetupEvent: Error: fire alarm window is null", OutputCtrLog.LogLevel.INFO);
                return;
            }
            falm.VideoControl += falm_VideoControl;
            falm.FireAlarmListChanged += falm_FireAlarmListChanged;
            falm.FRSAlarmlogQuery += falm_FRSAlarmlogQuery;
            fireLog.FRSEndEvent += fireLog_FRSEndEvent;
            falm.FRDownloadControl += falm_FRDownloadControl;
            falm.FRDownloadCancel += falm_FRDownloadCancel;
            falm.onProhibit += falm_onProhibit;
            falm.onFtpMassegeNotify += falm_onFtpMassegeNotify;
            falm.onChangeDownloadStatus += falm_onChangeDownloadStatus;
            falm.onLogOutput += falm_onLogOutput;
            falm.onHelpClick += falm_onHelpClick;
            falm.ConnectStateChanged += falm_ConnectStateChanged;
        }

        /// <summary>
        /// Shows a connect or disconnect message with the unit ID appended. A null argument or any
        /// exception produces no message.
        /// </summary>
        private void falm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (e.Connected == true)
                    {
                        MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg5204 + e.UnitID.ToString());
                    }
                    else
                    {
                        MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg5205 + e.UnitID.ToString());
                    }

                }
            }
            catch
            {
            }
        }
        private void falm_onHelpClick(object sender, RoutedEventArgs e)
        {
            falm.ShowHelp(m_model);
        }

        /// <summary>
        /// The sender carries the log text. A null sender is not logged.
        /// </summary>
        private void falm_onLogOutput(object sender, EventArgs e)
        {
            if (sender != null)
            {
                OutputLog.OutputLog((string)sender, OutputCtrLog.LogLevel.INFO);
            }
        }

        /// <summary>
        /// The sender is a boolean. True marks a fire alarm download as running and disables
        /// downloads in Rpanel and SRpanel. False clears the marker and enables them again.
        /// falm_FRDownloadControl checks this marker before starting another download.
        /// </summary>
        private void falm_onChangeDownloadStatus(object sender, EventArgs e)
        {
            bool oped = (bool)sender;
            if (oped == true)
            {
                m_DownloadOccer = (int)DownloadOccer.Fire;
            }
            else
            {
                m_DownloadOccer = (int)DownloadOccer.None;
            }
            Rpanel.setChangeDownloadEnable(!oped);
            SRpanel.setDownloadEnable(!oped);

        }

        private void falm_onFtpMassegeNotify(object sender, EventArgs e)
        {
            MsgDisplay((string)sender);
        }

        private void falm_onProhibit(object sender, EventArgs e)
        {
            m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
        }

        /// <summary>
        /// Logs the requested download and starts it only when no other download is marked in
        /// m_DownloadOccer. A refused request is only logged.
        /// </summary>
        private void falm_FRDownloadControl(object sender, FRDownloadParamEventArgs e)
        {
            if (e != null)
            {
                string detail = "";
                // Builds one detail entry per item. Two cameras give ", Camera=3 StartTime=… ,
                // Camera=5 StartTime=…" after the duration.
                foreach (ASM970.control.GUI.FRPanel.FRDownLoadListItem item in e.downloadList)
                {
                    detail += (", Camera=" + item.camId.ToString() + " StartTime=" + item.startTime.ToString());
                }
                OutputLog.OutputLog("[EVENT]falm_FRDownloadControl Download Control Event. DurationMin=" + e.downloadDurationMin.ToString() + detail, OutputCtrLog.LogLevel.INFO);
                if (m_DownloadOccer != (int)DownloadOccer.None)
                {
                    OutputLog.OutputLog("[CALL]falm_FRDownloadControl Could not execute download", OutputCtrLog.LogLevel.INFO);
                }
                else
                {
                    falm.PrepareDownload(e);
                }
            }
        }
        private void falm_FRDownloadCancel(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]falm_FRDownloadCancel Download Cancel Event", OutputCtrLog.LogLevel.INFO);
            falm.opeDownloadCancel();
        }

        /// <summary>
        /// Completes a search that falm_FRSAlarmlogQuery started. It shows a "no results" message
        /// for a count of 0, or a message with the count otherwise. It then passes the results to
        /// falm and ends its query state.
        /// </summary>
        private void fireLog_FRSEndEvent(object sender, FRSEndEventArg e)
        {
            if (e != null)
            {
                OutputLog.OutputLog("[EVENT]fireLog_FRSEndEvent count=" + e.Count.ToString() + " LogKind=" + e.LogKind.ToString(), OutputCtrLog.LogLevel.INFO);
                if (e.Count == 0)
                {
                    MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4147);
                }
                else
                {
                    MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4144 + e.Count.ToString() + ASM970.control.GUI.MainWindow.Properties.Resources.msg4145);
                }
                falm.UpdateLog(e.LogKind, e.Count, e.Result);
                falm.FinishLogQuery(e.LogKind);

            }
        }

        /// <summary>
        /// Returns true when the own unit's fire alarm unit list has a FireAlarmUnit whose
        /// ASC970UnitID attribute equals unitID as a decimal string. The match is textual, so "05"
        /// would not match 5. An ErrorCode of -1 returns false.
        /// </summary>
        private bool HasFireUnitByMPU(int unitID)
        {
            bool has = false;
            Int16 MPU_ID = m_XMLs.UnitID;
            ResultDat rslt = m_XMLs.getStructureList((int)XmlCmd.XMCFireAlarmUnit, 0, MPU_ID);
            if (rslt.ErrorCode != -1)
            {
                XElement xml = XElement.Parse(rslt.XmlData);
                var ie = xml.Descendants("FireAlarmUnit").
                    Where(n => (string)n.Attribute("ASC970UnitID") == unitID.ToString());
                if (ie.Count() > 0)
                {
                    has = true;
                }
                ie = null;
                xml = null;
            }
            rslt = null;
            return has;
        }


        /// <summary>
        /// Starts a fire alarm log search across every unit that has fire alarm units. Each early
        /// exit calls falm.ErrorDisplay and FinishLogQuery. A started search is finished later in
        /// fireLog_FRSEndEvent.
        /// </summary>
        private void falm_FRSAlarmlogQuery(object sender, FRSAlarmlogEventArg e)
        {
            OutputLog.OutputLog("[EVENT]falm_FRSAlarmlogQuery", OutputCtrLog.LogLevel.INFO);

            // Only one search may run. Error code 1 is shown while Spanel is searching.
            if (Spanel.IsNowSearching)
            {
                falm.ErrorDisplay(1);
                falm.FinishLogQuery(e.skind);
            }
            else
            {
                // The MPU list is rebuilt from scratch for every query. Each Unit element causes
                // its own XML lookup through HasFireUnitByMPU.
                fireLog.ClearMPUList();
                //ASC970UnitIDを取得する
                ResultDat rslt = m_XMLs.getStructureList((int)XmlCmd.XMCAlarmRoot, 0, (int)m_XMLs.UnitID);
                if (rslt.ErrorCode != -1)
                {
                    XElement xml = XElement.Parse(rslt.XmlData);
                    var ie = xml.Descendants("Unit");
                    foreach (XElement node in ie)
                    {
                        // The explicit int conversion throws if a Unit element lacks its UnitID
                        // attribute.
                        int unitId = (int)(node.Attribute("UnitID"));
                        if (HasFireUnitByMPU(unitId) == true)
                        {
                            string MainIPA = (string)(node.Attribute("MainIPA"));
                            string BackupIPA = (string)(node.Attribute("BackupIPA"));
                            fireLog.AddToMpuList(unitId, MainIPA, BackupIPA);
                        }
                    }
                    ie = null;
                    xml = null;
                    fireLog.DumpMPUList();
                }
                rslt = null;
                // Error code 2 covers both an empty unit list, including a failed root XML query,
                // and a non-zero StartSearch result.
                if (fireLog.IsEmptyMPUList() == true)
                {
                    falm.ErrorDisplay(2);
                    falm.FinishLogQuery(e.skind);

                }
                else
                {
                    fireLog.StartDttm = e.startTime;
                    fireLog.EndDttm = e.endTime;
                    fireLog.zone = e.zone;
                    fireLog.addr = e.addr;
                    fireLog.sKind = e.skind;
                    OutputLog.OutputLog("[CALL]falm_FRSAlarmlogQuery Start search. StartDTTM=" + fireLog.StartDttm.ToString() + " EndDttm=" + fireLog.EndDttm.ToString() + " Zone=" + fireLog.zone + " Addr=" + fireLog.addr + " sKind=" + fireLog.sKind.ToString(), OutputCtrLog.LogLevel.INFO);
                    if (fireLog.StartSearch() == 0)
                    {
                        MsgDisplay(ASM970.control.GUI.MainWindow.Properties.Resources.msg4146);
                    }
                    else
                    {
                        falm.ErrorDisplay(2);
                        falm.FinishLogQuery(e.skind);

                    }

                }
            }
        }
        /// <summary>
        /// The list can change on a non-UI thread. Invoke blocks the caller at Render priority
        /// until the list has been processed on the dispatcher.
        /// </summary>
        private void falm_FireAlarmListChanged(object sender, FireAlarmListEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                FR_FireAlarmListChanged(sender, e);
            }
            else
            {
                Action action = () =>
                {
                    FR_FireAlarmListChanged(sender, e);
                };
                this.Dispatcher.Invoke(DispatcherPriority.Render, action);
            }

        }

        /// <summary>
        /// Maps each item's State to a category by substring, and the first matching test wins.
        /// Only items newly added (fAdded) in the Fire category are queued as alarms. For example,
        /// "WaitingForAcknowledge" becomes PreAlarm and is not queued. Isolated, TestMode and Quiet
        /// count as Fire, and unmatched states stay "Other".
        /// </summary>
        private void FR_FireAlarmListChanged(object sender, FireAlarmListEventArgs e)
        {
            int unitId = e.FAUnitID;
            string ipa = e.IPA;
            foreach (FRPanel.FireAlarmListItem item in e.FireAlarmList)
            {
                string category = "Other";
                if (item.State.Contains("Fire"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("PreAlarm"))
                {
                    category = "PreAlarm";
                }
                else if (item.State.Contains("MuchFire"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("HighHeat"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("Isolated"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("WaitingForDependency"))
                {
                    category = "PreAlarm";
                }
                else if (item.State.Contains("WaitingForAcknowledge"))
                {
                    category = "PreAlarm";
                }
                else if (item.State.Contains("WaitingForInvestigation"))
                {
                    category = "PreAlarm";
                }
                else if (item.State.Contains("TestMode"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("RealTestMode"))
                {
                    category = "Fire";
                }
                else if (item.State.Contains("Delayed"))
                {
                    category = "PreAlarm";
                }
                else if (item.State.Contains("Quiet"))
                {
                    category = "Fire";
                }

                if ((category == "Fire") && (item.fAdded == true))
                {
                    string mpuMainIPA = "";
                    string mpuBackIPA = "";
                    // The item is queued only when the fire unit resolves to MPU addresses and the
                    // main address differs from NO_BACKUP_IPA.
                    if (GetMpuIPAbyFireUnitID(unitId, out mpuMainIPA, out mpuBackIPA) && (mpuMainIPA != NO_BACKUP_IPA))
                    {
                        FireLorvolinAlarmItem paraStatus = new FireLorvolinAlarmItem();
                        paraStatus.TimeStamp = item.TimeStamp;
                        // Each date and time part is passed as its decimal string. For example,
                        // month 9 is passed as "9" to ConvStrToBCDByte.
                        paraStatus.b_year = ConvStrToBCDByte(item.TimeStamp.Year.ToString());
                        paraStatus.b_month = ConvStrToBCDByte(item.TimeStamp.Month.ToString());
                        paraStatus.b_day = ConvStrToBCDByte(item.TimeStamp.Day.ToString());
                        paraStatus.b_hour = ConvStrToBCDByte(item.TimeStamp.Hour.ToString());
                        paraStatus.b_min = ConvStrToBCDByte(item.TimeStamp.Minute.ToString());
                        paraStatus.b_sec = ConvStrToBCDByte(item.TimeStamp.Second.ToString());
                         
                        paraStatus.FireUnitID = unitId;
                        paraStatus.FireUnitIPAddr = ipa;
                        paraStatus.Zone = item.Zone;
                        paraStatus.Addr = item.Addr;
                        paraStatus.bCategory = 254;
                        paraStatus.bMesID = 1;
                        paraStatus.mpuPort = 1818;
                        paraStatus.mpuMainIPA = mpuMainIPA;
                        paraStatus.mpuBackIPA = mpuBackIPA;
                        EnqueueMelbetecAlm(ref paraStatus);
                    }
                }
            }
        }
        /// <summary>
        /// Same dispatcher marshalling as falm_FireAlarmListChanged, applied to video commands.
        /// </summary>
        void falm_VideoControl(object sender, VideoControlEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                FR_VideoControl(sender, e);
            }
            else
            {
                Action action = () =>
                {
                    FR_VideoControl(sender, e);
                };
                this.Dispatcher.Invoke(DispatcherPriority.Render, action);
            }
        }
        private void FR_VideoControl(object sender, VideoControlEventArgs e)
        {
            // Only Select and Playback are handled. Any other control value is ignored.
            switch (e.control)
            {
                case FRPanel.eVideoControls.Select:
                    FR_CameraSelect(sender, e);
                    break;
                case FRPanel.eVideoControls.Playback:
                    FR_CameraPlayback(sender, e);
                    break;
            }
        }

        /// <summary>
        /// カメラ再生実行時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FR_CameraPlayback(object sender, VideoControlEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]FR_CameraPlayback", OutputCtrLog.LogLevel.INFO);

            int cam_id = 0;
            int unitID = 0;

            // A camera ID that does not parse as an integer is ignored.
            if (int.TryParse(e.cameraId, out cam_id))
            {
                // An alarm selected in Rpanel has its display confirmation cancelled before
                // playback starts.
                if (this.Rpanel.selectedAlmID() != 0)
                {
                    this.m_mpu.AlarmControl((short)CmdEvent.AlarmDisplayCancel); //確定解除
                }
                if (flgErrorState == false)
                {
                    // Outside global mode the ID packs unit × 100000 + camera. Example: 301234
                    // becomes unit 3, camera 1234. In global mode the whole number is the camera
                    // and the unit is 0.
                    if (m_XMLs.isGlobal == true)
                    {
                        this.lSelPly.camID = cam_id;
                        unitID = 0;
                    }
                    else
                    {
                        this.lSelPly.camID = cam_id % 100000;
                        unitID = cam_id / 100000;
                    }
                    ClsRegAccess CRegOB = new ClsRegAccess();
                    int FR_PrePlayback_sec = CRegOB.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Alarm", "PlaybackPreTime", 5, 0, 30);

                    try
                    {
                        // Playback starts the registry pre-roll seconds before the event. Example:
                        // 5 s before 10:00:05 gives 10:00:00. If subtracting would go before
                        // DateTime.MinValue, AddSeconds throws and the event time is used
                        // unchanged.
                        lSelPly.playTime = e.startDate.AddSeconds(-FR_PrePlayback_sec);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("ASM970.control.GUI.MainWindow.Window1.FR_CameraPlayback [" + ex.ToString() + "]");
                        lSelPly.playTime = e.startDate;
                    }

                    lSelPly.SelectMode = 1; // プレイバックモードを指定
                    this.dst_Select = 0;    // プレイバックを選択

                    // The seven-digit form (301234 becomes "0301234") is compared with the camera
                    // number shown in m_Ipanel. If it matches, playback jumps straight to the
                    // time. Otherwise the camera is selected first, with m_DVRSelectFor set to
                    // SEND_TIME_ST beforehand.
                    if (cam_id.ToString("D7") != m_Ipanel.getCameraNumberText)
                    {
                        this.m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;    //プレイバック
                        {
                            if (m_XMLs.isGlobal == true)
                            {
                                m_mpu.CameraSelect(0, 0, cam_id);
                                OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + cam_id.ToString("D5") + "]", OutputCtrLog.LogLevel.INFO);
                            }
                            else
                            {
                                m_mpu.CameraSelect(0, (short)unitID, cam_id % 100000);
                                OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + unitID.ToString("D2") + "] CameraID [" + (cam_id % 100000).ToString("D5") + "]", OutputCtrLog.LogLevel.INFO);
                            }
                        }
                    }
                    else
                    {
                        playGotoDate();
                    }
                }
            }
        }


        /// <summary>
        /// カメラ選択実行時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FR_CameraSelect(object sender, VideoControlEventArgs e)
        {
            // Selects the camera on the MPU, using the same unit/camera split as playback, then
            // lets the map follow it. Nothing happens in error state or when the ID does not
            // parse.
            if (flgErrorState == false)
            {
                int cam_id = 0;

                if (int.TryParse(e.cameraId, out cam_id))
                {
                    if (!(m_XMLs.isGlobal == true))
                    {
                        int _cameraID = cam_id % 100000;
                        Int16 _unitID = (Int16)(cam_id / 100000);
                        m_mpu.CameraSelect(0, _unitID, _cameraID);
                        OutputLog.OutputLog("[EVENT]FR_CameraSelect, [UnitID:" + _unitID.ToString() + "][CameraID:" + _cameraID.ToString() + "]", OutputCtrLog.LogLevel.INFO);
                        MapSelectByCamID(_unitID, _cameraID);

                    }
                    else
                    {
                        int _cameraID = cam_id;
                        this.m_mpu.CameraSelect(0, 0, _cameraID);
                        OutputLog.OutputLog("[CALL]CameraSelect, [UnitID:0][CameraID:" + _cameraID.ToString("D7") + "]", OutputCtrLog.LogLevel.INFO);
                        MapSelectByCamID(0, _cameraID);
                    }
                }
            }
        }

        /// <summary>
        /// Only when camera–map linking is on: switches the map to the camera's view, then re-marks
        /// icons for every alarm in Rpanel's list with group 1. Types 1 and 3 go to I/O icons by
        /// AlarmID. Camera-device alarms other than type 6 go to camera icons by AlarmSrcID.
        /// </summary>
        private void MapSelectByCamID(int unitId, int camera_id)
        {
            // 全連動ONの場合は、マップを切り替える
            if (isCamMapLink == true)
            {
                Mpanel.MapViewChgFromCamID(camera_id);
                List<AlarmSt> searchAlmLst = Rpanel.searchAlm();
                foreach (AlarmSt c_itm in searchAlmLst)
                {
                    int w_group = 1;

                    if (c_itm.srcType == 1 || c_itm.srcType == 3)
                    {
                        Mpanel.opeIconStaChgIO(c_itm.AlarmID, w_group);
                    }
                    else if (c_itm.srcDevType == (int)DevCmd.CAM && c_itm.srcType != 6)
                    {
                        Mpanel.opeIconStChg(c_itm.AlarmSrcID, w_group);
                    }
                }
            }
        }

        /// <summary>
        /// Configures the fire alarm window from system and XML settings, then closes it, so it is
        /// prepared but not shown. XML_INFO is assigned before SetupDataFromXML is called.
        /// </summary>
        private void FR_InitialSetup()
        {
            OutputLog.OutputLog("[CALL]FR_InitialSetup", OutputCtrLog.LogLevel.INFO);

            if (falm == null)
            {
                OutputLog.OutputLog("[CALL]FR_InitialSetup: Error: fire alarm window is null", OutputCtrLog.LogLevel.INFO);
                return;
            }

            falm.SetCulture(m_ASM970SysData.Language);
            falm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
            falm.XML_INFO = m_XMLs;
            falm.SetupDataFromXML();
            falm.setDivTime(m_ASM970SysData.Download);
            falm.setDownload(m_XMLs.Download);
            falm.setForceLogout(false);
            falm.Close();
        }

        /// <summary>
        /// The client starts only when the window exists and the XML enables fire alarm control.
        /// </summary>
        private void FR_StartClient()
        {
            if ((falm != null) && (m_XMLs.IsFireAlarmControl))
            {
                OutputLog.OutputLog("[CALL]FR_StartClient", OutputCtrLog.LogLevel.INFO);
                falm.StartClient();
            }
        }

        /// <summary>
        /// Stops the client before closing the window.
        /// </summary>
        private void FR_StopAndHide()
        {
            if (falm != null)
            {
                OutputLog.OutputLog("[CALL]FR_StopAndHide", OutputCtrLog.LogLevel.INFO);
                falm.StopClient();
                falm.Close();
            }
        }

        /// <summary>
        /// Closes the face matching window unless m_blnFaceWindow is set, shows the fire alarm
        /// window at the current width, and switches the control mode to face recognition. Any
        /// exception is swallowed, which can leave part of these steps undone.
        /// </summary>
        private void FR_Show()
        {
            OutputLog.OutputLog("[CALL]FR_Show", OutputCtrLog.LogLevel.INFO);

            try
            {
                if (!m_blnFaceWindow)
                {
                    m_frmFm.Close();
                }
                falm.Show(this.WindowState == WindowState.Normal,(int)this.ActualWidth);
                ShowCTMode((int)MainCtlSelectName.FaceRecognition);
                falm.DisplayWindow(true);
            }
            catch { }

        }
        /// <summary>
        /// Wires the face matching window's events. Video commands from m_frmFm and from
        /// uc_FacePopupCtrl share one handler. Nothing is subscribed when m_frmFm is null.
        /// </summary>
        private void FM_SetupEvent()
        {
            OutputLog.OutputLog("[CALL]FM_SetupEvent", OutputCtrLog.LogLevel.INFO);
            if (m_frmFm == null)
            {
                OutputLog.OutputLog("[CALL]FM_SetupEvent: Error: face matching window is null", OutputCtrLog.LogLevel.INFO);
                return;
            }
            m_frmFm.VideoControl += this.FaseMatchingForm_VideoControl;
            m_frmFm.FaceMatchingAlarmEvent += this.m_frmFm_FaceMatchingAlarmEvent;
            uc_FacePopupCtrl.VideoControl += this.FaseMatchingForm_VideoControl;
            uc_FacePopupCtrl.AlarmListButtonClick += uc_FacePopupCtrl_AlarmListButtonClick;
            m_frmFm.onMsgDisplay += this.m_frmFm_MsgDisplay;
            m_frmFm.onOpeLogWrite += this.m_frmFm_onOpeLogWrite;

        }

        /// <summary>
        /// The sender is an object array: element 0 is the operation type and element 1 is its
        /// parameter string. A wrong shape raises a cast or index exception, which is traced and
        /// the entry is not written.
        /// </summary>
        private void m_frmFm_onOpeLogWrite(object sender, EventArgs e)
        {
            try
            {
                ASM970.Lib.OperationLog.clsCtrlOpeLog.Face.FaceMon.OpeType ope = (ASM970.Lib.OperationLog.clsCtrlOpeLog.Face.FaceMon.OpeType)((object[])sender)[0];
                string para = (string)((object[])sender)[1];
                ASM970.Lib.OperationLog.clsCtrlOpeLog.Face.FaceMon.Write(ope, para);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("m_frmFm_MsgDisplay:" + ex.Message);
            }

        }
        /// <summary>
        /// The sender is the message text for MsgPanel. A failure is only traced.
        /// </summary>
        private void m_frmFm_MsgDisplay(object sender, EventArgs e)
        {
            try
            {
                this.MsgPanel.MessageDisplay((string)sender);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("m_frmFm_MsgDisplay:" + ex.Message);
            }
        }
    }
}
