/*
 * Handles events raised by m_Ipanel and routes them to the playback panel Ppanel, to message
 * dialogs, to feature screens or to external processes. opePBShow decides whether Ppanel's DVR
 * menu opens, using the recording state and structure-list XML fetched through m_XMLs. The
 * fire-alarm and face-matching handlers open FR_Show and FM_Show only when the matching m_XMLs
 * flag is set. Two handlers start outside programs: one runs StrNdImageConveter only when no
 * process with its name is running, the other runs a command line stored in the registry.
 * PBPanelSetup subscribes this window's handlers to Ppanel's events, and PBPanelNormalSetup copies
 * language and time settings from m_ASM970SysData and m_XMLs into Ppanel.
 */
using ASM970.control.GUI.PBPanel;
using ASM970.Lib.Common;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.XML;
using ASM970.Lib.WriteLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace ASM970.control.GUI.MainWindow
{
    public partial class Window1 : Window
    {
        #region Function
        /// <summary>
        /// opePBShow:再生パネルのDVRメニュー表示
        /// </summary>
        private void opePBShow()
        {
            OutputLog.OutputLog("[CALL]opePBShow", LogLevel.INFO);

            // The playback panel mode is set before any check, so the panel mode changes even when the
            // menu does not open.
            ShowCTMode((int)PANEL_SETUP.CAMERA_LIST);

            // 録画中DVRが存在する場合
            if (this.m_Ipanel.RecID != -1)
            {
                // A RecID other than -1 opens the menu at once, skipping every structure-list
                // lookup below.
                this.Ppanel.DVRMenuOpen();
                return;
            }

            short deviceid;
            int cameraID;
            // Both values come back through out parameters; a cameraID of -1 ends the method with
            // the menu closed.
            this.m_Ipanel.getCameraNumber(out deviceid, out cameraID);
            if (cameraID != -1)
            {
                // 端末情報取得
                ResultDat result = this.m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_2, 0, deviceid);
                // An ErrorCode of -1 ends the method without opening the menu. An exception from
                // XElement.Parse on malformed XmlData is not caught here and reaches the caller.
                if (result.ErrorCode != -1)
                {
                    XElement recorderXml = XElement.Parse(result.XmlData);
                    // Finds VideoChnl elements whose CameraLID attribute equals the camera ID as
                    // text, so "12" matches camera 12; only the parent of the first match is
                    // checked below.
                    var query = from n in recorderXml.Descendants("VideoChnl")
                                where ((string)n.Attribute("CameraLID")) == cameraID.ToString()
                                select n;
                    // CameraLIDが一致する端末のSWTypeが4以外の場合
                    if (query.Count() > 0 && (string)query.First().Parent.Attribute("SWType") != "4")
                    {
                        // The menu opens when the camera's parent element has an SWType other than
                        // "4", including a missing attribute, since a null cast never equals "4".
                        // With no match, or with SWType "4", the IPA check below decides.
                        this.Ppanel.DVRMenuOpen();
                        return;
                    }
                    // ストラクチャリストでIPA(継承状態IP)が定義されていない場合
                    // Structure list 4 is read for the camera's IPA (inherited-state IP)
                    // attribute.
                    ResultDat cameraResult = this.m_XMLs.getStructureList((int)ASM970.Lib.TransObject.CtrlXmlCode.STRUCTURE_EN_3, 0, deviceid);
                    if (cameraResult.ErrorCode != -1)
                    {
                        // A failed second lookup (ErrorCode -1) or no Camera element with a
                        // matching LogicalID leaves the menu closed.
                        XElement cameraXml = XElement.Parse(cameraResult.XmlData);
                        var cameraQuery = from n in cameraXml.Descendants("Camera")
                                     where((string)n.Attribute("LogicalID"))==cameraID.ToString()
                                     select n;
                        if (0 != cameraQuery.Count())
                        {
                            // The cast gives null when the IPA attribute is absent, which the
                            // following test treats the same as an empty value.
                            string sIPA = (string)cameraQuery.First().Attribute("IPA");

                            // The menu opens in two cases: IPA is missing or empty, or IPA equals
                            // NO_BACKUP_IPA. Any other non-empty IPA leaves the menu closed.
                            if (!string.IsNullOrEmpty(sIPA))
                            {
                            //１．　ストラクチャリストでIPA(継承状態IP)がオールゼロの場合
                            if (sIPA.Equals(NO_BACKUP_IPA))
                            {
                                this.Ppanel.DVRMenuOpen();
                                }
                            }
                            else
                            {
                                this.Ppanel.DVRMenuOpen();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// onCameraClick:Iパネルのカメラクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Ipanel_onCameraClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onCameraClick", LogLevel.INFO);
            // A camera click in m_Ipanel moves the panel into SEARCH mode, unlike opePBShow, which
            // uses CAMERA_LIST.
            ShowCTMode((int)PANEL_SETUP.SEARCH);
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        private void ShowMSG(ASM970.Lib.Common.iconSelect selectedIcon,
        String btn_name1, String btn_name2, String btn_name3, String str_msg)
        {
            OutputLog.OutputLog("[CALL]ShowMSG", LogLevel.INFO);

            // Modeless: Show returns at once and the caller keeps running while the dialog is
            // open; the owner ties the dialog to this window.
            msgDialog md = new msgDialog(selectedIcon, btn_name1, btn_name2, btn_name3, str_msg);
            md.Owner = this;
            md.Show();
        }

        /// <summary>
        /// メッセージをモーダル表示
        /// </summary>
        private void ShowDialogMSG(ASM970.Lib.Common.iconSelect selectedIcon,
        String btn_name1, String btn_name2, String btn_name3, String str_msg)
        {
            OutputLog.OutputLog("[CALL]ShowDialogMSG", LogLevel.INFO);

            // ShowDialog below blocks until the user closes the dialog, so the caller resumes only
            // after that.
            msgDialog md = new msgDialog(selectedIcon, btn_name1, btn_name2, btn_name3, str_msg);

            // 表示中であれば画面がユーザを誘導するようにする
            if (this.IsVisible)
            {
                // When this window is hidden the dialog is shown without an owner.
                md.Owner = this;
            }
            md.ShowDialog();
            md = null;
        }

        /// <summary>
        /// OperatorEnable変更
        /// </summary>
        /// <param name="Enable"></param>
        private void m_Ipanel_onOperatorEnableChange(object sender, bool enable)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onOperatorEnableChange Enable[" + enable.ToString() + "]", Lib.WriteLog.LogLevel.INFO);
            // The event's value is stored unchanged in flgErrorState; no inversion or other check
            // is applied.
            flgErrorState = enable;
        }

        /// <summary>
        /// onNdImageConverterClick: Iパネルの高速画像移出ボタンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Ipanel_onNdImageConverterClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OutputLog.OutputLog("[EVENT]m_Ipanel_onNdImageConverterClick", LogLevel.INFO);

                // The property getter also passes the running converter's main window handle to
                // NativeMethods.WakeupWindow, so a second click acts on the open instance instead
                // of starting a new one.
                if (!this.opeCheckProcessNdImageConverter)
                {
                    try
                    {
                        string args = clsCtrlOpeLog.GetNDConvProcParam();
                        args += " ";
                        string ctrlOpeLogPath = clsCtrlOpeLog.GetOpeLogFolderPath();
                        // Trailing backslashes are removed so that the closing quote added below
                        // does not follow a backslash, which standard Windows argument parsing
                        // reads as an escaped quote. For example C:\Logs\ becomes "C:\Logs".
                        ctrlOpeLogPath = ctrlOpeLogPath.TrimEnd('\\');

                        // The final argument string is the parameter from clsCtrlOpeLog, one
                        // space, then the quoted log folder path.
                        args += "\"" + ctrlOpeLogPath + "\"";
                        Trace.WriteLine("Process.Start(): args = " + args);
                        Process.Start(StrNdImageConveter, args);

                    }
                    catch (Exception ex)
                    {
                        // A launch failure is only traced; the outer catch logs errors from the
                        // earlier steps, such as the process check.
                        Trace.WriteLine("Error Process.Start():" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[Error]m_Ipanel_onNdImageConverterClick Exception[" + ex.Message + "]", LogLevel.ERROR);
            }

        }

        /// <summary>
        /// 高速画像移出プロセスが起動中か調べます。
        /// </summary>
        private bool opeCheckProcessNdImageConverter
        {
            get
            {
                // Process names are compared without extension, so a StrNdImageConveter of
                // ...\Conv.exe matches a running process named Conv.
                bool blnIsProcessExists = false;

                //指定したコンピューター上で実行されているすべてのプロセスを検索する
                Process[] ps = Process.GetProcesses();

                foreach (var p in ps)
                {
                    //Process.MainModule.FileNameやP.ProcessNameだとアクセス権限が無いの で取得できないので File.GetFileNameWithoutExtensionを使用する
                    string pName = Path.GetFileNameWithoutExtension(StrNdImageConveter);

                    //プロセスの名前が ProcessName と同じか調べる
                    if (pName.Equals(p.ProcessName))
                    {
                        blnIsProcessExists = true;

                        #region ND起動前処理

                        // Runs only for the first matching process, because the loop breaks right
                        // after.
                        NativeMethods.WakeupWindow(p.MainWindowHandle);

                        #endregion
                        break;
                    }
                }

                return blnIsProcessExists;
            }
        }

        /// <summary>
        /// 火災報知用ボタンが押された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Ipanel_onFireAlarmButtonClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onFireAlarmButtonClick", LogLevel.INFO);

            opeFRShow();
        }

        /// <summary>
        /// 火報表示
        /// </summary>
        private void opeFRShow()
        {
            OutputLog.OutputLog("[CALL]opeFRShow", LogLevel.INFO);

            // 火報管理のチェック
            if (m_XMLs.IsFireAlarmControl)
            {
                // FR_Show runs only when m_XMLs reports fire-alarm control; otherwise the request
                // is only logged.
                FR_Show();
                return;
            }
            else
            {
                OutputLog.OutputLog("[CALL]opeFRShow Fire Alarm is not supported", LogLevel.INFO);
            }
        }

        /// <summary>
        /// FaceMatchingボタンが押された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Ipanel_onFaceMatchingButtonClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onFaceMatchingButtonClick", LogLevel.INFO);

            opeFMShow();
        }

        /// <summary>
        /// FM操作画面表示
        /// </summary>
        private void opeFMShow()
        {
            OutputLog.OutputLog("[CALL]opeFMShow", LogLevel.INFO);

            // 顔認証管理のチェック
            if (m_XMLs.IsFaceMatchingControl)
            {
                #region 操作ログ ⑬顔認証モニター表示[操作ログ②]
                // The operation log entry is written before FM_Show, so it is recorded even if
                // FM_Show throws.
                clsCtrlOpeLog.Face.FaceMon.Write(clsCtrlOpeLog.Face.FaceMon.OpeType.FaceMon);
                #endregion
                FM_Show();
                return;
            }
            else
            {
                OutputLog.OutputLog("[CALL]opeFMShow FaceMacthing is not supported", LogLevel.INFO);
            }
        }

        /// <summary>
        /// ExternalAppボタンが押された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Ipanel_onExternalAppButtonClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_Ipanel_onExternalAppButtonClick", LogLevel.INFO);

            opeExternalApplication();
        }

        /// <summary>
        /// レジストリに登録された外部アプリケーションを起動する
        /// </summary>
        private void opeExternalApplication()
        {
            try
            {
                ClsRegAccess regACC = new ClsRegAccess();
                // Reads the AppFilePath value under the application's registry key; an empty
                // result skips the launch.
                string sCMDParam = regACC.getRegData(@"SOFTWARE\Lorvolin\ASM970\Application",
                                                                 "AppFilePath",
                                                                 string.Empty);
                if (sCMDParam.Length > 0)
                {
                    sCMDParam = sCMDParam.Trim();
                    // A leading quote means the executable path is quoted, so the command splits
                    // at the closing quote instead of the first space.
                    if (sCMDParam.Substring(0, 1).Contains("\""))
                    {
                        // The search starts at index 1 to skip the opening quote. For "C:\A
                        // B\x.exe" -v the index is that of the quote after .exe.
                        int i4CharIndex = sCMDParam.IndexOf("\"", 1);

                        if (i4CharIndex >= 0)
                        {
                            //" "やパラメータ付きの記録
                            string sFilePath = sCMDParam.Substring(0, i4CharIndex + 1);
                            // The arguments keep their leading space, e.g. " -v", and the path's
                            // quotes are stripped when it is passed to ProcessStartInfo.
                            string sFileParam = sCMDParam.Substring(i4CharIndex + 1);

                            ProcessStartInfo psProcess = new ProcessStartInfo(sFilePath.Trim('"'), sFileParam);
                            //ワーキングディレクトリ設定
                            if (!string.IsNullOrEmpty(Path.GetDirectoryName(psProcess.FileName)))
                            {
                                // The working directory becomes the executable's folder only when
                                // the path has a directory part; a bare file name keeps the
                                // default.
                                psProcess.WorkingDirectory = Path.GetDirectoryName(psProcess.FileName);
                            }
                            Process.Start(psProcess);
                        }
                        else
                        {
                            //" "のみの記録
                            ProcessStartInfo psProcess = new ProcessStartInfo(sCMDParam.Trim('"'));
                            //ワーキングディレクトリ設定
                            if (!string.IsNullOrEmpty(Path.GetDirectoryName(psProcess.FileName)))
                            {
                                psProcess.WorkingDirectory = Path.GetDirectoryName(psProcess.FileName);
                            }
                            Process.Start(psProcess);
                        }
                    }
                    else
                    {
                        // An unquoted value splits at its first space. "app.exe -v" gives file
                        // app.exe and arguments -v, and an unquoted path that contains a space is
                        // split there too.
                        int i4CharIndex = sCMDParam.IndexOf(" ");
                        if (i4CharIndex >= 0)
                        {
                            //" "無しでパラメータ付きの記録
                            string sFilePath = sCMDParam.Substring(0, i4CharIndex);
                            string sFileParam = sCMDParam.Substring(i4CharIndex + 1);

                            ProcessStartInfo psProcess = new ProcessStartInfo(sFilePath, sFileParam);
                            //ワーキングディレクトリ設定
                            if (!string.IsNullOrEmpty(Path.GetDirectoryName(psProcess.FileName)))
                            {
                                psProcess.WorkingDirectory = Path.GetDirectoryName(psProcess.FileName);
                            }
                            Process.Start(psProcess);
                        }
                        else
                        {
                            //" "無しでパラメータ無しの記録
                            ProcessStartInfo psProcess = new ProcessStartInfo(sCMDParam);
                            //ワーキングディレクトリ設定
                            if (!string.IsNullOrEmpty(Path.GetDirectoryName(psProcess.FileName)))
                            {
                                psProcess.WorkingDirectory = Path.GetDirectoryName(psProcess.FileName);
                            }
                            // With no space the whole trimmed value is the file name. Any failure
                            // while reading the registry or starting the process is caught below
                            // and only traced.
                            Process.Start(psProcess);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ASM970.control.GUI.MainWindow.Window1.opeExternalAppllication ["
                    + ex.ToString() + "]");
            }
        }
        #endregion

        #region PBPanelSetup
        /// <summary>
        /// PBPanel Setup
        /// </summary>
        private void PBPanelSetup()
        {
            OutputLog.OutputLog("[CALL]PBPanelSetup", LogLevel.INFO);

            // Clears the DVR selection to -1 before the handlers are attached.
            this.m_DVRSelectFor = -1;

            // Each call adds every handler again, so a second call would make each Ppanel event
            // run its handler twice.
            this.Ppanel.onPlayCtlElemEvent += new EventHandler<PlayCtlElemEventArg>(Ppanel_onPlayCtlElemEvent);
            this.Ppanel.onGoToDateClick += new EventHandler<PlayCtlElemEventArg>(Ppanel_onGoToDateClick);
            this.Ppanel.onManualRecStartClick += new EventHandler<PlayCtlElemEventArg>(Ppanel_onManualRecStartClick);
            this.Ppanel.onManualRecStopClick += new EventHandler<PlayCtlElemEventArg>(Ppanel_onManualRecStopClick);
            this.Ppanel.onChangeStyle_L += new EventHandler(Ppanel_onChangeStyle_L);
            this.Ppanel.onChangeStyle_S += new EventHandler(Ppanel_onChangeStyle_S);
            this.Ppanel.onDVRMenuElemEvent += new EventHandler<PlayCtlElemEventArg>(Ppanel_onDVRMenuElemEvent);
            this.Ppanel.onDVRSearchElemEvent += new EventHandler<PlayCtlElemEventArg>(Ppanel_onDVRSearchElemEvent);
            this.Ppanel.onDVRMultiScreenElemEvent += new EventHandler<PlayCtlElemEventArg>(Ppanel_onDVRMultiScreenElemEvent);
            this.Ppanel.onDVRChannelElemEvent += new EventHandler<PlayCtlElemEventArg>(Ppanel_onDVRChannelElemEvent);
            this.Ppanel.onTLRenew += new onTLDLG(Ppanel_onTLRenew);
            this.Ppanel.onTLAutoRenew += new onTLDLG(Ppanel_onTLAutoRenew);
            this.Ppanel.onTLReload += new onTLDLG(Ppanel_onTLReload);
            this.Ppanel.onTLGetTime += new onTLGetTimeDLG(Ppanel_onTLGetTime);
            this.Ppanel.onStepSetEvent += new EventHandler<STEPSETArgs>(Ppanel_onStepSetEvent);
            this.Ppanel.onCameraClick += new RoutedEventHandler(Ppanel_onCameraClick);
        }
        #endregion

        #region PBPanelNormalSetup
        private void PBPanelNormalSetup()
        {
            OutputLog.OutputLog("[CALL]PBPanelNormalSetup", LogLevel.INFO);

            this.Ppanel.LangType = this.m_ASM970SysData.Language;

            // 言語と日時形式からタイムフォーマットを取得
            this.Ppanel.TimeFormat = this.m_ASM970SysData.DayFormat;
            // Under Language 1, DayFormat 1 becomes 0 and DayFormat 3 becomes 2, and other values
            // pass through. For example Language 1 with DayFormat 3 gives 2, while Language 0 with
            // DayFormat 3 gives 3.
            if (this.m_ASM970SysData.Language == 1)
            {
                if (this.m_ASM970SysData.DayFormat == 1)
                {
                    this.Ppanel.TimeFormat = 0;
                }

                if (this.m_ASM970SysData.DayFormat == 3)
                {
                    this.Ppanel.TimeFormat = 2;
                }
            }

            // The panel uses the 24-hour clock only when the system TimeFormat is 0.
            this.Ppanel.isTime24H = (this.m_ASM970SysData.TimeFormat == 0);
            this.Ppanel.isGlobal = this.m_XMLs.isGlobal;
        }
        #endregion
    }
}
