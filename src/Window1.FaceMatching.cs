/*
 * Wires the face-matching screen and its alarm popup into the main window, and handles the related
 * camera, playback and server-check helpers. The face screen is either the embedded control or a
 * separate window built around it. FM_InitialSetup picks which, loads registry settings into it
 * and hooks its events. The FM_Show variants bring it up. FM_StopAndHide saves its layout and
 * tears both screen and popup down. Alarm and video-control events from the face screen may arrive
 * off the UI thread, so each handler marshals onto the dispatcher before touching the popup or
 * calling the MPU camera and playback routines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;

using ASM970.Lib.XML;
using ASM970.Lib.Alarm;
using ASM970.Lib.RegistryAccess;
using ASM970.control.GUI.FMPanel.FaceMatching;                      // [Z100742]シャンペン対応
using ASM970.control.GUI.FMPanel.FaceMatching.UserControls;         // [Z100742]シャンペン対応
using ASM970.control.GUI.FMPanel.FaceMatching.Pages;                // [Z100742]シャンペン対応
using ASM970.Lib.FireAlarmPaser;                                    // for TASK_ASC450_分割検知
using ASM970.Lib.OperationLog;                                      // [Z100742]シャンペン対応
using System.Windows.Data;                                          // [Z100742]シャンペン対応
using ASM970.control.GUI.PBPanel;                                   // [Z200206]空港向け

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        #region 顔照合関連
        /// <summary>
        /// 顔照合データの設定(レジストリ)
        /// </summary>
        /// <param name="isSetup">
        /// セットアップ起動時かどうかを表す値(true:セットアップ起動時)
        /// </param>
        private void FM_SetRegData(bool isSetup)
        {
            // Reads the settings that may change at run time and pushes them onto m_frmFm, so
            // m_frmFm must already exist. Any exception is swallowed, which leaves the screen with
            // whatever it had before.
            OutputLog.OutputLog("[CALL]FM_SetRegData", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
            try
            {
                ClsRegAccess clsRegAccess = new ClsRegAccess();

                // Each on/off value is read as an int and later treated as true only when it
                // equals exactly 1. Any other stored number counts as false.
                int blnAutoDisp = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "AutoDisp", 0, 0, 1);
                int blnSimilarityDisp = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "SimilarityDisp", 0, 0, 1);
                int blnReportDisp = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "ReportDisp", 0, 0, 1);
                int startPageInt = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "StartMonitor", 0, 0, 4);

                // A setup-time call skips the window geometry and the alarm-elimination flag. It
                // applies only the values shared by both paths below.
                if (!isSetup)
                {
                    // Geometry is taken from the registry only when GetDispData succeeds.
                    // Otherwise the window keeps its own defaults and SetDispData is never called.
                    int top;
                    int left;
                    int width;
                    int height;
                    int blnMaximumDisp;
                    // 上記以外のレジストリを取得
                    // Location
                    if (m_frmFm.GetDispData(out top, out left, out width, out height, out blnMaximumDisp))
                    {
                        // 取得できた場合のみ、レジストリから再取得して、再設定する
                        // ※取得できない場合は、Windowのデフォルト値を使用する
                        top = clsRegAccess.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp", "Top", top);
                        left = clsRegAccess.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp", "Left", left);
                        // [z591022]MINを最小値とするように修正
                        width = clsRegAccess.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp", "Width", m_frmFm.MinWidth);
                        // Width and height fall back to the window's MinWidth and MinHeight rather
                        // than its current size, so a missing value yields the smallest allowed
                        // window.
                        height = clsRegAccess.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp", "Height", m_frmFm.MinHeight);
                        blnMaximumDisp = clsRegAccess.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching\\Disp", "Maximize", blnMaximumDisp);
                        // The geometry read back from the registry is applied in a single call,
                        // after every position and size value has been resolved.
                        m_frmFm.SetDispData(top, left, width, height, blnMaximumDisp);
                    }

                    // Unlike the display flags above, this one falls back to 1 (enabled) when the
                    // registry has no value.
                    int blnRegData = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "AlarmEliminatePerfectry", 1, 0, 1);
                    m_frmFm.IsAlarmDeletePerfectry = (blnRegData == 1) ? true : false;
                }
                int blnGetLatestAlarm = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "GetLatestAlarm", 1, 0, 1);
                int blnConfirmAlmDel = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\FaceMatching", "ConfirmAlmDel", 1, 0, 1);

                // All flags are assigned together at the end. An exception during the reads above
                // therefore leaves every one of them unchanged.
                m_frmFm.AlarmAutoChange = (blnAutoDisp == 1) ? true : false;
                m_frmFm.SimilarityVisibled = (blnSimilarityDisp == 1) ? true : false;
                m_frmFm.ReportPageVisibled = (blnReportDisp == 1) ? true : false;
                // StartPage receives the raw number, read with fallback 0 and the pair 0 and 4
                // passed after it, with no mapping in this method.
                m_frmFm.StartPage = startPageInt;
                m_frmFm.GetLatestAlarm = (blnGetLatestAlarm == 1) ? true : false;
                m_frmFm.ConfirmAlmDel = (blnConfirmAlmDel == 1) ? true : false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 顔照合の静的パラメータの設定(レジストリ)
        /// </summary>
        private void FM_SetStaticRegData()
        {
            // Collects the screen's fixed parameters into one dictionary and hands it over in a
            // single call. Any registry or insertion failure is swallowed, and the screen then
            // gets none of them.
            OutputLog.OutputLog("[CALL]FM_SetRegData", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
            try
            {
                ClsRegAccess clsRegAccess = new ClsRegAccess();
                // レジストリ等の補完値
                Dictionary<string, int> addData = new Dictionary<string, int>();
                // Every key in the dictionary is the registry value name itself. Per the setup
                // comment in FM_InitialSetup, the first number in each call is used when the
                // registry holds no value. For example, DisplayFaceMaxNum becomes 100 when absent,
                // with 10 and 1000 passed beside it.
                string regStr = "SOFTWARE\\Lorvolin\\ASM970\\FaceMatching";
                string keyStr = "DisplayFaceMaxNum";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 100, 10, 1000));
                keyStr = "FaceDetectMaxSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 320, 10, 1000));
                keyStr = "FaceExcessRegion";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 50, 0, 100));
                keyStr = "FaceImageEvaluation";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 1, 0, 1));
                keyStr = "EyeMove";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 1, 0, 1));
                keyStr = "MouthMove";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));
                keyStr = "EyesDistance";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 40, 5, 100));
                keyStr = "SearchStartTime";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 60, 0, 10080));
                keyStr = "SearchEndTime";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 60, 0, 10080));
                keyStr = "JpegRegist";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 1, 0, 1));
                keyStr = "JpegQuality";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 100, 0, 100));
                keyStr = "FaceServerLongRspTime";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 600000, 1000, 1200000));
                keyStr = "FaceServerRspTime";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 30000, 1000, 1200000));
                keyStr = "DispFaceColumnNum";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 3, 2, 7));
                keyStr = "RTAlarmFixCount";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 3, 1, 5));
                keyStr = "FaceFileSaveLoad";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));
                keyStr = "AlarmSensitivity";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 104, 0, 250));
                keyStr = "ThumbSize1";
                // The five ThumbSize entries pass ranges that follow on without overlap (72..89,
                // 90..119, 120..139, 140..179, 180..320), so their fallbacks rise from 72 to 180.
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 72, 72, 89));
                keyStr = "ThumbSize2";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 90, 90, 119));
                keyStr = "ThumbSize3";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 120, 120, 139));
                keyStr = "ThumbSize4";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 140, 140, 179));
                keyStr = "ThumbSize5";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 180, 180, 320));
                keyStr = "ThumbSizePresentValue";
                // The range 1..5 passed here matches the count of ThumbSize entries above.
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 1, 1, 5));
                keyStr = "RTAlarmListImgSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 100, 100, 240));
                keyStr = "MouseDisp";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 1, 0, 1));
                keyStr = "FacePosDisp";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));
                keyStr = "RTAlarmPartsFontSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 12, 1, 100));
                keyStr = "KnowWhoListFontSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 15, 1, 100));
                keyStr = "KnowWhoListImageSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 150, 1, 1000));
                keyStr = "KnowWhoListColumnNum";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 2, 1, 5));
                keyStr = "KnowWhoDtlFontSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 15, 1, 100));
                keyStr = "KnowWhoDtlImageSize";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 300, 1, 1000));
                keyStr = "KnowWhoHtmlWithCond";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));
                keyStr = "FaceResultSimDisp";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));
                keyStr = "SimSrhDefValue";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 104, 0, 200));
                keyStr = "KnowWhoListOutput";
                addData.Add(keyStr, clsRegAccess.getRegData(regStr, keyStr, 0, 0, 1));

                // Dictionary.Add throws on a repeated key. Adding a name twice would therefore
                // jump to the catch, and SetFaceData would not be called at all.
                m_frmFm.SetFaceData(addData);
                addData.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 顔照合画面の初期設定
        /// </summary>
        private void FM_InitialSetup()
        {
            try
            {
                // The steps below run in a set order. Events are hooked first, then culture and
                // date formats are set, then the static parameters, then the XML server info. Only
                // after that is the window closed and the dynamic registry values applied, because
                // FM_SetRegData reads the window's display data.
                OutputLog.OutputLog("[CALL]FM_InitialSetup", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);

                if (m_blnFaceWindow)
                {
                    // A WPF element can have only one parent. uc_Face must leave Grid_Parts before
                    // FMWindow can host it.
                    Grid_Parts.Children.Remove(uc_Face);
                    m_frmFm = new FMWindow(this.uc_Face);
                }
                else
                {
                    // In embedded mode the control already in the grid serves as the face screen
                    // directly.
                    m_frmFm = uc_Face;
                }

                //ポップアップ        // [Z100742]シャンペン対応
                if (uc_FacePopupCtrl == null)
                {
                    // The popup is created only when none exists. FM_StopAndHide sets it back to
                    // null, so the next initial setup builds a fresh one with the current alarm
                    // sound settings.
                    this.uc_FacePopupCtrl = new FacePopupWindow();
                    this.uc_FacePopupCtrl.UpdateAlarmSoundSetting(this.m_AlmSetData);
                }

                // The popup is created before this check, so it exists even when the face screen
                // could not be built.
                if (m_frmFm == null)
                {
                    OutputLog.OutputLog("[CALL]FM_InitialSetup: Error: face matching window is null", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                    return;
                }

                FM_SetupEvent();
                uc_FacePopupCtrl.SetCulture(m_ASM970SysData.Language);
                uc_FacePopupCtrl.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);      // [Z100854]日付・時間フォーマット設定
                m_frmFm.SetCulture(m_ASM970SysData.Language);
                m_frmFm.SetDayFormat(m_ASM970SysData.DayFormat, m_ASM970SysData.TimeFormat);                // [Z100854]日付・時間フォーマット設定

                // 顔照合にデータ設定
                // 動的に変更可能な値以外の静的なパラメータをUCTL_FaceMatchingに設定する
                // レジストリに値がない場合はここで設定したデフォルト値が設定される
                FM_SetStaticRegData();
                // 顔照合に格納パスを設定する
                m_frmFm.XMLSververInfo = m_XMLs;
                //2014/07/31 Ultra1400×1050対応 XMLサーバ情報からスクリーンキャプチャのファイルパスを取得
                m_frmFm.SetupDataFromXML();

                // 画面解像度1024*768だと表示されてしまうので、表示前に閉じる
                m_frmFm.Close();

                // 動的に変更可能な値
                FM_SetRegData(false);
            }
            catch (Exception exc)
            {
                // 2016/12/22 Handling by exceptions
                OutputLog.OutputLog("[ERROR]FM_InitialSetup " + exc.Message, GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
            }
        }

        /// <summary>
        /// 顔照合画面の表示
        /// </summary>
        private void FM_Show()
        {
            OutputLog.OutputLog("[CALL]FM_Show", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);

            try
            {
                // 画像検索を行う場合に、鉄道用画像検索を停止する
                if (!m_blnFaceWindow)
                {
                    // In embedded mode the face screen and the image-search screen share the main
                    // layout, so the image search is stopped first. A separate face window leaves
                    // it running.
                    FR_StopAndHide();
                }
                // Passes whether the main window is in Normal state and its current width, so the
                // face screen can size or place itself relative to the main window.
                m_frmFm.Show((WindowState == System.Windows.WindowState.Normal), (int)this.ActualWidth);
                if (!m_blnFaceWindow)
                {
                    // FaceRecognition mode switches the embedded layout to the face screen. It is
                    // skipped when the face screen has its own window.
                    ShowCTMode((int)MainCtlSelectName.FaceRecognition);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 顔照合画面の表示 ( アラーム表示タブ          )
        ///                   ( ページ移動では、表示しない )
        /// </summary>
        private void FM_ShowByAlarm()
        {
            OutputLog.OutputLog("[CALL]FM_ShowByAlarm", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);

            try
            {
                // 画像検索を行う場合に、鉄道用画像検索を停止する
                if (!m_blnFaceWindow)
                {
                    FR_StopAndHide();
                }
                // Same flow as FM_Show, except that the screen is opened through its alarm entry
                // point.
                m_frmFm.ShowByAlarm((WindowState == System.Windows.WindowState.Normal), (int)this.ActualWidth);
                if (!m_blnFaceWindow)
                {
                    ShowCTMode((int)MainCtlSelectName.FaceRecognition);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 顔照合の終了
        /// </summary>
        private void FM_StopAndHide()
        {
            // Only the face screen part depends on m_frmFm. The popup cleanup below runs in every
            // case.
            if (m_frmFm != null)
            {
                // The display state is saved before Dispose and Close, while the screen still
                // holds its current values.
                opeSetDataFaceMatchingDisp();
                OutputLog.OutputLog("[CALL]FM_StopAndHide", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                m_frmFm.Dispose();

                m_frmFm.Close();
            }

            // FM_ ポップアップ非表示
            try
            {
                if (uc_FacePopupCtrl != null)
                {
                    uc_FacePopupCtrl.AllPopupClose();
                    uc_FacePopupCtrl.Close();
                    // Clearing the field lets FM_InitialSetup recreate the popup later. It also
                    // means any code using uc_FacePopupCtrl after this point meets null.
                    uc_FacePopupCtrl = null;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 顔照合アラーム表示からの顔照合
        /// <summary>
        /// 顔照合画面の表示 ( アラーム表示タブ ) 
        /// </summary>
        private void FM_ShowByAlarmListClick()
        {
            OutputLog.OutputLog("[CALL]FM_ShowByAlarmListClick", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);

            try
            {
                // 画像検索を行う場合に、鉄道用画像検索を停止する
                if (!m_blnFaceWindow)
                {
                    FR_StopAndHide();
                }
                // Same pattern as FM_Show, using the screen's alarm-list entry point. This is
                // reached from the popup's "to alarm list" button.
                m_frmFm.ShowByAlarmListClick((WindowState == System.Windows.WindowState.Normal), (int)this.ActualWidth);
                if (!m_blnFaceWindow)
                {
                    ShowCTMode((int)MainCtlSelectName.FaceRecognition);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ポップアップ上の「アラームリストへ」ボタンの押下時の処理
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントパラメータ</param>
        private void uc_FacePopupCtrl_AlarmListButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The button event may be raised on a non-UI thread. The work runs inline on the
                // UI thread, and otherwise through a synchronous Invoke at Render priority, so the
                // caller waits until it finishes.
                if (this.Dispatcher.CheckAccess())
                {
                    // UI Thread
                    FM_ShowByAlarmListClick();
                }
                else
                {
                    Action act = delegate
                    {
                        FM_ShowByAlarmListClick();
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Render, act);
                }
            }
            catch (Exception exc)
            {
                OutputLog.OutputLog("[ERROR]uc_FacePopupCtrl_AlarmListButtonClick " + exc.Message, GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
            }
        }
        #endregion

        /// <summary>
        /// For FaceMatch Alarm
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントパラメータ 情報</param>
        private void m_frmFm_FaceMatchingAlarmEvent(object sender, UCFaceMatchingBase.AlarmNoticeEventArgs e) /* ASC-450用 事象：発報 */
        {
            // When face matching is disabled in the XML server settings, neither the popup nor the
            // automatic tab switch happens.
            if (m_XMLs.IsFaceMatchingControl != true)
            {//顔照合が無効の場合は、何もしない
                return;
            }

            // ポップアップ表示 & 顔照合タブへ
            //--------------------------------
            if (!string.IsNullOrEmpty(e.AlarmData.matchingFaceUri) && !string.IsNullOrEmpty(e.AlarmData.registeredFaceUri))
            {      // Z.Ident検出時のみ
                // ライブ再生ボタン表示有無設定
                e.PopupInfo = new UCFaceMatchingBase.PopupInfo();
                // The popup is shown only when the alarm carries both a matched face URI and a
                // registered face URI. An alarm missing either one can still switch tabs below.
                int CameraID;
                if (!m_XMLs.isGlobal)
                {
                    // In non-global configurations the list ID holds unit × 100000 + camera, so
                    // only the camera part is kept. For example, 1200045 gives camera 45.
                    CameraID = Convert.ToInt32(e.CameraData.CamListId % 100000);
                }
                else
                {
                    CameraID = Convert.ToInt32(e.CameraData.CamListId);
                }
                // Playback is offered only when the alarm-camera check on Rpanel passes. Live view
                // is always offered for a popup.
                if (Rpanel.opeAlarmCamCheck(CameraID))
                {
                    e.PopupInfo.IsPlay = true;
                }
                e.PopupInfo.IsLive = true;

                // 伝票表示指示処理(UI Thread)
                if (this.Dispatcher.CheckAccess())
                {
                    WindowInteropHelper wih = new WindowInteropHelper(this);
                    // The popup is aimed at the bounds of whichever screen holds the main window,
                    // so it opens on the same monitor.
                    uc_FacePopupCtrl.TargetScreen = System.Windows.Forms.Screen.FromHandle(wih.Handle).Bounds;
                    uc_FacePopupCtrl.Update(e);
                }
                else
                {
                    Action act = delegate
                    {
                        WindowInteropHelper wih = new WindowInteropHelper(this);
                        uc_FacePopupCtrl.TargetScreen = System.Windows.Forms.Screen.FromHandle(wih.Handle).Bounds;
                        uc_FacePopupCtrl.Update(e);
                    };
                    // Invoke blocks the alarm thread until the popup update has run on the UI
                    // thread.
                    this.Dispatcher.Invoke(DispatcherPriority.Render, act);
                }
            }

            //アラームが来たら、顔照合タブへ自動で移動
            if (m_frmFm.AlarmAutoChange == true)
            {
                // The tab switch is driven by the AlarmAutoChange setting, loaded from the
                // AutoDisp registry value in FM_SetRegData.
                if (this.Dispatcher.CheckAccess())
                {
                    FM_ShowByAlarm();
                }
                else
                {
                    Action act = delegate
                    {
                        FM_ShowByAlarm();
                    };
                    this.Dispatcher.Invoke(DispatcherPriority.Render, act);
                }
            }
        }


        /// <summary>
        /// 顔照合ビデオコントロール時処理 (UI Thread)
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントパラメータ</param>
        private void FaseMatchingForm_VideoControl(object sender, clsVideoControlEventArgs e)
        {
            // Marshals the video-control request onto the UI thread, synchronously at Render
            // priority, before any MPU or panel call is made.
            if (this.Dispatcher.CheckAccess())
            {
                FM_VideoControl(sender, e);
            }
            else
            {
                Action act = delegate
                {
                    FM_VideoControl(sender, e);
                };

                this.Dispatcher.Invoke(DispatcherPriority.Render, act);
            }
        }

        /// <summary>
        /// 顔照合カメラ制御処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントパラメータ</param>
        private void FM_VideoControl(object sender, clsVideoControlEventArgs e)
        {
            // Only PlayBack and CameraSelect are handled. Any other control type is ignored.
            if (e.ControlType == clsVideoControlEventArgs.ControlTypes.PlayBack)
            {   // ※カメラ選択後の再生制御は当モジュール内で実施する
                // The playback operation is written to the operation log before playback starts.
                clsCtrlOpeLog.Face.FaceMon.Write(clsCtrlOpeLog.Face.FaceMon.OpeType.ImgPlay);

                FM_CameraPlayback(sender, e);
            }
            else if (e.ControlType == clsVideoControlEventArgs.ControlTypes.CameraSelect)
            {
                FM_CameraSelect(sender, e);
            }
        }

        /// <summary>
        /// カメラ再生制御処理       ( UIThead  )
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントパラメータ</param>
        private void FM_CameraPlayback(object sender, clsVideoControlEventArgs e)
        {
            OutputLog.OutputLog("[CALL]FR_CameraPlayback", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);

            // When e.CamId does not parse as an integer, nothing happens at all.
            int camId = 0;                  // GlobalID / LocalID
            int unitId = 0;

            if (int.TryParse(e.CamId, out camId))
            {
                // アラーム再生中であるか確認
                if (Rpanel.selectedAlmID() != 0)
                {
                    // A running alarm display is cancelled before playback replaces it.
                    m_mpu.AlarmControl((short)CmdEvent.AlarmDisplayCancel);
                }

                // Nothing is started while the error screen is showing.
                if (flgErrorState == false)     // エラー画面以外の時
                {
                    // カメラ番号から再生モードを起動
                    if (m_XMLs.isGlobal)
                    {
                        lSelPly.camID = camId;
                        unitId = 0;
                    }
                    else
                    {
                        // The combined ID is split as unit × 100000 + camera. For example, 1200045
                        // gives unit 12 and camera 45.
                        lSelPly.camID = camId % 100000;
                        unitId = (camId / 100000);
                    }

                    DateTime dt = e.PlayTime.Value;
                    ClsRegAccess clsRegAccess = new ClsRegAccess();
                    int prePlaybackSec;
                    // The playback lead time is read from the Alarm registry key, with fallback 5
                    // and the pair 0 and 30 passed after it.
                    prePlaybackSec = clsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Alarm", "PlaybackPreTime", 5, 0, 30);

                    try
                    {
                        // Playback starts that many seconds before the requested time. For
                        // example, 10:00:30 with 5 starts at 10:00:25.
                        lSelPly.playTime = dt.AddSeconds(-prePlaybackSec);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("ASM970.control.GUI.MainWindow.Window1.FM_CameraPlayback [" + ex.ToString() + "]");
                        // AddSeconds throws when the result would fall outside the DateTime range.
                        // The fallback then retries with a 5-second lead.
                        lSelPly.playTime = dt.AddSeconds(-5);
                    }
                    // SelectMode 1 and dst_Select 0 are set before the selection below.
                    lSelPly.SelectMode = 1;
                    dst_Select = 0;

                    // 現在のプレビューカメラIDと異なる場合、カメラ選択コントロールにてカメラを選択する
                    if (camId.ToString("D7") != m_Ipanel.getCameraNumberText)
                    {
                        // The seven-digit ID is compared with the panel's camera text. For
                        // example, 45 becomes "0000045". When the camera differs, it is selected
                        // through the MPU with the pending-send type marked as SEND_TIME_ST. When
                        // it is already selected, playGotoDate jumps to lSelPly.playTime instead.
                        m_DVRSelectFor = (int)GetCamSendData.SEND_TIME_ST;
                        if (m_XMLs.isGlobal)
                        {
                            // 全体システム構成
                            // [2013/5/17] SX850 : MPU制御関数置き換え
                            m_mpu.CameraSelect((short)0, 0, camId);
                            OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[00] CameraID [" + camId.ToString("D5") + "]", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                        }
                        else
                        {
                            m_mpu.CameraSelect((short)0, (short)unitId, camId % 100000);
                            OutputLog.OutputLog("[MPU-CALL]CameraSelect UnitID[" + S_UnitID.ToString("D2") + "] CameraID [" + (camId % 100000).ToString("D5") + "]", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                        }
                    }
                    else
                    {
                        // 巻戻しは、UpdateSourceを発行して、直前のコントロールで画面表示更新を行う
                        playGotoDate();
                    }
                }
            }
        }

        /// <summary>
        /// カメラ選択処理           ( UIThead  )
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベントパラメータ</param>
        private void FM_CameraSelect(object sender, clsVideoControlEventArgs e)
        {
            // Camera selection is suppressed while the error screen is shown.
            if (flgErrorState == true)      // エラ表示中抑止
            {
                return;
            }

            int camId = 0;                  // GlobalID / LocalID

            // When the ID does not parse, no selection is made.
            if (int.TryParse(e.CamId, out camId))
            {
                if (m_XMLs.isGlobal)
                {
                    int camIdLcr;
                    camIdLcr = camId;

                    m_mpu.CameraSelect((short)0, 0, camIdLcr);
                    OutputLog.OutputLog("[CALL]CameraSelect, [UnitID:0][CameraID:" + camIdLcr.ToString("D7") + "]", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                    MapSelectByCamID(0, camIdLcr);             //[Z201153]
                }
                else
                {
                    int camIdLcr;
                    short unitIdLcr;
                    // In non-global configurations the ID is split into unit and camera the same
                    // way as in FM_CameraPlayback, and the map follows the selection.
                    unitIdLcr = (short)(camId / 100000);
                    camIdLcr = camId % 100000;

                    m_mpu.CameraSelect((short)0, unitIdLcr, camIdLcr);
                    OutputLog.OutputLog("[EVENT]FR_CameraSelect, [UnitID:" + unitIdLcr + "][CameraID:" + camIdLcr + "]", GUI.WriteLog.ClsOutputCtrLog.LOG_LEVEL_3);
                    MapSelectByCamID(unitIdLcr, camIdLcr);              //[Z201153]
                }
            }
        }

        // for TASK_ASP750_顔照合_画像登録タブ移動(サムネイルリスト右クリック対応)
        /// <summary>
        /// 顔照合画像表示 WPF ユーザーコントロール表示通知メソッド
        /// </summary>
        /// <param name="imageSource">画像データ</param>
        /// <param name="opeNo">操作番号</param>
        /// <param name="x">顔位置X</param>
        /// <param name="y">顔位置Y</param>
        /// <param name="w">顔幅</param>
        /// <param name="h">顔高さ</param>
        /// <returns></returns>
        public bool UCRegistFaceImageCall(byte[] imageSource, int opeNo, int x, int y, int w, int h)
        {
            // ret is never changed, so the method returns true for every opeNo, including unknown
            // ones, which do nothing.
            bool ret = true;
            // イメージ作る。
            BitmapImage bitImg = new BitmapImage();
            // The image is decoded from the byte array through a MemoryStream. The same bitmap is
            // used by whichever branch runs.
            MemoryStream ms = new MemoryStream(imageSource);

            bitImg.BeginInit();
            bitImg.StreamSource = ms;
            bitImg.EndInit();

            switch (opeNo)
            {
                case (1):   // アラーム画面用(デフォルト動作)
                    // Only one registration window is kept for case 1: an existing one is closed
                    // before the new one is created.
                    if (m_frmRfi != null)
                    {
                        m_frmRfi.Close();
                        m_frmRfi = null;
                    }
                    m_frmRfi = new UCRegistFaceImage();
                    m_frmRfi.screenClass = 0;
                    m_frmRfi.imgSrc = bitImg;
                    m_frmRfi.facePos_x = x;
                    m_frmRfi.facePos_y = y;
                    m_frmRfi.facePos_w = w;
                    m_frmRfi.facePos_h = h;
                    m_frmRfi.initializeWindow();
                    m_frmRfi.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    m_frmRfi.Owner = this;
                    m_frmRfi.Show();
                    // Setting Topmost and then clearing it brings the new window to the front
                    // without keeping it above other windows.
                    m_frmRfi.Topmost = true;
                    m_frmRfi.Topmost = false;
                    break;
                case (2):   // アラーム画面(検出顔画像)
                    // 顔検索中であれば、検出した顔は無視する
                    if (m_frmFm.IsSearchTheadStarting)
                    {
                        // Cases 2 and 3 behave the same. A detected face is ignored while the face
                        // search thread is running. Otherwise the face screen is shown and the
                        // face is passed on as if its context-menu item had been clicked.
                        break;
                    }
                    FM_Show();

                    // The face rectangle travels as strings, and the event carries no timeline
                    // icon and a zero DateTime.
                    m_frmFm.ThisFaceTo1Click(null, new TimelineIconContextMenuEventArgs(null, bitImg, "", new DateTime(0), null, x.ToString(), y.ToString(), w.ToString(), h.ToString()));
                    break;
                case (3):   // 入退顔画面(検出顔画像)
                    // 顔検索中であれば、検出した顔は無視する
                    if (m_frmFm.IsSearchTheadStarting)
                    {
                        break;
                    }

                    FM_Show();

                    m_frmFm.ThisFaceTo1Click(null, new TimelineIconContextMenuEventArgs(null, bitImg, "", new DateTime(0), null, x.ToString(), y.ToString(), w.ToString(), h.ToString()));
                    break;
                case (4):   // 入退画面用(デフォルト動作)
                    // Case 4 opens the registration window with screenClass 3 and the face-select
                    // list enabled, and does not bring it to the front.
                    m_frmRfi = new UCRegistFaceImage();
                    m_frmRfi.screenClass = 3;
                    m_frmRfi.imgSrc = bitImg;
                    m_frmRfi.bFaceSelectList = true;
                    m_frmRfi.facePos_x = x;
                    m_frmRfi.facePos_y = y;
                    m_frmRfi.facePos_w = w;
                    m_frmRfi.facePos_h = h;
                    m_frmRfi.initializeWindow();
                    m_frmRfi.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    m_frmRfi.Owner = this;
                    m_frmRfi.Show();
                    break;
                case (5):   // KnowWho(マップ) 入退/アラーム画面(サムネイル)
                case (6):   // KnowWho(マップ) 入退/アラーム画面(検出顔画像)
                case (7):   // KnowWho(マップ) 入退/アラーム画面(登録顔画像)
                    // 顔検索中であれば、検出した顔は無視する
                    if (m_frmFm.IsSearchTheadStarting)
                    {
                        // Cases 5–7 share one path. When no search is running, the face screen is
                        // shown and the image, opeNo and face rectangle go to its KnowWho
                        // handling.
                        break;
                    }

                    FM_Show();
                    UCKnowWhoSearch.KnowWhoData kWData = new UCKnowWhoSearch.KnowWhoData(x.ToString(), y.ToString(), w.ToString(), h.ToString());
                    m_frmFm.SetKnowWhoImage(bitImg, opeNo, kWData);                    
                    break;
            }

            return ret;
        }

        /// <summary>
        /// XMLサーバ情報からユニットIDの一覧を作成する
        /// </summary>
        /// <param name="unitList">ユニットIDの一覧</param>
        private void makeUnitListFromXML(ref List<int> unitList)
        {
            try
            {
                // A null list or missing XML server info returns before Clear, leaving the
                // caller's list untouched.
                if (unitList == null)
                {
                    return;
                }

                if (m_XMLs == null)
                {
                    return;
                }

                unitList.Clear();

                // Fetches the unit structure for this unit. An ErrorCode of -1 leaves the list
                // empty, since it was cleared above.
                ResultDat result = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, (int)m_XMLs.UnitID);
                if (result.ErrorCode != -1)
                {
                    XElement rootNode = XElement.Parse(result.XmlData);
                    var rtype = from c in rootNode.Descendants("Unit")
                                select c;

                    if (rtype.Count() > 0)
                    {
                        foreach (var node in rtype)
                        {
                            // Units whose UnitID attribute is missing or not numeric are skipped.
                            // An exception partway leaves the units added so far in the list.
                            string strUnitID = (string)node.Attribute("UnitID");
                            int unitID = 0;
                            if (int.TryParse(strUnitID, out unitID))
                            {
                                unitList.Add(unitID);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region Callback Function

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// for TASK_ASC450_分割検知 2014/08/07
        /// パネル情報要求コマンド送信処理起動
        /// </summary>
        private void SetupFireMelbetecAlarm()
        {
          // The queue and the sync events are shared between this window and the sender.
          // EnqueueMelbetecAlm depends on both existing, so this must run before any alarm is
          // enqueued.
          this._queueFireMelbetecAlarm = new Queue<ASM970.Lib.FireAlarmPaser.FireLorvolinAlarmItem>();
          // Startup LorvolinAlarmSend
          this._syncEventsMelbetecAlm  = new SyncEvents();
          this._sendMelbetecAlm        = new MelbetecAlmSender(_queueFireMelbetecAlarm, _syncEventsMelbetecAlm);
          this._sendMelbetecAlmTread   = new Thread(new ThreadStart(_sendMelbetecAlm.ThreadRun));
          // As a background thread, the sender does not keep the process alive when the
          // application exits.
          _sendMelbetecAlmTread.IsBackground = true;
          _sendMelbetecAlmTread.Start();
        }

        /// <summary>
        /// 文字列>>byte変換（BCD圧縮）
        /// </summary>
        /// <param name="strVal">文字列</param>
        /// <returns></returns>
        private byte ConvStrToBCDByte(string strVal)
        {
            Byte byteVal = 0;
            int intKetaVal = 0;

            // A string that fails to parse leaves intKetaVal at 0, which gives byte 0x00.
            int.TryParse(strVal ,out intKetaVal);

            byteVal  = (byte)(intKetaVal % 10);
            intKetaVal /= 10;
            // Packs the last two decimal digits as BCD: ones in the low nibble, tens in the high
            // nibble. "42" gives 0x42, and "123" gives 0x23, because the hundreds digit is
            // dropped.
            byteVal |= (byte)((intKetaVal % 10) << 4);
            intKetaVal /= 10;

            return byteVal;
        }

        /// <summary>
        /// for TASK_ASC450_分割検知 2014/08/08
        /// 火災表示器IDからP-MPUのIPAドレスに変換
        /// </summary>
        /// <param name="FireUnitID"> 火災表示器ID </param>
        /// <param name="strMainIPA"> main </param>
        /// <param name="strBackIPA"> sub </param>
        /// <returns></returns>
        private bool GetMpuIPAbyFireUnitID(int FireUnitID, out string strMainIPA, out string strBackIPA)
        {
            // This is a two-step lookup. The fire alarm unit ID gives the MPU unit ID from the
            // fire-alarm structure, and that ID then gives the addresses from the unit structure.
            // Both out values start empty, so every false return leaves them blank.
            string strMPUID = "";
            strMainIPA = "";
            strBackIPA = "";

            if (m_XMLs == null)
            {
                return false;
            }

            ResultDat result = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.FireAlarmUnitStructure, 0, (int)m_XMLs.UnitID);
            if (result.ErrorCode != -1)
            {
                XElement rootNode = XElement.Parse(result.XmlData);
                var rtype = from c in rootNode.Descendants("FireAlarmUnit")
                            where (string)c.Attribute("UnitID") == FireUnitID.ToString()
                            select c;
            
                // Only the first fire alarm unit with a matching UnitID is used.
                if (rtype.Count() > 0)
                {
                    foreach (var node in rtype)
                    {
                        strMPUID = (string)node.Attribute("ASC970UnitID");
                        break;
                    }
                }
            }

            // Without a matching fire unit, or with an empty ASC970UnitID attribute, the second
            // lookup is skipped.
            if (strMPUID == "") {
                return false;
            }

            result = m_XMLs.getStructureList((int)ClsConstXML.XmlStructurType.UnitStructure, 0, (int)m_XMLs.UnitID);
            if (result.ErrorCode != -1)
            {
                XElement rootNode = XElement.Parse(result.XmlData);
                var rtype = from c in rootNode.Descendants("Unit")
                            where (string)c.Attribute("UnitID") == strMPUID
                            select c;
            
                if (rtype.Count() > 0)
                {
                    foreach (var node in rtype)
                    {
                        // The first matching unit supplies both addresses. A missing attribute
                        // yields null.
                        strMainIPA = (string)node.Attribute("MainIPA");
                        strBackIPA = (string)node.Attribute("BackupIPA");
                        break;
                    }
                }
            }

            // Success depends only on the main address. The backup address may still be null or
            // empty when true is returned.
            if (!string.IsNullOrEmpty(strMainIPA)) 
            {
                return true;
            }
            
            return false;
        }

        private void EnqueueMelbetecAlm(ref FireLorvolinAlarmItem melbetecAlmItem)                                                             // For TASK_ASC450_分割検知  2014/08/07
        {
            // The lock uses the queue's SyncRoot, so the sender thread must take the same lock to
            // read it. The event is signalled inside the lock, right after the item is queued.
            lock (((ICollection)this._queueFireMelbetecAlarm).SyncRoot)
            {
                this._queueFireMelbetecAlarm.Enqueue(melbetecAlmItem);
                _syncEventsMelbetecAlm.NewItemEvent.Set();
            }
        }

        private int GetSelectedCameraID()
        {
            short SelUnitId;
            int camID = GetSelectedCameraID(out SelUnitId);
            // A -1 result, meaning no camera, is passed through unchanged.
            if (camID != -1)
            {
                if (m_XMLs.isGlobal != true)
                {
                    // Non-global IDs are combined as unit × 100000 + camera. For example, unit 12
                    // and camera 45 give 1200045, the form that FM_CameraSelect splits again.
                    camID = SelUnitId * 100000 + camID;  // LCR時はユニット番号 * 100000 + カメラ番号
                }
            }

            return camID;
        }

        // 119本線対応
        private int GetSelectedCameraID(out short unitID)
        {
            // Returns the panel's camera number as it stands, with the unit reported separately
            // through unitID.
            int camID;
            m_Ipanel.getCameraNumber(out unitID, out camID);

            return camID;
        }

        private int GetSelectedDvrID()
        {
            int dvrID = -1;
            short SelUnitId;
            // Same combination as the camera ID, applied to the recorder number. A -1 result stays
            // -1.
            m_Ipanel.getRecNumber(out SelUnitId, out dvrID);

            if (dvrID != -1)
            {
                if (m_XMLs.isGlobal != true)
                {
                    dvrID = SelUnitId * 100000 + dvrID;  // LCR時はユニット番号 * 100000 + レコーダ番号
                }
            }

            return dvrID;
        }

        private int GetSelectedMonitorID()
        {
            int MonitorID = 0;

			try
			{
				// current_monid is preferred. The panel's monitor number is used only when that
				// value is missing, non-numeric or not positive, and 0 is returned if both fail.
				int.TryParse(current_monid, out MonitorID);
				if (MonitorID <= 0)
				{
					int.TryParse(m_Ipanel.MonitorNumber, out MonitorID);
				}
			}
            catch
            {
            }    
            return MonitorID;
        }

        #endregion

                
        /// <summary>
        /// サーバ.verファイルの参照
        /// </summary>
        /// <param name="ipaddr">ipaddr</param>
        /// <param name="userName">userName</param>
        /// <param name="password">password</param>
        /// <param name="srcFilePath">参照先ctrlVersion.jsのパス</param>
        /// <param name="dstFilePath">参照元.verファイルのパス</param>
        /// <returns></returns>
        public bool checkServerVersion(string ipaddr, string userName, string password, string srcFilePath, string dstFilePath)
        {
            // Downloads the file over FTP in active, text mode to dstFilePath, reads it back and
            // looks for a fixed version marker. It returns false when the file is empty, lacks the
            // marker, or any step throws.
            bool ret = true;
            // The URI is built by plain concatenation, so srcFilePath is taken as a path relative
            // to the FTP root of ipaddr.
            Uri uri = new Uri("ftp://" + ipaddr + "/" + srcFilePath);

            // Getリクエスト作る。
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            // ユーザー情報をセット
            request.Credentials = new NetworkCredential(userName, password);

            // 「GET」方式
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            // ダウンロード完了後は接続終了する
            request.KeepAlive = false;
            // バイナリでダウンロードする場合は、trueを、テキストファイルをダウロードする場合は、falseを指定
            request.UseBinary = false;
            // アクティブ方式
            request.UsePassive = false;

            FtpWebResponse response = null;             // レスポンス用のWebオブジェクト
            Stream resStream = null;                    // レスポンスの中の、ストリームオブジェクト
            FileStream fs = null;

            try
            {
                // The request is sent here, so connection or login errors surface at this point
                // and lead to false.
                response = (FtpWebResponse)request.GetResponse();
                resStream = response.GetResponseStream();               // 結果読み込み用にストリームを取得
                fs = new FileStream(dstFilePath, FileMode.Create, FileAccess.Write);

                // ストリームを読み出しながら保存
                Byte[] buffer = new Byte[1024];
                int size = 0;
                while (true)
                {
                    // The response is copied in chunks of 1024 bytes until Read returns 0.
                    size = resStream.Read(buffer, 0, buffer.Length);

                    if (size == 0)
                        break;
                    fs.Write(buffer, 0, size);
                }

                // The file is closed before it is reopened for reading, because the write handle
                // would otherwise still hold it.
                fs.Close();

                // ctrlVersion.jsファイルを開く
                StreamReader readFile = new StreamReader(dstFilePath);
                // 全部読み込む
                string retStr = readFile.ReadToEnd();
                readFile.Close();

                if (!string.IsNullOrEmpty(retStr))
                {
                    // "v5.9.0.2"文字列があるか？
                    if (retStr.IndexOf("v5.9.0.2") >= 0)
                    {
                        // The result depends only on whether the marker occurs anywhere in the
                        // downloaded text.
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }

                // The local copy is removed only after a successful read. An exception before this
                // line leaves it on disk.
                File.Delete(dstFilePath);
            }
            catch
            {
                // Any failure, from connecting through reading and deleting, is reported as false.
                ret = false;
            }
            finally
            {
                // Each stream may already be closed or still null here. Errors from closing are
                // ignored so that they cannot replace the result.
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                    if (resStream != null)
                    {
                        resStream.Close();
                    }

                    if (response != null)
                    {
                        response.Close();
                    }
                }
                catch
                {
                }
            }

            return ret;
        }
    }
}
