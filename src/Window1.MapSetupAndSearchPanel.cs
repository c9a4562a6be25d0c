/*
 * Handles the main window's map, setup-window and search-panel events. A camera icon click sends a
 * camera-select command to the MPU through m_mpu. A map icon click or a map change switches the
 * displayed map and reapplies alarm states from Rpanel's alarm list to its icons. Setup-window
 * messages reload settings, broadcast changed registry names to every non-null cc slot, or ask the
 * user to restart or log out. The search panel is filled and reset, its handlers are wired,
 * searches are started through ps, and exactly one of the SRpanel, ARpanel or ORpanel result
 * windows is shown. flgErrorState blocks MPU calls, and SetupWindowEventSetup must create stWindow
 * before SetupWindowSetup uses it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ASM970.control.GUI.MapCtrl;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.IPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.control.GUI.ARPanel;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.SPanel;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OpeLogSearch;
using Lib_OpeLogSearch = ASM970.Lib.OpeLogSearch;
using ASM970.Lib.AlarmLog;
using ASM970.Lib.RegistryAccess;
using System.Data;
using ASM970.Lib.Common;
using System.Windows.Threading;
using ASM970.Lib.XML;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.ORPanel;
using SX850Lib;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.EvApi;
using ASM970.control.GUI.WriteLog;
using ASM970.Lib.VIApi;
using ASM970.Lib.Alarm;
using ASM970.Lib.OperationLog;
using ASM970.control.GUI.FMPanel.FaceMatching;
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        #region Mpanel Object Event

        /// <summary>
        /// MPanelのカメラアイコン選択時の処理です。
        /// カメラ選択コマンドをMPUに送信します。
        /// マップアイコンの場合は表示マップを切り替えます。
        /// </summary>
        /// <param name="sender">
        /// object sender
        /// sender</param>
        /// <param name="cla">
        /// RecvCamIDArg type
        /// ログ出力取得用データタイプ</param>
        private void Mpanel_MyCamIconClick(object sender, RecvCamIDArg cla)
        {
            // While flgErrorState is set, the click is ignored and no command reaches the MPU.
            if (flgErrorState == true) return;
            OutputLog.OutputLog("[EVENT]Mpanel_MyCamIconClick", ASM970.Lib.WriteLog.LogLevel.DBG);
            short sret = 0;

            // Only the icon type "CAM" is a camera; any other type is treated as a map icon, and
            // MyIconID is used as the map ID to show.
            if (cla.MyIconType.Equals("CAM"))
            {
                // With GlobalCamNumbering "1", the unit of the map now shown is sent with the
                // camera ID; otherwise unit 0 is passed and the camera ID alone identifies the
                // camera.
                if (m_XMLs.GlobalCamNumbering.Equals("1"))
                {
                    //グローバルCamNoに１を設定していた場合
                    short unitid = Mpanel.UnitID;
                    sret = m_mpu.CameraSelect(0, unitid, cla.MyIconID);
                    OutputLog.OutputLog("[MPU_CALL]Mpanel_MyCamIconClick [UnitID:" + unitid.ToString() + "][CameraID:" + cla.MyIconID.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
                }
                else
                {
                    //グローバルCamNoに０を設定していた場合
                    sret = m_mpu.CameraSelect(0, 0, cla.MyIconID);
                    OutputLog.OutputLog("[MPU_CALL]Mpanel_MyCamIconClick [UnitID:0] [CameraID:" + cla.MyIconID.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
                }

            }
            else
            {
                List<AlarmSt> myList = new List<AlarmSt>();

                int level = 0;
                // The map is switched first, so the alarm-state updates below are applied after
                // the new map is in place.
                Mpanel.MapViewChgFromMapID(cla.MyIconID);
                // Alarm marks are reapplied only when the displayed map's unit equals
                // m_LocalUnitID; maps of other units get no alarm states here.
                if (m_LocalUnitID == Mpanel.UnitID)
                {
                    myList = Rpanel.searchAlm();//Rpanelで取ってあるアラームList取得

                    foreach (AlarmSt asta in myList)
                    {
                        // Every alarm in the list is applied with level 1; no other level is
                        // produced in this loop.
                        level = 1;
                        // Alarms with srcType 1 or 3 mark their icon by AlarmID through
                        // opeIconStaChgIO. For example, an alarm with srcType 3 and AlarmID 12
                        // updates by 12 whatever its AlarmSrcID is.
                        if (asta.srcType == 1 || asta.srcType == 3)
                        {//【IO系or赤外線センサ】に関する処理

                            Mpanel.opeIconStaChgIO(asta.AlarmID, level);

                        }//【IO系or赤外線センサ】に関する処理
                        else
                        {//【IO系 or赤外線センサ以外】に関する処理

                            // Other alarms change an icon only when their source device is a
                            // camera and srcType is not 6; the icon is found by AlarmSrcID. An
                            // alarm with srcType 6 from a camera is skipped.
                            if (asta.srcDevType == (int)DevCmd.CAM && asta.srcType != 6)//類似カメラは除外
                            {

                                Mpanel.opeIconStChg(asta.AlarmSrcID, level);

                            }

                        }//【IO系 or赤外線センサ以外】に関する処理

                    }
                }
            }
        }

        /// <summary>
        /// ログ更新イベント
        /// </summary>
        /// <param name="msg">
        /// 出力メッセージ
        /// </param>
        private void Mpanel_onNotifyLogMessage(object sender, myLogRecvArg msg)
        {
            // Map-panel log messages go to the shared log at the level the panel chose, not at a
            // fixed DBG level.
            OutputLog.OutputLog(msg.MyMes, msg.LogLevel);
        }

        /// <summary>
        /// マップ変更イベント
        /// 表示マップを切り替え、自ユニットのアラーム状態をアイコンに反映する
        /// </summary>
        /// <param name="sender">イベント通知オブジェクト</param>
        /// <param name="arg">
        /// 表示するMapID(-1の場合は既定のMapID)
        /// </param>
        private void Mpanel_MyMapChange(object sender, MapIDArg arg)
        {
            // A map ID of -1 selects m_Local_Default_MapID; any other value is shown as given.
            if(arg.mapid == -1)
            {//前回表示時のMapIDに戻す
                Mpanel.MapViewChgFromMapID(m_Local_Default_MapID);
            }
            else
            {
                Mpanel.MapViewChgFromMapID(arg.mapid);
            }

            // This check compares the displayed unit with m_XMLs.UnitID, while the camera-click
            // handler compares it with m_LocalUnitID; the icon update rules below are the same as
            // in that handler.
            if (Mpanel.UnitID == m_XMLs.UnitID)
            {
                List<AlarmSt> myList = Rpanel.searchAlm();  //Rpanelで取ってあるアラームList取得
                foreach (AlarmSt asta in myList)
                {
                    // Each alarm gets level 1. srcType 1 or 3 updates by AlarmID, camera alarms
                    // other than srcType 6 update by AlarmSrcID, and the rest are skipped.
                    int level = 1;

                    if (asta.srcType == 1 || asta.srcType == 3)
                    {//【IO系or赤外線センサ】に関する処理

                        Mpanel.opeIconStaChgIO(asta.AlarmID, level);

                    }//【IO系or赤外線センサ】に関する処理
                    else
                    {//【IO系 or赤外線センサ以外】に関する処理

                        if (asta.srcDevType == (int)DevCmd.CAM && asta.srcType != 6)//類似カメラは除外
                        {

                            Mpanel.opeIconStChg(asta.AlarmSrcID, level);

                        }

                    }//【IO系 or赤外線センサ以外】に関する処理
                }
            }
        }

        /// <summary>
        /// Senders that are not CameraIcon are ignored. For a camera icon, Lpanel is asked for the
        /// image of that icon ID on the displayed unit and hands the result to the icon's
        /// SetDraggingImage callback.
        /// </summary>
        private void Mpanel_requireGetImage(object sender, EventArgs e)
        {
            CameraIcon camIcon = sender as CameraIcon;
            if (camIcon != null)
            {
                int unitId = Mpanel.UnitID;
                int camIconId = camIcon.CamIconID;
                Lpanel.RequireGetImage(new MainLeftPanel.DelegateSetImage(camIcon.SetDraggingImage), unitId, camIconId);
            }
        }

        #endregion

        #region Alarm Select Event

        /// <summary>
        /// setupWindowの初期設定を行います。
        /// </summary>
        private void SetupWindowSetup()
        {
            // Needs stWindow from SetupWindowEventSetup. It resets m_AlmList, passes both
            // arm/disarm flags, then picks the window mode.
            OutputLog.OutputLog("[CALL]SetupWindowSetup", ASM970.Lib.WriteLog.LogLevel.DBG);
            stWindow.UserID = UserID;
            m_AlmList = new List<AlarmData>();//アラームリスト定義
            stWindow.SetAlarmArmDisarm(this.m_XMLs.IsALMArmDis, this.m_XMLs.IsALMArmDisAll);
            // The restricted mode is chosen only when IsASM970Setup is false and at least one
            // arm/disarm flag is true. For example, IsASM970Setup false with IsALMArmDis true
            // gives UseOnlyArmDisarm, and the return skips UseNormal. With IsASM970Setup true, the
            // normal mode is used whatever the flags are.
            if (this.m_XMLs.IsASM970Setup == false)
            {
                if (this.m_XMLs.IsALMArmDis == true || this.m_XMLs.IsALMArmDisAll == true)
                {
                    stWindow.UseOnlyArmDisarm();
                    OutputLog.OutputLog("SetupWindowSetup():Use Only Arm/Disarm", ASM970.Lib.WriteLog.LogLevel.DBG);
                    return;
                }
            }
            stWindow.UseNormal();
            OutputLog.OutputLog("SetupWindowSetup():Use Normal", ASM970.Lib.WriteLog.LogLevel.DBG);
        }

        /// <summary>
        /// SetupWindowのイベントを設定する
        /// </summary>
        private void SetupWindowEventSetup()
        {
            OutputLog.OutputLog("[CALL]SetupWindowEventSetup", ASM970.Lib.WriteLog.LogLevel.DBG);
            // Each call builds a new SetupWindow, and the four handlers are attached only to that
            // new instance.
            stWindow = new SetupWindow();
            stWindow.MySetRegistMes += new EventHandler<RecvArg>(stWindow_MySetRegistMes);
            stWindow.SuspendVisible += new EventHandler<RecvArg>(stWindow_SuspendVisible);
            stWindow.AlmSuspend += new EventHandler<RecvStructArg>(stWindow_AlmSuspend);
            stWindow.onForceLogout += new EventHandler(stWindow_onForceLogout);
        }

        /// <summary>
        /// メニューのログアウトボタン押下イベント
        /// ・強制ログアウトさせる
        /// </summary>
        private void stWindow_onForceLogout(object sender, EventArgs e)
        {
            // The event can arrive off the UI thread; Invoke runs the logout synchronously on the
            // dispatcher thread, so the window is touched only from its own thread.
            if (this.Dispatcher.CheckAccess())
            {
                opeForceLogout();
            }
            else
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    opeForceLogout();
                }));
            }
        }

        /// <summary>
        /// ・強制ログアウト
        ///   レジストリに強制ログインフラグを設定し、その後強制ログアウトさせる
        /// </summary>
        private void opeForceLogout()
        {
            // The registry flag is written before ForceLogout so it is already set when the logout
            // starts.
            setForceLoginFlgToRegistry("1");
            ForceLogout(Properties.Resources.msg5010);
        }

        private void stWindow_AlmSuspend(object sender, RecvStructArg sta)
        {
            // Ignored while flgErrorState is set, like the other MPU-calling handlers.
            if (flgErrorState == true) return;

            OutputLog.OutputLog("[EVENT]stWindow_AlmSuspend", ASM970.Lib.WriteLog.LogLevel.DBG);
            int sret = 0;

            // The list from the setup window replaces m_AlmList, and only its first entry's
            // nAlarmID is sent; an empty list throws ArgumentOutOfRangeException at the index.
            m_AlmList = sta.MyAlarmDataList;
            // Select mode 0 is sent with the first alarm ID, and the same mode and ID are written
            // to the log.
            sret = m_mpu.AlarmSelect(0, m_AlmList[0].nAlarmID);

            OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + m_AlmList[0].nAlarmID.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
        }

        private void stWindow_SuspendVisible(object sender, RecvArg cla)
        {
            if (flgErrorState == true) return;

            OutputLog.OutputLog("[EVENT]stWindow_SuspendVisible [cla.MyMes " + cla.MyMes + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
            int sret = 0;
            Array myAlarmAry = new int[] { };
            short myRequestType = 0;

            // "SuspendAllSelect" sends SystemRequest 2 and "SuspendAllDisAlarm" sends
            // SystemRequest 3. Any other message sends AlarmStatusRequest with an empty int array
            // passed by reference. myRequestType only feeds the log text.
            switch (cla.MyMes)
            {
                //一括サスペンド解除
                case "SuspendAllSelect":
                    sret = m_mpu.SystemRequest(2);
                    myRequestType = 2;
                    OutputLog.OutputLog("[MPU_CALL]SystemRequest [RequestType:" + myRequestType.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
                    break;

                //一括サスペンド
                case "SuspendAllDisAlarm":
                    sret = m_mpu.SystemRequest(3);
                    myRequestType = 3;
                    OutputLog.OutputLog("[MPU_CALL]SystemRequest [RequestType:" + myRequestType.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.DBG);
                    break;

                default:
                    sret = m_mpu.AlarmStatusRequest(ref myAlarmAry);
                    OutputLog.OutputLog("[MPU_CALL]AlarmStatusRequest", ASM970.Lib.WriteLog.LogLevel.DBG);
                    break;
            }
        }

        /// <summary>
        /// レジストリ設定パネルからのイベント
        /// 設定内容に応じて分岐メッセージを送信する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cla"></param>
        private void stWindow_MySetRegistMes(object sender, RecvArg cla)
        {
            // Works in two stages: the switch reacts to the single setting named in MyMes, then
            // any names in MyMesList are broadcast to the linked applications.
            OutputLog.OutputLog("[EVENT]stWindow_MySetRegistMes [cla.MyMes: " + cla.MyMes + "]", ASM970.Lib.WriteLog.LogLevel.DBG);

            EventObj evo = null;
            ClsRegAccess OpeRegistry = null;
            string MyMsgisCanselButton = "";
            string MyMsgisPushButton = "";
            string MyMsgisVisible = "";

            #region 各変更項目
            switch (cla.MyMes)
            {
                case "Language":

                    #region 言語はリスタート
                    MyMsgisCanselButton = Properties.Resources.msg5036;//キャンセル
                    MyMsgisPushButton = Properties.Resources.msg5037;//
                    MyMsgisVisible = Properties.Resources.msg5035;//
                    OpeRegistry = new ClsRegAccess();
                    // The stored Language value is compared with the in-memory one, and the dialog
                    // appears only when they differ.
                    int dat = OpeRegistry.getRegData(@"SOFTWARE\Lorvolin\ASM970\System", "Language", 0, 0, 3);
                    OpeRegistry = null;

                    if (this.m_ASM970SysData.Language != dat)
                    {
                        //再起動メッセージを入れる
                        msgDialog m_md = new msgDialog(iconSelect.icoWarning, MyMsgisCanselButton, null, MyMsgisPushButton, MyMsgisVisible);
                        m_md.Owner = stWindow;
                        m_md.ShowDialog();
                        // ForceExit(5) runs only when the pressed button's text equals msg5036;
                        // any other choice keeps the application running with the old language.
                        if (m_md.isPushButton == MyMsgisCanselButton)
                        {
                            //再起動する
                            stWindow.Hide();
                            ForceExit(5);
                        }
                    }
                    #endregion 言語はリスタート

                    break;
                case "Day Format":
                case "Time Format":

                    #region 系統アプリケーションに変更を知らせる
                    // Each non-null cc slot gets its own EventObj with EventNo 0, FunctionNo 4 and
                    // the setting name in RegistryName, so every linked application is told which
                    // value to reload.
                    for (int icc = 0; icc < CCNumber; icc++)
                    {
                        if (cc[icc] != null)
                        {
                            evo = new EventObj();
                            evo.EventNo = 0;
                            evo.FunctionNo = 4;//データ取得
                            evo.RegistryName = cla.MyMes;

                            cc[icc].sendmessage(evo);
                            evo = null;
                        }
                    }
                    #endregion 系統アプリケーションに変更を知らせる

                    // opeGetDataSystem reloads m_ASM970SysData before the new formats are pushed
                    // to the panels; without it, the panels would get the values from before the
                    // change.
                    opeGetDataSystem();
                    if (cla.MyMes == "Day Format")
                    {
                        Rpanel.SetDayFormat(m_ASM970SysData.DayFormat);
                        Spanel.TimeFormat = m_ASM970SysData.DayFormat;
                        Ppanel.TimeFormat = m_ASM970SysData.DayFormat;
                        // With Language 1, Ppanel gets a remapped day format: 1 becomes 0 and 3
                        // becomes 2, and other values pass through. For example, DayFormat 3 gives
                        // Spanel 3 but Ppanel 2.
                        if (m_ASM970SysData.Language == 1)
                        {
                            if (m_ASM970SysData.DayFormat == 1)
                            {
                                Ppanel.TimeFormat = 0;
                            }
                            if (m_ASM970SysData.DayFormat == 3)
                            {
                                Ppanel.TimeFormat = 2;
                            }
                        }
                        SRpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        ARpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        Rpanel.setDayTimeFormatAlarm(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        falm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        m_frmFm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);    //顔照合ウインドウ・各部表示時間フォーマット変更
                        ORpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        m_frmFm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);    //顔照合ウインドウ・各部表示時間フォーマット変更
                        uc_FacePopupCtrl.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                    }
                    else
                    {
                        // Only TimeFormat 0 means 24-hour display for Spanel and Ppanel; every
                        // other value turns isTime24H off.
                        Rpanel.SetTimeFormat(m_ASM970SysData.TimeFormat);
                        Spanel.isTime24H = (m_ASM970SysData.TimeFormat == 0) ? true : false;
                        Ppanel.isTime24H = (m_ASM970SysData.TimeFormat == 0) ? true : false;
                        SRpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        ARpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        Rpanel.setDayTimeFormatAlarm(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        falm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        m_frmFm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);    //顔照合ウインドウ・各部表示時間フォーマット変更

                        ORpanel.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                        m_frmFm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);    //顔照合ウインドウ・各部表示時間フォーマット変更
                        uc_FacePopupCtrl.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);
                    }

                    break;
                case "Monitor Enabled":
                    MyMsgisCanselButton = Properties.Resources.msg5036;//キャンセル
                    MyMsgisPushButton = Properties.Resources.msg5037;//
                    MyMsgisVisible = Properties.Resources.msg5038;//

                    #region レジストリを取得して、同じ値だったら何もなかった。モニタ行数レジストリ変更
                    OpeRegistry = new ClsRegAccess();
                    // The stored Monitor Enabled value is compared with the in-memory one. Only a
                    // difference shows the dialog, and only the msg5036 button logs the user out.
                    int monitorenables = OpeRegistry.getRegData(@"SOFTWARE\Lorvolin\ASM970\System", "Monitor Enabled", 1, 0, 4);
                    if (this.m_ASM970SysData.Monitor != monitorenables)
                    {
                        //ログアウトメッセージを入れる
                        msgDialog m_md = new msgDialog(iconSelect.icoWarning, MyMsgisCanselButton, null, MyMsgisPushButton, MyMsgisVisible);
                        m_md.Owner = stWindow;
                        m_md.ShowDialog();
                        if (m_md.isPushButton == MyMsgisCanselButton)
                        {
                            //ログアウトする
                            stWindow.Hide();
                            ForceLogout(Properties.Resources.msg5010);
                        }
                    }
                    #endregion


                    break;
                case "Download":
                    // The registry is reloaded first so that Rpanel and SRpanel both get the new
                    // download interval from m_ASM970SysData.
                    opeGetDataSystem();//レジストリの読み込み
                    Rpanel.SetDivTime(m_ASM970SysData.Download);//RightPanelの描画取得間隔時間を変更する
                    SRpanel.setDivTime(m_ASM970SysData.Download);
                    break;

                case "MonitorTree Style":
                    // After reloading, the monitor tree is rebuilt for the current area, then the
                    // border of the current monitor is made visible again.
                    opeGetDataSystem();

                    //モニタTree数を再構成する
                    Lpanel.ScreenBuild_MonitorTreePanel(m_Ipanel.AreaNumber, this.m_ASM970SysData.MonitorTree);
                    //カメラのRectを見えるようにする
                    Lpanel.setMonItemBorderVisibility(m_Ipanel.MonitorNumber, true, m_Ipanel.AreaNumber.ToString());
                    break;

                case "CamereTree Style":
                    // After reloading, the camera tree is rebuilt from the new style value.
                    opeGetDataSystem();

                    //カメラTree数を再構成する
                    Lpanel.ScreenRebuild_CameraTreePanel(this.m_ASM970SysData.CameraTree);
                    //見えるようモニタを設定する
                    int tmpCameraID;
                    int tmpCamRecID;
                    short tmpCameraUnitID;
                    tmpCameraID = 0;
                    // The current recorder ID and the camera's unit and number are captured after the
                    // tree is rebuilt. The selected camera item is then made visible again in the
                    // new tree.
                    tmpCamRecID = m_Ipanel.RecID;
                    m_Ipanel.getCameraNumber(out tmpCameraUnitID, out tmpCameraID);
                    Lpanel.setCamItemVisibility(tmpCameraID, tmpCamRecID, tmpCameraUnitID, true);
                    break;

                case "FtpInterval":
                    #region FTP送信設定更新
                    // Any exception from reloading or applying the FTP interval is caught and
                    // dropped, so the handler still goes on to the MyMesList broadcast below.
                    try
                    {
                        this.opeGetDataSystem();
                        clsCtrlOpeLog.SetFtpTransmissionIntervalSetting(this.m_ASM970SysData.FtpInterval);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                    #endregion

                case "ImageSize":
                case "BorderColor":
                case "PrivacyMask":

                    #region 系統アプリケーションに変更を知らせる
                    // These three settings are only broadcast to the linked applications; nothing
                    // is reloaded or redrawn in this window.
                    for (int i = 0; i < CCNumber; i++)
                    {
                        if (cc[i] != null)
                        {
                            evo = new EventObj();
                            evo.EventNo = 0;
                            evo.FunctionNo = 4;//データ取得
                            evo.RegistryName = cla.MyMes;

                            cc[i].sendmessage(evo);
                            evo = null;
                        }
                    }
                    #endregion 系統アプリケーションに変更を知らせる

                    break;

                case "FitMode":
                case "SmoothFastPlayback":
                case "UseAsDecoder":
                case "ASR500SmoothLive":
                case "TransIntervalMode":
                case "DecBufferNum":
                case "FisheyeDisplay":
                case "Quick Sync Video":
                case "Disp Mode":
                case "H264ColorRangeMode":
                case "DigitalZoomMode":
                    // For these display settings, the logout dialog is shown without comparing
                    // registry values, so any of these messages prompts. Only the msg5036 button
                    // hides the setup window and forces a logout.
                    MyMsgisCanselButton = Properties.Resources.msg5036;//キャンセル
                    MyMsgisPushButton = Properties.Resources.msg5037;//
                    MyMsgisVisible = Properties.Resources.msg5038;//
                    msgDialog md_about = new msgDialog(iconSelect.icoWarning, MyMsgisCanselButton, null, MyMsgisPushButton, MyMsgisVisible);
                    md_about.Owner = stWindow;
                    md_about.ShowDialog();
                    if (md_about.isPushButton == MyMsgisCanselButton)
                    {
                        //ログアウトする
                        stWindow.Hide();
                        ForceLogout(Properties.Resources.msg5010);
                    }
                    break;
                case "BuzzerMode":
                case "BuzzerTime":
                case "Map":

                    // The buzzer and map settings are applied by reloading the alarm settings.
                    opeGetDataAlarm();
                    break;
                case "CamMapLink":
                    this.opeSetCamMapLink();
                    break;
                case "IconWidth":
                    Mpanel.opeSetIconSize();
                    break;

                #region 監視タブに追加─ExternalApplication用１

                // ExtAppTitle, AppFilePath and IconFilePath all rebuild the external application
                // setup the same way.
                case "ExtAppTitle":
                    this.setupExternalApplication();
                    break;

                case "AppFilePath":
                    this.setupExternalApplication();
                    break;

                case "IconFilePath":
                    this.setupExternalApplication();
                    break;

                #endregion 監視タブに追加─ExternalApplication用１

                #region 顔照合アプリケーション
                case "PopupDisp":
                    OpeRegistry = new ClsRegAccess();
                    // PopupDisp is read from the Alarm key; a value of 0 closes every open face
                    // popup, and the control is checked for null first.
                    int popupDisp = OpeRegistry.getRegData(@"SOFTWARE\Lorvolin\ASM970\Alarm", "PopupDisp", 1, 0, 1);//レジストリからの読み込み
                    if (popupDisp == 0 && uc_FacePopupCtrl != null)
                    {
                        uc_FacePopupCtrl.AllPopupClose();
                    }
                    break;
                case "AutoDisp":
                case "SimilarityDisp":
                case "ReportDisp":
                case "StartMonitor":
                case "ConfirmAlmDel":
                case "GetLatestAlarm":
                    // Each face-matching display setting reloads the face-matching registry data
                    // with the same call.
                    FM_SetRegData(true);
                    break;
                #endregion

                default:
                    break;
            }
            #endregion

            #region 変更項目リストがある場合
            // Names collected in MyMesList go out as one RegistryNameList per linked application,
            // with the same EventNo 0 and FunctionNo 4 as the single-name broadcasts.
            if (cla.MyMesList.Count > 0)//Rpanelに要求
            {
                for (int i = 0; i < CCNumber; i++)
                {
                    if (cc[i] != null)
                    {
                        EventObj evoNew = new EventObj();
                        evoNew.EventNo = 0;
                        evoNew.FunctionNo = 4;//データ取得
                        evoNew.RegistryNameList = cla.MyMesList;//変更項目

                        cc[i].sendmessage(evoNew);
                        evoNew = null;
                    }
                }
                // The list is emptied after every slot has been sent, so the same names are not
                // sent again by a later event.
                cla.MyMesList.Clear();
            }
            #endregion
        }

        #endregion Alarm Select Event

        #region SPanel Setting and Event

        /// <summary>
        /// 検索パネルのLangtypeを設定する
        /// </summary>
        private void SPanelSetup()
        {
            OutputLog.OutputLog("[CALL]SPanelSetup", ASM970.Lib.WriteLog.LogLevel.DBG);
            // With GlobalCamNumbering "1", the camera and alarm-log lists are built from the unit
            // ID. Otherwise both are built from the camera table that Lpanel already holds.
            Spanel.info = this.m_XMLs;
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                //グローバルカメラNo 0:GlobalCameraNumbering=false 1:GlobalCameraNumbering=true

                Spanel.showCameraList(m_XMLs.UnitID);
                Spanel.showAlarmLogSearchList(m_XMLs.UnitID);
            }
            else
            {
                DataTable tmpTable = Lpanel.getCameraDataTable;
                Spanel.showCameraList(tmpTable);
                Spanel.showAlarmLogSearchList(tmpTable);
                tmpTable = null;
            }

            // The operation-log list is built from the unit ID in both numbering modes.
            Spanel.showOpeLogSearchList(m_XMLs.UnitID);

            Spanel.SetPanelEnableOpelog(true);

            // All three query forms are reset and both result panels are cleared, so no earlier
            // condition or result is left when the panel opens.
            Spanel.QueryReset();    //Spanel項目初期化

            Spanel.QueryAlarmlogReset(); //Spanel項目初期化 AL検索

            Spanel.QueryOpelogReset();  //Spanel項目初期化 OP検索

            SRpanel.Clear();  // 検索結果欄の初期化 

            ARpanel.Clear();  // 検索結果欄の初期化 

            Spanel.LangType = m_ASM970SysData.Language;//言語

            Spanel.TimeFormat = m_ASM970SysData.DayFormat;  //日付表示フォーマット

            // Only TimeFormat 0 turns on 24-hour display.
            Spanel.isTime24H = (m_ASM970SysData.TimeFormat == 0) ? true : false; //時刻表示フォーマット(24時間表示)

            // Spanel_onSearchQuery sets this flag, and Spanel_onCloseRequest refuses to close
            // while it is set.
            Spanel.IsNowSearching = false;//検索試行中フラグ
        }

        /// <summary>
        /// SearchPanelのevent　設定
        /// </summary>
        private void SPanelSetupEvent()
        {
            OutputLog.OutputLog("[CALL]SPanelSetupEvent", ASM970.Lib.WriteLog.LogLevel.DBG);
            // ps, alarmlog and opelogSearch must already exist, because their end-of-search and
            // error events are subscribed here alongside the panel's own events.
            Spanel.onSearchQuery += new EventHandler<onSearchEventArg>(Spanel_onSearchQuery);
            Spanel.onNotifyVisibility += new EventHandler<VisibleChangeArgs>(Spanel_onNotifyVisibility);
            Spanel.onCloseRequest += new EventHandler(Spanel_onCloseRequest);
            Spanel.onClickResetBtn += new EventHandler(Spanel_onClickResetBtn);
            Spanel.onErrorEvent += new EventHandler(Spanel_onErrorEvent);
            Spanel.onSearchErrMsgNotify += new EventHandler(Spanel_onSearchErrMsgNotify);

            ps.onSearchEnd += new onSearchEnd_DLG(ps_onSearchEnd);
            ps.onErrorEvent += new onError_DLG(ps_onErrorEvent);

            Spanel.onSearchTypeTag += new EventHandler<onSearchTypeTagEventArg>(Spanel_onSearchType);

            Spanel.onAlarmlogQuery += new EventHandler<onAlarmlogEventArg>(Spanel_onAlarmlogQuery);//アラームログ検索パネル
            alarmlog.onAlarmlogSearchEnd += new ClsAlarmlog.onAlarmlogSearchEnd_DLG(alm_onSearchEnd);

            Spanel.onCancelRequest += new Action(Spanel_onCancelRequest);

            Spanel.onOpelogQuery += new EventHandler<onOperationlogEventArg>(Spanel_onOpelogQuery);

            opelogSearch.onOpelogSearchEnd += new ClsOpeLogSearch.onOpelogSearchEnd_DLG(opelogSearch_onOpelogSearchEnd);
        }

        /// <summary>
        /// 検索パネルで、リセットボタンを押した
        /// </summary>
        private void Spanel_onClickResetBtn(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Spanel_onClickResetBtn", ASM970.Lib.WriteLog.LogLevel.DBG);
            // 検索結果欄のクリア
            SRpanel.Clear();            
        }

        /// <summary>
        /// 検索パネルで、閉じるボタンを押した
        /// </summary>
        private void Spanel_onCloseRequest(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Spanel_onCloseRequest", ASM970.Lib.WriteLog.LogLevel.DBG);
            string msgTitle = null;
            string msgText = null;

            // While a search is running, closing is refused with a critical message and the panel
            // stays open.
            if (Spanel.IsNowSearching)
            {
                #region 検索処理中エラー

                msgTitle = Properties.Resources.msg5146;
                msgText = Properties.Resources.msg5145;
                ShowMSG(iconSelect.icoCritical, null, msgTitle, null, msgText);

                #endregion 検索処理中エラー
            }
            else
            {
                #region 閉じる処理

                // When the panel is open, closing switches the window mode, hides all three result
                // windows and clears IsOpenSPanel; when it is already closed, nothing happens.
                if (IsOpenSPanel)
                {
                    ShowCTMode((int)PANEL_SETUP.S_CLOSE);
                    SRpanel.VisibleChangeResultWindow(false);
                    ARpanel.VisibleChangeResultWindow(false); // 2015.5 Ver6.1  iPv4Win3A ADD US-~
                    ORpanel.VisibleChangeResultWindow(false); // 2015.5 Ver6.1  iPv4Win3A ADD US-~
                    IsOpenSPanel = false;
                }

                #endregion 閉じる処理
            }
        }

        /// <summary>
        /// 検索パネルで、表示非表示ボタンを押した
        /// </summary>
        private void Spanel_onNotifyVisibility(object sender, VisibleChangeArgs vca)
        {
            OutputLog.OutputLog("[EVENT]Spanel_onNotifyVisibility", ASM970.Lib.WriteLog.LogLevel.DBG);
            // IsAlarmlog is checked before IsOpelog; when neither is set, the search result window
            // is toggled.
            if (vca.IsAlarmlog)
            {
                ARpanel.VisibleChangeResultWindow(vca.IsResultVisible);
            }
            else if(vca.IsOpelog)
            {
                ORpanel.VisibleChangeResultWindow(vca.IsResultVisible);
            }
            else
            {
                SRpanel.VisibleChangeResultWindow(vca.IsResultVisible);
            }
        }

        /// <summary>
        /// 検索パネルで、検索ボタンを押した
        /// </summary>
        private void Spanel_onSearchQuery(object sender, onSearchEventArg arg)
        {
            OutputLog.OutputLog("[EVENT]Spanel_onSearchQuery", ASM970.Lib.WriteLog.LogLevel.DBG);
            // A second search is refused while ps reports one in progress, and the panel is left
            // as it is.
            if (ps.IsSearch)
            {
                // 現在検索試行中
                ShowMSG(iconSelect.icoCritical, null, Properties.Resources.msg5130, null, Properties.Resources.msg5131);
                return;
            }

            // 前回の検索結果欄のクリア
            SRpanel.Clear();
            // 検索結果欄の有効化
            SRpanel.InfoVisibleChange(Visibility.Visible);

            // The search panel stays disabled from here until something re-enables it.
            Spanel.SetPanelEnable(false);   // 検索パネル無効化

            // Earlier search conditions are cleared before the new items are added, so they do not
            // carry over into this search.
            ps.ClearSearchInfo();

            foreach (var item in arg.myList)
            {
                ps.AddSearchInfo(item);
            }

            // S_UnitID is updated from the query only in non-global mode; in global mode it keeps
            // its previous value.
            if (!m_XMLs.isGlobal)
                S_UnitID = arg.UnitID;

            // The searching flag is set whatever StartSearch returns, and the start message is
            // shown only for a result of 0.
            int opeResult = ps.StartSearch();
            Spanel.IsNowSearching = true;

            if (opeResult == 0)
            {
                MsgDisplay(Properties.Resources.msg4049); //"検索を開始しました。"
            }
        }

        /// <summary>
        /// 検索パネルの検索タイプ変更タグから通知を受け取る
        /// </summary>
        private void Spanel_onSearchType(object sender, onSearchTypeTagEventArg arg)
        {
            // Marks the panel as open, then shows exactly one result window: alarm log, operation
            // log, or the default search results.
            IsOpenSPanel = true;
            if (arg.isAlarmLog)
            {
                SRpanel.VisibleChangeResultWindow(false);
                ARpanel.VisibleChangeResultWindow(true);    // 2015.5 Ver6.1  iPv4Win3A ADD US-~
                ORpanel.VisibleChangeResultWindow(false); // 2015.5 Ver6.1  iPv4Win3A ADD US-~
            }
            else if(arg.isOpeLog)
            {
                SRpanel.VisibleChangeResultWindow(false);
                ARpanel.VisibleChangeResultWindow(false); 
                ORpanel.VisibleChangeResultWindow(true);
            }
            else
            {
                ARpanel.VisibleChangeResultWindow(false);   // 2015.5 Ver6.1  iPv4Win3A ADD US-~
                SRpanel.VisibleChangeResultWindow(true);
                ORpanel.VisibleChangeResultWindow(false); // 2015.5 Ver6.1  iPv4Win3A ADD US-~
            }
        }

        #endregion SPanel Setting and Event
    }
}
