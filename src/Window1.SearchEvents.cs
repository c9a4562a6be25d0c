/*
 * These Window1 handlers drive the search features: they start alarm-log, operation-log and video
 * searches from the search panel, and they receive each search's end event and put its results
 * into the matching result panel (ARpanel, ORpanel or SRpanel). Spanel.IsNowSearching is the one
 * flag shared by all of them. A query is refused while it is set, it is set just before a search
 * starts, and it is cleared when the start fails or when the end handler runs. End events are
 * marshalled to the UI thread through Dispatcher.Invoke. Error camera names from ps pile up in the
 * static ErrCamList under syncObject. They are shown once at search end and then cleared. The file
 * also wires and closes the result panels, and it sets up the server channel whose messages are
 * passed to the UI thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.RegistryAccess;
using System.Windows.Interop;
using ASM970.Lib.Common;
using ASM970.control.GUI.SPanel;
using System.Windows.Threading;
using ASM970.Lib.XML;
using ASM970.Lib.OperationLog;
using ASM970.control.GUI.ARPanel;
using static ASM970.Lib.OperationLog.clsCtrlOpeLog.Srh;
using System.Xml.Linq;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        #region イベント接続

        #region Search Panel Events

        /// <summary>
        /// Starts an alarm-log search. The search panel is disabled before the search starts. It is
        /// enabled again on every failure return, or later by alm_onSearchEnd once a search has
        /// started. When GlobalCamNumbering is "1", a single StartSearch goes to one unit.
        /// Otherwise the alarms are handed over per unit through SetSearchGlobal, and then
        /// StartSearchGlobal runs once.
        /// </summary>
        private void Spanel_onAlarmlogQuery(object sender, ASM970.control.GUI.SPanel.onAlarmlogEventArg arg)
        {
            // A search of any kind already running blocks this one; the same information message
            // is shown.
            if (Spanel.IsNowSearching)
            {
                ShowMSG(Lib.Common.iconSelect.Information, null, Properties.Resources.msg5130,null, Properties.Resources.msg5131);
                return;
            }
            // The old results are cleared before the empty check, so an empty request still leaves
            // the alarm result panel blank.
            ARpanel.Clear();
            // An empty request returns before the panel is disabled, so the panel stays usable.
            if (arg.alarmid.Count == 0)
            {
                MsgDisplay(Properties.Resources.msg4147);
                return;
            }
            ARpanel.InfoVisibleChange(Visibility.Visible);
            Spanel.SetPanelEnableAlarm(false);
            
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                // This defaults to 1 when the first entry is null. In that case the
                // alarm-info XML is not set and the search still goes to unit 1.
                int unit_id = 1;
                if (arg.alarmid.Count > 0)
                {
                    ASM970.control.GUI.SPanel.globalAlarmid item = arg.alarmid[0];
                    if (item != null)
                    {
                        unit_id = item.unit_id;

                        // The alarm-attribute structure for the first alarm's unit is given to
                        // alarmlog before StartSearch.
                        ResultDat unit_res = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, 0, unit_id);
                        alarmlog.SetAlarmInfoXml(unit_res);
                    }
                }

                // The servers are looked up for the alarms' unit, in the structure list fetched
                // for m_XMLs.UnitID.
                short UnitID = (short)unit_id;
                ResultDat param = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, m_XMLs.UnitID);
                // An ErrorCode of -1 skips the lookup and falls through to the path that enables
                // the panel again and starts nothing.
                if (param.ErrorCode != -1)
                {
                    XElement xe = XElement.Parse(param.XmlData);
                    // The match is a string comparison against UnitID.ToString(). For unit 3, an
                    // attribute of "3" matches but "03" does not.
                    var query = from n in xe.Descendants("Unit")
                                where (string)n.Attribute("UnitID") == UnitID.ToString()
                                select n;
                    if (query.Count() > 0)
                    {
                        XElement node = query.First();
                        // Index 0 holds the main server and index 1 the backup. A missing
                        // attribute casts to null rather than throwing.
                        string[] IP = new string[2];
                        IP[0] = (string)node.Attribute("MainIPA");
                        IP[1] = (string)node.Attribute("BackupIPA");

                        // Only the alarm ids are passed on. The unit is sent separately as
                        // unit_id.
                        System.Collections.ArrayList alarmidlist = new System.Collections.ArrayList();
                        foreach (ASM970.control.GUI.SPanel.globalAlarmid item in arg.alarmid)
                        {
                            alarmidlist.Add(item.alarmid);
                        }

                        MsgDisplay(Properties.Resources.msg4146);

                        // The flag is set before StartSearch. A nonzero return means the start
                        // failed, so the flag and the panel are restored.
                        Spanel.IsNowSearching = true;
                        if (alarmlog.StartSearch(IP, alarmidlist, arg.startTime, arg.endTime, unit_id) != 0)
                        {
                            Spanel.IsNowSearching = false;
                            Spanel.SetPanelEnableAlarm(true);
                            ShowMSG(Lib.Common.iconSelect.Information, null, Properties.Resources.msg5130, null, Properties.Resources.msg5131);
                            return;
                        }
                        return;
                    }
                }
                // The global-numbering path always returns here. When the unit lookup fails, no
                // search starts, so the panel is enabled again.
                Spanel.SetPanelEnableAlarm(true);
                return;
            }

            // Splits the alarms into runs of the same unit. Example: units [2,2,5,5] with alarms
            // [a1,a2,a3,a4]. At a3 the run for unit 2 [a1,a2] is sent, then a new run starts.
            // After the loop, unit 5 [a3,a4] is sent. A later alarm whose unit is already in
            // unit_id_list is added to the run being built.
            if (arg.alarmid.Count > 0)
            {
                System.Collections.ArrayList unit_id_list = new System.Collections.ArrayList();
                System.Collections.ArrayList alrmList     = new System.Collections.ArrayList();

                // When the first entry is null, no SetSearchGlobal call is made, but
                // StartSearchGlobal below still runs.
                ASM970.control.GUI.SPanel.globalAlarmid item = arg.alarmid[0];
                if (item != null)
                {
                    int unit_id = item.unit_id;

                    unit_id_list.Add(unit_id);

                    foreach (ASM970.control.GUI.SPanel.globalAlarmid al in arg.alarmid)
                    {
                        if (unit_id_list.IndexOf(al.unit_id) == -1)
                        {
                            //次のメーカーの動画取得単位に変わった時点で、アラームリストを投げる
                            ResultDat unit_res = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, 0, unit_id);
                            // unit_id still holds the unit of the run that just ended. It moves to
                            // the new unit only after SetSearchGlobal, so both lookups belong to
                            // the finished run.
                            ResultDat param = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, m_XMLs.UnitID);
                            if (param.ErrorCode != -1)
                            {
                                XElement xe = XElement.Parse(param.XmlData);
                                var query = from n in xe.Descendants("Unit")
                                            where (string)n.Attribute("UnitID") == unit_id.ToString()
                                            select n;
                                if (query.Count() > 0)
                                {
                                    XElement node = query.First();
                                    string[] IP = new string[2];
                                    IP[0] = (string)node.Attribute("MainIPA");
                                    IP[1] = (string)node.Attribute("BackupIPA");

                                    // When the unit structure or the Unit node is not found, this
                                    // run is not handed over and the loop goes on with the next
                                    // unit.
                                    alarmlog.SetSearchGlobal(IP, alrmList, unit_id, unit_res);
                                }
                            }
                            // After the hand-off, the same list is cleared and reused for the new
                            // unit, starting with the alarm that changed the unit.
                            unit_id_list.Add(al.unit_id);
                            alrmList.Clear();
                            unit_id = al.unit_id;
                            alrmList.Add(al.alarmid);
                        }
                        else
                        {
                            alrmList.Add(al.alarmid);
                        }
                    }

                    // The last run has no following unit to trigger it, so it is handed over here
                    // after the loop.
                    if (alrmList.Count > 0)
                    {
                        ResultDat unit_res = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, 0, unit_id);
                        ResultDat param = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, m_XMLs.UnitID);
                        if (param.ErrorCode != -1)
                        {
                            XElement xe = XElement.Parse(param.XmlData);
                            var query = from n in xe.Descendants("Unit")
                                        where (string)n.Attribute("UnitID") == unit_id.ToString()
                                        select n;
                            if (query.Count() > 0)
                            {
                                XElement node = query.First();
                                string[] IP = new string[2];
                                IP[0] = (string)node.Attribute("MainIPA");
                                IP[1] = (string)node.Attribute("BackupIPA");

                                alarmlog.SetSearchGlobal(IP, alrmList, unit_id, unit_res);
                            }
                        }
                    }
                }
                unit_id_list = null;
                alrmList = null;

            }

            // The non-global path always reaches this start, whether or not any runs were handed
            // over.
            MsgDisplay(Properties.Resources.msg4146);

            Spanel.IsNowSearching = true;
            // A nonzero return is a failed start. The panel and the flag are restored and the busy
            // message is shown.
            if (alarmlog.StartSearchGlobal(arg.startTime, arg.endTime) != 0)
            {
                Spanel.IsNowSearching = false;
                Spanel.SetPanelEnableAlarm(true);
                ShowMSG(Lib.Common.iconSelect.Information, null, Properties.Resources.msg5130, null, Properties.Resources.msg5131);
                return;
            }
        }

        /// <summary>
        /// The cancel is forwarded only to ps.CancelSearch.
        /// </summary>
        private void Spanel_onCancelRequest()
        {
            ps.CancelSearch();
        }

        /// <summary>
        /// End of an alarm-log search. The result is shown and the flag and panel are reset before
        /// the count is checked, so this runs even when there are no hits. For 37 hits, the status
        /// text is msg4144 + "37" + msg4145. At 1000 or more, a warning dialog and msg4048 are
        /// shown instead.
        /// </summary>
        private void alm_onSearchEnd(ASM970.Lib.AlarmLog.ClsAlarmlog.SearchEndArg arg)
        {
            System.Action doit = delegate()
            {
                ARpanel.AddItemOfResultData(arg.Result);
                Spanel.IsNowSearching = false;
                Spanel.SetPanelEnableAlarm(true);

                if (arg.Count <= 0)
                {
                    MsgDisplay(Properties.Resources.msg4147);
                    return;
                }
                else
                {
                    //検索結果： [{0}] 件 
                    if (arg.Count >= 1000)
                    {
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null, Properties.Resources.msg5062, null, Properties.Resources.msg5164);
                        MsgDisplay(Properties.Resources.msg4048);
                    }
                    else
                    {
                        MsgDisplay(Properties.Resources.msg4144 + arg.Count.ToString() + Properties.Resources.msg4145);
                    }
                }
            };

            // Invoke is synchronous: the raising thread waits until the UI thread has run doit.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, doit);
        }

        /// <summary>
        /// Starts an operation-log search. Unlike the alarm search, the servers are this unit's own
        /// MainIPA and BackUpIPA from m_XMLs, with no per-unit lookup.
        /// </summary>
        private void Spanel_onOpelogQuery(object sender, ASM970.control.GUI.SPanel.onOperationlogEventArg arg)
        {
            if (Spanel.IsNowSearching)
            {
                ShowMSG(Lib.Common.iconSelect.Information, null, Properties.Resources.msg5130, null, Properties.Resources.msg5131);
                return;
            }
            ORpanel.Clear();
            ORpanel.InfoVisibleChange(Visibility.Visible);
            Spanel.SetPanelEnableOpelog(false);

            string[] IP = new string[2];
            IP[0] = m_XMLs.MainIPA;
            IP[1] = m_XMLs.BackUpIPA;
            // The filter lists go in through SetSearchParam before StartSearch, which takes only
            // the time range.
            opelogSearch.SetSearchParam(IP,m_XMLs.UnitID,arg.opetypelist,arg.operatorlist,arg.clientlist);

            MsgDisplay(Properties.Resources.msg4146);

            Spanel.IsNowSearching = true;
            // A nonzero return is a failed start. The flag is cleared and the busy message is
            // shown.
            if (opelogSearch.StartSearch(arg.startTime, arg.endTime) != 0)
            {
                Spanel.IsNowSearching = false;
                ShowMSG(Lib.Common.iconSelect.Information, null, Properties.Resources.msg5130, null, Properties.Resources.msg5131);
                return;
            }
        }

        /// <summary>
        /// End of an operation-log search. It follows alm_onSearchEnd: results are shown, the flag
        /// is cleared, the panel is enabled, and the count message uses the same 1000 threshold.
        /// </summary>
        private void opelogSearch_onOpelogSearchEnd(ASM970.Lib.OpeLogSearch.ClsOpeLogSearch.SearchEndArg arg)
        {
            System.Action doit = delegate()
            {
                ORpanel.AddItemOfResultData(arg.Result);
                Spanel.IsNowSearching = false;
                Spanel.SetPanelEnableOpelog(true);

                if (arg.Count <= 0)
                {
                    MsgDisplay(Properties.Resources.msg4147);
                    return;
                }
                else
                {
                    //検索結果： [{0}] 件 
                    if (arg.Count >= 1000)
                    {
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null, Properties.Resources.msg5062, null, Properties.Resources.msg5164);
                        MsgDisplay(Properties.Resources.msg4048);
                    }
                    else
                    {
                        MsgDisplay(Properties.Resources.msg4144 + arg.Count.ToString() + Properties.Resources.msg4145);
                    }
                }
            };

            this.Dispatcher.Invoke(DispatcherPriority.Normal, doit);
        }

        #endregion

        #region iPROPS Events

        /// <summary>
        /// End of a video search. The hit count is the number of non-empty lines in arg.Result. For
        /// "A\r\nB\r\n\r\n" the count is 2, because empty entries are removed. The error cameras
        /// collected during the search are shown in a warning, which is skipped while ls.IsVisible
        /// is true. The count is then reported as none, over 1000, or exact.
        /// </summary>
        private void ps_onSearchEnd(Lib.ipropsapi.SearchEndArg arg)
        {
            OutputLog.OutputLog("[CALL]ps_onSearchEnd", ASM970.Lib.WriteLog.LogLevel.Debug);
            System.Action doit = delegate()
            {                
                string[] separater = new string[]{Environment.NewLine};
                string[] resLines = arg.Result.Split(separater, StringSplitOptions.RemoveEmptyEntries);
                SRpanel.AddItemOfResultData(arg.Result);
                
                Spanel.IsNowSearching = false;
                Spanel.SetPanelEnable(true);
                
                //エラーになったカメラが無いか
                string tmpErrStr = ps_GetErrCamList();
                // tmpErrStr is null when no camera error was recorded, so the warning appears only
                // after at least one ps_onErrorEvent.
                if (!string.IsNullOrEmpty(tmpErrStr) && ls.IsVisible == false)
                {
                    ShowDialogMSG(Lib.Common.iconSelect.Warning,null,
                        Properties.Resources.msg5062,
                        null,
                        Properties.Resources.msg4056 + " " + tmpErrStr + " "+  Properties.Resources.msg4058);
                }

                // With no lines, msg4050 is shown instead of a count.
                if (resLines.Count() <= 0)
                {
                    MsgDisplay(Properties.Resources.msg4050);
                    return;
                }
                else
                {
                    if (resLines.Count() >= 1000)
                    {
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null, Properties.Resources.msg5062, null, Properties.Resources.msg5021);
                        MsgDisplay(Properties.Resources.msg4048);
                    }
                    else
                    {
                        MsgDisplay(Properties.Resources.msg4046 + resLines.Count().ToString() + Properties.Resources.msg4047);
                    }
                }
            };

            this.Dispatcher.Invoke(DispatcherPriority.Normal, doit);
            // This runs after the synchronous Invoke has read the list, so each error list is
            // shown once and then cleared for the next search.
            ps_DelErrCamList();

            OutputLog.OutputLog("検索終了", Lib.WriteLog.LogLevel.Info);
            arg = null;
        }

        /// <summary>
        /// Each error report is kept unchanged until ps_onSearchEnd reads it.
        /// </summary>
        private void ps_onErrorEvent(Lib.ipropsapi.onErrorArg arg)
        {
            //エラーになったカメラを取得しておいて、検索終了時処理へ引き渡す
            ps_SetErrCamList(arg.Result);
            arg = null;
        }

        //エラーとなったカメラ一覧を取得する
        private static void ps_SetErrCamList(string str)
        {
            // All three list helpers lock the same syncObject, so an add cannot interleave with
            // the sort and read or with the clear.
            lock (syncObject)
            {
                //1ファイル毎にエラーが起こるので、調整しない
                ErrCamList.Add(str);
            }
        }
        //検索、再検索開始時に履歴を削除する
        private static void ps_DelErrCamList()
        {
            lock (syncObject)
            {
                ErrCamList.Clear();
            }
        }

        //エラーリストを、カンマで繋いだ文字列系として出力して返す
        private static string ps_GetErrCamList()
        {
            string sResult = null;
            lock (syncObject)
            {
                ErrCamList.Sort();
                int nErrCount = ErrCamList.Count;

                if (nErrCount >= 1)
                {
                    //エラーが多い場合は、過剰な表示量にならないよう制限する
                    int maxCount;
                    if (nErrCount > MAX_SEARCH_ERROR_CAM)
                        maxCount = MAX_SEARCH_ERROR_CAM;
                    else
                        maxCount = nErrCount;

                    for (int i = 0; i < maxCount; i++)
                    {
                        // The first non-empty piece starts the string without a separator. A
                        // leading empty entry is therefore absorbed: ["", "C1"] gives "C1".
                        if (string.IsNullOrEmpty(sResult))
                            sResult = (string)ErrCamList[i];
                        else
                            sResult += " , " + (string)ErrCamList[i];
                    }

                    if (nErrCount > MAX_SEARCH_ERROR_CAM)
                    {
                        sResult += " " + Properties.Resources.msg4054;
                    }
                }
            }
            return sResult;
        }

        /// <summary>
        /// Shows a warning dialog for a search that ended with an error. The reason code is read
        /// from the SearchPanel sender. Codes 1 to 8 choose a title and message pair, with 4 and 7
        /// showing the same pair. Any other code, or a sender that is not a SearchPanel, shows
        /// nothing.
        /// </summary>
        private void Spanel_onErrorEvent(object sender, EventArgs e)
        {
            ASM970.control.GUI.SPanel.SearchPanel item = sender as ASM970.control.GUI.SPanel.SearchPanel;
            if (item != null)
            {
                switch (item.EndReason)
                {
                    case 1:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5062,
                                            null, Properties.Resources.msg5023);
                        break;
                    case 2:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5026,
                                            null, Properties.Resources.msg5025);
                        break;
                    case 3:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5027);
                        break;
                    case 4:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5165);
                        break;
                    case 5:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5166);
                        break;
                    case 6:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5167);
                        break;
                    case 7:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5165);
                        break;
                    case 8:
                        ShowDialogMSG(Lib.Common.iconSelect.Warning, null,
                                            Properties.Resources.msg5028,
                                            null, Properties.Resources.msg5168);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The message text arrives as the sender. A sender that is not a string is ignored.
        /// </summary>
        private void Spanel_onSearchErrMsgNotify(object sender, EventArgs e)
        {
            string msg = sender as string;
            if (msg != null)
            {
                MsgDisplay(msg);
            }
        }

        #endregion

        #region SRPanel関係処理

        /// <summary>
        /// Copies the system language and date/time formats into all three result panels. Only
        /// SRpanel also gets the download split time, the download setting, the force-logout flag
        /// and its owner window. Only ORpanel is cleared here.
        /// </summary>
        private void SRPanelSetup()
        {
            OutputLog.OutputLog("[CALL]SRPanelSetup", ASM970.Lib.WriteLog.LogLevel.Debug);
            SRpanel.setCulture(m_ASM970SysData.Language);
            SRpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
            SRpanel.setDivTime(m_ASM970SysData.Download);
            SRpanel.setDownload(m_XMLs.Download);
            SRpanel.setForceLogout(false);
            SRpanel.setSRCOwner(this);       //レイヤユーザー影用に自分のwindowの値を

            ARpanel.setCulture(m_ASM970SysData.Language);
            ARpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);

            ORpanel.setCulture(m_ASM970SysData.Language);
            ORpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
            ORpanel.Clear();
        }

        /// <summary>
        /// Uses +=, so a second call would attach every handler again and each event would be
        /// handled twice.
        /// </summary>
        private void SRPanelSetupEvent()
        {
            OutputLog.OutputLog("[CALL]SRPanelSetupEvent", ASM970.Lib.WriteLog.LogLevel.Debug);
            SRpanel.onMessageFromSearchResult += new EventHandler<ASM970.control.GUI.SRPanel.MessageNotificationArgs>(SRpanel_onMessageFromSearchResult);
            SRpanel.onSelectedSearchResult += new EventHandler<ASM970.control.GUI.SRPanel.SearchResultEventArgs>(SRpanel_onSelectedSearchResult);
            SRpanel.onChangeDownloadStatus += new EventHandler(SRpanel_onChangeDownloadStatus);
            SRpanel.onFtpMassegeNotify += new EventHandler(SRpanel_onFtpMassegeNotify);
            SRpanel.onProhibit += new EventHandler(SRpanel_onProhibit);
            SRpanel.onCloseWindow += new EventHandler(SRpanel_onCloseWindow);
            ARpanel.onCloseWindow += new EventHandler(ARpanel_onCloseWindow);
            ORpanel.onCloseWindow += new EventHandler(ORpanel_onCloseWindow);
        }

        /// <summary>
        /// The sender is a boxed bool. True marks a download started from the search results and
        /// disables the other download controls. False restores them. falm may be null, so it is
        /// updated only when present.
        /// </summary>
        private void SRpanel_onChangeDownloadStatus(object sender, EventArgs e)
        {
            bool flgDL = (bool)sender;
            if (flgDL)
            {
                m_DownloadOccer = (int)DownloadOccer.Search;
            }
            else
            {
                m_DownloadOccer = (int)DownloadOccer.None;
            }
            Rpanel.setChangeDownloadEnable(!flgDL);
            if(falm != null)
            {
                falm.setDownloadEnable(!flgDL);
            }
        }

        /// <summary>
        /// The message string arrives as the sender and is cast directly.
        /// </summary>
        private void SRpanel_onFtpMassegeNotify(object sender, EventArgs e)
        {
            MsgDisplay((string)sender);
        }

        //検索したメッセージが送られてきたとき。
        private void SRpanel_onMessageFromSearchResult(object sender, ASM970.control.GUI.SRPanel.MessageNotificationArgs mna)
        {
            OutputLog.OutputLog("[EVENT]SRpanel_onMessageFromSearchResult", Lib.WriteLog.LogLevel.Debug);
            MsgDisplay(mna.Message);
            mna = null;
        }
        /// <summary>
        /// Handles a click in the search results. A camera id that is not numeric does nothing. A
        /// result click (type 0) only records or clears the play selection. A camera or event click
        /// (type 1) selects that camera on the MPU, or plays in place when the camera is already
        /// shown. It then writes an operation log entry.
        /// </summary>
        private void SRpanel_onSelectedSearchResult(object sender, ASM970.control.GUI.SRPanel.SearchResultEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]SRpanel_onSelectedSearchResult", Lib.WriteLog.LogLevel.Debug);

            int camID = 0;
            //ここで、CAMIDのデータ正常性チェックしている
            if (int.TryParse(e.cameraId, out camID))
            {
                // The padding makes seven digits, for example 1234 becomes "0001234", so it can be
                // compared with the panel's camera number text.
                string camNo = camID.ToString("D7");
                // A selected alarm is sent AlarmControl(AlarmDisplayCancel) before the camera or playback selection
                // changes.
                if(Rpanel.selectedAlmID() != 0)
                     ((SX850Lib.ICOSX850Disp3)m_mpu).AlarmControl((short)ASM970.Lib.Alarm.CmdEvent.AlarmDisplayCancel);
                switch (e.clickType)
                {
                    case 0://result click
                        switch (e.status)
                        {
                            case 1://get started
                                    // Global systems keep the full id. Otherwise only the last
                                    // five digits are kept: 1234567 % 100000 = 34567.
                                    if (m_XMLs.isGlobal)
                                        lSelPly.camID = camID;//グローバルは8桁
                                    else
                                        lSelPly.camID = (camID % 100000);//5桁に変理
                                lSelPly.playTime = e.startDate;
                                lSelPly.SelectMode = 1;
                                dst_Select = e.dst;
                                break;
                            case 2://get finished
                                // Status 2 clears the selection: camID -1, mode 0 and dst 0.
                                lSelPly.camID = -1;
                                lSelPly.SelectMode = 0;
                                dst_Select = 0;
                                break;
                            default:
                                break;
                        }
                        break;
                    case 1://camera or event click
                        // While flgErrorState is true, camera clicks are ignored completely,
                        // including the log write.
                        if (flgErrorState != false)
                            break;
                        {
                            // The full parsed id is stored here in both modes. Only the
                            // CameraSelect call is reduced to five digits.
                            lSelPly.camID = camID;
                            lSelPly.playTime = e.startDate;
                            lSelPly.SelectMode = 1;
                            dst_Select = e.dst;

                            // A different camera sends CameraSelect. For the same camera the MPU
                            // would not react, so playback is started directly.
                            if (camNo != m_Ipanel.getCameraNumberText)
                            {
                                // m_DVRSelectFor is set only when CameraSelect is sent, not on the
                                // playGotoDate path.
                                m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;
                                if (m_XMLs.isGlobal)
                                {
                                        ((SX850Lib.ICOSX850Disp3)m_mpu).CameraSelect(0, 0, camID);
                                        // Global selection sends unit 0 with the full id. D5 is a
                                        // minimum width, so longer ids print in full.
                                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + camID.ToString("D5") + "]", Lib.WriteLog.LogLevel.Debug);

                                }
                                else
                                {
                                        ((SX850Lib.ICOSX850Disp3)m_mpu).CameraSelect(0, S_UnitID, (camID % 100000));
                                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + S_UnitID.ToString("D2") + "] CameraID [" + ((camID % 100000).ToString("D5")) + "]", Lib.WriteLog.LogLevel.Debug);

                                }
                            }
                            //同じ画面場合MPUが動かないのでこの場合再生する
                            else
                            {
                                playGotoDate();
                            }
                            //サムネイルクリック
                            try
                            {
                                ASM970.Lib.OperationLog.clsCtrlOpeLog.Srh.DVREvent.Write(DVREvent.OpeType.CameraThumbnailClick,
                                                                                         camID,
                                                                                         false);
                            }
                            catch
                            {}
                        }
                        break;
                }
            }
            e = null;
        }

        private void SRpanel_onProhibit(object sender, EventArgs e)
        {
            // The prohibit event only sets the status shown in m_Ipanel.
            m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;

        }
        /// <summary>
        /// Closing any one result window closes all three and the search mode through ShowCTMode.
        /// Closing is refused with a message while a search runs. ARpanel and ORpanel have
        /// identical handlers.
        /// </summary>
        private void SRpanel_onCloseWindow(object sender,EventArgs e)
        {
            string strTitle = null;
            string strMessage = null;

            OutputLog.OutputLog("[EVENT]SRpanel_onCloseWindow",  Lib.WriteLog.LogLevel.Debug);

            if (Spanel.IsNowSearching)
            {
                strTitle = Properties.Resources.msg5146;
                strMessage = Properties.Resources.msg5145;
                ShowMSG(Lib.Common.iconSelect.Information, null, strTitle, null, strMessage);
                return;
            }
            // IsOpenSPanel makes a second close a no-op.
            if (IsOpenSPanel)
            {
                ShowCTMode((int)PANEL_SETUP.S_CLOSE);                
                SRpanel.VisibleChangeResultWindow(false);
                ARpanel.VisibleChangeResultWindow(false);
                ORpanel.VisibleChangeResultWindow(false);
                IsOpenSPanel = false;
            }

        }

        private void ARpanel_onCloseWindow(object sender, EventArgs e)
        {
            string strTitle = null;
            string strMessage = null;

            OutputLog.OutputLog("[EVENT]SRpanel_onCloseWindow", Lib.WriteLog.LogLevel.Debug);

            if (Spanel.IsNowSearching)
            {
                strTitle = Properties.Resources.msg5146;
                strMessage = Properties.Resources.msg5145;
                ShowMSG(Lib.Common.iconSelect.Information, null, strTitle, null, strMessage);
                return;
            }
            if (IsOpenSPanel)
            {
                ShowCTMode((int)PANEL_SETUP.S_CLOSE);
                SRpanel.VisibleChangeResultWindow(false);
                ARpanel.VisibleChangeResultWindow(false);
                ORpanel.VisibleChangeResultWindow(false);
                IsOpenSPanel = false;
            }

        }

        private void ORpanel_onCloseWindow(object sender, EventArgs e)
        {
            string strTitle = null;
            string strMessage = null;

            OutputLog.OutputLog("[EVENT]ORpanel_onCloseWindow", Lib.WriteLog.LogLevel.Debug);

            if (Spanel.IsNowSearching)
            {
                strTitle = Properties.Resources.msg5146;
                strMessage = Properties.Resources.msg5145;
                ShowMSG(Lib.Common.iconSelect.Information, null, strTitle, null, strMessage);
                return;
            }
            if (IsOpenSPanel)
            {
                ShowCTMode((int)PANEL_SETUP.S_CLOSE);
                SRpanel.VisibleChangeResultWindow(false);
                ARpanel.VisibleChangeResultWindow(false);
                ORpanel.VisibleChangeResultWindow(false);
                IsOpenSPanel = false;
            }

        }
        #endregion

        #region 通信系

        // 通信用クラスのセットアップ
        private void cs_Setup()
        {
            // Creates the server object and opens its channel. Any exception shows a modal error
            // and ends the process. The message handler is attached only after the channel has
            // been created.
            OutputLog.OutputLog("[CALL]cs_Setup", Lib.WriteLog.LogLevel.Debug);
            cs = new ClsServer();

            try
            {
                cs.create_server_channel();
            }
            catch (Exception)
            {
                //エラーの場合ダイアログ表示するだけでいい、Windowはまだエラー
                msgDialog error_dialog = new msgDialog(
                    iconSelect.Error,
                    null,
                    null,
                    Properties.Resources.msg5053,
                    "Failed to create server. Exit ASM970 and restart again."
                    );
                error_dialog.ShowDialog();
                // Environment.Exit ends the process here, so the handler below is never attached
                // after a failure.
                Environment.Exit(-1);
            }

            //type互換
            cs.SendReceiveMessage += new CallEventHandler(cs_MyProcRecved);
        }

        /// <summary>
        /// Runs opeMyProcRecved on the UI thread. It is called directly when already there.
        /// Otherwise it goes through Invoke at Send priority, the highest dispatcher priority, and
        /// the caller waits until it finishes.
        /// </summary>
        private void cs_MyProcRecved(EventObj eventMsg)
        {
            //just for safety
            if (this.Dispatcher.CheckAccess())
            {
                opeMyProcRecved(eventMsg);
                return;
            }
            else
            {
                this.Dispatcher.Invoke(
                    DispatcherPriority.Send,
                    new Action(() =>
                    {
                        opeMyProcRecved(eventMsg);
                    })
                );
            }
        }

        #endregion

        #endregion
    }

}
