/*
 * Builds the whole camera control panel in code and turns user input into events for the owner; it
 * sends nothing to cameras itself. SetPresetComboBox supplies the selected camera, storing the
 * unit and camera IDs that showTitle and the preset list use. Camera configurations are looked up
 * in m_Cameras, which InitCameraList fills from the XML server, so setInfo must be called first.
 * Pan and tilt come from dragging the pad, lens moves come from hold buttons that report press and
 * release, and the CU950 key methods reuse the auxiliary event with their own type codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using ASM970.Lib.Cu950;
using ASM970.control.GUI.IPanel;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;

namespace ASM970.control.GUI.CPanel
{
    /// <summary>
    /// カメラ操作パネル：選択中カメラのパン・チルト（パッドのドラッグ）、ズーム・フォーカス・アイリス（押している間）、
    /// プリセット（カメラ構成の &lt;Camera&gt;&lt;Preset No Title/&gt;、番号の直接入力も可）、
    /// 大表示ではカメラメニュー・補助機器・バックフォーカス・画質・霧補正。
    /// </summary>
    public class CameraControlPanel : UserControl
    {
        #region 定数
        /// <summary>レンズ値：変えない</summary>
        private const short Keep = 1000;

        /// <summary>パン・チルトの最大速度</summary>
        private const int MaxSpeed = 100;

        /// <summary>カメラ構成のストラクチャリスト種別</summary>
        private const int CameraStructure = 4;
        #endregion

        #region メンバ
        /// <summary>XMLサーバ情報</summary>
        private XMLServerInfo m_XML;

        /// <summary>情報バー</summary>
        private UserCtrlInfoPart m_InfoPanel;

        /// <summary>カメラ構成（"ユニットID,カメラ番号"）</summary>
        private readonly Dictionary<string, XElement> m_Cameras = new Dictionary<string, XElement>();

        /// <summary>録画装置の履歴</summary>
        private DataTable m_RecHistory;

        /// <summary>VI-SVR のカメラID表</summary>
        private DataTable m_VISVR;

        /// <summary>選択中カメラのユニットID</summary>
        private int m_UnitID = -1;

        /// <summary>選択中カメラの番号</summary>
        private int m_CameraID = -1;

        /// <summary>大表示</summary>
        private bool m_Long;

        /// <summary>最後に送ったパン</summary>
        private int m_Pan;

        /// <summary>最後に送ったチルト</summary>
        private int m_Tilt;

        /// <summary>カメラの表示</summary>
        private readonly TextBlock m_Title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };

        /// <summary>パン・チルトのパッド</summary>
        private readonly Border m_Pad = new Border { Width = 120, Height = 120, Background = Brushes.LightGray, Child = new TextBlock { Text = "PAN / TILT", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } };

        /// <summary>プリセット</summary>
        private readonly ComboBox m_Presets = new ComboBox { IsEditable = true, MinWidth = 120 };

        /// <summary>プリセット登録ボタン</summary>
        private readonly Button m_PresetSet = new Button { Content = "登録", Margin = new Thickness(2) };

        /// <summary>霧補正</summary>
        private readonly CheckBox m_Fog = new CheckBox { Content = "霧補正", VerticalAlignment = VerticalAlignment.Center };

        /// <summary>霧補正レベル</summary>
        private readonly Slider m_FogLevel = new Slider { Minimum = 1, Maximum = 8, Value = 1, IsSnapToTickEnabled = true, Width = 100 };

        /// <summary>大表示だけの操作</summary>
        private readonly WrapPanel m_LongControls = new WrapPanel { Visibility = Visibility.Collapsed };
        #endregion

        #region イベント
        /// <summary>大表示にした</summary>
        public event EventHandler onChangeStyle_L;

        /// <summary>通常表示にした</summary>
        public event EventHandler onChangeStyle_S;

        /// <summary>パン・チルト</summary>
        public event EventHandler<MousePointEventArg> onPositionEvent;

        /// <summary>ズーム・フォーカス・アイリス</summary>
        public event EventHandler<CameraCtlElemEventArg> onCameraCtlElemEvent;

        /// <summary>補助機器</summary>
        public event EventHandler<CameraRcvrCtlElemEventArg> AuxButtonEvent;

        /// <summary>プリセット</summary>
        public event EventHandler<CamPresetElemEventArg> onCamPresetEvent;

        /// <summary>カメラメニュー</summary>
        public event EventHandler<CameraMenuCtlElemEventArg> onCameraMenuEvent;

        /// <summary>再生画面ボタン</summary>
        public event RoutedEventHandler onPBMenu;

        /// <summary>バックフォーカス</summary>
        public event EventHandler<CameraBackFocusCtlElemEventArg> BackFocusEvent;

        /// <summary>画質調整</summary>
        public event EventHandler<CameraBackFocusCtlElemEventArg> CameraImageSetupEvent;

        /// <summary>霧補正</summary>
        public event EventHandler<CameraCtlFogCompEventArg> FogCompEvent;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CameraControlPanel()
        {
            // The style button toggles between normal and large layout; the bar holding the camera
            // title and the playback button is docked to the top.
            Button style = button("大 / 小", new RoutedEventHandler(btnStyle_Click));
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal, Children = { m_Title, style, button("再生", new RoutedEventHandler(btnPlayBack_Click)) } };
            DockPanel.SetDock(bar, Dock.Top);

            // The pad needs all three handlers: pressing captures the mouse, moving acts only
            // while captured, and releasing stops pan and tilt.
            m_Pad.MouseLeftButtonDown += new MouseButtonEventHandler(m_Pad_MouseLeftButtonDown);
            m_Pad.MouseMove += new MouseEventHandler(m_Pad_MouseMove);
            m_Pad.MouseLeftButtonUp += new MouseButtonEventHandler(m_Pad_MouseLeftButtonUp);

            // Each lens row pairs two hold buttons. lensEvent takes focus, zoom and iris in that
            // order, and Keep marks values to leave unchanged; for example, W sends focus Keep and
            // zoom -1 while pressed, then zoom 0 on release.
            StackPanel lens = new StackPanel
            {
                Children =
                {
                    row("ズーム", hold("W", p => lensEvent(Keep, (short)(p ? -1 : 0), 0)), hold("T", p => lensEvent(Keep, (short)(p ? 1 : 0), 0))),
                    row("フォーカス", hold("N", p => lensEvent((short)(p ? -1 : 0), Keep, 0)), hold("F", p => lensEvent((short)(p ? 1 : 0), Keep, 0))),
                    row("アイリス", hold("C", p => lensEvent(Keep, Keep, (short)(p ? -1 : 0))), hold("O", p => lensEvent(Keep, Keep, (short)(p ? 1 : 0)))),
                },
            };

            // Both register and recall read the number typed or picked in the preset combo box.
            m_PresetSet.Click += new RoutedEventHandler(m_PresetSet_Click);
            StackPanel presets = new StackPanel { Children = { m_Presets, row(null, button("呼出", new RoutedEventHandler(btnPresetCall_Click)), m_PresetSet) } };

            // 大表示：メニュー、補助機器、バックフォーカス・画質、霧補正
            string[] menuNames = { "MENU", "閉", "▲", "▼", "◀", "▶", "SET", "RESET" };
            // Codes pair with menuNames by index, so both arrays must keep the same length and
            // order; RESET sends 10, not 7.
            int[] menuCodes = { 0, 1, 2, 3, 4, 5, 6, 10 };
            for (int i = 0; i < menuNames.Length; i++)
            {
                Button menu = button(menuNames[i], new RoutedEventHandler(btnMenu_Click));
                // The code is kept in Tag and read back by btnMenu_Click.
                menu.Tag = menuCodes[i];
                m_LongControls.Children.Add(menu);
            }
            string[] auxNames = { "AUX1", "AUX2", "デフロスタ", "ワイパ" };
            for (int i = 0; i < auxNames.Length; i++)
            {
                // Tag i + 1 gives AUX1 through the wiper types 1 to 4, below the CU950 key types
                // from 10 upward that share AuxButtonEvent.
                ToggleButton aux = new ToggleButton { Content = auxNames[i], Margin = new Thickness(2), Tag = i + 1 };
                aux.Click += new RoutedEventHandler(aux_Click);
                m_LongControls.Children.Add(aux);
            }
            m_LongControls.Children.Add(button("ABF", new RoutedEventHandler(btnABF_Click)));
            m_LongControls.Children.Add(button("明るさ−", new RoutedEventHandler(btnBrightnessDown_Click)));
            m_LongControls.Children.Add(button("明るさ＋", new RoutedEventHandler(btnBrightnessUp_Click)));
            m_Fog.Click += new RoutedEventHandler(m_Fog_Click);
            // Level changes are reported only while fog compensation is checked; see
            // m_FogLevel_ValueChanged.
            m_FogLevel.ValueChanged += new RoutedPropertyChangedEventHandler<double>(m_FogLevel_ValueChanged);
            m_LongControls.Children.Add(row(null, m_Fog, m_FogLevel, button("自動", new RoutedEventHandler(btnFogAuto_Click))));

            // m_LongControls is added in every layout but stays collapsed until
            // ChangeLongMode(true).
            WrapPanel controls = new WrapPanel { Children = { m_Pad, lens, presets, m_LongControls } };
            DockPanel dock = new DockPanel();
            dock.Children.Add(bar);
            dock.Children.Add(controls);
            Content = dock;
            // No camera is selected yet, so the title starts as ----.
            showTitle();
        }
        #endregion

        #region プロパティ
        /// <summary>情報バー（キーボードからのズーム最大・操作停止を受ける）</summary>
        public UserCtrlInfoPart InfoPanel
        {
            get { return m_InfoPanel; }
            set
            {
                // Setting the panel subscribes this control to its zoom-max and stop events, which
                // drive lensEvent and sendPosition.
                m_InfoPanel = value;
                value.onZoomMax += new EventHandler(m_InfoPanel_onZoomMax);
                value.onStopCameraControl += new EventHandler(m_InfoPanel_onStopCameraControl);
            }
        }

        /// <summary>通常表示（大表示でない）</summary>
        public bool IsCompactStyle
        {
            get { return !m_Long; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// XMLサーバ情報を受け取る
        /// </summary>
        public void setInfo(XMLServerInfo xml)
        {
            // Must be set before InitCameraList, which reads unit IDs and structure lists from it;
            // showTitle copes with it still being unset.
            m_XML = xml;
        }

        /// <summary>
        /// ユニットのカメラ構成を読む
        /// </summary>
        public void InitCameraList(int unitID)
        {
            // Replaces cameras from earlier calls with those of one unit, then redraws the title
            // for the current selection.
            m_Cameras.Clear();
            addCameras(unitID);
            showTitle();
        }

        /// <summary>
        /// 全ユニットのカメラ構成を読む
        /// </summary>
        public void InitCameraList()
        {
            m_Cameras.Clear();
            // Reads every unit listed by the XML server; addCameras skips a unit whose structure
            // request fails.
            foreach (short unit in m_XML.UnitIdList)
            {
                addCameras(unit);
            }
            showTitle();
        }

        /// <summary>
        /// 選択中カメラの名前とプリセットを表示する
        /// </summary>
        /// <param name="unitID">ユニットID</param>
        /// <param name="cameraID">カメラ番号（-1 は無し）</param>
        /// <param name="cameraBusy">他で使用中（登録はできない）</param>
        public void SetPresetComboBox(int unitID, int cameraID, bool cameraBusy)
        {
            m_UnitID = unitID;
            m_CameraID = cameraID;
            // A camera in use elsewhere can still be recalled, but registering a preset is
            // disabled.
            m_PresetSet.IsEnabled = !cameraBusy;
            XElement camera = findCamera();
            // Each item reads "No Title", for example "3 Gate", and preset() later parses the part
            // before the first space; an unknown camera leaves the list null and therefore empty.
            m_Presets.ItemsSource = camera?.Elements("Preset").Select(p => (string)p.Attribute("No") + " " + (string)p.Attribute("Title")).ToList();
            // Clearing the text means a click before a new choice sends no preset.
            m_Presets.Text = string.Empty;
            showTitle();
        }

        /// <summary>
        /// 録画装置の履歴（選択中カメラの予備録画装置を表示する）
        /// </summary>
        public void SetRecorderHistory(DataTable dt)
        {
            // Only the title uses this table, so the title is redrawn at once.
            m_RecHistory = dt;
            showTitle();
        }

        /// <summary>
        /// VI-SVR のカメラID表（選択中カメラのIDを表示する）
        /// </summary>
        public void SetVISVRCamID(DataTable dt)
        {
            m_VISVR = dt;
            showTitle();
        }

        /// <summary>
        /// 大表示・通常表示を切り替える
        /// </summary>
        public void ChangeLongMode(bool isLong)
        {
            // Changes only the layout; unlike btnStyle_Click, this raises no style event.
            m_Long = isLong;
            m_LongControls.Visibility = isLong ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// ボタンを作る
        /// </summary>
        private static Button button(string text, RoutedEventHandler click)
        {
            Button btn = new Button { Content = text, Margin = new Thickness(2), MinWidth = 28 };
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// 押している間だけ動かすボタン（押下で true、離すと false）
        /// </summary>
        private static Button hold(string text, Action<bool> press)
        {
            // The press action is stored in Tag, so one pair of static handlers serves every hold
            // button.
            Button btn = new Button { Content = text, Margin = new Thickness(2), MinWidth = 28, Tag = press };
            // Preview events are used because Button handles the plain mouse-down itself to raise
            // Click, so a bubbling handler would not see it.
            btn.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(hold_PreviewMouseLeftButtonDown);
            btn.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(hold_PreviewMouseLeftButtonUp);
            return btn;
        }

        /// <summary>
        /// 見出し付きの横並び
        /// </summary>
        private static StackPanel row(string label, params UIElement[] elements)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            // A null label adds no caption, so the elements start at the left edge.
            if (label != null)
            {
                panel.Children.Add(new TextBlock { Text = label, Width = 60, VerticalAlignment = VerticalAlignment.Center });
            }
            foreach (UIElement element in elements)
            {
                panel.Children.Add(element);
            }
            return panel;
        }

        /// <summary>
        /// レンズ操作を通知する
        /// </summary>
        private void lensEvent(short focus, short zoom, short iris)
        {
            if (onCameraCtlElemEvent != null)
            {
                // Values are passed on as given; Keep (1000) marks a lens value to leave
                // unchanged.
                onCameraCtlElemEvent(this, new CameraCtlElemEventArg(focus, zoom, iris));
            }
        }

        /// <summary>
        /// パッドの中心からの位置を速度にして通知する（上・右が正）
        /// </summary>
        private void movePad(MouseEventArgs e)
        {
            Point p = e.GetPosition(m_Pad);
            // Pan and tilt are the offset from the pad centre scaled to ±MaxSpeed, with up as
            // positive; on the 120-pixel pad, a point at (90, 30) gives pan (90−60)/60×100 = 50
            // and tilt (60−30)/60×100 = 50.
            int pan = (int)Math.Round((p.X - m_Pad.ActualWidth / 2) / (m_Pad.ActualWidth / 2) * MaxSpeed);
            int tilt = (int)Math.Round((m_Pad.ActualHeight / 2 - p.Y) / (m_Pad.ActualHeight / 2) * MaxSpeed);
            // While the mouse is captured the pointer can leave the pad; for example, x 200 gives
            // pan 233, so both values are clamped to ±100.
            sendPosition(Math.Max(-MaxSpeed, Math.Min(MaxSpeed, pan)), Math.Max(-MaxSpeed, Math.Min(MaxSpeed, tilt)));
        }

        /// <summary>
        /// パン・チルトが変わった時だけ通知する
        /// </summary>
        private void sendPosition(int pan, int tilt)
        {
            // An event is sent only on change, so many MouseMove events at the same speed produce
            // one event; since m_Pan and m_Tilt start at 0, a stop before any drag sends nothing.
            if (pan != m_Pan || tilt != m_Tilt)
            {
                m_Pan = pan;
                m_Tilt = tilt;
                if (onPositionEvent != null)
                {
                    onPositionEvent(this, new MousePointEventArg(pan, tilt));
                }
            }
        }

        /// <summary>
        /// プリセット欄の番号（"番号 名前" または番号）で呼出・登録を通知する
        /// </summary>
        private void preset(bool positionSet)
        {
            int number;
            // Only the text before the first space counts: "12 Gate" and "12" both give 12, while
            // empty text or a name alone sends nothing.
            if (int.TryParse(m_Presets.Text.Split(' ')[0], out number))
            {
                if (onCamPresetEvent != null)
                {
                    // The first argument is always 0 here; positionSet true registers and false
                    // recalls.
                    onCamPresetEvent(this, new CamPresetElemEventArg(0, number, positionSet));
                }
            }
        }

        /// <summary>
        /// 霧補正を通知する
        /// </summary>
        private void fogEvent(int control)
        {
            if (FogCompEvent != null)
            {
                // Every fog event carries the current slider level, 1 to 8 in whole steps.
                FogCompEvent(this, new CameraCtlFogCompEventArg(control, (short)m_FogLevel.Value));
            }
        }

        /// <summary>
        /// ユニットのカメラ構成を加える
        /// </summary>
        private void addCameras(int unitID)
        {
            ResultDat result = m_XML.getStructureList(CameraStructure, 0, unitID);
            // Only error code -1 is treated as failure; any other result is parsed as XML holding
            // Camera elements.
            if (result.ErrorCode == -1)
            {
                return;
            }
            foreach (XElement camera in XElement.Parse(result.XmlData).Elements("Camera"))
            {
                // Keys are "unit,LogicalID", and a later camera with the same key overwrites the
                // earlier one. findCamera builds its key from the integer camera ID, so only
                // LogicalID text in plain decimal form is found, for example "5" but not "05".
                m_Cameras[unitID.ToString() + "," + (string)camera.Attribute("LogicalID")] = camera;
            }
        }

        /// <summary>
        /// 選択中カメラの構成
        /// </summary>
        private XElement findCamera()
        {
            XElement camera;
            // A missing key leaves camera null, which callers handle with ?.
            m_Cameras.TryGetValue(m_UnitID.ToString() + "," + m_CameraID.ToString(), out camera);
            return camera;
        }

        /// <summary>
        /// 選択中カメラの名前と録画装置（チャネル、VI-SVR のカメラID、予備録画装置）を表示する
        /// </summary>
        private void showTitle()
        {
            // -1 is the no-selection value, set at construction or passed to SetPresetComboBox.
            if (m_CameraID == -1)
            {
                m_Title.Text = "----";
                return;
            }
            // The number is padded to four digits, so camera 7 titled Gate shows "0007 Gate";
            // without a configuration only the number is shown.
            string text = m_CameraID.ToString("D4") + " " + (string)findCamera()?.Attribute("Title");
            // Before setInfo, m_XML is null, so recorder details are left out.
            clsRecorder rec = m_XML?.getRecorderInfo(m_UnitID, m_CameraID);
            if (rec != null)
            {
                string vis = XMLServerInfo.getVISVRCameraID((short)rec.ChNo, rec.IPAddr, m_VISVR);
                // The VI-SVR part is added only when the returned camera ID text is non-empty.
                text += "  Rec " + rec.IPAddr + ":" + rec.PortNo.ToString() + " CH" + rec.ChNo.ToString() + (vis.Length > 0 ? " VI-SVR[" + vis + "]" : string.Empty);
                // When several history rows match the unit and recorder ID, the last one in the
                // table is shown; with no history table nothing is added.
                DataRow hist = m_RecHistory?.Select("UnitID = " + m_UnitID.ToString() + " AND RecIDLID = " + m_XML.getRecorderID((short)m_UnitID, m_CameraID).ToString()).LastOrDefault();
                if (hist != null)
                {
                    text += "  Backup " + hist["BackupIPA"].ToString() + ":" + hist["BackupPort"].ToString();
                }
            }
            m_Title.Text = text;
        }

        /// <summary>
        /// 大 / 小ボタン：表示を切り替えて知らせる
        /// </summary>
        private void btnStyle_Click(object sender, RoutedEventArgs e)
        {
            ChangeLongMode(!m_Long);
            // The event is chosen after toggling, so it reports the new layout.
            EventHandler handler = m_Long ? onChangeStyle_L : onChangeStyle_S;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 再生ボタン：知らせる
        /// </summary>
        private void btnPlayBack_Click(object sender, RoutedEventArgs e)
        {
            if (onPBMenu != null)
            {
                onPBMenu(this, e);
            }
        }

        /// <summary>
        /// パッドの押下：マウスを捕まえてパン・チルトを始める
        /// </summary>
        private void m_Pad_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps MouseMove and the button-up coming to the pad even after the pointer
            // leaves it.
            m_Pad.CaptureMouse();
            movePad(e);
        }

        /// <summary>
        /// パッドのドラッグ：パン・チルトを変える
        /// </summary>
        private void m_Pad_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a press are ignored because the mouse is captured only between down
            // and up.
            if (m_Pad.IsMouseCaptured)
            {
                movePad(e);
            }
        }

        /// <summary>
        /// パッドを離した：マウスを放してパン・チルトを止める
        /// </summary>
        private void m_Pad_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_Pad.ReleaseMouseCapture();
            // Releasing sends 0, 0 to stop movement, unless the last values sent were already
            // zero.
            sendPosition(0, 0);
        }

        /// <summary>
        /// プリセット登録ボタン
        /// </summary>
        private void m_PresetSet_Click(object sender, RoutedEventArgs e)
        {
            preset(true);
        }

        /// <summary>
        /// プリセット呼出ボタン
        /// </summary>
        private void btnPresetCall_Click(object sender, RoutedEventArgs e)
        {
            preset(false);
        }

        /// <summary>
        /// カメラメニューのボタン：ボタンのコードを知らせる
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (onCameraMenuEvent != null)
            {
                // Tag holds the menu code set in the constructor.
                onCameraMenuEvent(this, new CameraMenuCtlElemEventArg((int)((Button)sender).Tag));
            }
        }

        /// <summary>
        /// 補助機器のボタン：種別と入・切を知らせる
        /// </summary>
        private void aux_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton aux = (ToggleButton)sender;
            if (AuxButtonEvent != null)
            {
                // IsChecked is nullable, so only a definite true sends 1; the state after the
                // click decides on or off.
                AuxButtonEvent(this, new CameraRcvrCtlElemEventArg((int)aux.Tag, aux.IsChecked == true ? 1 : 0));
            }
        }

        /// <summary>
        /// ABF ボタン：バックフォーカスを知らせる
        /// </summary>
        private void btnABF_Click(object sender, RoutedEventArgs e)
        {
            if (BackFocusEvent != null)
            {
                BackFocusEvent(this, new CameraBackFocusCtlElemEventArg(0, 0));
            }
        }

        /// <summary>
        /// 明るさ−ボタン：画質調整を知らせる
        /// </summary>
        private void btnBrightnessDown_Click(object sender, RoutedEventArgs e)
        {
            if (CameraImageSetupEvent != null)
            {
                // Brightness down and up share the image setup event, with first value 1 and step
                // -1 or 1.
                CameraImageSetupEvent(this, new CameraBackFocusCtlElemEventArg(1, -1));
            }
        }

        /// <summary>
        /// 明るさ＋ボタン：画質調整を知らせる
        /// </summary>
        private void btnBrightnessUp_Click(object sender, RoutedEventArgs e)
        {
            if (CameraImageSetupEvent != null)
            {
                CameraImageSetupEvent(this, new CameraBackFocusCtlElemEventArg(1, 1));
            }
        }

        /// <summary>
        /// 霧補正の入・切
        /// </summary>
        private void m_Fog_Click(object sender, RoutedEventArgs e)
        {
            // Checking sends 2 and unchecking sends 1; level changes send 0 and the auto button
            // sends 3.
            fogEvent(m_Fog.IsChecked == true ? 2 : 1);
        }

        /// <summary>
        /// 霧補正レベルの変更：霧補正が入っていれば知らせる
        /// </summary>
        private void m_FogLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This check keeps level drags from sending events while compensation is off.
            if (m_Fog.IsChecked == true)
            {
                fogEvent(0);
            }
        }

        /// <summary>
        /// 霧補正の自動ボタン
        /// </summary>
        private void btnFogAuto_Click(object sender, RoutedEventArgs e)
        {
            fogEvent(3);
        }

        /// <summary>
        /// 情報バーからのズーム最大
        /// </summary>
        private void m_InfoPanel_onZoomMax(object sender, EventArgs e)
        {
            // Zoom max sends zoom 1 with focus Keep and iris 0, the same values as holding T.
            lensEvent(Keep, 1, 0);
        }

        /// <summary>
        /// 情報バーからの操作停止：パン・チルトとズームを止める
        /// </summary>
        private void m_InfoPanel_onStopCameraControl(object sender, EventArgs e)
        {
            // Stopping clears pan and tilt, then sends zoom 0.
            sendPosition(0, 0);
            lensEvent(Keep, 0, 0);
        }

        /// <summary>
        /// 押している間だけ動かすボタンの押下
        /// </summary>
        private static void hold_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Action<bool>)((Button)sender).Tag)(true);
        }

        /// <summary>
        /// 押している間だけ動かすボタンを離した
        /// </summary>
        private static void hold_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((Action<bool>)((Button)sender).Tag)(false);
        }
        #endregion

        #region CU950の補助キー（補助機器制御 AuxButtonEvent として送る）
        /// <summary>補助機器制御の種別（1～4 は AUX1～ワイパ）：警報情報キー</summary>
        private const int RCVR_ALARM_INFO = 10;
        /// <summary>補助機器制御の種別：アーカイブ（コード 1:開始 0:停止）</summary>
        private const int RCVR_ARCHIVE = 11;
        /// <summary>補助機器制御の種別：ミュート解除</summary>
        private const int RCVR_MUTE_CLEAR = 12;
        /// <summary>補助機器制御の種別：CDR選択などのキー</summary>
        private const int RCVR_KEY = 13;
        /// <summary>補助機器制御の種別：LDMキー</summary>
        private const int RCVR_LDM = 14;
        /// <summary>補助機器制御の種別：LDM表示キー</summary>
        private const int RCVR_LDM_DISPLAY = 15;
        /// <summary>補助機器制御の種別：本局ユニット選択（正方向）</summary>
        private const int RCVR_REMOTE_OUT_FORWARD = 16;
        /// <summary>補助機器制御の種別：本局ユニット選択（逆方向）</summary>
        private const int RCVR_REMOTE_OUT_NEGATIVE = 17;

        /// <summary>警報情報のキー</summary>
        public void AlarmInfoControl(Cu950Function key)
        {
            // The Cu950Function value is sent as the code under type 10.
            sendRcvr(RCVR_ALARM_INFO, (int)key);
        }

        /// <summary>アーカイブの開始(1)・停止(0)</summary>
        public void ArchiveControl(int code)
        {
            sendRcvr(RCVR_ARCHIVE, code);
        }

        /// <summary>ミュート解除</summary>
        public void ClearMute()
        {
            // Mute clear carries no code, so 0 is sent under type 12.
            sendRcvr(RCVR_MUTE_CLEAR, 0);
        }

        /// <summary>CDR選択・プリセットカメラ録画のキー</summary>
        public new void KeyDown(Cu950Function key)
        {
            // new hides the inherited KeyDown event name for callers using this type; this method
            // sends the key under type 13.
            sendRcvr(RCVR_KEY, (int)key);
        }

        /// <summary>LDMのキー</summary>
        public void LDMControl(Cu950Function key)
        {
            sendRcvr(RCVR_LDM, (int)key);
        }

        /// <summary>LDM表示のキー</summary>
        public void LDMDisplayControl(Cu950Function key)
        {
            sendRcvr(RCVR_LDM_DISPLAY, (int)key);
        }

        /// <summary>本局ユニット選択（正方向）</summary>
        public void RemoteOutUnitForward(int forward)
        {
            // The argument is sent unchanged as the code.
            sendRcvr(RCVR_REMOTE_OUT_FORWARD, forward);
        }

        /// <summary>本局ユニット選択（逆方向）</summary>
        public void RemoteOutUnitNgative(int forward)
        {
            sendRcvr(RCVR_REMOTE_OUT_NEGATIVE, forward);
        }

        /// <summary>補助機器制御として知らせる</summary>
        private void sendRcvr(int type, int code)
        {
            // All CU950 key methods and the aux buttons end here, so listeners tell them apart
            // only by type: 1 to 4 for the buttons, 10 to 17 for the keys.
            if (AuxButtonEvent != null)
            {
                AuxButtonEvent(this, new CameraRcvrCtlElemEventArg(type, code));
            }
        }
        #endregion
    }
}
