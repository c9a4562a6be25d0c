/*
 * Reacts to events from the main window's right-hand panel, its sequence panels and the map panel,
 * turning them into calls on m_mpu, operation-log records and updates of the face popup. The alarm
 * popup handler builds popup arguments from the alarm data and from XML lists read through m_XMLs,
 * then updates uc_FacePopupCtrl on the UI thread. Many handlers first call m_mpu, then log that
 * call at Debug5, then write an operation-log entry inside a try block whose exception is dropped,
 * so a failed log write does not interrupt the handler. Several handlers do nothing while
 * flgErrorState is set. The download handlers share m_DownloadStartTime, m_DownloadStopTime and
 * m_DownloadOccer with the rest of the window, and MapPanelSetup and MapPanelXMLSetup wire the map
 * panel's events and load its map data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ASM970.Lib.XML;
using System.Windows.Threading;
using ASM970.Lib.EvApi;
using ASM970.control.GUI.WriteLog;
using System.Diagnostics;
using System.Xml.Linq;
using SX850Lib;
using ASM970.control.GUI.LPanel;
using System.Windows.Media.Animation;
using ASM970.control.GUI.MapCtrl;

using ASM970.Lib.Common;
using ASM970.Lib.WriteLog;
using ASM970.Lib.OperationLog;
using ASM970.control.GUI.IPanel;
using ASM970.control.GUI.SRPanel;
using System.Windows.Interop;
using System.Windows.Forms;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FMPanel.Genetec.Sdk.Entities;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        #region CreateNewResources
        /// <summary>
        /// Converts an alarm from the right panel into UCFaceMatchingBase.AlarmPopupEventArgs: a
        /// camera list ID, a display name, a source-device text, and play and live flags. It then
        /// updates the face popup unless the suppression rule below applies. It does nothing when
        /// uc_FacePopupCtrl is null. Any exception from the lookups or the update is logged at
        /// Debug5 and swallowed, so the popup is simply not shown.
        /// </summary>
        private void RPanel_AlarmPopupEvent(object sender, AlarmPopupEventArgs args)
        {
            try
            {
                if (uc_FacePopupCtrl == null)
                {
                    return;
                }

                FMPanel.FaceMatching.UCFaceMatchingBase.AlarmPopupEventArgs uc_args = new FMPanel.FaceMatching.UCFaceMatchingBase.AlarmPopupEventArgs();

                // CameraData is always created, even for non-camera sources, so the later
                // CamListId comparison in the suppression check never reads through a null.
                uc_args.CameraData = new Camera();
                if (args.almData.myStructAlmXML.nSrcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM)
                {
                    try
                    {
                        // Without global numbering, the ID is the two-digit unit ID followed by
                        // the five-digit logical ID. For example, UnitID 3 and LID 42 give "03" +
                        // "00042" = "0300042", which converts to 300042. With global numbering the
                        // logical ID is used unchanged. A failed conversion leaves the ID at 0.
                        if (m_XMLs.isGlobal == false)
                        {
                            uc_args.CameraData.CamListId = System.Convert.ToUInt32(m_XMLs.UnitID.ToString("D2") + args.almData.myStructAlmXML.nSrcLID.ToString("D5"));
                        }
                        else
                        {
                            uc_args.CameraData.CamListId = System.Convert.ToUInt32(args.almData.myStructAlmXML.nSrcLID);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                        uc_args.CameraData.CamListId = 0;
                    }
                }
                else if (args.almData.myStructAlmXML.nSrcDevType == 1)//I/Oカード
                {
                    // For device type 1 the logical ID is cast straight to uint, with no unit
                    // prefix.
                    uc_args.CameraData.CamListId = (uint)args.almData.myStructAlmXML.nSrcLID;
                }
                else
                {
                    // Any other device type gets camera list ID 0.
                    uc_args.CameraData.CamListId = 0;
                }
                uc_args.dt = args.dt;


                string display = string.Empty;
                //struct要素[(display !null)データベースのdispaly名　＞(別処理)機器名]
                // The display name in the alarm-attribute list overrides the source device name.
                // When that list cannot be read, or it has no matching Alarm with a non-empty
                // Display, the device name from the alarm is used.
                ResultDat recognizeZokusei = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.PLC_10_ALARM_ATTRIBUTE, 0, (int)m_XMLs.UnitID);
                // An ErrorCode of -1 skips the lookup, so display stays empty and the alarm's own
                // source name is used.
                if (recognizeZokusei.ErrorCode != -1)
                {
                    XElement root = XElement.Parse(recognizeZokusei.XmlData);

                    // The match is a plain string comparison against the alarm ID in decimal, so a
                    // LogicalID written as "0012" does not match alarm 12. Only the first matching
                    // element is used.
                    var elements = from n in root.Descendants("Alarm")
                                   where (string)n.Attribute("LogicalID") == args.almData.nAlarmID.ToString("D")
                                   select n;

                    if (elements.Count() > 0)
                    {

                        XElement el = elements.First<XElement>();
                        // The explicit string cast yields null when the Display attribute is
                        // missing, which the IsNullOrEmpty checks below treat like an empty name.
                        display = (string)el.Attribute("Display");

                        if (!string.IsNullOrEmpty(display))
                        {
                            display = display.Trim();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(display))
                {
                    uc_args.display = display;
                }
                else
                {
                    uc_args.display = args.almData.myStructAlmXML.strSrcName;
                }
                // The source-device text is chosen by the first branch that matches: the
                // source-type branches come before the device-type branches. A camera alarm whose
                // source type is manual, inner, SCP, VMD or 71 therefore shows the fixed resource
                // text rather than the camera ID and title.
                if (args.almData.nSourceType == (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_MANUAL_ALARM_INITH)
                {//手報 ctrl.xmlにリソースとして登録
                    uc_args.srcDevDisplay = ASM970.control.GUI.MainWindow.Properties.Resources.msg5300;   //#3201 name of result.xml unification 
                }
                else if (args.almData.nSourceType == (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_INNER_CROSS_ALARM_INITH)
                {//Innerアラーム ctrl.xmlにリソースとして登録
                    uc_args.srcDevDisplay = ASM970.control.GUI.MainWindow.Properties.Resources.msg5301;   //#3201 name of result.xml unification 
                }
                else if (args.almData.nSourceType == (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_SCP_ALARM_INITH)
                {//ＳＣＰ ctrl.xmlにリソースとして登録
                    uc_args.srcDevDisplay = ASM970.control.GUI.MainWindow.Properties.Resources.msg5302;   //#3201 name of result.xml unification 
                }
                else if (args.almData.nSourceType >= (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_VMD_B_DETECT &&
                  args.almData.nSourceType <= (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_VMD_FACE_DETECT) //vmaユーザ定義アラーム
                {//vma ctrl.xmlにリソースとして登録
                    uc_args.srcDevDisplay = ASM970.control.GUI.MainWindow.Properties.Resources.msg5303;   //#3201 name of result.xml unification 
                }
                else if (args.almData.nSourceType == 71)
                {//FaceMatching ctrl.xmlにリソースとして登録
                    uc_args.srcDevDisplay = ASM970.control.GUI.MainWindow.Properties.Resources.msg5304;   //#3201 name of result.xml unification 
                }
                else if (args.almData.myStructAlmXML.nSrcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM)
                {
                    // The camera title is looked up in the STRUCTURE_EN_3 list by LogicalID
                    // written without padding. If the list cannot be read or has no match,
                    // strTitle stays empty and the text ends with a trailing space.
                    int nSrcCameraID = args.almData.myStructAlmXML.nSrcLID;
                    //カメラの「Title:XXXX」部をstructure.xmlから取得する
                    string strTitle = string.Empty;
                    ResultDat recognizeCamera = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, (int)m_XMLs.UnitID);
                    if (recognizeCamera.ErrorCode != -1)
                    {
                        XElement root = XElement.Parse(recognizeCamera.XmlData);

                        var elements = from n in root.Descendants("Camera")
                                       where (string)n.Attribute("LogicalID") == nSrcCameraID.ToString()
                                       select n;

                        if (elements.Count() > 0)
                        {

                            XElement el = elements.First<XElement>();
                            strTitle = (string)el.Attribute("Title");

                            if (!string.IsNullOrEmpty(strTitle))
                            {
                                strTitle = strTitle.Trim();
                            }
                        }
                    }

                    // The ID part follows the same shape as CamListId above. For example,
                    // non-global UnitID 3, LID 42 and title "Gate" give "0300042 Gate", while
                    // global numbering gives "0000042 Gate".
                    if (m_XMLs.isGlobal)
                    {
                        uc_args.srcDevDisplay = nSrcCameraID.ToString("D7");
                    }
                    else
                    {
                        uc_args.srcDevDisplay = m_XMLs.UnitID.ToString("D2") + nSrcCameraID.ToString("D5");
                    }
                    uc_args.srcDevDisplay += " ";
                    uc_args.srcDevDisplay += strTitle;
                }
                else if (args.almData.myStructAlmXML.nSrcDevType == 1)
                {
                    // Recorder sources are looked up in the STRUCTURE_EN_2 list. Their ID is
                    // always padded to seven digits, whatever isGlobal is, so LID 5 gives "0000005
                    // " followed by the title. Device types other than camera and recorder leave
                    // srcDevDisplay unset.
                    int nSrcRecorderID = args.almData.myStructAlmXML.nSrcLID;
                    //レコーダーの「Title:XXXX」部をstructure.xmlから取得する
                    string strTitle = string.Empty;
                    ResultDat recognizeRe = m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, (int)m_XMLs.UnitID);
                    if (recognizeRe.ErrorCode != -1)
                    {
                        XElement root = XElement.Parse(recognizeRe.XmlData);

                        var elements = from n in root.Descendants("Recorder")
                                       where (string)n.Attribute("LogicalID") == nSrcRecorderID.ToString()
                                       select n;

                        if (elements.Count() > 0)
                        {

                            XElement el = elements.First<XElement>();
                            strTitle = (string)el.Attribute("Title");

                            if (!string.IsNullOrEmpty(strTitle))
                            {
                                strTitle = strTitle.Trim();
                            }
                        }
                    }

                    uc_args.srcDevDisplay = nSrcRecorderID.ToString("D7") + " " + strTitle;
                    //8桁ID対応
                }

                uc_args.PopupInfo = new FMPanel.FaceMatching.UCFaceMatchingBase.PopupInfo();

                if (args.almData.myStructAlmXML.nSrcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM
                 && args.almData.nSourceType != (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_SCP_ALARM_INITH
                 && Rpanel.opeAlarmCamCheck(args.almData.myStructAlmXML.nSrcLID))
                {
                    // Auto Live mode can play by continuous alarm of the same cameras
                    uc_args.PopupInfo.IsPlay = true;
                }
                // IsLive is set for every camera alarm, including SCP-source alarms, which never
                // get IsPlay.
                if (args.almData.myStructAlmXML.nSrcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM)
                {
                    uc_args.PopupInfo.IsLive = true;
                }

                bool showPopupWindow = true;
                // Source type SOURCE_VMD_FACE_DETECT does not raise a new popup when the face popup
                // is already visible in FaceMatching mode for the same camera list ID. The ID
                // compared here must be built exactly like the one above, or the suppression never
                // matches. The popup's state is read on the UI thread, since the alarm may arrive
                // on another thread.
                if ((args.almData.nSourceType == (int)ASM970.Lib.Const.Const_Sub.SourceTypes.SOURCE_VMD_FACE_DETECT && this.Dispatcher.Invoke(() =>
                 uc_FacePopupCtrl.Visibility == Visibility.Visible &&
                    uc_FacePopupCtrl.DispMode == UCFacePopup.DispModeType.FaceMatching &&
                      uc_FacePopupCtrl.CameraData != null &&
                         uc_FacePopupCtrl.CameraData.CamListId == uc_args.CameraData.CamListId)))
                {
                    showPopupWindow = false;
                }

                if (showPopupWindow)
                {
                    // When the call is already on the UI thread the popup is updated directly.
                    // Otherwise the same work is run through a synchronous Invoke at Render
                    // priority. In both paths the window handle picks the screen that holds this
                    // window, so the popup is placed on that monitor's bounds.
                    if (this.Dispatcher.CheckAccess())
                    {
                        WindowInteropHelper window = new WindowInteropHelper(this as Window);
                        uc_FacePopupCtrl.TargetScreen = Screen.FromHandle(window.Handle).Bounds;
                        uc_FacePopupCtrl.Update(uc_args);
                    }
                    else
                    {
                        Action action = new Action(() =>
                        {
                            WindowInteropHelper window = new WindowInteropHelper(this as Window);
                            uc_FacePopupCtrl.TargetScreen = Screen.FromHandle(window.Handle).Bounds;
                            uc_FacePopupCtrl.Update(uc_args);
                        });
                        this.Dispatcher.Invoke(DispatcherPriority.Render, action);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged only at Debug5 and are not rethrown, so the alarm
                // pipeline that raised the event keeps running.
                OutputLog.OutputLog("[ERROR]RPanel_AlarmPopupEvent  Exception[" + ex.ToString() + "]", LogLevel.Debug5);
            }
        }

        /// <summary>
        /// INTILOCKイベント管理関数。(^_^;)
        /// <para>メモリ管理処理に変更中</para>
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="cla">EventArgs</param>
        private void Rpanel_onLockClick(object sender, ASM970.control.GUI.RPanel.MyClickArgs cla)
        {
            // While flgErrorState is set the lock request is ignored, and nothing is sent or
            // logged.
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onLockClick", LogLevel.Debug5);

            // The lock command is sent before the operation log is written. A failing log write,
            // caught below, therefore cannot stop the lock itself.
            m_mpu.MonitorLock(true);

            OutputLog.OutputLog("[MPU_CALL]MonitorLock [Pram:true]", LogLevel.Debug5);

            try
            {
                // The LOCK entry is recorded against the monitor from GetSelectedMonitorID, and
                // any exception from the write is dropped.
                ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.LOCK, false, GetSelectedMonitorID());
            }
            catch
            { }

            cla = null;
        }


        /// <summary>
        /// INTILOCK解除イベント管理関数。(^_^;)
        /// <para>メモリ管理処理に変更中</para>
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="cla">EventArgs</param>
        private void Rpanel_onUnLockClick(object sender, ASM970.control.GUI.RPanel.MyClickArgs cla)
        {
            // Mirrors the lock handler. It sends MonitorLock(false) and records UNLOCK against the
            // selected monitor, and it is ignored while flgErrorState is set.
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onUnLockClick", LogLevel.Debug5);

            m_mpu.MonitorLock(false);

            OutputLog.OutputLog("[MPU_CALL]MonitorLock [Pram:false]", LogLevel.Debug5);

            try
            {
                ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.UNLOCK, false, GetSelectedMonitorID());
            }
            catch
            { }

            cla = null;
        }


        /// <summary>
        /// OSD出力設定イベント管理関数。(^_^;)
        /// <para>メモリ管理処理に変更中</para>
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="osa">EventArgs</param>
        private void Rpanel_onSubmitClick(object sender, ASM970.control.GUI.RPanel.onSubmitArgs osa)
        {
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onSubmitClick", LogLevel.Debug5);

            // All four on-screen display flags go to m_mpu in a single call. The operation log
            // then gets four separate entries, one ON or OFF entry for each flag.
            m_mpu.MonitorControl(osa.CameraTitle, osa.TextInfo, osa.ScreenID, osa.TimeDate);

            OutputLog.OutputLog("[MPU_CALL]MonitorControl [CameraTitle:" + osa.CameraTitle.ToString() + "] [TextInfo:" + osa.TextInfo.ToString() + "]] [ScreenID:" + osa.ScreenID.ToString() + "]] [TimeDate:" + osa.TimeDate.ToString() + "]", LogLevel.Debug5);

            try
            {
                // These entries use m_Ipanel.MonNum, unlike the lock handlers, which use
                // GetSelectedMonitorID. Because the read is inside the try block, a failure here
                // skips all four log entries but not the command already sent.
                int monNum = m_Ipanel.MonNum;
                if (osa.TextInfo)
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.TEXT_INFO_ON, false, monNum);
                }
                else
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.TEXT_INFO_OFF, false, monNum);
                }
                if (osa.ScreenID)
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.SCREEN_ID_ON, false, monNum);
                }
                else
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.SCREEN_ID_OFF, false, monNum);
                }
                if (osa.CameraTitle)
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.CAMERA_TITLE_ON, false, monNum);
                }
                else
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.CAMERA_TITLE_OFF, false, monNum);
                }
                if (osa.TimeDate)
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.TIME_DATE_ON, false, monNum);
                }
                else
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.TIME_DATE_OFF, false, monNum);
                }
            }
            catch
            { }

            osa = null;
        }


        /// <summary>
        /// AVMD制御イベント管理関数。(^_^;)
        /// <para>メモリ管理処理に変更中</para>
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="osa">EventArgs</param>
        private void Rpanel_onSubmit2Click(object sender, ASM970.control.GUI.RPanel.onSubmit2Args osa)
        {
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onSubmit2Click", LogLevel.Debug5);

            // Forwards the five AVMD flags in one call and logs them at Debug5. No operation-log
            // entry is written for this control.
            m_mpu.AVMDControl(osa.BeforeDetermined, osa.Intruder, osa.IntruderTrack, osa.ObjectAbandonment, osa.FaceDetect);

            OutputLog.OutputLog("[MPU_CALL]AVMDControl [BeforeDetermined:" + osa.BeforeDetermined.ToString() + "] [Intruder:" + osa.Intruder.ToString() + "]] [IntruderTrack:" + osa.IntruderTrack.ToString() + "]] [ObjectAbandoment:" + osa.ObjectAbandonment.ToString() + "]] [FaceDetect:" + osa.FaceDetect.ToString() + "]", LogLevel.Debug5);

            osa = null;
        }

        /// <summary>
        /// マルチ画面照会クリックイベント管理関数
        /// </summary>
        /// <param name="sender">センダーObject</param>
        /// <param name="cla">引数</param>
        private void Rpanel_onMultiScreenClick(object sender, ASM970.control.GUI.RPanel.MyClickArgs cla)
        {
            // A MonitorNumber containing "----" means no monitor is selected, so no layout window
            // is opened.
            if (!m_Ipanel.MonitorNumber.Contains("----"))
            {
                MonitorStyleWindow msw = new MonitorStyleWindow();
                msw.onMonitoDivided += new System.Windows.RoutedEventHandler(Lpanel_onSeparateChange);
                // ps = マウス位置のスクリーン上の座標を求める。
                Point ps = System.Windows.Input.Mouse.GetPosition(this);
                ps = this.PointToScreen(ps);

                string textlabel = null;

                // isHomeMonitor fills textlabel through ref. A home monitor selects the HOME
                // device. A non-home monitor needs a non-null label to select RX, and otherwise
                // the handler returns without showing the window.
                if (Lpanel.isHomeMonitor(m_Ipanel.MonitorNumber, ref textlabel))
                {
                    msw.SelectMonitorID(MonDevice.HOME);
                }
                else
                {
                    if (textlabel == null)
                    {
                        return;
                    }
                    msw.SelectMonitorID(MonDevice.RX);
                }
                msw.TextLable = textlabel;
                msw.Top = ps.Y;
                msw.Left = ps.X - 640;
                msw.Show();
            }
            cla = null;
        }

        /// <summary>
        /// 音声ボタン押下時の処理.
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="controlCode">ControlCode</param>
        private void Rpanel_onAudioBtnClick(object sender, ASM970.control.GUI.RPanel.ControlCode controlCode)
        {
            // The audio command is sent for any code. The operation log records AUDIO_START only
            // for code 1, and every other code is logged as AUDIO_STOP against the selected
            // camera. This handler has no flgErrorState check.
            m_mpu.NWCameraAudio(controlCode.code);
            OutputLog.OutputLog("[MPU_CALL]NWCameraAudio controlCode:[" + controlCode.code + "]", LogLevel.Debug5);
            if (controlCode.code == 1)//On
            {
                try
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.AUDIO_START, GetSelectedCameraID(), false);
                }
                catch
                { }
            }
            else
            {
                try
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.AUDIO_STOP, GetSelectedCameraID(), false);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// TourSeq制御クリックイベント管理関数。
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="sCCode">MyClickArgs</param>
        private void Rpanel_onTourSeqCtlClick(object sender, ASM970.control.GUI.RPanel.ControlCode sCCode)
        {
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onTourSeqCtlClick", LogLevel.Debug5);

            // Only a TourSeqPanel sender whose SeqType is TOUR is acted on. Any other sender or
            // sequence type is ignored after the event log line.
            TourSeqPanel.TourSeqPanel tourSeqPanel = sender as TourSeqPanel.TourSeqPanel;

            if (tourSeqPanel != null)
            {
                short Stype = (short)tourSeqPanel.SeqType;

                if (Stype == (short)SeqType.TOUR)
                {
                    m_mpu.SequenceControl(Stype, sCCode.code);
                    OutputLog.OutputLog("[MPU_CALL]SequenceControl [SeqeunceType:" + Stype.ToString() + "] [ControlCode:" + sCCode.code.ToString() + "]", LogLevel.Debug5);
                    try
                    {
                        // SeqID 0 still sends the control code to m_mpu but writes no operation
                        // log. UP and DOWN are both recorded as SKIP, and codes not listed in the
                        // switch are not recorded.
                        if (tourSeqPanel.SeqID != 0)
                        {
                            switch (sCCode.code)
                            {
                                case (int)ControlCodeList.PLAY_START:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.OpeType.PLAY, false, tourSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.PAUSE_START:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.OpeType.PAUSE, false, tourSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.UP:
                                case (int)ControlCodeList.DOWN:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.OpeType.SKIP, false, tourSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.STOP:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.OpeType.STOP, false, tourSeqPanel.SeqID.ToString());
                                    break;
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }


        /// <summary>
        /// GroupSeq制御クリックイベント管理関数。
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="sCCode">MyClickArgs</param>
        private void Rpanel_onGroupSeqCtlClick(object sender, ASM970.control.GUI.RPanel.ControlCode sCCode)
        {
            if (flgErrorState)
            {
                return;
            }

            OutputLog.OutputLog("[EVENT]Rpanel_onGroupSeqCtlClick", LogLevel.Debug5);

            // Same flow as the tour handler, for a GroupSeqPanel sender whose SeqType is GROUP.
            // Its entries go to the group-sequence operation log.
            GroupSeqPanel.GroupSeqPanel grouqSeqPanel = sender as GroupSeqPanel.GroupSeqPanel;

            if (grouqSeqPanel != null)
            {
                short Stype = (short)grouqSeqPanel.SeqType;

                if (Stype == (short)SeqType.GROUP)
                {
                    m_mpu.SequenceControl(Stype, sCCode.code);
                    OutputLog.OutputLog("[MPU_CALL]SequenceControl [SeqeunceType:" + Stype.ToString() + "] [ControlCode:" + sCCode.code.ToString() + "]", LogLevel.Debug5);
                    try
                    {
                        if (grouqSeqPanel.SeqID != 0)
                        {
                            switch (sCCode.code)
                            {
                                case (int)ControlCodeList.PLAY_START:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.OpeType.PLAY, false, grouqSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.PAUSE_START:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.OpeType.PAUSE, false, grouqSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.UP:
                                case (int)ControlCodeList.DOWN:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.OpeType.SKIP, false, grouqSeqPanel.SeqID.ToString());
                                    break;
                                case (int)ControlCodeList.STOP:
                                    ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.OpeType.STOP, false, grouqSeqPanel.SeqID.ToString());
                                    break;
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }



        /// <summary>
        /// CommonListButtonClickイベント管理関数。(^_^;)
        /// <para>メモリ管理処置が完了し、必要な場合はIProtocolと通信する。また実行経過はXMLで通知する。</para>
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="e">EventArgs</param>
        private void Rpanel_onSequenceButtonClick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Rpanel_onSequenceButtonClick", LogLevel.Debug5);

            // Senders that are not a CommonListButton are ignored. The button's sequence type,
            // area, sequence and unit IDs are narrowed to short before dispatch, and the switch
            // compares the short type against the int enum values.
            CommonListButton cmbt = sender as CommonListButton;

            if (cmbt != null)
            {
                short tSeqType = (short)cmbt.SeqType;
                short tAreaID = (short)cmbt.AreaID;
                short tSeqId = (short)cmbt.SeqID;
                short tUnitID = (short)cmbt.UnitID;

                switch (tSeqType)
                {
                    case (int)SeqType.TOUR:
                        // For tour sequences, area and unit IDs are passed only when
                        // GlobalCamNumbering is "1". Otherwise both are sent as 0, and only the
                        // sequence ID selects the tour. Group sequences below always pass both
                        // IDs.
                        if (m_XMLs.GlobalCamNumbering.Equals("1"))  //8桁ID対応
                        {
                            m_mpu.SequenceSelect(tSeqType, (short)SelectMode.SEQUENCE_ONLY, (short)Direction.NOT_DESIGNATED, tAreaID, tUnitID, tSeqId);
                            OutputLog.OutputLog("[MPU_CALL]SequenceSelect [SeqeunceType:" + tSeqType.ToString() +
                                                                       "] [SelectMode:0] [Direction:0" +
                                                                   "] [AreaNumber:" + tAreaID.ToString("D2") + "] [UnitID:" + tUnitID.ToString("D2") +
                                                                         "] [SequnceID:" + tSeqId.ToString() + "]", LogLevel.Debug5);
                        }
                        else
                        {
                            m_mpu.SequenceSelect(tSeqType, (short)SelectMode.SEQUENCE_ONLY, (short)Direction.NOT_DESIGNATED, (short)0, (short)0, tSeqId);
                            OutputLog.OutputLog("[MPU_CALL]SequenceSelect [SeqeunceType:" + tSeqType.ToString() +
                                                                       "] [SelectMode:0] [Direction:0" +
                                                                   "] [AreaNumber:0] [UnitID:0" +
                                                                         "] [SequnceID:" + tSeqId.ToString() + "]", LogLevel.Debug5);
                        }

                        try
                        {
                            // An operation-log PLAY entry is written only for a non-zero sequence
                            // ID. The same rule holds in the group and group-preset branches.
                            if (tSeqId != 0)
                            {
                                ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.TourPanel.OpeType.PLAY, false, tSeqId.ToString());
                            }
                        }
                        catch
                        { }
                        break;
                    case (int)SeqType.GROUP:
                        m_mpu.SequenceSelect(tSeqType, (short)SelectMode.SEQUENCE_ONLY, (short)Direction.NOT_DESIGNATED, tAreaID, tUnitID, tSeqId);
                        OutputLog.OutputLog("[MPU_CALL]SequenceSelect [SeqeunceType:" + tSeqType.ToString() +
                                                                       "] [SelectMode:0] [Direction:0" +
                                                                   "] [AreaNumber:" + tAreaID.ToString("D2") + "] [UnitID:" + tUnitID.ToString("D2") +
                                                                         "] [SequnceID:" + tSeqId.ToString() + "]", LogLevel.Debug5);
                        try
                        {
                            if (tSeqId != 0)
                            {
                                ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpSeqPanel.OpeType.PLAY, false, tSeqId.ToString());
                            }
                        }
                        catch
                        { }
                        break;
                    case (int)SeqType.GROUPPRESET:
                        // A group preset is started through GroupPreset with the sequence ID
                        // alone. Sequence types not handled by this switch cause no call and no
                        // log.
                        m_mpu.GroupPreset(tSeqId);
                        OutputLog.OutputLog("[MPU_CALL]GroupPreset [SequnceID:" + tSeqId.ToString() + "]", LogLevel.Debug5);
                        try
                        {
                            if (tSeqId != 0)
                            {
                                ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpPresetPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Seq.GrpPresetPanel.OpeType.PLAY, false, tSeqId.ToString());
                            }
                        }
                        catch
                        { }
                        break;
                }
                cmbt = null;
            }

        } 


        /// <summary>
        /// Fills the right panel's download From and To times when the download right allows it.
        /// Slot 0 receives the start and slot 1 the end. Stored start and stop strings take
        /// priority, and otherwise a ten-minute window ending now is proposed. Max caps every
        /// proposed time, so no default range can end after it.
        /// </summary>
        private void Rpanel_onMenuDownloadClick(object sender, ASM970.control.GUI.RPanel.MyClickArgs cla)
        {

            OutputLog.OutputLog("[EVENT]Rpanel_onMenuDownloadClick", LogLevel.Debug5);

            // Only a download right of "0" proposes a time range. Any other value only sets the
            // server status to PROHIBIT.
            if (Rpanel.DownloadRight == "0")
            {
                DateTime dtFrom = new DateTime();
                DateTime dtTo = new DateTime();
                DateTime Max = new DateTime(2034, 12, 31, 23, 59, 59);  //#3798
                DateTime now = System.DateTime.Now; //#3798
                // Without a stored start, From is ten minutes before now. When now is already past
                // Max, the window moves back to end at Max. For example, with now at 10:00 and no
                // stored times, the range is 09:50 to 10:00. DateTime.Parse is not guarded here,
                // so an unparsable stored string throws out of this handler.
                if (m_DownloadStartTime != null)
                {
                    dtFrom = System.DateTime.Parse(m_DownloadStartTime);
                }
                else if (now > Max)
                {
                    dtFrom = Max - TimeSpan.FromMinutes(10);
                }
                else
                {
                    dtFrom = now - TimeSpan.FromMinutes(10);                         //#3798
                }
                if (m_DownloadStopTime != null)
                {
                    dtTo = System.DateTime.Parse(m_DownloadStopTime);
                }
                else if (m_DownloadStartTime != null)
                {
                    dtTo = dtFrom + TimeSpan.FromMinutes(10);
                    if (dtTo > Max)
                    {
                        dtTo = Max;
                    }
                }
                else if (now > Max)
                {
                    dtTo = Max;
                }
                else
                {
                    dtTo = now;                                                  //#3798
                }
                Rpanel.setTime(0, dtFrom);
                Rpanel.setTime(1, dtTo);
            }
            else
            {
                // Any download right other than "0" marks the server status as PROHIBIT, and no
                // times are set.
                m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
            }

            cla = null;
        }


        /// <summary>
        /// RightPanelのDownload制御に伴うFTPに関するイベント管理関数。<para>FTPのファイル管理を制御する。</para>
        /// </summary>
        /// <param name="sender">メッセージ</param>
        /// <param name="e">EventArgs</param>
        private void Rpanel_onFtpMassegeNotify(object sender, EventArgs e)
        {

            // The message text arrives as the sender object. Senders that are not strings are
            // ignored, and nothing is shown.
            string mes = sender as string;
            if (mes != null)
            {
                MsgDisplay(mes);
                mes = null;
            }
        }

        /// <summary>
        /// DownloadErrorHandlerClickイベント管理関数。
        /// <para> ダウンロードエラーを知らせる表示を行う</para>
        /// </summary>
        /// <param name="sender">RPanel</param>
        /// <param name="cla">mySrvProc.extMes: メッセージ、mySrvProc.logLevel</param>
        void Rpanel_onDownloadError(object sender, RecvArg cla)
        {
            // Shows a critical dialog with the fixed msg5071 text and the error message carried in
            // cla.MyMes.
            ShowDialogMSG(iconSelect.Critical, null, ASM970.control.GUI.MainWindow.Properties.Resources.msg5071, null, cla.MyMes);
            cla = null;   //#3232
        }

        /// <summary>
        /// ダウンロード中／ダウンロード中ではないことを通知する
        /// </summary>
        void Rpanel_onChangeDownloadStatus(object sender, EventArgs e)
        {
            // The download state arrives as a boxed bool in sender, so a non-bool sender would
            // throw on the unboxing cast. True records an active download in m_DownloadOccer, and
            // false clears it.
            bool flgDL = (bool)sender;

            if (flgDL == true)//DL中
            {
                m_DownloadOccer = (int)DownloadOccer.Download;
            }
            else
            {
                m_DownloadOccer = (int)DownloadOccer.None;
            }

            // During a download the audio-output controls on SRpanel are disabled. The same is
            // done on falm when that object exists, since it can be null here.
            this.SRpanel.setDownloadEnable(!flgDL);//DL中は音声出力OFFのボタンを押せないようにする
            if(this.falm != null)
            {
                this.falm.setDownloadEnable(!flgDL);
            }
        }
        #endregion

        #region OLD_Resources
        /// <summary>
        /// OperateLog取り出しイベント管理関数。
        /// </summary>
        /// <param name="sender">SX970Api</param>
        /// <param name="msg">EventArgs</param>
        /// <remarks>コントロールからOperateLogの持ち出し要求が通知される。</remarks>
        void Rpanel_onNotifyLogMessage(object sender, RecvArg msg)
        {
            // The message already carries its source module name at the front and is written at
            // the level the sender chose.
            OutputLog.OutputLog(msg.MyMes, msg.LogLevel); //メッセージ出力（先頭にメッセージの出力元モジュール名が付加されている。）
            msg = null; //#3232
        }
        #endregion

        #region Map

        /// <summary>
        /// Subscribes the window's handlers to the map panel's camera-icon click, log, map-change
        /// and image-request events. Each call adds another subscription, so calling this more than
        /// once makes every handler run more than once.
        /// </summary>
        private void MapPanelSetup()
        {
            OutputLog.OutputLog("[CALL]MapPanelSetup", LogLevel.Debug5);

            Mpanel.MyCamIconClick += new EventHandler<RecvCamIDArg>(Mpanel_MyCamIconClick);
            Mpanel.onNotifyLogMessage += Mpanel_onNotifyLogMessage;
            Mpanel.MyMapChange += new EventHandler<MapIDArg>(Mpanel_MyMapChange);       //#640
            Mpanel.requireGetImage += new EventHandler(Mpanel_requireGetImage);
        }

        private void MapPanelXMLSetup()
        {
            OutputLog.OutputLog("[CALL]MapPanelXMLSetup", LogLevel.Debug5);

            // The XML must be loaded into the map panel before DefaultMapID is read. The default
            // map ID is kept in m_Local_Default_MapID and then used to switch the map view to that
            // map.
            Mpanel.MapXMLSetup(m_XMLs);
            m_Local_Default_MapID = Mpanel.DefaultMapID;
            Mpanel.MapViewChgFromMapID(m_Local_Default_MapID);
        }
        #endregion

    }
}
