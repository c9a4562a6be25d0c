/*
 * Handles events from the playback panel and the camera control panel inside the main window, and
 * turns them into recorder and camera commands, timeline queries and clock requests. A date jump
 * shifts the target time by up to an hour for daylight saving, then passes its parts to
 * m_mpu.DVRPlayTime. A timeline renew in instant mode first finds the camera or recorder name for
 * the current monitor, from MonCamDvrStatusCache or m_Ipanel plus the structure XML held in
 * m_XMLs, and in most cases then calls Ppanel_onTLReload. That reload builds a two-day-margin
 * window and queries records and alarms per unit through m_PostgreAcc, using the main or the
 * backup address. Clock and sync requests go out as EventObj messages through the cc array,
 * indexed by monitor window. Most command handlers do nothing while flgErrorState is set.
 */
#region using 宣言



using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using ASM970.Lib.Common;
using SX850Lib;
using ASM970.Lib.EvApi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using System.Xml.Linq;
using ASM970.Lib.XML;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.CPanel;
using ASM970.Lib.libimapi2;
using ASM970.Lib.ResolveHost;
using System.Data;
using ASM970.Lib.OperationLog;
using ASM970.control.GUI.WriteLog;
using System.ComponentModel.Design;
using System.Collections.Concurrent;
using ASM970.Lib.Alarm;
using ASM970.control.GUI.FMPanel.FaceMatching;
using System.Windows.Forms.Integration;
using ASM970.Lib.ClsPostgreSQL;
#endregion

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Jumps playback to the time stored in lSelPly. It adjusts for daylight saving, sends the
        /// time with seconds to the recorder, marks the monitor as playing and clears the pending
        /// selection. This is the path for a chosen entry; playGotoDateNormal serves the panel's
        /// own date input.
        /// </summary>
        private void playGotoDate()
        {
            OutputLog.OutputLog("[CALL]playGotoDate", LogLevel.DEBUGLOG);

            DateTime dtTime = lSelPly.playTime;
            TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
            // An hour is taken off when the target falls in daylight saving time, or when
            // dst_Select is 1 and the local zone has daylight saving at all. Setting dst_Select to
            // 1 forces the shift even for a target time the framework does not report as DST.
            if (dtTime.IsDaylightSavingTime() || (dst_Select == 1 && localTimeZone.SupportsDaylightSavingTime))
            {

                dtTime -= TimeSpan.FromHours(1);

            }
            if (DateTime.Now.IsDaylightSavingTime())
            {

                // The net shift depends on both tests. If the target is in DST and now is standard
                // time, 14:00 becomes 13:00. If both are DST, 14:00 goes to 13:00 and back to
                // 14:00. If the target is standard time and now is DST, it becomes 15:00.
                dtTime += TimeSpan.FromHours(1);

            }
            // Each component passes through ToString and short.Parse to reach the short
            // parameters. Every DateTime field, including year 9999, fits in a short.
            m_mpu.DVRPlayTime(short.Parse(dtTime.Year.ToString()), short.Parse(dtTime.Month.ToString()),
                              short.Parse(dtTime.Day.ToString()), short.Parse(dtTime.Hour.ToString()),
                              short.Parse(dtTime.Minute.ToString()), short.Parse(dtTime.Second.ToString()));
            // The play status is set only when a real monitor is selected, not the DEFAULT_MON_NUM
            // placeholder. The monitor number string is parsed to index the panel's per-monitor
            // status.
            if (m_Ipanel.MonitorNumber != m_Ipanel.DEFAULT_MON_NUM)
            {
                Ppanel.setPlayStatus(int.Parse(m_Ipanel.MonitorNumber), PlayStatus.PLAY);     //画面上で実再生中にすることで、日またぎ時間変更時でも再度受信後に再生停止しない
            }
            // dst_Select is reset after every jump, so forcing the daylight-saving shift lasts for
            // a single call only.
            dst_Select = 0;
            OutputLog.OutputLog("[MPU_CALL]m_mpu.DVRPlayTime[" + dtTime.ToString() + "]", LogLevel.DEBUGLOG);
            // camID -1 and SelectMode 0 clear the stored selection, so a later call does not
            // replay the same entry as if it were still selected.
            lSelPly.camID = -1;
            lSelPly.SelectMode = 0;
        }

        /// <summary>
        /// Jumps playback to the date and time entered on the playback panel. It uses the same
        /// daylight-saving shift, minus the dst_Select override, and always sends zero seconds, so
        /// playback starts on a minute boundary.
        /// </summary>
        private void playGotoDateNormal()
        {
            OutputLog.OutputLog("[CALL]playGotoDate", LogLevel.DEBUGLOG);

            DateTime dtTime = Ppanel.getDateTime();
            bool isSafeTime = true;

            if (isSafeTime)
            {
                if (dtTime.IsDaylightSavingTime())
                {

                    dtTime -= TimeSpan.FromHours(1);

                }
                if (DateTime.Now.IsDaylightSavingTime())
                {

                    dtTime += TimeSpan.FromHours(1);

                }
                // The last argument is a literal 0, so any seconds in the panel value are dropped.
                // That is why the log line below writes ":00" instead of reading the seconds.
                m_mpu.DVRPlayTime(short.Parse(dtTime.Year.ToString()), short.Parse(dtTime.Month.ToString()),
                                  short.Parse(dtTime.Day.ToString()), short.Parse(dtTime.Hour.ToString()),
                                  short.Parse(dtTime.Minute.ToString()), 0);
                OutputLog.OutputLog("[MPU_CALL]m_mpu.DVRPlayTime[" + dtTime.Year.ToString() + "/" + dtTime.Month.ToString() + "/" + dtTime.Day.ToString() + " " + dtTime.Hour.ToString() + ":" + dtTime.Minute.ToString() + ":00]", LogLevel.DEBUGLOG);
                // The monitor is marked as playing here as well, so a time change that crosses
                // midnight does not stop playback when status comes back.
                if (m_Ipanel.MonitorNumber != m_Ipanel.DEFAULT_MON_NUM)
                {
                    Ppanel.setPlayStatus(int.Parse(m_Ipanel.MonitorNumber), PlayStatus.PLAY);     //画面上で実再生中にすることで、日またぎ時間変更時でも再度受信後に再生停止しない
                }
                    }
                    else
                    {
                this.ShowDialogMSG(iconSelect.Error, null, Properties.Resources.msg5129, null, Properties.Resources.msg5128);
                this.ForceLogout(Properties.Resources.msg5128);
            }
        }

        #region PlayBackPanel(再生画面)内イベントハンドラ

        /// <summary>
        /// 録画手動開始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ppanel_onManualRecStartClick(object sender, EventArgs e)
        {
            // While flgErrorState is set, the click is ignored entirely: no command is sent and no
            // operation log entry is written.
            if ( !flgErrorState ) {
                // When cameraIDCheck finds a recorder for the current camera, it has already
                // issued DVRSelect. The start code pair 0x01/0x00 is then stored in
                // m_PlayControlCode/m_PlayControlData, with m_DVRSelectFor set to SEND_TIME_DT,
                // rather than sent now. Without a recorder match, the pair goes out at once
                // through DVRControl.
                if ( cameraIDCheck() == true ) {
                    m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_DT;
                    m_PlayControlCode = 0x01;
                    m_PlayControlData = 0x00;
                } else {
                    m_mpu.DVRControl( 0x01, 0x00 );
                    OutputLog.OutputLog("[MPU_CALL]m_mpu.DVRControl[1,0]", LogLevel.DEBUGLOG);
                }
                // The operation log write has an empty catch, so a logging failure cannot break
                // the recording command that was already issued.
                try {
                    clsCtrlOpeLog.RecCtl.DvrMenu.Write(clsCtrlOpeLog.RecCtl.DvrMenu.OpeType.ManualRec_Start, false, GetSelectedDvrID());
                } catch {
                }
            }
        }

        /// <summary>
        /// 録画手動終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ppanel_onManualRecStopClick(object sender, EventArgs e)
        {
            // Mirrors the manual start handler with control code 0x00. A matched recorder stores
            // the code pair in the fields, and no match sends it straight through DVRControl.
            if ( !flgErrorState ) {
                if ( cameraIDCheck() == true ) {
                    m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_DT;
                    m_PlayControlCode = 0x00;
                    m_PlayControlData = 0x00;
                } else {
                    m_mpu.DVRControl( 0x00, 0x00 );
                    OutputLog.OutputLog("[MPU_CALL]m_mpu.DVRControl[0,0]", LogLevel.DEBUGLOG);
                }
                try {
                    clsCtrlOpeLog.RecCtl.DvrMenu.Write(clsCtrlOpeLog.RecCtl.DvrMenu.OpeType.ManualRec_Stop, false, GetSelectedDvrID());
                } catch {
                }
            }
        }
        #endregion

        /// <summary>
        /// 左パネルの表示。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ppanel_onChangeStyle_S(object sender, EventArgs e)
        {
            // Shows the search panel again only when the window is in search mode, then restores
            // the search-panel control mode if that panel is flagged open.
            if (isSearchWindow)
            {
                Spanel.Visibility = Visibility.Visible;
            }
            if (IsOpenSPanel)
            {
                ShowCTMode(CTMode.DVR選択_検索_SearchPanel表示中CT_モードの取得);
            }
        }

        /// <summary>
        /// 左パネルの非表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ppanel_onChangeStyle_L(object sender, EventArgs e)
        {
            // Hides the search panel only in search mode. The left-panel display handler makes it
            // visible again.
            if (isSearchWindow)
            {
                Spanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// ﾀｲﾑﾗｲﾝ
        /// </summary>
        /// <param name="syncmode"></param>
        private void Ppanel_onTLRenew(int syncmode, DateTime TargetDay)
        {
            int recorderID;
            int cameraID;
            OutputLog.OutputLog("[EVENT]Ppanel_onTLRenew mode[" + syncmode.ToString() + "] targetDay[" + TargetDay.ToString() + "]", LogLevel.DEBUGLOG);
            // Instant mode first blanks the panel's camera name and time strings. It then resolves
            // a name for the camera or recorder on the current monitor, and normally ends by
            // reloading the timeline. Sync mode only sends a message to the first monitor window.
            if (syncmode == (int)TabIndexes.INSTANT)
            {
                Ppanel.setUpdateStringObj(0, 0, null, 0, (int)TabIndexes.INSTANT, null);  // カメラ名、時間文字列の更新
                int myMon = -1;
                // A monitor number that is not numeric ends the method before any name lookup or
                // timeline reload.
                if (!int.TryParse(m_Ipanel.MonitorNumber, out myMon))
                {
                    return;
                }
                short myUitID;
                string cameraName = "";
                string recorderName = "";
                int myCamera = 0;
                int myCh = 0;
                int myMonWinNum = 0;
                Int32 paramId = -1;

                // GetHomeMonitorPosition fills the window index through the ref arguments.
                // Subtracting that window's home monitor ID gives the offset within the window.
                // For example, monitor 21 with homeMonitorID[1] = 17 gives offset 4, which indexes
                // the status cache.
                GetHomeMonitorPosition((short)myMon, ref myCh, ref myMonWinNum);
                int baseCh = myMon - homeMonitorID[myMonWinNum];
                // Offsets 0 to 15 are read from MonCamDvrStatusCache. Any other offset falls back
                // to the camera and recorder that m_Ipanel currently holds.
                if ((0 <= baseCh) && (baseCh <= 15))
                {
                    cameraID = MonCamDvrStatusCache[myMonWinNum, baseCh, (int)StatusCacheOffset.StatusCacheOffset_CamLogicalID];
                    recorderID = MonCamDvrStatusCache[myMonWinNum, baseCh, (int)StatusCacheOffset.StatusCacheOffset_RecLogicalID];
                    // A camera logical ID of -1 in the cache means no camera, so the name shown is
                    // the recorder's. If the recorder ID is also -1, nothing is shown and no
                    // reload happens.
                    if (cameraID == -1)
                    {
                        if (recorderID != -1)
                        {
                            myUitID = (short)MonCamDvrStatusCache[myMonWinNum, baseCh, (int)StatusCacheOffset.StatusCacheOffset_RecUnitID];
                            // Unit and recorder are packed into one key as unit × 100000 +
                            // recorder. For example, unit 2 and recorder 5 give 200005.
                            paramId = myUitID * 100000 + recorderID;
                        }
                        else
                        {
                            //  カメラ、録画機ともに未登録
                            return;
                        }
                        ResultDat myResult = new ResultDat();
                        // The STRUCTURE_EN_2 list for this unit is searched for the Recorder
                        // element whose LogicalID matches. Its Title, trimmed, becomes the
                        // displayed name, and the name stays empty if no element matches.
                        myResult = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, (int)myUitID);
                        if (myResult.ErrorCode != -1)
                        {
                            XElement myElements = XElement.Parse(myResult.XmlData);
                            IEnumerable<XElement> children = from n in myElements.Descendants("Recorder")
                                                             where (string)n.Attribute("LogicalID") == recorderID.ToString()
                                                             select n;
                            if (children.Count() > 0)
                            {
                                XElement thisStructure = children.First();
                                recorderName = (string)thisStructure.Attribute("Title");
                                if (!string.IsNullOrEmpty(recorderName))
                                {
                                    recorderName = recorderName.Trim();
                                }
                            }
                            // In this cached recorder-only case, the name is shown with msg1419
                            // and the method returns without a timeline reload. If the structure
                            // list came back with ErrorCode -1, no name is set and execution falls
                            // through to the reload.
                            Ppanel.setUpdateStringObjRec(myMon, paramId, recorderName, 1, (int)TabIndexes.INSTANT,
                                                         Properties.Resources.msg1419);
                            return;
                        }
                    }
                    else
                    {
                        myUitID = (short)MonCamDvrStatusCache[myMonWinNum, baseCh, (int)StatusCacheOffset.StatusCacheOffset_CamUnitID];
                        myCamera = cameraID;
                        // Outside global numbering, a non-zero unit is folded into the camera key.
                        // For example, unit 3 and camera 12 give 300012, while unit 0 or global
                        // numbering leaves 12. The name lookup below still uses the bare cameraID.
                        if (!m_XMLs.isGlobal && (myUitID != 0))
                        {
                            myCamera = cameraID + myUitID * 100000;
                        }

                        // ﾕﾆｯﾄ番号を搭載しても台数の重複が無ければ重複ﾏｰｸは付けない様にするのでここで
                        // ﾕﾆｯﾄ番号を+する事はしない。
                        ResultDat myResult = new ResultDat();
                        // The STRUCTURE_EN_3 list supplies the camera's Title. It stays empty if
                        // the list fails or no Camera element has the matching LogicalID.
                        myResult = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, (int)myUitID);
                        if (myResult.ErrorCode != -1)
                        {
                            XElement myElements = XElement.Parse(myResult.XmlData);
                            IEnumerable<XElement> children = from n in myElements.Descendants("Camera")
                                                             where (string)n.Attribute("LogicalID") == cameraID.ToString()
                                                             select n;
                            if (children.Count() > 0)
                            {
                                XElement thisStructure = children.First();
                                cameraName = (string)thisStructure.Attribute("Title");
                                if (!string.IsNullOrEmpty(cameraName))
                                {
                                    cameraName = cameraName.Trim();
                                }
                            }
                        }
                        ResultDat myResult2 = new ResultDat();
                        // The video channel that carries this camera is found in STRUCTURE_EN_2,
                        // and its parent element's SWType and Model decide whether msg1419 is
                        // shown. If this list returns ErrorCode -1, no string is set and the
                        // reload still runs.
                        myResult2 = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, (int)myUitID);
                        if (myResult2.ErrorCode != -1)
                        {
                            XElement myElements = XElement.Parse(myResult2.XmlData);
                            IEnumerable<XElement> children = from n in myElements.Descendants("VideoChnl")
                                                             where (string)n.Attribute("CameraLID") == cameraID.ToString()
                                                             select n;
                            if (children.Count() > 0)
                            {
                                XElement thisStructure = children.First();
                                // A parent with SWType other than "4" gets msg1419 and returns
                                // without reload. A parent with SWType "4" also returns with
                                // msg1419 unless its Model contains one of the RecorderTypeName
                                // entries listed below.
                                if ((string)thisStructure.Parent.Attribute("SWType") == "4")
                                {
                                    string model = (string)children.First().Parent.Attribute("Model");

                                    if (!model.Contains(RecorderTypeName[(int)RecorderType.DX850]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.DX850_0]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.DX850R]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.DX850R_0]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.DX850R_ASM]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.DX850R_0_ASM]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.Azone_RecBoard]) &&
                                        !model.Contains(RecorderTypeName[(int)RecorderType.Azone_RecBoard850R]))
                                    {
                                        Ppanel.setUpdateStringObj(myMon, myCamera, cameraName, 1, (int)TabIndexes.INSTANT,
                                                                  Properties.Resources.msg1419);
                                        return;
                                    }
                                }
                                else
                                {
                                    Ppanel.setUpdateStringObj(myMon, myCamera, cameraName, 1, (int)TabIndexes.INSTANT,
                                                              Properties.Resources.msg1419);
                                    return;
                                }
                            }

                            // This point is reached when no VideoChnl matches the camera, or when
                            // the parent has SWType "4" and a listed model. The camera name is
                            // shown with an empty message, and execution continues to the timeline
                            // reload.
                            Ppanel.setUpdateStringObj(myMon, myCamera, cameraName, 1, (int)TabIndexes.INSTANT, string.Empty);
                        }
                    }
                }
                else
                {
                    // The fallback reads unit and camera from m_Ipanel. Unlike the cache path, it
                    // shows msg1718 and does not return after setting the string, so the reload
                    // runs. A failed recorder structure list, however, returns early.
                    m_Ipanel.getCameraNumber(out myUitID, out cameraID);

                    if (cameraID == -1)
                    {
                        if (m_Ipanel.RecID != -1)
                        {
                            recorderID = m_Ipanel.RecID;
                            // The packed key uses the unit from m_Ipanel and its RecID, following
                            // the same × 100000 rule as the cache path.
                            paramId = myUitID * 100000 + recorderID;
                        }
                        else
                        {
                            //  カメラ、録画機ともに未登録
                            return;
                        }
                        ResultDat myResult = new ResultDat();
                        myResult = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, (int)myUitID);
                        if (myResult.ErrorCode != -1)
                        {
                            XElement myElements = XElement.Parse(myResult.XmlData);
                            IEnumerable<XElement> children = from n in myElements.Descendants("Recorder")
                                                             where (string)n.Attribute("LogicalID") == recorderID.ToString()
                                                             select n;
                            if (children.Count() > 0)
                            {
                                XElement thisStructure = children.First();
                                recorderName = (string)thisStructure.Attribute("Title");
                                if (!string.IsNullOrEmpty(recorderName))
                                {
                                    recorderName = recorderName.Trim();
                                }
                            }

                            Ppanel.setUpdateStringObjRec(myMon, paramId, recorderName, 1, (int)TabIndexes.INSTANT,
                                                         Properties.Resources.msg1718);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        myCamera = cameraID;
                        // Builds the same unit-folded camera key as the cached path, with the same
                        // non-global and non-zero-unit condition.
                        if (!m_XMLs.isGlobal && (myUitID != 0))
                        {
                            myCamera = cameraID + myUitID * 100000;
                        }
                        // ﾕﾆｯﾄ番号を搭載しても台数の重複が無ければ重複ﾏｰｸは付けない様にするのでここで
                        // ﾕﾆｯﾄ番号を+する事はしない。
                        ResultDat myResult = new ResultDat();
                        myResult = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, (int)myUitID);
                        if (myResult.ErrorCode != -1)
                        {
                            XElement myElements = XElement.Parse(myResult.XmlData);
                            IEnumerable<XElement> children = from n in myElements.Descendants("Camera")
                                                             where (string)n.Attribute("LogicalID") == cameraID.ToString()
                                                             select n;
                            if (children.Count() > 0)
                            {
                                XElement thisStructure = children.First();
                                cameraName = (string)thisStructure.Attribute("Title");
                                if (!string.IsNullOrEmpty(cameraName))
                                {
                                    cameraName = cameraName.Trim();
                                }
                            }
                        }

                        Ppanel.setUpdateStringObj(int.Parse(m_Ipanel.MonitorNumber, CultureInfo.InvariantCulture), myCamera, cameraName, 1, (int)TabIndexes.INSTANT,
                                                  Properties.Resources.msg1718);
                    }
                }
                // Reached only on paths that did not return. It refreshes the instant-mode
                // timeline data for TargetDay.
                Ppanel_onTLReload((int)TabIndexes.INSTANT, TargetDay);
            }
            else if (syncmode == (int)TabIndexes.SYNC)
            {
                // Sync mode always targets the first monitor window's channel, and only if it
                // exists, sending EventNo 0 with FunctionNo 17.
                if (cc[0] != null)
                {
                    EventObj ee = new EventObj();
                    ee.EventNo = 0;
                    ee.FunctionNo = 17;
                    cc[0].sendmessage(ee);
                }
            }
        }

        private void Ppanel_onTLAutoRenew(int mode, DateTime targetDay)
        {
            // The automatic renew is skipped whenever ls.eventType holds a value, so it runs only
            // when that field is null or empty.
            if ( string.IsNullOrEmpty( ls.eventType ) ) {
                OutputLog.OutputLog("[Call]Ppanel_onTLAutoRenew mode[" + mode.ToString() + "] targetDay[" + targetDay.ToString() + "]", LogLevel.DEBUGLOG);
                Ppanel_onTLRenew(mode, targetDay);
            }
        }

        private void Ppanel_onTLReload(int syncmode, DateTime targetDay)
        {
            int myUnit;
            int CamIDBuf;
            OutputLog.OutputLog("[Call]Ppanel_onTLReload mode[" + syncmode.ToString() + "] targetDay[" + targetDay.ToString() + "]", LogLevel.DEBUGLOG);
            string[] sel = Ppanel.getSelectedCamID(syncmode);

            // The query window runs from midnight of the day before TargetDay to 23:59:59 of the
            // day after. For example, a target of the 10th at 14:30 gives a start of the 9th at
            // 00:00 and an end of the 11th at 23:59:59.
            DateTime startDateTime = new DateTime(targetDay.Year, targetDay.Month, targetDay.Day);
            startDateTime = startDateTime.AddDays(-1);
            DateTime endDateTime = startDateTime;
            endDateTime = endDateTime.AddDays(2);
            endDateTime = endDateTime.Add(TimeSpan.Parse("23:59:59"));

            IEnumerable<XElement> children;
            Dictionary<int, List<string>> lReqMaily = new Dictionary<int, List<string>>();
            DataTable dt = Lpanel.getCameraDataTable;
            ResultDat myResult = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, (int)m_XMLs.UnitID);
            XElement xElements = XElement.Parse(myResult.XmlData);
            List<string> cams = new List<string>();
            Dictionary<int, int> AlmtoCamDic = new Dictionary<int, int>();
            string activeIpa = null;
            Dictionary<int, string> camIPDic = new Dictionary<int, string>();
            foreach (string myCamID in sel)
            {
                // Selected IDs arrive quoted. Quotes are replaced with spaces, and int.Parse
                // accepts the surrounding whitespace, so "'300012'" becomes 300012.
                CamIDBuf = int.Parse(myCamID.Replace('\'', ' '));
                myUnit = (int)m_XMLs.UnitID;
                // With global numbering, the unit comes from the camera DataTable. A camera with
                // no row there is skipped. The shared DefaultView filter is cleared on both paths,
                // so later users of that view see all rows.
                if (m_XMLs.isGlobal)
                {
                    // カメラ情報格納DataTableを参照し該当レコードが存在しない場合は処理をスキップ
                    DataView cameraDataView = dt.DefaultView;
                    cameraDataView.RowFilter = "LogicalID = " + CamIDBuf.ToString();
                    if (cameraDataView.Count == 0)
                    {
                        cameraDataView.RowFilter = null;
                        continue;
                    }
                    myUnit = int.Parse(cameraDataView[0]["UnitID"].ToString());
                    cameraDataView.RowFilter = null;
                }
                else
                {
                    // Without global numbering, the packed ID is split back apart. For example,
                    // 300012 gives unit 3 and camera 12.
                    myUnit = CamIDBuf / 100000;
                    CamIDBuf = CamIDBuf % 100000;
                }
                children = from n in xElements.Descendants("Unit")
                           where (string)n.Attribute("UnitID") == myUnit.ToString()
                           select n;
                if (children.Count() > 0)
                {
                    // Each unit is recorded once with its MainIPA at index 0 and its BackupIPA at
                    // index 1. The later query loop picks between them by that index.
                    if (!lReqMaily.ContainsKey(myUnit))
                    {
                        lReqMaily.Add(myUnit, new List<string>() { (string)children.First().Attribute("MainIPA"), (string)children.First().Attribute("BackupIPA") });
                    }
                    // Collects the alarms whose source is this camera, meaning SrcDevType "0" with
                    // a matching SrcLID. The first camera seen wins in the alarm-to-camera map,
                    // and each alarm ID is added, quoted, to cams for the alarm query.
                    ResultDat almList = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, 0, myUnit);
                    if (almList.ErrorCode != -1)
                    {
                        XElement xAlmElements = XElement.Parse(almList.XmlData);
                        IEnumerable<XElement> alms = from n in xAlmElements.Descendants("Alarm")
                                                     where (string)n.Attribute("SrcDevType") == "0" &&
                                                     (string)n.Attribute("SrcLID") == CamIDBuf.ToString()
                                                     select n;
                        foreach (XElement alm in alms)
                        {
                            int alarm_logid = (int)alm.Attribute("LogicalID");
                            if (!AlmtoCamDic.ContainsKey(alarm_logid))
                            {
                                AlmtoCamDic.Add(alarm_logid, CamIDBuf);
                            }
                            cams.Add("'" + alarm_logid.ToString() + "'");
                        }
                    }
                }
                try
                {
                    // Maps each camera to its recorder's address as "UU,address", with the unit
                    // written as two digits, for example "03,…". Outside global numbering the key
                    // is re-packed to unit × 100000 + camera. Any exception is swallowed, so one
                    // camera's failure does not stop the loop.
                    clsRecorder recoder = m_XMLs.getRecorderInfo(myUnit, CamIDBuf);
                    if (recoder != null)
                    {
                        if (!m_XMLs.isGlobal)
                        {
                            CamIDBuf = myUnit * 100000 + CamIDBuf;
                        }
                        if (!camIPDic.ContainsKey(CamIDBuf))
                        {
                            camIPDic.Add(CamIDBuf, myUnit.ToString("D2") + "," + recoder.IPAddr);
                        }
                    }
                }
                catch (System.Exception)
                {

                }
            }

            // The alarm-to-camera and camera-to-address maps, along with a cleared request-ID list
            // for this mode, are handed to the panel before any query starts.
            Ppanel.setAlm2CamDic(AlmtoCamDic);
            Ppanel.setCam2RecIPADic(camIPDic);
            Ppanel.ClearRecordIDS(syncmode);
            foreach (KeyValuePair<int, List<string>> pair in lReqMaily)
            {
                bool bActive = true;
                int index = 0;
                // Nothing is queried for any unit when m_PostgreAcc is null. Otherwise the main
                // address is used unless IsStatusActive reports it inactive, in which case the
                // backup (index 1) is used.
                if (m_PostgreAcc != null)
                {
                    bActive = m_PostgreAcc.IsStatusActive(pair.Value[0]);
                    if (!bActive)
                    {
                        index = 1;
                    }
                    activeIpa = pair.Value[index];
                    int iRetCode = -2;
                    if (m_PostgreAcc != null)
                    {
                        // The record-query entry is registered for this address before
                        // GetRecordData runs and is removed when the call returns non-zero. The
                        // full selected-ID array is passed for every unit.
                        Ppanel.AddRecordIDS(syncmode, activeIpa, (int)TLReqType.RECORD_QUERY_SUCCESS);
                        iRetCode = m_PostgreAcc.GetRecordData(sel, activeIpa, startDateTime, endDateTime, syncmode, m_XMLs.isGlobal);
                    }
                    if (iRetCode == 0)       //参照成功
                    {
                        // The alarm query runs only after a successful record query and only when
                        // alarms were found. It reuses iRetCode, so the log line below reports the
                        // alarm result whenever that query ran.
                        if (cams.Count > 0)
                        {
                            Ppanel.AddRecordIDS(syncmode, activeIpa, (int)TLReqType.ALARM_QUERY_SUCCESS);
                            iRetCode = m_PostgreAcc.GetAimDataAsync(cams.ToArray(), pair.Key, activeIpa, startDateTime, endDateTime, syncmode, m_XMLs.isGlobal);
                        // On a non-zero alarm result, msg4148 is shown with the address and only
                        // the alarm-query entry is removed. The record-query entry stays.
                        if (iRetCode != 0)
                        {       //区別用
                            MsgDisplay(Properties.Resources.msg4148 + activeIpa + "]");
                            Ppanel.DelRecordIDS(syncmode, activeIpa, (int)TLReqType.ALARM_QUERY_SUCCESS);
                        } 
                             }
                    }
                    else//参照失敗
                    {                      
                      MsgDisplay(Properties.Resources.msg4148 + activeIpa + "]");
                      Ppanel.DelRecordIDS(syncmode, activeIpa, (int)TLReqType.RECORD_QUERY_SUCCESS);
                    }
                    OutputLog.OutputLog("[CALL]GetRecordData[IPA:" + activeIpa + "][StartTime:" + startDateTime +
                                        "][EndTime:" + endDateTime + "][InstantMode:" + syncmode.ToString() +
                                        "][Global:" + m_XMLs.isGlobal.ToString() + "][RETURN:" + iRetCode.ToString() + "]",
                                        LogLevel.DEBUGLOG);
                }
            }
            camIPDic.Clear();
            camIPDic = null;
            AlmtoCamDic.Clear();
            AlmtoCamDic = null;
            cams.Clear();
            cams = null;
            xElements = null;
            myResult = null;
            children = null;
            lReqMaily = null;
            sel = null;
        }
        /// <summary>
        /// 時計の時刻をリクエスト発行
        /// </summary>
        /// <param name="syncmode"></param>
        private void Ppanel_onTLGetTime(int syncmode)
        {
            // When the window is hidden, no time request is sent and the timeline clock is turned
            // off instead.
            if (this.IsVisible == true)
            {
                int myMon;
                int myCh = 0;
                int myMonWinNum = 0;
                if (syncmode == (int)TabIndexes.INSTANT)
                {
                    if (int.TryParse(m_Ipanel.MonitorNumber, out myMon))
                    {   // 五十音再生画面から時計制御不可状態に再生画面行き直しケース
                        // In instant mode, when the current monitor is paused or stopped, the
                        // request goes to the monitor reported by getAllMonitorInstantPlayStatus.
                        // If that reports -1, it goes to the current monitor, and the method
                        // returns either way.
                        PlayStatus plyStat = Ppanel.getPlayStatus(myMon);
                        if (plyStat == PlayStatus.PAUSE || plyStat == PlayStatus.STOP)
                        {
                            int monInstant = Ppanel.getAllMonitorInstantPlayStatus;
                            if (monInstant != -1)
                            {  // 実再生画面から離れて再度入った場合に一時停止状態で復帰するようにするため                                                                          

                                // monInstant is passed both as the monitor to look up and as the
                                // ref channel output, so after the call it holds the channel
                                // number that is sent.
                                if (GetHomeMonitorPosition((short)monInstant, ref monInstant, ref myMonWinNum))
                                {
                                    SendPlayTimeRequest(monInstant, syncmode, myMonWinNum);
                                }
                            }
                            else
                            {
                                if (GetHomeMonitorPosition((short)myMon, ref myCh, ref myMonWinNum))
                                {
                                    SendPlayTimeRequest(myCh, syncmode, myMonWinNum);
                                }
                            }
                            return;
                        }
                        else if (GetHomeMonitorPosition((short)myMon, ref myCh, ref myMonWinNum))
                        {
                            SendPlayTimeRequest(myCh, syncmode, myMonWinNum);
                            return;
                        }
                    }
                }
                else if (int.TryParse(m_Ipanel.MonitorNumber, out myMon))
                {
                    if (GetHomeMonitorPosition((short)myMon, ref myCh, ref myMonWinNum))
                    {
                        SendPlayTimeRequest(myCh, syncmode, myMonWinNum);
                    }
                }
            }
            else
            {
                Ppanel.opeTLClock(false);
            }
        }

		/// <summary>
		/// Sends a play-time request (EventNo 0, FunctionNo 15) carrying the sync mode and channel
		/// to the given monitor window. Channels outside 0 to MAX_SEARCH_ERROR_CAM − 1, and windows
		/// with a null cc entry, send nothing.
		/// </summary>
		private void SendPlayTimeRequest(int MonitorCh, int syncmode, int monWinNum)
		{
			if ((MonitorCh >= MAX_SEARCH_ERROR_CAM || MonitorCh < 0))
			{
				return;
			}

			if (cc[monWinNum] != null)
			{
				EventObj ee = new EventObj();
				ee.PlayTimeNotice = new clsTimeNotification();
				ee.PlayTimeNotice.SyncMode = syncmode;
				ee.EventNo = 0;
				ee.FunctionNo = 15;
				ee.PlayTimeNotice.chNo = MonitorCh;
				cc[monWinNum].sendmessage(ee);
				ee.PlayTimeNotice = null;
			}
        }

        /// <summary>
        /// カメラIDをｻｰﾊﾞｰの構成ﾌｧｲﾙに存在するかチェックする。
        /// </summary>
        /// <returns></returns>
        private bool cameraIDCheck()
        {
            // Returns true only when the camera currently in m_Ipanel maps to a recorder in
            // m_XMLs. As a side effect, it already issues DVRSelect with mode 0 for that unit and
            // recorder, which callers rely on before storing their control codes.
            short unit;
            int cam;
            m_Ipanel.getCameraNumber(out unit, out cam);
            int recorderID = m_XMLs.getRecorderID(unit, cam);
            if (recorderID != -1)
            {
                this.m_mpu.DVRSelect(0, unit, recorderID);
                OutputLog.OutputLog("[CALL]DVRSelect [selectMode:0][unitID:" + unit.ToString() + "][dVRID:" + recorderID.ToString("D2") + "]", LogLevel.DEBUGLOG);
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Camera制御用パネル

        // カメラ制御画面(CPanel)呼び出し
        private void Ppanel_onCameraClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Ppanel_onCameraClick", LogLevel.DEBUGLOG);
            // Switches the screen into the camera control mode through ShowCTMode.
            ShowCTMode(CTMode.カメラ制御_カメラ制御画面移行中CT_モードの取得);
        }

        /// <summary>
        /// カメラ制御画面用の初期化
        /// </summary>
        private void CPanelSetup()
        {
            // Subscribes every camera-panel event to its handler with +=. It should run once: each
            // further call adds another subscription, and each handler would then fire once per
            // subscription.
            OutputLog.OutputLog("[CALL]CPanelSetup", LogLevel.DEBUGLOG);
            // カメラ制御画面を表示したときのイベント
            Cpanel.onChangeStyle_L += new EventHandler(Cpanel_onChangeStyle_L);
            // カメラ制御画面を非表示にしたときのイベント
            Cpanel.onChangeStyle_S += new EventHandler(Cpanel_onChangeStyle_S);
            // SX850StartUpに対しマウスイベントを送信するイベントを処理するハンドラ
            Cpanel.onPositionEvent += new EventHandler<ASM970.control.GUI.CPanel.MousePointEventArg>(Cpanel_onPositionEvent);
            // パン・チルト・ズームボタンに対応するイベントを処理するハンドラ
            Cpanel.onCameraCtlElemEvent += new EventHandler<CPanel.CameraCtlElemEventArg>(Cpanel_onCameraCtlElemEvent);
            // 補助機器制御ボタンに対応するイベントを処理するハンドラ
            Cpanel.AuxButtonEvent += new EventHandler<ASM970.control.GUI.CPanel.CameraRcvrCtlElemEventArg>(Cpanel_AuxButtonEvent);
            // カメラプリセットボタンに対応するイベントを処理するハンドラ
            Cpanel.onCamPresetEvent += new EventHandler<ASM970.control.GUI.CPanel.CamPresetElemEventArg>(Cpanel_onCamPresetEvent);
            // カメラメニューボタンに対応するイベントを処理するハンドラ
            Cpanel.onCameraMenuEvent += new EventHandler<ASM970.control.GUI.CPanel.CameraMenuCtlElemEventArg>(Cpanel_onCameraMenuEvent);
            // 再生画面を表示するイベントを処理するハンドラ
            Cpanel.onPBMenu += new RoutedEventHandler(Cpanel_onPBMenu);

            // カメラフォーカスボタンに対応するイベントを処理するハンドラ
            Cpanel.BackFocusEvent += new EventHandler<ASM970.control.GUI.CPanel.CameraBackFocusCtlElemEventArg>(Cpanel_BackFocusEvent);

            // カメラ画質調整ボタンに対応するイベントを処理するハンドラ
            Cpanel.CameraImageSetupEvent += new EventHandler<ASM970.control.GUI.CPanel.CameraBackFocusCtlElemEventArg>(Cpanel_CameraImageSetupEvent);

            //カメラ霧補正ボタンに対応するイベントを処理するハンドラ
            Cpanel.FogCompEvent += new EventHandler<ASM970.control.GUI.CPanel.CameraCtlFogCompEventArg>(Cpanel_FogCompEvent);
        }

        /// <summary>
        /// カメラ操作画面の初期化
        /// </summary>
        private void CameraControlPanelXmlSetup()
        {
            // setInfo runs first so that the camera list can be built from m_XMLs. When
            // GlobalCamNumbering is "1", the list is built for this unit's ID, and otherwise with
            // no unit argument.
            Cpanel.setInfo(m_XMLs);
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                Cpanel.InitCameraList((int)m_XMLs.UnitID);
            }
            else
            {
                Cpanel.InitCameraList();
            }
        }

        // カメラ表示状態が通常状態になった時の処理
        private void Cpanel_onChangeStyle_S(object sender, EventArgs e)
        {
            // Identical to the playback panel's handler: in search mode it shows the search panel
            // and restores its control mode when that panel is flagged open.
            if (isSearchWindow)
            {
                Spanel.Visibility = Visibility.Visible;
            }
            if (IsOpenSPanel)
            {
                ShowCTMode(CTMode.DVR選択_検索_SearchPanel表示中CT_モードの取得);
            }
        }

        // カメラ表示状態が小さくなった時の処理
        private void Cpanel_onChangeStyle_L(object sender, EventArgs e)
        {
            if (isSearchWindow)
            {
                Spanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// カメラ制御画面にあるプリセットボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg">カメラ制御ボタンの表示状態と、カメラプロセスに送信する情報のプロパティ値を持つ</param>
        private void Cpanel_onCamPresetEvent(object sender, ASM970.control.GUI.CPanel.CamPresetElemEventArg arg)
        {
            if (!flgErrorState)
            {
                // Storing a preset position asks for confirmation first with a modal dialog that
                // names the camera and preset number. The command is sent only if the clicked
                // button's text equals the OK text. Recalling a preset sends at once.
                if (arg.PositionSet)
                {
                    string buttonOK = Properties.Resources.msg5039;
                    string buttonCancel = Properties.Resources.msg5040;
                    string msg = Properties.Resources.msg5014 + " " + m_Ipanel.getCameraNumberText + " " + Properties.Resources.msg5015 + " " + arg.PresetNumber.ToString() + " " + Properties.Resources.msg5016;
                    msgDialog msg_dialog = new msgDialog(iconSelect.Information, buttonOK, null, buttonCancel, msg);
                    msg_dialog.Owner = this;
                    msg_dialog.ShowDialog();
                    if (msg_dialog.isPushButton == buttonOK)
                    {
                        m_mpu.CameraPreset(arg.PresetMode, arg.PresetNumber, arg.PositionSet);
                        OutputLog.OutputLog("[CALL]CameraPreset [presetMode:" + arg.PresetMode.ToString() + "][presetNumber:" + arg.PresetNumber.ToString() + "][positionSet" + arg.PositionSet.ToString() + "]", LogLevel.DEBUGLOG);
                    }
                }
                else
                {
                    m_mpu.CameraPreset(arg.PresetMode, arg.PresetNumber, arg.PositionSet);
                    OutputLog.OutputLog("[CALL]CameraPreset [presetMode:" + arg.PresetMode.ToString() + "][presetNumber:" + arg.PresetNumber.ToString() + "][positionSet" + arg.PositionSet.ToString() + "]", LogLevel.DEBUGLOG);
                }
            }
        }

        /// <summary>
        /// 補助機器制御に備わっている制御ボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg">補助機器制御ボタンの、コード、タイプ情報</param>
        private void Cpanel_AuxButtonEvent(object sender, ASM970.control.GUI.CPanel.CameraRcvrCtlElemEventArg arg)
        {
            // Auxiliary device commands pass the type and code from the event straight to m_mpu,
            // unless flgErrorState is set.
            if (!flgErrorState)
            {
                m_mpu.CameraRcvrControl(arg.ControlType, arg.ControlCode);
                OutputLog.OutputLog("[EVENT]CameraRcvrControl [controlType:" + arg.ControlType.ToString() + "][controlCode:" + arg.ControlCode.ToString() + "]", LogLevel.DEBUGLOG);
            }
        }
        #endregion

    }

}
