/*
 * Turns input events raised by m_cu950 (joystick movement, key down and key press) into camera,
 * monitor, sequence, playback and panel operations for the main window. Each handler inspects the
 * event data, works out the call parameters, and runs the resulting call through
 * this.Dispatcher.Invoke at Normal priority, so the work on m_mpu, m_Ipanel, m_CurrentCPanel and
 * the mt* helpers happens on the window's dispatcher thread while the event thread waits. Routing
 * depends on shared window state: m_selectAlarmID, the alarm state held by Rpanel, the m_XMLs
 * numbering settings, m_LocalUnitID, and the selection and mode flags exposed by m_cu950.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;


using SX850Lib;



using System.Xml.XPath;


using ASM970.Lib.Alarm;
using ASM970.Lib.Common;
using ASM970.Lib.XML;
using ASM970.Lib.Cu950;
using ASM970.Lib.WriteLog;

using ASM970.control.GUI.WriteLog;

using ASM970.control.GUI.CPanel;
using ASM970.control.GUI.RPanel;

namespace ASM970.control.GUI.MainWindow
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
 #region "イベント"
        //ジョイスティック制御
        private void m_cu950_JoystickMove(object sender, Cu950JoystickEventArgs e)
        {
            // Entry is logged before any branch, so every joystick event appears in the debug log,
            // including those taken by the fisheye crop path.
            OutputLog.OutputLog("[EVENT]m_cu950_JoystickMove", LogLevel.Debug_MethodIn_Out);

            // When fisheye crop control is available, the raw, unscaled pan and tilt values go to
            // the crop handler and nothing is sent to m_mpu for this event.
            if (m_Ipanel.AvailableFisheyeCropCameraControl == true)
            {
                // Only zoom is narrowed to short here; pan and tilt are passed exactly as
                // received.
                opeFisheyeCropCameraControl(e.Pan, e.Tilt, (short)e.Zoom);
                // Clearing e only drops this method's own reference; the caller's event object is
                // not affected.
                e = null;
                return;
            }

            // Scaling works on magnitudes so both directions are treated alike; the sign is
            // restored after scaling.
            int pspeed = Math.Abs(e.Pan);
            int tspeed = Math.Abs(e.Tilt);

            // Zero and exactly 1000 pass through unchanged. Values above 32 are divided by 8 with
            // a right shift, for example 200 becomes 25. Values from 1 to 32 become (v >> 3) + 1,
            // so a small nonzero deflection never collapses to 0, for example 7 becomes 1.
            if (pspeed > 0 && pspeed != 1000)
            {
                if (pspeed > 32)
                {
                    pspeed = pspeed >> 3;
                }
                else
                {
                    pspeed = (pspeed >> 3) + 1;
                }
            }

            // Tilt uses the same scaling rule as pan, for example 100 becomes 12 and 3 becomes 1.
            if (tspeed > 0 && tspeed != 1000)
            {
                if (tspeed > 32)
                {
                    tspeed = tspeed >> 3;
                }
                else
                {
                    tspeed = (tspeed >> 3) + 1;
                }
            }

            // The original sign is reapplied, so a pan of -200 becomes 25 after scaling and then
            // -25.
            if (e.Pan < 0)
            {
                pspeed = pspeed * (-1);
            }
            if (e.Tilt < 0)
            {
                tspeed = tspeed * (-1);
            }

            //アラームID0（未選択状態）ではない場合は実行中アラームのカメラ制御を行う

            if (m_selectAlarmID != 0)
            {
                // The alarm camera control call is used only when the selected alarm's state is
                // Executed. A selected alarm in any other state falls back to the ordinary camera
                // control call.
                if (Rpanel.seachAlmState(m_selectAlarmID) == (int)AlarmStatus.Executed)
                {
                    Action act3 = delegate()
                    {
                        // As the log text shows, the argument order is type, tilt, pan, focus,
                        // zoom, iris: tilt comes before pan, focus is fixed at 1000 and iris at 0.
                        // The scaled speeds stay small enough for the Int16 casts, apart from the
                        // unscaled 1000 pass-through.
                        m_mpu.AlarmCameraControl(0, (Int16)tspeed, (Int16)pspeed, 1000, (Int16)e.Zoom, 0);
                    };

                    // Dispatcher.Invoke blocks until the delegate has finished on the window's
                    // thread, so the log line below is written only after the control call
                    // returns.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act3);

                    OutputLog.OutputLog("[CALL]AlarmCameraControl [CType:0][tilt:" + ((Int16)tspeed).ToString() + "][pan:" + ((Int16)pspeed).ToString()
                                            + "][focus:1000][zoom:" + ((Int16)e.Zoom).ToString() + "][iris:0]"
                        , LogLevel.Debug_MethodIn_Out);
                }
                else
                {
                    // An alarm is selected but not executing, so the ordinary camera control call
                    // is made with the same parameters as the alarm path.
                    Action act4 = delegate()
                    {
                        m_mpu.CameraControl(0, (Int16)tspeed, (Int16)pspeed, 1000, (Int16)e.Zoom, 0);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act4);

                    OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:" + ((Int16)tspeed).ToString() + "][pan:" + ((Int16)pspeed).ToString()
                                            + "][focus:1000][zoom:" + ((Int16)e.Zoom).ToString() + "][iris:0]"
                        , LogLevel.Debug_MethodIn_Out);
                }
            }
            else
            {
                // No alarm is selected (ID 0), so the ordinary camera control call is always used.
                Action act5 = delegate()
                {
                    m_mpu.CameraControl(0, (Int16)tspeed, (Int16)pspeed, 1000, (Int16)e.Zoom, 0);
                };

                this.Dispatcher.Invoke(DispatcherPriority.Normal, act5);

                OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:" + ((Int16)tspeed).ToString() + "][pan:" + ((Int16)pspeed).ToString()
                                            + "][focus:1000][zoom:" + ((Int16)e.Zoom).ToString() + "][iris:0]"
                        , LogLevel.Debug_MethodIn_Out);
            }

            // Only the local parameter is cleared, and this happens after every synchronous Invoke
            // above has completed.
            e = null;
        }

        /// <summary>
        /// Handles key-down codes for focus, iris and zoom-max. Each is sent as a single call with
        /// pan and tilt at 0; codes not listed here are ignored.
        /// </summary>
        private void m_cu950_KeyDownEX(object sender, Cu950KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_cu950_KeyDownEX", LogLevel.Debug_MethodIn_Out);

            // Codes without a case fall out of the switch with no action and no log.
            switch (e.Code)
            {
                case Cu950Function.cuF13_KEY_DN_UP_IRS:
                    Action act1 = delegate()
                    {
                        // Focus is -1 while tilt, pan and iris are 0 and zoom is fixed at 1000,
                        // matching the values written to the log.
                        m_mpu.CameraControl(0, 0, 0, -1, 1000, 0);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act1);


                        OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:0][pan:0][focus:-1][zoom:1000][iris:0]"
                                                 , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                case Cu950Function.cuF12_KEY_UP_UP_IRS:
                    Action act2 = delegate()
                    {
                        // Same call as the previous key but with focus +1.
                        m_mpu.CameraControl(0, 0, 0, 1, 1000, 0);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act2);


                        OutputLog.OutputLog("[CALL]CameraControl [CType:0][tilt:0][pan:0][focus:1][zoom:1000][iris:0]"
                                             , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                case Cu950Function.cuF15_KEY_IRS_OVERRIDE:
                    Action act3 = delegate()
                    {
                        // Iris is 1, with focus and zoom at 1000 and no pan or tilt.
                        m_mpu.CameraControl(0, 0, 0, 1000, 1000, 1);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act3);

 
                        OutputLog.OutputLog("[MPU_CALL]CameraControl [CType:0][tilt:0][pan:0][focus:1000][zoom:1000][iris:1]"
                                                 , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                case Cu950Function.cuF16_KEY_IRS_CLOSE:
                    Action act4 = delegate()
                    {
                        // Same call as the previous key but with iris -1.
                        m_mpu.CameraControl(0, 0, 0, 1000, 1000, -1);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act4);

                    OutputLog.OutputLog("[MPU_CALL]CameraControl [CType:0][tilt:0][pan:0][focus:1000][zoom:1000][iris:-1]"
                                                 , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                case Cu950Function.cuF25_KEY_AGC_4600_up:
                    // This key goes to m_Ipanel instead of m_mpu, and no call log is written for
                    // it.
                    Action actfrm = delegate() { m_Ipanel.ZoomMaxAction(); };
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, actfrm);
                    break;
            }

            e = null;
        }

        /// <summary>
        /// Main dispatcher for key-press codes. Each case builds its own parameters from e.Code
        /// and, where used, e.Number, then runs exactly one synchronous Invoke. Codes without a
        /// case do nothing apart from the entry log.
        /// </summary>
        private void m_cu950_KeyPressEX(object sender, Cu950KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_cu950_KeyPressEX e.Code[" + e.Code.ToString() + "]", LogLevel.Debug_MethodIn_Out);

            switch (e.Code)
            {
                // Iris is passed as 999 with focus and zoom at 1000 and no movement.
                case Cu950Function.cuF19_KEY_LIVE_4DIVUP:

                    Action actFouthLive = delegate()
                    {
                        m_mpu.CameraControl(0, 0, 0, 1000, 1000, 999);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, actFouthLive);

                    OutputLog.OutputLog("[MPU_CALL]CameraControl [CType:0][tilt:0][pan:0][focus:1000][zoom:1000][iris:999]"
                                             , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                // Both live up and live down codes produce the same call, with focus 999.
                case Cu950Function.cuF24_KEY_LIVEUP:
                case Cu950Function.cuF20_KEY_LIVEDN:

                    Action actFirstLive = delegate()
                    {
                        m_mpu.CameraControl(0, 0, 0, 999, 1000, 0);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, actFirstLive);

                    OutputLog.OutputLog("[MPU_CALL]CameraControl [CType:0][tilt:0][pan:0][focus:999][zoom:1000][iris:0]"
                                             , LogLevel.Debug_MethodIn_Out);
                    
                    break;

                case Cu950Function.cu3A_KEY_MON_SELECT:

                    // A Number of 0 or below is ignored. mtMONselect takes no argument, and the
                    // log records e.Number cast to Int16 as the monitor ID.
                    if (e.Number > 0)
                    {
                        Action act = new Action(mtMONselect);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                        OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:0][MonitorID:" + ((Int16)e.Number).ToString() + "]"
                                             , LogLevel.Debug_MethodIn_Out);
                    }
                    break;

                case Cu950Function.cu3D_KEY_CAM_SELECT:
                    if (e.Number > 0)
                    {
                        // With GlobalCamNumbering "1", Number is padded to at least 7 digits. The
                        // first 2 digits are read as the unit ID and the next 5 as the camera ID,
                        // for example 1200345 gives unit 12 and camera 345. Longer numbers keep
                        // only their first 7 digits, for example 12345678 gives unit 12 and camera
                        // 34567.
                        if (m_XMLs.GlobalCamNumbering.Equals("1"))
                        {
                            //e.Numberの前2桁がUnitID、後5桁がCameraID

                            string wkNum = e.Number.ToString("D7");

                            string wkUnitID = wkNum.Substring(0, 2);
                            string wkCamID = wkNum.Substring(2, 5);

                            short UnitID;
                            int camID;
                            // Because Number is positive, both substrings are plain digits and
                            // parsing succeeds, so the check that matters is UnitID <= 64. The
                            // parsed IDs are used only for this check and for the log; mtCAMselect
                            // receives neither.
                            if (short.TryParse(wkUnitID, out UnitID))
                            {
                                if (UnitID <= 64)
                                {
                                    if (int.TryParse(wkCamID, out camID))
                                    {
                                        Action act = new Action(mtCAMselect);
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                                        OutputLog.OutputLog("[MPU_CALL]CameraSelect [SelectMode:0][UnitID:" + UnitID.ToString() + "][CameraID:" + camID.ToString() + "]"
                                                                 , LogLevel.Debug_MethodIn_Out);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without global numbering, the selection runs with no unit check and
                            // writes no call log.
                            Action act = new Action(mtCAMselect);
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        }
                    }
                    break;

                // Next maps to direction 1 and previous to direction 2. Only the first active
                // selection mode is handled, in the order monitor, camera, DVR. If none is active,
                // the key does nothing.
                case Cu950Function.cu15_KEY_NEXT:
                case Cu950Function.cu16_KEY_PRE:
                    
                    bool forward = false;

                    if (e.Code == Cu950Function.cu15_KEY_NEXT)
                    {
                        forward = true;
                    }

                    short direction = 1;
                    if (forward == false)
                    {
                        direction = 2;
                    }

                    if (m_cu950.IsSelectMonitor == true)
                    {
                        // The anonymous delegate captures direction, and because Invoke is
                        // synchronous it runs with the value computed just above.
                        Action act = new Action(delegate() { mtMONselectChg(direction); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                            // The logged monitor ID is read from m_cu950.CurrentSelID after the
                            // selection call has returned.
                            OutputLog.OutputLog("[MPU_CALL]MonitorSelect [SelectMode:" + direction.ToString() + "][MonitorID:" + ((Int16)(m_cu950.CurrentSelID)).ToString() + "]"
                                                     , LogLevel.Debug_MethodIn_Out);
                        
                    }
                    else if (m_cu950.IsSelectCamera == true)
                    {
                        // Both branches make the same call. Global numbering only adds the log
                        // line.
                        if (m_XMLs.GlobalCamNumbering.Equals("1"))
                        {

                            Action act = new Action(delegate() { mtCAMselectChg(direction); });
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                                OutputLog.OutputLog("[MPU_CALL]CameraSelect [SelectMode:" + direction.ToString() + "][CameraID:" + m_cu950.CurrentSelID.ToString() + "]"
                                                         , LogLevel.Debug_MethodIn_Out);
                            
                        }
                        else
                        {
                            Action act = new Action(delegate() { mtCAMselectChg(direction); });
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        }
                    }
                    else if (m_cu950.IsSelectDvr == true)
                    {
                        // DVR selection receives the boolean forward flag instead of the 1/2
                        // direction code.
                        Action act = new Action(delegate() { mtDVRselect(forward); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                    }

                    break;

                //シーケンス実行操作（プリセット操作20100722）
                case Cu950Function.cu0E_KEY_PRESET_NO_MOVE:
                // Preset mode stays 0 except for the no-move key with Number 0, which gives mode
                // 3. The FP key sets fpositionSet; e.Number is not otherwise passed on.
                case Cu950Function.cu0F_KEY_PRESET_FP: { //プリセットポジション制御
                        //パラメータセット
                        int presetMode = 0;
                        bool fpositionSet = false;

                        if (e.Code == Cu950Function.cu0F_KEY_PRESET_FP)
                        {
                            fpositionSet = true;
                        }

                        if (e.Number == 0 && e.Code == Cu950Function.cu0E_KEY_PRESET_NO_MOVE)
                        {
                            presetMode = 3;
                        }

                        Action act = new Action(delegate() { mtPresetPosition(presetMode, fpositionSet); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                    }
                    break;

                //シーケンス実行操作（グループ選択＋ダイレクト制御20100722）
                case Cu950Function.cu2B_KEY_SEQ_IN:
                case Cu950Function.cu2C_KEY_SEQ_NEXT:
                case Cu950Function.cu2D_KEY_SEQ_PRE:
                case Cu950Function.cu2E_KEY_SEQ_STOP:
                case Cu950Function.cu2F_KEY_SEQ_AUTOGVL:
                case Cu950Function.cu30_KEY_SEQ_AUTO:
                case Cu950Function.cu31_KEY_SEQ_MAN:
                {
                        // Sequence keys either select a sequence (the gvl path) or control the
                        // current tour (the other path). The fields of e.Number are split out
                        // first so both paths see the same values.
                        int seqType = -1;
                        bool gvl = false;
                        int unitNum = 0;
                        int areaNum = 0;
                        int logiNum = 0;

                        //globalが0の場合は、UnitとAreaとSeqが組み合わさる。マニュアル参照
                        if (m_XMLs.isGlobal == true)
                        {
                            // In global mode only the low four digits are used, for example
                            // 23050012 gives sequence 12, while unit and area stay 0.
                            logiNum = (e.Number % 10000000) % 10000;
                        }
                        else
                        {
                            //局番が0の場合は自ユニットを認識する
                            unitNum = e.Number / 10000000;
                            // Outside global mode Number is read as unit / area(3 digits) /
                            // sequence(4 digits). For example, 23050012 gives unit 2, area 305 and
                            // sequence 12.
                            if (unitNum <= 0)
                            {
                                //ローカルのユニットID
                                unitNum = m_LocalUnitID;
                            }

                            areaNum = (e.Number % 10000000) / 10000;

                            // An area of 0 stops camera control on m_Ipanel, but processing still
                            // goes on, with areaNum 0 passed to the calls below.
                            if (areaNum <= 0)
                            {
                                //0指定はジョイスティック停止
                                Action act = new Action(delegate() { m_Ipanel.StopCameraControl(); });

                                this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                            }

                            logiNum = (e.Number % 10000000) % 10000;
                        }

                        // Only SEQ_IN, which selects Group, and SEQ_STOP, which selects NEXT, set
                        // gvl and so go to mtSeqOperation. Every other sequence key reuses
                        // m_cu950.CurTourType and goes to mtSequenceControl.
                        switch (e.Code)
                        {
                            case Cu950Function.cu2B_KEY_SEQ_IN:
                                seqType = (int)SequenceType.Group;
                                gvl = true;
                                break;

                            case Cu950Function.cu2E_KEY_SEQ_STOP:
                                seqType = (int)SequenceType.NEXT;
                                gvl = true;
                                break;

                            default:
                                seqType = m_cu950.CurTourType;
                                break;
                        }

                        // The control code is used only on the non-gvl path, so the RESUME value
                        // left for SEQ_IN and SEQ_STOP is never sent.
                        int contCode = (int)SequenceControlCode.RESUME;
                        switch (e.Code)
                        {
                            case Cu950Function.cu2F_KEY_SEQ_AUTOGVL:
                                contCode = (int)SequenceControlCode.RETURN_AUTO;
                                break;

                            case Cu950Function.cu2C_KEY_SEQ_NEXT:
                                contCode = (int)SequenceControlCode.REQUEST_NEXT;
                                break;

                            case Cu950Function.cu2D_KEY_SEQ_PRE:
                                contCode = (int)SequenceControlCode.REQUEST_PRE;
                                break;

                            case Cu950Function.cu31_KEY_SEQ_MAN:
                                contCode = (int)SequenceControlCode.PAUSE;
                                break;

                            case Cu950Function.cu30_KEY_SEQ_AUTO:
                                contCode = (int)SequenceControlCode.RETURN_MANUAL;
                                break;

                            default:
                                contCode = (int)SequenceControlCode.RESUME;
                                break;
                        }

                        // On the selection path the log records SelectMode and Direction as fixed
                        // 0, together with the decoded area, unit and sequence numbers.
                        if (gvl == true)
                        {
                                Action act = new Action(delegate() { mtSeqOperation(seqType, areaNum, unitNum, logiNum); });
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                                OutputLog.OutputLog("[MPU_CALL]SequenceSelect [SequenceType:" + seqType.ToString() + "][SelectMode:0][Direction:0][AreaNumber:" + areaNum.ToString() + "][UnitID:" + unitNum.ToString() + "][SeuenceID:" + logiNum.ToString() + "]", LogLevel.Debug_MethodIn_Out);                            
                        }
                        else
                        {
                             // The control path sends only the tour type and control code. Area,
                             // unit and sequence numbers are not used on this path.
                             Action act = new Action(delegate() { mtSequenceControl(seqType, contCode); });
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                                 OutputLog.OutputLog("[MPU_CALL]SequenceControl [SequenceType:" + seqType.ToString() + "][ControlCode:" + contCode.ToString() + "]"
                                                         , LogLevel.Debug_MethodIn_Out);
                            
                        }
                        break;
                        }
 
                //FR操作
                case Cu950Function.cu46_KEY_FS_ON:
                case Cu950Function.cu47_KEY_FS_OFF:
                {
                        // The on key passes true and the off key passes false to the fisheye view
                        // mode helper.
                        bool fVal = true;

                        if (e.Code == Cu950Function.cu47_KEY_FS_OFF)
                        {
                            fVal = false;
                        }

                        Action act = new Action(delegate() { mtFisheyeViewMode(fVal); });

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        
                    break;
                    }

                            // VideoServer操作
                case Cu950Function.cu07_KEY_CAM_NEXT:
                case Cu950Function.cu08_KEY_CAM_PRE:
                case Cu950Function.cu09_KEY_CAM_UPDOWN:
                case Cu950Function.cu0A_KEY_CAM_DOWNUP:
                case Cu950Function.cu0C_KEY_CAM_MODE:
                case Cu950Function.cu0D_KEY_CAM_RESET:

                {

                        // Two switches split each key into a control-type group and a direction
                        // flag. NEXT, UPDOWN and MODE give true; PRE, DOWNUP and RESET give false.
                        // The flag variable is a bool here, unlike the integer contCode used in
                        // other cases.
                        int contType = -1;
                        bool contCode = false;

                        switch(e.Code)
                        {
                            case Cu950Function.cu07_KEY_CAM_NEXT:
                            case Cu950Function.cu08_KEY_CAM_PRE:

                                contType = (int)VSControlType.NEXT_PRE;
                                break;

                            case Cu950Function.cu09_KEY_CAM_UPDOWN:
                            case Cu950Function.cu0A_KEY_CAM_DOWNUP:

                                contType = (int)VSControlType.DOWN_UP;
                                break;

                            case Cu950Function.cu0C_KEY_CAM_MODE:
                            case Cu950Function.cu0D_KEY_CAM_RESET:

                                contType = (int)VSControlType.RESET_MODE;
                                break;
                        }

                        switch(e.Code)
                        {
                            case Cu950Function.cu07_KEY_CAM_NEXT:
                            case Cu950Function.cu09_KEY_CAM_UPDOWN:
                            case Cu950Function.cu0C_KEY_CAM_MODE:

                                contCode = true;
                                break;

                            case Cu950Function.cu08_KEY_CAM_PRE:
                            case Cu950Function.cu0A_KEY_CAM_DOWNUP:
                            case Cu950Function.cu0D_KEY_CAM_RESET:

                                contCode = false;
                                break;
                        }

                        Action act = new Action(delegate() { mtVScamControl(contType, contCode); });

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        
                        break;
                    }

                //画像記録操作
                case Cu950Function.cu49_KEY_ARC_START:
                case Cu950Function.cu4A_KEY_ARC_STOP:
                {
                    // The start key sends 1 and the stop key sends 0 to the current panel's
                    // archive control.
                    int contCode = 0;

                    if (e.Code == Cu950Function.cu49_KEY_ARC_START)
                    {
                        contCode = 1;
                    }

                    Action act = new Action(delegate() { m_CurrentCPanel.ArchiveControl(contCode); });

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                    break;
                }

                //リモート本局呼出のパネル制御用の検索開始イベント
                case Cu950Function.cuF3F_KEY_REMOTE_RECV:
                        {
                            // DateTime.MaxValue means there is no search time, so nothing is done.
                            // Otherwise seconds are forced to 0, for example 10:15:42 is searched
                            // as 10:15:00.
                            if (e.SearchDttm != DateTime.MaxValue)
                            {
                                int iYear = e.SearchDttm.Year;
                                int iMon = e.SearchDttm.Month;
                                int iDay = e.SearchDttm.Day;
                                int iHour = e.SearchDttm.Hour;
                                int iMin = e.SearchDttm.Minute;
                                int iSec = 0;

                                Action act = new Action(delegate() { mtReMotePreSerch(iYear, iMon, iDay, iHour, iMin, iSec); });

                                this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                            }

                        break;
                            }

                //リモートパネル制御（保護、解除）
                case Cu950Function.cuF47_KEY_LOCK_PROTECT:
                case Cu950Function.cuF48_KEY_LOCK_UNPROTECT:
                {
                        // The protect key passes true and the unprotect key passes false.
                        bool fLockControl = false;

                        if (e.Code == Cu950Function.cuF47_KEY_LOCK_PROTECT)
                        {
                            fLockControl = true;
                        }

                        Action act = new Action(delegate() { mtLockControl(fLockControl); });

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                        break;
                    }

                //ミュート解除
                case Cu950Function.cu48_KEY_MUTE_CLEAR:
                {
                        // Mute is cleared on whichever panel is current when the delegate runs.
                        Action act = new Action(delegate() { m_CurrentCPanel.ClearMute(); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

                case Cu950Function.cu55_KEY_PB_SPEED_CNTRL1:
                case Cu950Function.cu56_KEY_PB_SPEED_CNTRL2:
                case Cu950Function.cu57_KEY_PB_SPEED_CNTRL3:
                case Cu950Function.cu58_KEY_PB_SPEED_CNTRL4:
                case Cu950Function.cu59_KEY_PB_SPEED_CNTRL5:
                case Cu950Function.cu5a_KEY_PB_SPEED_CNTRL6:
                case Cu950Function.cu5b_KEY_PB_SPEED_CNTRL7:
                case Cu950Function.cu5c_KEY_PB_SPEED_CNTRL8:
                case Cu950Function.cu5d_KEY_PB_SPEED_CNTRL9:
                case Cu950Function.cu5e_KEY_PB_SPEED_CNTRL10:
                {
                    // Each playback speed key maps to a fixed type and flag pair for
                    // mtFisheyePtzViewMode. Keys 1 to 4 leave the flag true; keys 5 and 6 both use
                    // type 6, keys 7 and 8 both use 25, and keys 9 and 10 both use 16, with the
                    // flag telling the two keys of each pair apart.
                    int contType = 0;
                    bool fControlCode = true;

                    switch(e.Code)
                    {
                        case Cu950Function.cu55_KEY_PB_SPEED_CNTRL1:

                            contType = 9;
                            break;

                        case Cu950Function.cu56_KEY_PB_SPEED_CNTRL2:

                            contType = 8;
                            break;

                        case Cu950Function.cu57_KEY_PB_SPEED_CNTRL3:

                            contType = 0;
                            break;

                        case Cu950Function.cu58_KEY_PB_SPEED_CNTRL4:

                            contType = 7;
                            break;

                        case Cu950Function.cu59_KEY_PB_SPEED_CNTRL5:

                            contType = 6;
                            fControlCode = true;
                            break;

                        case Cu950Function.cu5a_KEY_PB_SPEED_CNTRL6:

                            contType = 6;
                            fControlCode = false;
                            break;

                        case Cu950Function.cu5b_KEY_PB_SPEED_CNTRL7:

                            contType = 25;
                            fControlCode = false;
                            break;

                        case Cu950Function.cu5c_KEY_PB_SPEED_CNTRL8:

                            contType = 25;
                            fControlCode = true;
                            break;

                        case Cu950Function.cu5d_KEY_PB_SPEED_CNTRL9:

                            contType = 16;
                            fControlCode = true;
                            break;

                        case Cu950Function.cu5e_KEY_PB_SPEED_CNTRL10:

                            contType = 16;
                            fControlCode = false;
                            break;
                    }

                    Action act = new Action(delegate() { mtFisheyePtzViewMode(contType, fControlCode); });
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                    break;
                }

                //本局Rec中電話切替
                case Cu950Function.cu5f_KEY_REC_SW:
                {
                        // The switch runs with no parameters taken from the event.
                        Action act = new Action(delegate() { mtRecTelSw(); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

                //OSD表示設定
                case Cu950Function.cu60_KEY_OSD_DTTM_ON:
                case Cu950Function.cu61_KEY_OSD_DTTM_OFF:
                case Cu950Function.cu62_KEY_OSD_CAM_ON:
                case Cu950Function.cu63_KEY_OSD_CAM_OFF:
                case Cu950Function.cu64_KEY_OSD_GEN_ON:
                case Cu950Function.cu65_KEY_OSD_GEN_OFF:
                case Cu950Function.cu66_KEY_OSD_MON_ON:
                case Cu950Function.cu67_KEY_OSD_MON_OFF:
                {
                        // All four flags start true, and each OFF key clears only its own flag.
                        // Every ON key therefore sends all four as true, for example CAM_ON gives
                        // (true, true, true, true) and CAM_OFF gives (false, true, true, true).
                        bool fCamVal = true;
                        bool fGenVal = true;
                        bool fMonVal = true;
                        bool fDttmVal = true;

                        if (e.Code == Cu950Function.cu63_KEY_OSD_CAM_OFF)
                        {
                            fCamVal = false;
                        }
                        if (e.Code == Cu950Function.cu65_KEY_OSD_GEN_OFF)
                        {
                            fGenVal = false;
                        }
                        if (e.Code == Cu950Function.cu67_KEY_OSD_MON_OFF)
                        {
                            fMonVal = false;
                        }
                        if (e.Code == Cu950Function.cu61_KEY_OSD_DTTM_OFF)
                        {
                            fDttmVal = false;
                        }

                        Action act = new Action(delegate() { mtOsdDisplayMode(fCamVal, fGenVal, fMonVal, fDttmVal); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

                case Cu950Function.cu68_KEY_TELEMSG:
                {
                        // The delegate reads e when it runs. This works because Invoke waits for
                        // it to finish before e is cleared at the end of the method; an
                        // asynchronous dispatch would see e as null.
                        Action act = new Action(delegate() { m_CurrentCPanel.AlarmInfoControl(e.Code); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

                case Cu950Function.cu69_KEY_ALLSCREEN:
                {
                        // Uses the same call as the previous key; the current panel tells the two
                        // apart by the code passed in.
                        Action act = new Action(delegate() { m_CurrentCPanel.AlarmInfoControl(e.Code); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

//コントローラーからの呼出制御による本局ユニット選択制御
                case Cu950Function.cu3c_KEY_REMOTE_OUT_SELECT1:
                    // A Number of 0 or below is ignored. An N_Forward of 0 calls the forward
                    // method and any other value calls the negative method; either way N_Forward
                    // itself is passed along.
                    if (e.Number > 0)
                    {
                        Action act = new Action(() =>
                        {
                            if (e.N_Forward == 0)
                            {
                                m_CurrentCPanel.RemoteOutUnitForward(e.N_Forward);
                            }
                            else
                            {
                                m_CurrentCPanel.RemoteOutUnitNgative(e.N_Forward);
                            }
                        });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                    }

                    break;

                case Cu950Function.cu10_KEY_LDM_10:
                case Cu950Function.cu11_KEY_LDM_11:
                case Cu950Function.cu13_KEY_LDM_13:
                case Cu950Function.cu14_KEY_AREA_B:
                case Cu950Function.cu17_KEY_QUAD:
                case Cu950Function.cu18_KEY_LDM_18:
                case Cu950Function.cu19_KEY_LIVE_4DIVUP:
                case Cu950Function.cu1A_KEY_DEFAULT_DISP:
                case Cu950Function.cu1b_KEY_AREA_A:
                case Cu950Function.cu1c_KEY_HOLD:
                case Cu950Function.cu1D_KEY_LDM_1D:
                case Cu950Function.cu1e_KEY_OFFSET:
                case Cu950Function.cu1f_KEY_BLACK_NEW:
                case Cu950Function.cu20_KEY_LIVEDN:
                case Cu950Function.cu21_KEY_B_W:
                case Cu950Function.cu22_KEY_LDM_22:
                case Cu950Function.cu23_KEY_LDM_23:
                case Cu950Function.cu24_KEY_LIVEUP:
                case Cu950Function.cu25_KEY_LDM_25:
                case Cu950Function.cu26_KEY_UNIT_SCROLLUP_4600:
                case Cu950Function.cu27_KEY_UNIT_SCROLLDN_4600:
                case Cu950Function.cu28_KEY_MEMORIAL_REC:
                    {
                        // Every one of these codes is forwarded unchanged to the current panel's
                        // LDM control, which decides what each one does.
                        Action act = new Action(delegate() { m_CurrentCPanel.LDMControl(e.Code); });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        break;
                    }

                case Cu950Function.cu29_KEY_CDR_OTHER_SELECT:
                case Cu950Function.cu2A_KEY_CDR_SELF_SELECT:
                     {

                         Action act = new Action(() =>
                         {
                             // Both CDR selection codes are forwarded as a raw key-down to the
                             // current panel.
                             m_CurrentCPanel.KeyDown(e.Code);
                         });

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, act);

                         break;
                     }

                case Cu950Function.cu3E_KEY_LDM_DVRAREA_A:
                    {

                        // This code is sent to the display control method rather than to
                        // LDMControl.
                        Action act = new Action(() => m_CurrentCPanel.LDMDisplayControl(e.Code));

                            this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        
                        break;
                    }

                                        //DVRズーム操作
                    case Cu950Function.cu4b_KEY_DVR_ZOOM:

                        // The mode is fixed at 2, and the log is written inside the delegate, so
                        // it runs on the dispatcher thread after the zoom call.
                        Action actdz = new Action(delegate() 
                        { 
                            short selDVRMode = 2;
                            m_mpu.DVRZoomControl(selDVRMode); 
                            OutputLog.OutputLog("[MPU_CALL]DVRMultiscreenSelect [ControlCode:" + selDVRMode.ToString() + "]", LogLevel.Debug_MethodIn_Out);
                        });
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, actdz);
                        
                        break;

                //プリセットカメラレコ蘇生操作
                case Cu950Function.cu3b_KEY_PRESET_CAMREC:
                {
                        // The key is forwarded only while m_cu950 reports DVR playback; otherwise
                        // it is ignored.
                        if (m_cu950.IsDvrPlay)
                        {
                            Action act = new Action(() =>
                            {
                                m_CurrentCPanel.KeyDown(e.Code);
                            });
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, act);
                        }
                        break;
                }
            }

            // Only the local reference is cleared, after every synchronous Invoke in the switch
            // has finished using e.
            e = null;
        }

 #endregion

    }
}
