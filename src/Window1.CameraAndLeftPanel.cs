/*
 * Turns user actions on the camera control panel and the left panel into calls on m_mpu, and logs
 * each event and call through OutputLog. The camera handlers choose between CameraControl and
 * AlarmCameraControl by whether the selected alarm is in the Executed state. When fisheye crop
 * control is available, they pass zoom or pan/tilt to opeFisheyeCropCameraControl instead.
 * LeftPanelSetup builds the left panel's area, monitor and camera trees from m_XMLs and
 * m_ASM970SysData and shares the camera table with the map panel. LeftPanelEventSetup then wires
 * the panel's events to the handlers here. Many handlers do nothing while flgErrorState is set,
 * and several store the current group, monitor or map in window fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using SX850Lib;
using ASM970.Lib.ResolveHost;
using System.Data;
using ASM970.control.GUI.LPanel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ASM970.control.GUI.ORPanel;
using ASM970.control.GUI.MapCtrl;
using ASM970.control.GUI.CPanel;


namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {

        #region Cpanel event


        /// <summary>
        /// Forwards a camera menu selection to m_mpu. While flgErrorState is set, the selection is
        /// dropped and nothing is logged.
        /// </summary>
        private void Cpanel_onCameraMenuEvent(object sender, CameraMenuCtlElemEventArg arg)
        {

            if (!flgErrorState)
            {


                m_mpu.CameraMenu(arg.MenuCode);
                OutputLog.OutputLog("[EVENT]CameraMenu [MenuCode:" + arg.MenuCode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);

                // Menu code 10 is always followed by a second CameraMenu call with code 1.
                if (arg.MenuCode == 10)
                {
                    m_mpu.CameraMenu(1);
                    OutputLog.OutputLog("[CALL]CameraMenu [MenuCode:1]", ASM970.Lib.WriteLog.LogLevel.Information);
                }
            }
        }

        /// <summary>
        /// Applies focus, zoom and iris from the camera panel; tilt, pan and camera type are always
        /// sent as 0. With fisheye crop control available, zoom goes to opeFisheyeCropCameraControl
        /// with its first two arguments at 1000, the slots that carry pan and tilt in
        /// Cpanel_onPositionEvent. The method stops there only when iris is 0 and focus is 1000;
        /// any other iris or focus value also reaches the MPU below.
        /// </summary>
        private void Cpanel_onCameraCtlElemEvent(object sender, CameraCtlElemEventArg arg)
        {


            if (!flgErrorState)
            {
                if (m_Ipanel.AvailableFisheyeCropCameraControl == true)
                {
                    opeFisheyeCropCameraControl(1000, 1000, arg.Zoom);
                    if (arg.iris == 0 && arg.Focus == 1000)
                    {
                        return;
                    }
                }

                // The alarm here comes from m_selectAlarmID, while Cpanel_onPositionEvent asks
                // Rpanel.selectedAlmID(). An alarm in the Executed state sends the lens change
                // through AlarmCameraControl, and any other state falls back to plain
                // CameraControl.
                if (m_selectAlarmID != 0)
                {//とりあえず、アラーム）映像閲覧制御（リテンション化）のみ対応
                    if (Rpanel.seachAlmState(m_selectAlarmID) == (int)ASM970.Lib.Alarm.AlarmStatus.Executed)
                    {
                        // Dispatcher.Invoke runs the lambda synchronously, even when the caller is
                        // already on the UI thread. The log line is therefore written only after
                        // the MPU call has returned.
                        System.Action work = () => { m_mpu.AlarmCameraControl(0, 0, 0, arg.Focus, arg.Zoom, arg.iris); };
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, work);

                        OutputLog.OutputLog("[CALL]AlarmCameraControl [CType:0][tilt:0][pan:0][focus:" + arg.Focus.ToString() + "][zoom:" + arg.Zoom.ToString() + "][iris:" + arg.iris.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                        return;

                    }
                    else
                    {
                        System.Action work = () => { m_mpu.CameraControl(0, 0, 0, arg.Focus, arg.Zoom, arg.iris); };
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, work);

                        OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:0][pan:0][focus:" + arg.Focus.ToString() + "][zoom:" + arg.Zoom.ToString() + "][iris:" + arg.iris.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                        return;
                    }
                }

                // When m_selectAlarmID is 0 (no alarm selected), the lens values go straight to
                // CameraControl.
                System.Action work2 = () => { m_mpu.CameraControl(0, 0, 0, arg.Focus, arg.Zoom, arg.iris); };
                this.Dispatcher.Invoke(DispatcherPriority.Normal, work2);

                OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:0][pan:0][focus:" + arg.Focus.ToString() + "][zoom:" + arg.Zoom.ToString() + "][iris:" + arg.iris.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
            }
        }

        /// <summary>
        /// Points the camera at the clicked pan/tilt position and resets focus and zoom to 1000 and
        /// iris to 0. With fisheye crop control available, the point goes only to
        /// opeFisheyeCropCameraControl with 1000 as its third argument, and the MPU is not called.
        /// </summary>
        private void Cpanel_onPositionEvent(object sender, MousePointEventArg arg)
        {

            if (!flgErrorState)
            {
                if (m_Ipanel.AvailableFisheyeCropCameraControl == true)
                {
                    opeFisheyeCropCameraControl(arg.Pan, arg.Tilt, 1000);
                    return;
                }

                // An alarm ID of 0 means no alarm is selected. A nonzero ID is looked up in the
                // right panel, and only the Executed state uses AlarmCameraControl.
                int almid = Rpanel.selectedAlmID();

                if (almid == 0)
                {
                    // CheckAccess lets a call already on the UI thread run directly. From any
                    // other thread, the same call is marshalled with Dispatcher.Invoke, which
                    // blocks until the call finishes.
                    if (this.Dispatcher.CheckAccess())
                    {
                        m_mpu.CameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                    }
                    else
                    {
                        System.Action work = delegate()
                        {
                            m_mpu.CameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                        };
                        this.Dispatcher.Invoke(work);
                    }

                    OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:" + arg.Tilt.ToString() + "][pan:" + arg.Pan.ToString() + "][focus:1000][zoom:1000][iris:0]", ASM970.Lib.WriteLog.LogLevel.Information);
                    return;
                }else{
                    if (Rpanel.seachAlmState(almid) == (int)ASM970.Lib.Alarm.AlarmStatus.Executed)
                    {

                        if (this.Dispatcher.CheckAccess())
                        {
                            m_mpu.AlarmCameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                        }
                        else
                        {
                            System.Action work = delegate()
                            {
                                m_mpu.AlarmCameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                            };
                            this.Dispatcher.Invoke(work);
                        }

                        OutputLog.OutputLog("[CALL]AlarmCameraControl [CType:0][tilt:" + arg.Tilt.ToString() + "][pan:" + arg.Pan.ToString() + "][focus:1000][zoom:1000][iris:0]", ASM970.Lib.WriteLog.LogLevel.Information);
                        return;

                    }
                    else
                    {
                        if (this.Dispatcher.CheckAccess())
                        {
                            m_mpu.CameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                        }
                        else
                        {
                            System.Action work = delegate()
                            {
                                m_mpu.CameraControl(0, arg.Tilt, arg.Pan, 1000, 1000, 0);
                            };
                            this.Dispatcher.Invoke(work);
                        }
                        OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:" + arg.Tilt.ToString() + "][pan:" + arg.Pan.ToString() + "][focus:1000][zoom:1000][iris:0]", ASM970.Lib.WriteLog.LogLevel.Information);
                        return;
                    }

                }
            }
        }


        /// <summary>
        /// Logs the click and calls opePBShow. Unlike the camera handlers, this one is not gated by
        /// flgErrorState.
        /// </summary>
        private void Cpanel_onPBMenu(object sender, RoutedEventArgs e)
        {

            OutputLog.OutputLog("[EVENT]Cpanel_onPBMenu", ASM970.Lib.WriteLog.LogLevel.Information);

            opePBShow();
        }

        /// <summary>
        /// Sends the back focus control type and code to CameraABF, casting both to short; a null
        /// argument or the error state turns the handler into a no-op. On the UI thread the log
        /// line is tagged [EVENT], and from another thread the marshalled call is tagged [CALL]. In
        /// both cases the log line is written after the MPU call.
        /// </summary>
        private void Cpanel_BackFocusEvent(object sender, CameraBackFocusCtlElemEventArg e)
        {

            if (!flgErrorState)
            {
                if (e != null)
                {
                    if (this.CheckAccess())
                    {
                        m_mpu.CameraABF((short)e.ControlType, (short)e.ControlCode);
                        OutputLog.OutputLog("[EVENT]CameraABF [CType:" + e.ControlType.ToString() + "][ControlCode:" + e.ControlCode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    }
                    else
                    {
                        System.Action work = (() =>
                        {
                            m_mpu.CameraABF((short)e.ControlType, (short)e.ControlCode);
                            OutputLog.OutputLog("[CALL]CameraABF [CType:" + e.ControlType.ToString() + "][ControlCode:" + e.ControlCode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                        });
                        this.Dispatcher.Invoke(work);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as Cpanel_BackFocusEvent, but sends the type and code to
        /// CameraImageSetup.
        /// </summary>
        private void Cpanel_CameraImageSetupEvent(object sender, CameraBackFocusCtlElemEventArg e)
        {

            if (!flgErrorState)
            {
                if (e != null)
                {
                    if (this.CheckAccess())
                    {
                        m_mpu.CameraImageSetup((short)e.ControlType, (short)e.ControlCode);
                        OutputLog.OutputLog("[EVENT]CameraImageSetup [CType:" + e.ControlType.ToString() + "][ControlCode:" + e.ControlCode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    }
                    else
                    {
                        System.Action work = (() =>
                        {
                            m_mpu.CameraImageSetup((short)e.ControlType, (short)e.ControlCode);
                            OutputLog.OutputLog("[CALL]CameraImageSetup [CType:" + e.ControlType.ToString() + "][ControlCode:" + e.ControlCode.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                        });
                        this.Dispatcher.Invoke(work);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the fog compensation control to CameraImageSetup calls, made synchronously on the
        /// calling thread, and logs each return code. Control 1 sends type 2 code 0, and control 3
        /// sends type 3 code 999. Control 2 sends type 2 code 1 followed by type 3 with arg.Level,
        /// and control 0 sends type 3 with arg.Level alone. Any other control value sends nothing.
        /// </summary>
        private void Cpanel_FogCompEvent(object sender, CameraCtlFogCompEventArg arg)
        {


            if (!flgErrorState)
            {
                int setRC = 0;
                short controltype = 0;
                short controlcode = 0;

                if (arg.Control == 1)
                {
                    controltype = 2;
                    controlcode = 0;

                    //同期制御
                    setRC = m_mpu.CameraImageSetup(controltype, controlcode);
                    OutputLog.OutputLog("[EVENT]CameraImageSetup [ControlType:" + controltype.ToString() + "][ControlCode:" + controlcode.ToString() + "][return:" + setRC.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    return;
                }
                else if (arg.Control == 2)
                {
                    controltype = 2;
                    controlcode = 1;

                    //同期制御
                    setRC = m_mpu.CameraImageSetup(controltype, controlcode);
                    OutputLog.OutputLog("[EVENT]CameraImageSetup [ControlType:" + controltype.ToString() + "][ControlCode:" + controlcode.ToString() + "][return:" + setRC.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);

                    // The level is sent only after the type 2 call returns, and its result
                    // overwrites setRC, so the first return code survives only in the log.
                    controltype = 3;
                    controlcode = arg.Level;

                    setRC = m_mpu.CameraImageSetup(controltype, controlcode);
                    OutputLog.OutputLog("[EVENT]CameraImageSetup [ControlType:" + controltype.ToString() + "][ControlCode:" + controlcode.ToString() + "][return:" + setRC.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    return;
                }
                else if (arg.Control == 3)
                {
                    controltype = 3;
                    controlcode = 999;

                    setRC = m_mpu.CameraImageSetup(controltype, controlcode);
                    OutputLog.OutputLog("[EVENT]CameraImageSetup [ControlType:" + controltype.ToString() + "][ControlCode:" + controlcode.ToString() + "][return:" + setRC.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    return;
                }

                // Control 0 is tested after the early-returning branches; for example, control 0
                // with Level 5 sends type 3 code 5 exactly once.
                if (arg.Control == 0)
                {
                    controltype = 3;
                    controlcode = arg.Level;

                    setRC = m_mpu.CameraImageSetup(controltype, controlcode);
                    OutputLog.OutputLog("[EVENT]CameraImageSetup [ControlType:" + controltype.ToString() + "][ControlCode:" + controlcode.ToString() + "][return:" + setRC.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                }
            }
        }
        #endregion

        #region LeftPanel

        /// <summary>
        /// Fills the left panel from the loaded XML settings and system data, then links the panel
        /// to the map panel and this window.
        /// </summary>
        private void LeftPanelSetup()
        {
            OutputLog.OutputLog("[CALL]LeftPanelSetup", ASM970.Lib.WriteLog.LogLevel.Information);

            // The XML settings and area edit right are handed over before ScreenBuild_AreaPanel
            // runs. The startup area is then selected in the panel, and m_Ipanel receives the same
            // StartupAreaNumber.
            Lpanel.XML_INFO = m_XMLs;

            //  メニュー：エリアの編集、有効
            Lpanel.AreaChgRight = m_XMLs.AreaChange;

            Lpanel.ScreenBuild_AreaPanel();
            Lpanel.selectAreaItem(StartupAreaNumber);

            //----キーボードボタン制御のために追加
            Lpanel.CCNumber = m_ASM970SysData.Monitor;

            m_Ipanel.AreaNumber = StartupAreaNumber;
            // IsLoaded is cleared just before the monitor tree is built for the startup area, and
            // the camera tree is built right after it.
            Lpanel.SimpleOperationWindowMonitorControlSettings.IsLoaded = false;
            Lpanel.ScreenBuild_MonitorTreePanel(StartupAreaNumber, m_ASM970SysData.MonitorTree);
            Lpanel.ScreenBuild_CameraTreePanel(m_ASM970SysData.CameraTree);

            //----MapCtrlにカメラ一覧を設定する
            Mpanel.GlobalCamTable = Lpanel.getCameraDataTable;

            // The map panel receives the camera table from the left panel after the camera tree
            // has been built, together with the simple operation window's monitor customize info.
            Mpanel.MonitorControlCustomizeSetting = Lpanel.SimpleOperationWindowMonitorControlSettings.CustomInfo;

            //----前回の動作モードを設定
            m_LocalUnitID = m_XMLs.UnitID;
            // The saved open mode at index 0 is cast to the panel's openmode enum. It is applied,
            // and ChgOpenMode called, only when it differs from the panel's current mode.
            int mode_value = m_XMLs.getOpenMode(0);
            if ((int)(Lpanel.m_OpenMode) != mode_value)
            {
                Lpanel.m_OpenMode = (ASM970.control.GUI.LPanel.openmode)mode_value;
                Lpanel.ChgOpenMode();
            }

            // Cropping info and the visibility of the simple operation window button are set
            // first. GetAreaNumber is then registered as the panel's callback, and the one-shot
            // image object is set up last.
            Lpanel.CroppingInfos = CroppingSettings.Infos;
            Lpanel.DispSimpleOperationWindowButton(m_XMLs.IsSimpleOperationWindow);

            //----ツリーのクリック時に地図表示を行わせるため
            Lpanel.GetAreaNumberCall = new MainLeftPanel.GetAreaNumberDelegate(GetAreaNumber);

            //------簡易操作パネル画像取得
            Lpanel.SetupOneShotImageObj();
        }

        /// <summary>
        /// Subscribes the handlers in this file to the left panel's events. C# events keep every
        /// added handler, so calling this method twice would make each handler run twice per event.
        /// </summary>
        private void LeftPanelEventSetup()
        {
            OutputLog.OutputLog("[CALL]LeftPanelEventSetup", ASM970.Lib.WriteLog.LogLevel.Information);

            Lpanel.onAreaSelect += new RoutedEventHandler(Lpanel_onAreaSelect);
            Lpanel.MapChange += new EventHandler<ASM970.Lib.Common.RecvArg>(Lpanel_MapChange);

            Lpanel.onMonitorSelect += new RoutedEventHandler(Lpanel_onMonitorSelect);
            Lpanel.onMonitorLock += new MouseButtonEventHandler(Lpanel_onMonitorLock);
            Lpanel.onMonitorRelease += new EventHandler(Lpanel_onMonitorRelease);
            Lpanel.onSeparateChange += new EventHandler(Lpanel_onSeparateChange);
            Lpanel.onRequireImage += new EventHandler<RequireImageEventArgs>(Lpanel_onRequireImage);
            Lpanel.onNotifyCroppingSetting += new EventHandler<CroppingSettingEventArgs>(Lpanel_onNotifyCroppingSetting);
            Lpanel.onCheckDisplayableCroppingSetting += new EventHandler<MonitorIDEventArgs>(Lpanel_onCheckDisplayableCroppingSetting);

            Lpanel.onCameraSelect += new RoutedEventHandler(Lpanel_onCameraSelect);
            Lpanel.onDVRMultiScreenSelect += new RoutedEventHandler(Lpanel_onDVRMultiScreenSelect);
            Lpanel.onUnitTitleClicked += new RoutedEventHandler(Lpanel_onUnitTitleClicked);

            Lpanel.onNotifyLogMessage += new EventHandler<ASM970.Lib.Common.RecvArg>(Lpanel_onNotifyLogMessage);
            Lpanel.onXmlAnalzeException += new EventHandler<XmlAnalyzeArgs>(Lpanel_onXmlAnalzeException);

            //------簡易操作パネル
            Lpanel.onMonitorSelectFromSimpleOperationWindow += new SimpleOperationMointorSelectEventHandler(LPanel_onMonitorSelectFromSimpleOperationWindow);
            Lpanel.onCameraSelectFromSimpleOperationWindow += new SimpleOperationCameraSelectEventHandler(LPanel_onCameraSelectFromSimpleOperationWindow);
        }

        /// <summary>
        /// Asks for confirmation before changing area, but only when AreaChgRight is "0"; any other
        /// value sets the PROHIBIT server status instead of showing the dialog. The operation log
        /// write is wrapped in an empty catch, so a logging failure does not stop the handler.
        /// </summary>
        private void Lpanel_onAreaSelect(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Lpanel_onAreaSelect", ASM970.Lib.WriteLog.LogLevel.Information);

            //----ユーザ操作ログ出力
            try
            {
                ASM970.Lib.OperationLog.clsCtrlOpeLog.Area.AreaPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.Area.AreaPanel.OpeType.ChangeArea, false);
            }
            catch { }

            //メニュー：エリアの編集、有効、無効
            if (Lpanel.AreaChgRight == "0")
            {
                //表示許可クリック
                string YES = ASM970.control.GUI.MainWindow.Properties.Resources.msg5003;
                //表示禁止クリック
                string NO = ASM970.control.GUI.MainWindow.Properties.Resources.msg5004;
                //title
                string title = ASM970.control.GUI.MainWindow.Properties.Resources.msg5011;

                ASM970.Lib.Common.msgDialog ASMDialog = new ASM970.Lib.Common.msgDialog(ASM970.Lib.Common.iconSelect.kind, null, YES, NO, title);
                ASMDialog.Owner = this;
                ASMDialog.ShowDialog();
                // Only the YES button text selects the area. The area number comes from the
                // sender's ID, and Int16.Parse throws if that ID is not a number; any other answer
                // returns focus through Lpanel.focusSet.
                if (ASMDialog.isPushButton == YES)
                {

                    AreaItem item = sender as AreaItem;
                    if (item != null)
                    {
                        short areaNo = Int16.Parse(item.ID);

                        m_mpu.AreaSelect(areaNo);
                        OutputLog.OutputLog("[MPU_CALL]AreaSelect AreaID[" + areaNo.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                    }
                }
                else {                
                    //MONITOR STYLEのフォーカス戻す
                    Lpanel.focusSet(sender,1);
                }
            }
            else
            {
                //メッセージ表示---エリアの編集許可なし
                m_Ipanel.ServerStatus = (int)ServerStatusList.PROHIBIT;
            }
        }

        /// <summary>
        /// Stores the clicked area's MapID as the local default map and shows that map. Senders
        /// that are not an AreaItem are ignored.
        /// </summary>
        private void Lpanel_MapChange(object sender, ASM970.Lib.Common.RecvArg cla)
        {
            OutputLog.OutputLog("[EVENT]Lpanel_MapChange", ASM970.Lib.WriteLog.LogLevel.Information);

            AreaItem item = sender as AreaItem;
            if (item != null)
            {
                //クリックしたエリア＆地図
                m_Local_Default_MapID = item.MapID;
                Mpanel.MapViewChgFromMapID(item.MapID);
            }
        }

        /// <summary>
        /// エリアおよびモニタグループ情報の解析例外通知を受け取った際、情報ウィンドウに表示する
        /// </summary>
        /// <param name="sender">LeftPanelインスタンス</param>
        /// <param name="xaa"></param>
        private void Lpanel_onXmlAnalzeException(object sender, XmlAnalyzeArgs xaa)
        {
            // The same message text goes to MsgDisplay and to the log at Error level. The first
            // log line records only that the event arrived.
            OutputLog.OutputLog("[EVENT]Lpanel_onXmlAnalzeException", ASM970.Lib.WriteLog.LogLevel.Information);


            MsgDisplay(xaa.Message);
            OutputLog.OutputLog(xaa.Message, ASM970.Lib.WriteLog.LogLevel.Error);
        }

        //XMLファイル解析で不正項目が見つかった際にメッセージを通知する。
        private void Lpanel_onNotifyLogMessage(object sender, ASM970.Lib.Common.RecvArg msg)
        {
            // Logs the panel's message at the level the panel chose, with no separate [EVENT]
            // line.
            OutputLog.OutputLog(msg.MyMes, msg.LogLevel);
        }

        /// <summary>
        /// Selects a monitor from the tree and records it as current: current_group takes the
        /// item's Title and current_monid its LogicalID. LogicalID must be numeric, because
        /// short.Parse throws otherwise, whereas an Int32.Parse failure inside the operation log is
        /// swallowed by its catch.
        /// </summary>
        private void Lpanel_onMonitorSelect(object sender, RoutedEventArgs e)
        {

            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Lpanel_onMonitorSelect", ASM970.Lib.WriteLog.LogLevel.Information);

                int monPos = 0;
                int monWinNum = 0;

                MonitorItem mt_item = sender as MonitorItem;
                if (mt_item != null)
                {
                    string mon_id = mt_item.LogicalID;
                    string grp_id = mt_item.Title;

                    //----ユーザ操作ログ出力
                    try
                    {
                        ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.OpeType.Select, false, Int32.Parse(mon_id));
                    }
                    catch { }

                    current_group = grp_id;
                    current_monid = mon_id;

                    // The window number is the monitor's home window number plus one, so it is
                    // 1-based. monPos is fetched but not used here.
                    GetHomeMonitorPosition(short.Parse(mon_id), ref monPos, ref monWinNum);
                    // For example, a home window number of 2 gives SelectMonitorWindowNumber 3,
                    // which is stored before MonitorSelect is sent with select mode 0.
                    SelectMonitorWindowNumber = monWinNum + 1;

                    m_mpu.MonitorSelect(0, short.Parse(mon_id));
                    OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + mon_id + "]", ASM970.Lib.WriteLog.LogLevel.Information);

                }
            }
        }

        /// <summary>
        /// Handles a double-click lock by setting IsDClicked and IsLockReq to true before
        /// MonitorSelect is sent. When MonitorTree is 1, the group is recorded as the fixed name
        /// "MonitorStyle" instead of the item's Title.
        /// </summary>
        private void Lpanel_onMonitorLock(object sender, MouseButtonEventArgs e)
        {

            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Lpanel_onMonitorLock", ASM970.Lib.WriteLog.LogLevel.Information);

                MonitorItem mt_item = sender as MonitorItem;
                if (mt_item != null)
                {
                    string mon_id = mt_item.LogicalID;
                    string grp_id = mt_item.Title;

                    IsDClicked = true;
                    IsLockReq = true;
                    if (m_ASM970SysData.MonitorTree == 1)
                    {
                        current_group = "MonitorStyle";
                    }
                    else
                    {
                        current_group = grp_id;
                    }
                    current_monid = mon_id;

                    // Unlike Lpanel_onMonitorSelect, this handler writes no operation log entry
                    // and stores no window number.
                    m_mpu.MonitorSelect(0, short.Parse(mon_id));
                    OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + mon_id + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                }

            }
        }

        /// <summary>
        /// Matches Lpanel_onMonitorLock except that IsLockReq is set to false; the group, monitor
        /// ID and MonitorSelect call are the same.
        /// </summary>
        private void Lpanel_onMonitorRelease(object sender, EventArgs e)
        {

            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Lpanel_onMonitorRelease", ASM970.Lib.WriteLog.LogLevel.Information);

                MonitorItem mt_item = sender as MonitorItem;
                if (mt_item != null)
                {
                    string mon_id = mt_item.LogicalID;
                    string grp_id = mt_item.Title;

                    IsDClicked = true;
                    IsLockReq = false;
                    if (m_ASM970SysData.MonitorTree == 1)
                    {
                        current_group = "MonitorStyle";
                    }
                    else
                    {
                        current_group = grp_id;
                    }
                    current_monid = mon_id;

                    m_mpu.MonitorSelect(0, short.Parse(mon_id));
                    OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + mon_id + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                }
            }
        }

        /// <summary>
        /// Sends the chosen screen number and layout style from a MonitorStyleWindow to
        /// MonitorMultiScreenSelect. Logging errors are swallowed, and the MPU call runs
        /// regardless.
        /// </summary>
        private void Lpanel_onSeparateChange(object sender, EventArgs e)
        {
            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Lpanel_onSeparateChange", ASM970.Lib.WriteLog.LogLevel.Information);

                ASM970.control.GUI.LPanel.MonitorStyleWindow w = (sender as ASM970.control.GUI.LPanel.MonitorStyleWindow);

                if (w != null)
                {

                    short number = w.MonitorNumber;
                    short style = w.MonitorStyle;

                    //----ログ出力
                    try
                    {
                        // For a monitor device the log text is the screen number, and screen 4
                        // gets a style letter appended: style 2 gives "4C", while a style outside
                        // 0 to 3 leaves "4". Other devices log a DVR screen change with the bare
                        // number.
                        if (w.GetDeviceType() == LPanel.MonDevice.MONITOR)
                        {
                            String strSecond = number.ToString();

                            if (number == 4)
                            {
                                switch (style)
                                {
                                    case 0: strSecond = strSecond + "A"; break;
                                    case 1: strSecond = strSecond + "B"; break;
                                    case 2: strSecond = strSecond + "C"; break;
                                    case 3: strSecond = strSecond + "D"; break;
                                    default: break;
                                }
                            }

                            ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.ChangeStyle, false, strSecond);
                        }
                        else
                        {
                            ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonCtl.MonCtlPanel.OpeType.ChangeDvrScreen, false, number.ToString());
                        }
                    }
                    catch { }

                    m_mpu.MonitorMultiScreenSelect(number, style);
                    OutputLog.OutputLog("[MPU_CALL]MonitorMultiScreenSelect [Screen:" + number.ToString() + "] [Layout:" + style.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                }
            }
        }

        /// <summary>
        /// LPanelからの連写要求受け取りイベント
        /// WPFからメソッド名が指定できないのでここにメソッドを再設定
        /// </summary>
        /// <param name="sender">LPanelのインスタンス</param>
        /// <param name="e">モニタaddress</param>
        private void Lpanel_onRequireImage(object sender, RequireImageEventArgs e)
        {

            // A monitor ID that does not parse as a short is ignored, and no snapshot is
            // requested.
            short iLid = 0;

            if (short.TryParse(e.monitorID, out iLid))
            {
                RequestMonitorSnapShot(iLid, e.mode);
            }
        }


        /// <summary>
        /// LPanelからのクロッピング補正条件設定送信要求受け取りイベント
        /// </summary>
        /// <param name="sender">LPanelのインスタンス</param>
        /// <param name="e">モニタaddress</param>
        private void Lpanel_onNotifyCroppingSetting(object sender, CroppingSettingEventArgs e)
        {
            // The cropping setting is sent first and only then saved with e.IPA, e.CH and
            // e.Target.
            NotifyCroppingSetting();
            CroppingSettings.Save(e.IPA, e.CH, e.Target);
        }
        /// <summary>
        /// LPanelからの画像取得事前チェック受取イベント
        /// </summary>
        /// <param name="sender">LPanelのインスタンス</param>
        /// <param name="e">モニタaddress</param>
        private void Lpanel_onCheckDisplayableCroppingSetting(object sender, MonitorIDEventArgs e)
        {
            // A monitor ID that does not parse as a short skips the check without any message.
            short iLid = 0;
            if (short.TryParse(e.monitorID, out iLid))
            {
                CheckDisplayableCroppingSetting(iLid);
            }
        }

        //-----簡易操作パネル
        private void LPanel_onMonitorSelectFromSimpleOperationWindow(object sender, int MonitorLID)
        {
            // The event is logged before the error check, so it appears even when flgErrorState
            // blocks the selection. The int ID is cast to short before being logged and sent.
            OutputLog.OutputLog("[EVENT]LPanel_OnMonitorSelectFromSimpleOperationWindow", ASM970.Lib.WriteLog.LogLevel.Information);

            if (!flgErrorState)
            {
                short iMonitorLID = (short)MonitorLID;

                //----ユーザ操作ログ出力
                try
                {
                    ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.Write(ASM970.Lib.OperationLog.clsCtrlOpeLog.MonSep.MonPanel.OpeType.Select, false, iMonitorLID);
                }
                catch { }

                m_mpu.MonitorSelect(0, iMonitorLID);
                OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:" + 0 + "][MonitorID:" + iMonitorLID.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
            }
        }

        /// <summary>
        /// Splits the camera logical ID into unit and camera numbers before CameraSelect is sent
        /// with select mode 0. With isGlobal set, the unit is 0 and the ID is used whole.
        /// </summary>
        private void LPanel_onCameraSelectFromSimpleOperationWindow(object sender, int CameraLID)
        {
            OutputLog.OutputLog("[EVENT]LPanel_OnCameraSelectFromSimpleOperationWindow", ASM970.Lib.WriteLog.LogLevel.Information);

            if (!flgErrorState)
            {
                short iUnitNo = 0;
                int iCamNo = 0;
                if (m_XMLs.isGlobal == true)
                {
                    iUnitNo = 0;
                    iCamNo = CameraLID;
                }
                else
                {
                    // Outside global numbering, the unit is the ID divided by 100000 and the
                    // camera is the remainder, so 1200045 becomes unit 12, camera 45.
                    iUnitNo = Convert.ToInt16(CameraLID / 100000);
                    iCamNo = CameraLID % 100000;
                }
                m_mpu.CameraSelect(0, iUnitNo, iCamNo);
                OutputLog.OutputLog("[MPU_CALL]CameraSelect [SelectMode:" + 0 + "][UnitID:" + iUnitNo.ToString() + "][CameraID:" + iCamNo.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
            }
        }

        /// <summary>
        /// Selects a camera from the tree. When GlobalCamNumbering is "1", the item's UnitID is
        /// parsed with short.Parse and sent with the camera LID. Otherwise unit 0 is sent, and the
        /// LID is logged zero-padded to seven digits, so 45 appears as "0000045".
        /// </summary>
        private void Lpanel_onCameraSelect(object sender, RoutedEventArgs e)
        {

            if (!flgErrorState)
            {

                CameraItem cm_item = sender as CameraItem;
                if (cm_item != null)
                {
                    // IPCAM or VIDEO Channel
                    if (m_XMLs.GlobalCamNumbering.Equals("1"))
                    {
                        int lid = cm_item.CameraLID;
                        string uid = cm_item.UnitID;
                        m_mpu.CameraSelect(0, short.Parse(uid), lid);
                        OutputLog.OutputLog("[EVENT]CameraSelect, [UnitID:" + uid + "][CameraID:" + lid.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);

                        //----カメラと地図の連動機能追加
                        if (isCamMapLink)
                        {
                            // With camera-map linking on, the map moves to the camera, and each
                            // alarm from Rpanel.searchAlm is passed with state flag 1. Sources of
                            // type 1 or 3 go by AlarmID through opeIconStaChgIO, camera-device
                            // sources other than type 6 go by AlarmSrcID through opeIconStChg, and
                            // all other alarms are skipped.
                            Mpanel.MapViewChgFromCamID(lid);

                            List<ASM970.control.GUI.RPanel.AlarmSt> lst_alm = Rpanel.searchAlm();
                            foreach (ASM970.control.GUI.RPanel.AlarmSt alm in lst_alm)
                            {
                                int staFlg = 1;

                                if (alm.srcType == 1
                                    || alm.srcType == 3)
                                {
                                    Mpanel.opeIconStaChgIO(alm.AlarmID, staFlg);
                                }
                                else if (alm.srcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM
                                    && alm.srcType != 6)
                                {
                                    Mpanel.opeIconStChg(alm.AlarmSrcID, staFlg);
                                }
                            }

                        }
                    }
                    else
                    {
                        int lid = cm_item.CameraLID;
                        m_mpu.CameraSelect(0, 0, lid);
                        OutputLog.OutputLog("[CALL]CameraSelect, [UnitID:0][CameraID:" + lid.ToString("D7") + "]", ASM970.Lib.WriteLog.LogLevel.Information);

                        //----カメラと地図の連動機能追加
                        if (isCamMapLink)
                        {
                            string uid = cm_item.UnitID;
                            short _uid;
                            // In this branch, the map move and alarm icon loop run only when the
                            // item's UnitID parses as a short; the loop is the same as in the
                            // branch above.
                            if (short.TryParse(uid, out _uid))
                            {
                                Mpanel.MapViewChgFromCamID(lid);

                                List<ASM970.control.GUI.RPanel.AlarmSt> lst_alm = Rpanel.searchAlm();
                                foreach (ASM970.control.GUI.RPanel.AlarmSt alm in lst_alm)
                                {
                                    int staFlg = 1;

                                    if (alm.srcType == 1
                                        || alm.srcType == 3)
                                    {
                                        Mpanel.opeIconStaChgIO(alm.AlarmID, staFlg);
                                    }
                                    else if (alm.srcDevType == (int)ASM970.Lib.Alarm.DevCmd.CAM
                                        && alm.srcType != 6)
                                    {
                                        Mpanel.opeIconStChg(alm.AlarmSrcID, staFlg);
                                    }
                                }
                            }
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Selects a recorder multi-screen from the tree by sending the item's UnitID and DvrID
        /// with select mode 0. Senders that are not a RecorderItem are ignored.
        /// </summary>
        private void Lpanel_onDVRMultiScreenSelect(object sender, RoutedEventArgs e)
        {

            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Lpanel_onDVRMultiScreenSelect", ASM970.Lib.WriteLog.LogLevel.Information);

                RecorderItem _recorder = sender as RecorderItem;
                if (_recorder != null)
                {
                    int lid = _recorder.DvrID;

                    m_mpu.DVRSelect(0, _recorder.UnitID, lid);
                    OutputLog.OutputLog("[MPU_CALL]DVRSelect [SelectMode:0][UnitID:" + _recorder.UnitID.ToString() + "][DVR_ID:" + lid.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.Information);
                }
            }
        }

        #endregion

    }
}
