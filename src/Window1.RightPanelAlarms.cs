/*
 * Handles the alarm side of the main window's right panel. It builds and wires the right panel at
 * startup, reacts when a unit title is chosen in the left panel, and turns alarm-list clicks into
 * MPU requests. RightPanelSetup and RigthPanelEventSetup prepare Rpanel from m_XMLs and
 * m_ASM970SysData, and SetupAlarm creates the alarm controller. The alarm handlers share lSelPly,
 * whose SelectMode (0 view, 1 select, 2 playback) and camID (-1 for none) show whether an alarm is
 * queued for playback, and the AlarmState field, which holds the last control code chosen. Most
 * handlers do nothing while flgErrorState is set, and each MPU call is logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using ASM970.Lib.OperationLog;
using ASM970.Lib.Alarm;
using ASM970.Lib.Common;

using ASM970.Lib.RegistryAccess;
using WF = System.Windows.Forms;

using System.Windows.Interop;
using ASM970.control.GUI.LPanel;

using ASM970.control.GUI.ARPanel;


using WL = ASM970.control.GUI.WriteLog;
using System.Diagnostics;
using ASM970.control.GUI.RPanel;

namespace ASM970.control.GUI.MainWindow
{
    using WriteLog = ASM970.Lib.WriteLog;

    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Lpanelの機器ダブルクリック時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Lpanel_onUnitTitleClicked(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Lpanel_onUnitTitleClicked", WriteLog.LogLevel.DEBUG);
            // Only a CameraUnitGroup sender is handled; any other sender leaves every panel
            // untouched.
            CameraUnitGroup cug = sender as CameraUnitGroup;
            if (null != cug)
            {
                //カメラ、アラームログの検索リストの生成
                Spanel.showCameraList(cug.UnitID);
                // Both search lists are rebuilt for the clicked unit before the queries and
                // results are cleared, so results from a previously chosen unit cannot stay on
                // screen.
                Spanel.showAlarmLogSearchList(cug.UnitID);
                //検索条件をリセットする
                Spanel.QueryReset();
                Spanel.QueryAlarmlogReset();
                //検索結果を消去
                SRpanel.Clear();
                ARpanel.Clear();
                //右パネルを再生成
                Rpanel.showCameraList((int)cug.UnitID);

                //左下パネルの入力切替コンボボックスの初期化
                Rpanel.QueryReset();

                //Map切換引数を設定
                Mpanel.UnitID = cug.UnitID;

                //XML情報の再設定(MPUの有無を考慮した切替の為)
                Mpanel.setXML(Mpanel.UnitID);

                #region Mapを切換える
                // wUID, wPID and cvid receive the IP panel's current unit, camera and recorder IDs
                // further down.
                short wUID;
                int wPID;
                
                int cvid;
                
                // The left-panel area items and the camera panel list are rebuilt for the clicked
                // unit before the map is switched.
                Lpanel.AreaReBuildItem((int)cug.UnitID);
                Cpanel.InitCameraList((int)cug.UnitID);

                // Mpanel.UnitID was set to the clicked unit above, so this compares the clicked
                // unit with the local one: only the local unit gets the default map and alarm
                // icons, while any other unit gets the satellite view.
                if (Mpanel.UnitID == this.m_LocalUnitID)
                {
                    //初期表示用の方式
                    Mpanel.MapViewChgFromMapID(m_Local_Default_MapID);

                    int stWk;
                    // Each active alarm from the right panel repaints its map icon with state 1.
                    // Alarms with srcType 1 or 3 are keyed by AlarmID through opeIconStaChgIO,
                    // camera-device alarms other than srcType 6 are keyed by AlarmSrcID through
                    // opeIconStChg, and any other alarm leaves the map unchanged.
                    List<AlarmSt> alm = Rpanel.searchAlm();
                    foreach (AlarmSt almst in alm)
                    {
                        stWk = 1;
                        if ((almst.srcType == 1) || (almst.srcType == 3))
                        {
                            Mpanel.opeIconStaChgIO(almst.AlarmID, stWk);
                        }
                        else if (almst.srcDevType == (int)DevCmd.CAM && almst.srcType != 6)
                        {
                            Mpanel.opeIconStChg(almst.AlarmSrcID, stWk);
                        }
                    }
                }
                else
                {
                    //衛星図面対応
                    Mpanel.MapViewChgSatelite();
                }

                // The camera currently shown in the IP panel is read back as a unit and camera
                // number, together with its recorder ID.
                this.m_Ipanel.getCameraNumber(out wUID, out wPID);

                cvid = this.m_Ipanel.RecID;

                // The current camera's left-panel item is passed to setCamItemVisibility only when
                // it belongs to the clicked unit; for example, if the IP panel shows unit 2 and
                // unit 3 was clicked, nothing is changed.
                if (wUID == cug.UnitID )
                {
                    Lpanel.setCamItemVisibility(wPID, cvid, wUID, true);
                }
                #endregion
            }
        }
        /// <summary>
        /// Rpanelの初期配置処理
        /// </summary>
        private void RightPanelSetup()
        {
            // XML_INFO is assigned before any ScreenBuild call, and setInfo runs before
            // showCameraList, so each later step can read the server settings it depends on.
            OutputLog.OutputLog("[CALL]RightPanelSetup", WriteLog.LogLevel.DEBUG);
            //右パネルへのXMLServerInfo情報登録
            Rpanel.XML_INFO = this.m_XMLs;

            //ツアリストパネルの初期化（初期グループを選択した状態）
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                // With GlobalCamNumbering "1" the tour panel is built for StartupAreaNumber; any
                // other value builds it with no area argument.
                Rpanel.ScreenBuild_TourSeqPanel(StartupAreaNumber);
            }
            else
            {
                Rpanel.ScreenBuild_TourSeqPanel();
            }
            //グループシーケンスの初期化（初期グループを選択した状態）
            Rpanel.ScreenBuild_GroupSeqPanel(StartupAreaNumber);
            //グループプリセットの初期化（初期エリアを選択した状態）
            Rpanel.ScreenBuild_GroupPrePanel(StartupAreaNumber);

            //アラームパネルの初期配置
            Rpanel.setRecorderInfo_AlarmPanel();

            // The download right is kept as a string, and the open-mode checks below treat "0" as
            // no right. Both download times start unset.
            Rpanel.DownloadRight = m_XMLs.Download;
            m_DownloadStartTime = null;
            m_DownloadStopTime = null;
            //アラーム情報で使用するフォーマットを保持
            Rpanel.setDayTimeFormatAlarm(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);

            //現在の言語設定を引き渡す
            Rpanel.SetLanguage(m_ASM970SysData.Language);

            //日付フォーマットを反映
            Rpanel.SetDayFormat(m_ASM970SysData.DayFormat);

            //時刻フォーマットを反映
            Rpanel.SetTimeFormat(m_ASM970SysData.TimeFormat);

            // A freshly set up panel starts with no download in progress and no forced logout
            // pending.
            Rpanel.IsNowDownloading = false;

            Rpanel.setForceLogout(false);

            //コンテナ時刻設定
            Rpanel.SetDivTime(m_ASM970SysData.Download);

            //設備区分ＩＤをとられるため、先にsetInfoを実行しておく
            Rpanel.setInfo(m_XMLs);

            //検索条件情報の初期化（初期カメラを選択した状態）
            if (m_XMLs.GlobalCamNumbering.Equals("1"))
            {
                // With global numbering the camera list is built from the configured unit ID.
                // Otherwise it is taken from the left panel's camera table, and the local
                // reference is dropped afterwards.
                Rpanel.showCameraList((int)m_XMLs.UnitID);
            }
            else
            {
                System.Data.DataTable dt = Lpanel.getCameraDataTable;
                Rpanel.showCameraList(dt);
                dt = null;
            }

            //左下パネルの入力切替コンボボックスの初期化
            Rpanel.QueryReset();

            // The open mode read with getOpenMode(1) is compared with the panel's current mode.
            // When they differ, the read mode is taken, except that an empty device type with a
            // download right other than "0" becomes MODE_LIVE; the panel is then switched. When
            // they match and are not empty, nothing is switched.
            int iOpenMode = m_XMLs.getOpenMode(1);      // 流露無し判定
            if ( iOpenMode != (int)Rpanel.M_OpenMode )
            {
                if ((iOpenMode==(int)R_openmode.DevType_EMPTY)&&(!Rpanel.DownloadRight.Equals("0")))
                    Rpanel.M_OpenMode = R_openmode.MODE_LIVE;
                else
                    Rpanel.M_OpenMode = (R_openmode)iOpenMode;
            
                //グループ警備メインパネルを初期状態とする
                Rpanel.opeChangeOpenMode();

            }
            else
            if ( (iOpenMode == (int)R_openmode.DevType_EMPTY)
                &&(!Rpanel.DownloadRight.Equals("0"))       // Download権限の有無チェック
                )
            {
                // The read mode equals the current one here, so without this branch an empty mode
                // would stay in place for a user who holds a download right.
                Rpanel.M_OpenMode = R_openmode.MODE_LIVE;
                Rpanel.opeChangeOpenMode();
            }
        }
        /// <summary>
        /// Rpanelの各種イベント登録
        /// </summary>
        private void RigthPanelEventSetup()
        {
            // Each handler is added with +=, so running this method a second time would subscribe
            // every handler again and each panel event would then be handled twice; it has to run
            // only once.
            OutputLog.OutputLog("[CALL]RightPanelEventSetup", WriteLog.LogLevel.DEBUG);
            //アラームパネルのイベント登録
            Rpanel.AlmPlayBtnClick += new EventHandler<PBPanel.PlayCtlElemEventArg>(Rpanel_AlmPlayBtnClick); ;
            // The alarm handlers cast the sender to AlarmListPanelItem with "as" and treat any
            // other sender as a click that did not come from a list item.
            Rpanel.AlmBtnClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_AlmBtnClick);
            Rpanel.AlmAckClick += new EventHandler<RecvArg>(Rpanel_AlmAckClick);
            Rpanel.onDeleteAlarm += new EventHandler<RPanel.AlarmCamIDArgs>(Rpanel_onDeleteAlarm);
            Rpanel.AlmLiveClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_AlmLiveClick);
            Rpanel.onLockClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_onLockClick);
            Rpanel.onUnLockClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_onUnLockClick);
            Rpanel.onSubmitClick += new EventHandler<RPanel.onSubmitArgs>(Rpanel_onSubmitClick);
            Rpanel.onSubmit2Click += new EventHandler<RPanel.onSubmit2Args>(Rpanel_onSubmit2Click);
            Rpanel.onMultiScreenClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_onMultiScreenClick);

            //ユーザーボタンからの引を設定
            Rpanel.onAudioBtnClick += new EventHandler<RPanel.ControlCode>(Rpanel_onAudioBtnClick);

            //ツアーシーケンスからの引
            Rpanel.onTourSeqCtlClick += new EventHandler<RPanel.ControlCode>(Rpanel_onTourSeqCtlClick);
            //グループシーケンスからの引
            Rpanel.onGroupSeqCtlClick += new EventHandler<RPanel.ControlCode>(Rpanel_onGroupSeqCtlClick);

            Rpanel.onSequenceBtnClick += new EventHandler(Rpanel_onSequenceButtonClick);

            // Added to connect menu download button and download function. 2013/3/25
            Rpanel.onMenuDownloadClick += new EventHandler<RPanel.MyClickArgs>(Rpanel_onMenuDownloadClick);
            // Added to pass FTP_Messege to Download Error. 2013/3/26
            Rpanel.onFtpMassegeNotify += new EventHandler(Rpanel_onFtpMassegeNotify);
            // Added to get download error from given args.
            Rpanel.onDownloadError += new EventHandler<RecvArg>(Rpanel_onDownloadError);
            Rpanel.onChangeDownloadStatus += new EventHandler(Rpanel_onChangeDownloadStatus);

            Rpanel.onNotifyLogMessage += new EventHandler<RecvArg>(Rpanel_onNotifyLogMessage);
            Rpanel.AlarmPopupEvent += new EventHandler<RPanel.AlarmPopupEventArgs>(RPanel_AlarmPopupEvent);
        }
        /// <summary>
        /// アラームコントローラの初期化
        /// </summary>
        private void SetupAlarm()
        {
            // Replaces whatever controller Alm held with a new ClsAlarm.
            OutputLog.OutputLog("[CALL]SetupAlarm", WriteLog.LogLevel.DEBUG);
            Alm = new ClsAlarm();
        }

        #region Events:Alarm
        /// <summary>
        /// アラーム再生動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void Rpanel_AlmPlayBtnClick(object sender, PBPanel.PlayCtlElemEventArg arg)
        {
            // Prepares alarm playback from the alarm list. An unselected item queues playback and
            // asks the MPU to select the alarm. On an item that is already selected, only the
            // live-button control code does anything: it moves to the alarm's camera, or moves the
            // time bar to the stored playback time if that camera is already shown.
            OutputLog.OutputLog("[EVENT]Rpanel_AlmPlayBtnClick", WriteLog.LogLevel.DEBUG);
            //エラーステートの場合は、再生要求を無視する
            if (!flgErrorState)
            {
                RPanel.AlarmListPanelItem ali = sender as RPanel.AlarmListPanelItem;

                if (null != ali)
                {
                    // camID is recorded before either branch, so the selected-item path also
                    // compares the IP panel's camera against this item's source camera.
                    lSelPly.camID = ali.SrcLID;

                    if (ali.IsSelectd)
                    {
                        //再生モードへ移行中で、すでに選択中の場合はカメラ選択動作
                        //選択動作は、カメラが選択されていない、IPパネルのカメラIDと異なる場合に行う
                        if (arg.controlCode == (int)PBPanel.PlayCtlElemIndex.P_LIVE_BTN)
                        { 
              
                            Int16 Ucid;
                            Int32 cmrid;
                            m_Ipanel.getCameraNumber(out Ucid, out cmrid);

                            // Under global numbering the unit is always sent as 0 and only camera
                            // numbers are compared. Otherwise the camera is selected on the
                            // configured unit when the IP panel shows another unit, and by camera
                            // number when it shows the same unit.
                            if (m_XMLs.isGlobal)
                            {
                                //Global番号対応ＭＰＵは Ucid=00 で非呼出し 
                                if (cmrid != lSelPly.camID)
                                {
                                    // SEND_TIME_ST makes the camera-selected notice jump to lSelPly.playTime
                                    // once the selection completes.
                                    m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST; //選択 Alarm
                                    m_mpu.CameraSelect(0, 0, (short)lSelPly.camID);
                                    OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + lSelPly.camID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                                }
                                else
                                    //タイムバーのハンドルを移動させる
                                    playGotoDate();

                            }
                            else
                            {
                                // Example: configured unit 1, IP panel on unit 2 camera 5, and
                                // item camera 5. The units differ, so camera 5 is selected on unit
                                // 1 even though the camera numbers match.
                                if (Ucid != m_XMLs.UnitID)
                                {
                                    m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;     // 選択 Alarm
                                    m_mpu.CameraSelect(0, m_XMLs.UnitID, (short)lSelPly.camID);
                                    OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + m_XMLs.UnitID.ToString("D2") + "] CameraID [" + lSelPly.camID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                                }
                                else
                                    if (cmrid != lSelPly.camID)
                                    {
                                        m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;     // 選択 Alarm
                                         m_mpu.CameraSelect(0, Ucid, (short)lSelPly.camID);
                                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + Ucid.ToString("D2") + "] CameraID [" + lSelPly.camID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                                    }
                                    else
                                        //タイムバーのハンドルを移動させる
                                        playGotoDate();
                            }
                        }
                    }
                    else
                    {
                        //選択モードが1(セレクト状態)のときはリセットしてアラーム再生優先へ
                        if (lSelPly.SelectMode == 1)
                        {
                            // A search-result selection (mode 1) is cleared so that it does not
                            // compete with the alarm playback being queued.
                            SRpanel.UnselectList();
                        }

                        #region アラーム再生予定日時の設定
                        // Dt_Text is turned back into a DateTime. With no day format set it goes
                        // through DateTime.Parse with the current culture; otherwise strDayFormat
                        // is applied exactly.
                        DateTime dt = new DateTime();
                        switch (strDayFormat)
                        {
                            case null:
                            case "":
                                dt = DateTime.Parse(ali.Dt_Text);
                                break;

                            default:
                                // The text is split at spaces into date and time parts. In a
                                // custom format, "/" and ":" stand for the current culture's
                                // separators, so the invariant "/" and ":" in the text are swapped
                                // for the culture's own before ParseExact. For example, where the
                                // culture's date separator is ".", each "/" in the date part
                                // becomes ".".
                                string[] wka = ali.Dt_Text.Split(' ');
                                System.Globalization.DateTimeFormatInfo ofn = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                                if (ofn.DateSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                {
                                    wka[0] = wka[0].Replace(System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator,
                                                        ofn.DateSeparator);
                                }
                                if (ofn.TimeSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                {
                                    wka[1] = wka[1].Replace(System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator,
                                                        ofn.TimeSeparator);
                                }
                                string wk = string.Join(" ", wka);
                                // A null provider means the current culture, the same one whose
                                // separators were substituted above; text that does not fit
                                // strDayFormat throws FormatException here.
                                dt = DateTime.ParseExact(wk, strDayFormat, null);
                                break;
                        }
                        ClsRegAccess clsReg = new ClsRegAccess();
                        // The pre-roll in seconds is read from the Alarm key value PlaybackPreTime
                        // with the arguments 5, 0 and 30. With a result of 5, an alarm stamped
                        // 12:00:05 plays from 12:00:00.
                        int ires = clsReg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Alarm", "PlaybackPreTime", 5, 0, 30);
                        try
                        {
                            // AddSeconds throws ArgumentOutOfRangeException when the result falls
                            // outside the DateTime range; the catch then traces the error and
                            // plays from the alarm time itself.
                            lSelPly.playTime = dt.AddSeconds((-ires));
                        }
                        catch (Exception ee)
                        {
                            Trace.WriteLine(this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " [" + ee.ToString() + "]");
                            lSelPly.playTime = dt;
                        }
                        #endregion

                        //再生モードへ移行
                        lSelPly.SelectMode = 2;
                        // With SelectMode 2 set, the MPU is asked to select the alarm.
                        // Rpanel_onDeleteAlarm and the Reset, Ack and Release branches of
                        // Rpanel_AlmBtnClick are what set the mode back to 0 and camID to -1.
                        m_mpu.AlarmSelect(0, ali.AlarmID);
                        OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + ali.AlarmID + "]", WriteLog.LogLevel.DEBUG);
                    }
                }
            }
        }
        /// <summary>
        /// アラームボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cla"></param>
        private void Rpanel_AlmBtnClick(object sender, RPanel.MyClickArgs cla)
        {

            //エラーステートの場合は、処理を無視する
            if (!flgErrorState)
            {
                OutputLog.OutputLog("[EVENT]Rpanel_AlmBtnClick", WriteLog.LogLevel.DEBUG);
                // The action is chosen by an exact, case-sensitive match on myAlmState: AllReset,
                // Reset, Suspend, Ack, Select, Armed or Release. A null, empty or any other string
                // does nothing beyond the event log line above.
                if (!(String.IsNullOrEmpty(cla.myAlmState)))
                {
                    OutputLog.OutputLog("[CALL]Rpanel_AlmBtnClick AlarmState[" + cla.myAlmState + "]", WriteLog.LogLevel.DEBUG);
                    Int32 iRet;

                    // ali is null when the click did not come from a list item; Reset and Ack use
                    // this to tell the list-item case apart from the plain case.
                    RPanel.AlarmListPanelItem ali = sender as RPanel.AlarmListPanelItem;
                    
                    //アラーム解除
                    if (cla.myAlmState.Equals("AllReset"))
                    {
                        // AllReset sends MPU system request 1 and leaves lSelPly as it is.
                        iRet = m_mpu.SystemRequest(1);
                        OutputLog.OutputLog("[MPU_CALL]SystemRequest [RequestType:1]", WriteLog.LogLevel.DEBUG);

                        // In every branch that logs, the operation-log write sits in an empty
                        // catch, so a logging failure never cuts the handler short.
                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.AllReset, false);
                        }
                        catch
                        {
                        }
                    }
                    else if (cla.myAlmState.Equals("Reset"))
                    {
                        // Reset and Ack follow the same pattern. AlarmState is stored first. A
                        // selected list item gets AlarmControl with that code at once, and the
                        // playback state is cleared. An unselected item or a click from elsewhere
                        // only gets AlarmSelect for the alarm.
                        AlarmState = (short)AlarmControl.RELEASE;

                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.Reset, false, cla.myEa.MINE.AlarmID.ToString());
                        }
                        catch
                        {
                        }

                        // （再生中の場合）
                        if (ali != null)
                        {
                            //選択状態であれば、アラームコントロールの解除を送出
                            if (ali.IsSelectd)
                            {
                                m_mpu.AlarmControl(AlarmState);
                                OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", WriteLog.LogLevel.DEBUG);

                                //再生モードフラグを視聴モードに戻しておく
                                lSelPly.SelectMode = 0;
                                lSelPly.camID = -1;
                            }
                            //選択状態でなければ、解除コントロールを送出し、直後の解除確認で解除する
                            else
                            {
                                // Example: Reset on an unselected item sends AlarmSelect and
                                // leaves lSelPly unchanged, so a playback queued earlier is kept.
                                iRet = m_mpu.AlarmSelect(0, Convert.ToInt32(cla.myEa.MINE.AlarmID));

                                OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + cla.myEa.MINE.AlarmID.ToString() + "]", WriteLog.LogLevel.DEBUG);
                            }
                        }
                        //再生中でなければ、解除コントロールを送出し、直後の解除確認で解除する
                        else
                        {
                            //再生モードフラグを視聴モードに戻しておく
                            lSelPly.SelectMode = 0;
                            lSelPly.camID = -1;
                            // Without a list item the playback state is cleared before
                            // AlarmSelect, unlike the unselected-item case above.
                            iRet = m_mpu.AlarmSelect(0, Convert.ToInt32(cla.myEa.MINE.AlarmID));

                            OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + cla.myEa.MINE.AlarmID.ToString() + "]", WriteLog.LogLevel.DEBUG);
                        }
                    }
                    //留保
                    else if (cla.myAlmState.Equals("Suspend"))
                    {
                        // Suspend, Armed and Release send AlarmControl at once, with no preceding
                        // AlarmSelect and no check of ali. Suspend logs Rpanel.selectedAlmID()
                        // rather than the clicked alarm's ID.
                        AlarmState = (short)AlarmControl.SUSPEND;
                        iRet = m_mpu.AlarmControl(AlarmState);
                        OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", WriteLog.LogLevel.DEBUG);

                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.Suspend, false, Rpanel.selectedAlmID().ToString());
                        }
                        catch
                        {
                        }
                    }
                    //処置
                    else if (cla.myAlmState.Equals("Ack"))
                    {
                        // Ack mirrors Reset with the control code ACK; the selected, unselected
                        // and non-list cases behave the same way.
                        AlarmState = (short)AlarmControl.ACK;

                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.ACK, false, cla.myEa.MINE.AlarmID.ToString());
                        }
                        catch
                        {
                        }
                        //（再生中の場合）
                        if (ali != null)
                        {
                            //選択状態であれば、アラームコントロールの処置を送出
                            if (ali.IsSelectd)
                            {
                                m_mpu.AlarmControl(AlarmState);
                                OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", WriteLog.LogLevel.DEBUG);

                                //再生モードフラグを視聴モードに戻しておく
                                lSelPly.SelectMode = 0;
                                lSelPly.camID = -1;
                            }
                            //選択状態でなければ、処置コントロールを送出し、直後の処置確認で解除する
                            else
                            {
                                iRet = m_mpu.AlarmSelect(0, Convert.ToInt32(cla.myEa.MINE.AlarmID));

                                OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + cla.myEa.MINE.AlarmID.ToString() + "]", WriteLog.LogLevel.DEBUG);
                            }
                        }
                        //再生中でなければ、処置コントロールを送出し、直後の処置確認で解除する
                        else
                        {
                            //再生モードフラグを視聴モードに戻しておく
                            lSelPly.SelectMode = 0;
                            lSelPly.camID = -1;

                            iRet = m_mpu.AlarmSelect(0, Convert.ToInt32(cla.myEa.MINE.AlarmID));

                            OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + cla.myEa.MINE.AlarmID.ToString() + "]", WriteLog.LogLevel.DEBUG);
                        }
                    }
                    //選択
                    else if (cla.myAlmState.Equals("Select"))
                    {
                        // Select stores the SELECT code and sends AlarmSelect, leaving lSelPly as
                        // it was.
                        AlarmState = (short)AlarmControl.SELECT;

                        //選択を送出
                        iRet = m_mpu.AlarmSelect(0, Convert.ToInt32(cla.myEa.MINE.AlarmID));

                        OutputLog.OutputLog("[MPU_CALL]AlarmSelect [SelectMode:0][AlarmID:" + cla.myEa.MINE.AlarmID.ToString() + "]", WriteLog.LogLevel.DEBUG);

                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.Select, false, cla.myEa.MINE.AlarmID.ToString());
                        }
                        catch
                        {
                        }
                    }
                    //動作
                    else if (cla.myAlmState.Equals("Armed"))
                    {
                        AlarmState = (short)AlarmControl.ARMED;
                        iRet = m_mpu.AlarmControl(AlarmState);
                        OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", WriteLog.LogLevel.DEBUG);

                        try
                        {
                            //操作ログへ書出し
                            clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.ARMED, false, cla.myEa.MINE.AlarmID.ToString());
                        }
                        catch
                        {
                        }
                    }

                    else if (cla.myAlmState.Equals("Release"))
                    {
                        // Release sends DELETE, clears any queued playback and writes no operation
                        // log.
                        AlarmState = (short)AlarmControl.DELETE;
                        iRet = m_mpu.AlarmControl(AlarmState);
                        OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + AlarmState.ToString() + "]", WriteLog.LogLevel.DEBUG);

                        //再生モードフラグを視聴モードに戻しておく
                        lSelPly.SelectMode = 0;
                        lSelPly.camID = -1;
                        
                    }
                }
            }
        }
        /// <summary>
        /// アラーム処理選択肢からの処置動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cla"></param>
        private void Rpanel_AlmAckClick(object sender, RecvArg cla)
        {
            //エラーステートの場合は、処理を無視する
            if (!flgErrorState)
            {
                int ackbtn;
                // MyMes carries the chosen option as text. Text that is not an integer is ignored;
                // a number is used as an index into ClsAlarm.AlarmAckControl to pick the control
                // code that is sent.
                if (Int32.TryParse(cla.MyMes, out ackbtn))
                {
                    int intRet = (int)m_mpu.AlarmControl(ClsAlarm.AlarmAckControl[ackbtn]);

                    OutputLog.OutputLog("[MPU_CALL]AlarmControl [ControlCode:" + ClsAlarm.AlarmAckControl[ackbtn].ToString() + "]", WriteLog.LogLevel.DEBUG);
                    // The log records Rpanel.selectedAlmID(), not an ID taken from the event
                    // argument.
                    try
                    {
                        //操作ログへ書出し
                        clsCtrlOpeLog.Alarm.AlmPanel.Write(clsCtrlOpeLog.Alarm.AlmPanel.OpeType.ACK, false, Rpanel.selectedAlmID().ToString());
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// アラームリストで削除対象のアラームが再生予定中だった場合は再生モードフラグを解除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="AlarmCamID"></param>
        private void Rpanel_onDeleteAlarm(object sender, RPanel.AlarmCamIDArgs AlarmCamID)
        {
            // Playback is cancelled only while it is queued (mode 2) and only when the deleted
            // alarm's camera ID matches the queued one. For example, with camID 7 queued, deleting
            // an alarm for camera 7 resets the state to mode 0 and camID -1, while deleting one
            // for camera 8 leaves it queued.
            if (lSelPly.SelectMode == 2)
            {
                if (lSelPly.camID == AlarmCamID.AlarmCamID)
                {
                    lSelPly.camID = -1;
                    lSelPly.SelectMode = 0;
                }
            }
        }
        /// <summary>
        /// アラームボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cla"></param>
        private void Rpanel_AlmLiveClick(object sender, RPanel.MyClickArgs cla)
        {
            // Switches the live view to the clicked alarm's source camera using the same unit
            // rules as the live-button path of Rpanel_AlmPlayBtnClick, but sets no m_DVRSelectFor
            // and never moves the time bar. Nothing is sent when that camera is already shown.
            RPanel.AlarmListPanelItem ali = sender as RPanel.AlarmListPanelItem;
            if (null != ali)
            {
                // 取得対象アラーム発生機器番号が発生中設備の設備番号と異なる場合は機器の選択を行う
                Int16 wUID;
                Int32 wPID;
                m_Ipanel.getCameraNumber(out wUID, out wPID);

                if (m_XMLs.isGlobal)
                {
                    // Under global numbering unit 0 is sent, and only the camera numbers decide
                    // whether a selection is needed.
                    if (wPID != ali.SrcLID)
                    {
                        m_mpu.CameraSelect(0, 0, (short)ali.SrcLID);
                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + ali.SrcLID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                    }
                }
                else
                {
                    if (wUID != m_XMLs.UnitID)
                    {
                        m_mpu.CameraSelect(0, m_XMLs.UnitID, (short)ali.SrcLID);
                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + m_XMLs.UnitID.ToString("D2") + "] CameraID [" + ali.SrcLID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                    }
                    else if (wPID != ali.SrcLID)
                    {
                        // Here wUID equals m_XMLs.UnitID, so the same unit number is sent as in
                        // the branch above.
                        m_mpu.CameraSelect(0, wUID, (short)ali.SrcLID);
                        OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + wUID.ToString("D2") + "] CameraID [" + ali.SrcLID.ToString("D5") + "]", WriteLog.LogLevel.DEBUG);
                    }
                }
            }
        }
        #endregion
    }

}
