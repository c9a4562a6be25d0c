/*
 * Builds the left panel from per-unit structure lists fetched through m_XML. Type 1 gives the area
 * list and monitor tree; types 4 and 5 fill the camera and recorder DataTables for every unit, and
 * the camera tree is built from those tables. XML_INFO must be set first. ScreenBuild_AreaPanel
 * loads the own unit's area XML, which also becomes m_HomeXml, so it must run before the monitor
 * tree or the simple operation window can list home monitors. Each item keeps its IDs, and the
 * mouse handlers raise the panel's events with that item as sender. mark keeps at most one bold
 * monitor, camera and recorder item, and every rebuild clears those marks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using ASM970.Lib.Common;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;

namespace ASM970.control.GUI.LPanel
{
    /// <summary>
    /// 左パネル：エリア一覧、モニタツリー、カメラツリー（ユニット毎のカメラ・録画装置）と簡易操作画面。
    /// エリア・モニタ構成はユニット毎のストラクチャリスト種別1：
    /// &lt;HomeMonitor ControllerID Window LogicalID Count Title/&gt;（コントローラのモニタウィンドウ Window の画面0..Count-1 が LogicalID から連番）、
    /// &lt;Area AreaNumber Title MapID&gt;&lt;MonitorGroup Title&gt;&lt;Monitor LogicalID Title/&gt;&lt;/MonitorGroup&gt;&lt;/Area&gt;。
    /// カメラ・録画装置は種別4・5。項目をクリックしたときのイベントの sender はその項目。
    /// </summary>
    public partial class MainLeftPanel : UserControl
    {
        #region 定数
        /// <summary>エリア・モニタ構成のストラクチャリスト種別</summary>
        private const int AreaStructure = 1;

        /// <summary>カメラ構成のストラクチャリスト種別</summary>
        private const int CameraStructure = 4;

        /// <summary>録画装置構成のストラクチャリスト種別</summary>
        private const int RecorderStructure = 5;

        /// <summary>ホームモニタ項目のグループ名</summary>
        private const string HomeGroup = "HOME_MONITOR";

        /// <summary>モニタウィンドウ1つの画面数の上限</summary>
        private const int MaxHomeScreens = 16;
        #endregion

        #region デリゲート
        /// <summary>カメラ画像を渡す（画像が無い場合は null）</summary>
        public delegate void DelegateSetImage(ImageSource image);

        /// <summary>現在のエリア番号を得る</summary>
        public delegate int GetAreaNumberDelegate();
        #endregion

        #region メンバ
        /// <summary>XMLサーバ情報</summary>
        private XMLServerInfo m_XML;

        /// <summary>表示中のユニット</summary>
        private short m_NowUnitID;

        /// <summary>表示中ユニットのエリア・モニタ構成</summary>
        private XElement m_AreaXml;

        /// <summary>自ユニットのエリア・モニタ構成（ホームモニタ）</summary>
        private XElement m_HomeXml;

        /// <summary>モニタツリーのエリア番号</summary>
        private int m_AreaNumber;

        /// <summary>モニタツリーの形式（0:グループ毎 1:一覧）</summary>
        private int m_MonitorTreeMode;

        /// <summary>カメラツリーのユニット</summary>
        private readonly List<short> m_Units = new List<short>();

        /// <summary>カメラ一覧（UnitID, LogicalID, Title, IPA, Port, HlsStatus）</summary>
        private readonly DataTable m_CameraTable = newDeviceTable();

        /// <summary>録画装置一覧（列はカメラ一覧と同じ）</summary>
        private readonly DataTable m_RecorderTable = newDeviceTable();

        /// <summary>ASR500 のカメラID表</summary>
        private DataTable m_ASR500;

        /// <summary>VI-SVR のカメラID表</summary>
        private DataTable m_VISVR;

        /// <summary>録画装置の履歴</summary>
        private DataTable m_RecHistory;

        /// <summary>選択中モニタの項目</summary>
        private MonitorItem m_MarkedMonitor;

        /// <summary>選択中モニタのカメラ項目</summary>
        private CameraItem m_MarkedCamera;

        /// <summary>選択中モニタの録画装置項目</summary>
        private RecorderItem m_MarkedRecorder;

        /// <summary>エリア一覧</summary>
        private readonly ListBox m_AreaList = new ListBox();

        /// <summary>モニタツリー</summary>
        private readonly TreeView m_MonitorTree = new TreeView();

        /// <summary>カメラツリー</summary>
        private readonly TreeView m_CameraTree = new TreeView();

        /// <summary>モニタ・カメラのタブ</summary>
        private readonly TabControl m_Tabs = new TabControl();

        /// <summary>簡易操作画面を開くボタン</summary>
        private readonly Button m_SimpleOpButton = new Button { Content = "簡易操作", Visibility = Visibility.Collapsed };

        /// <summary>開いているタブ（前回の動作モード）</summary>
        public openmode m_OpenMode;
        #endregion

        #region イベント
        /// <summary>エリアがクリックされた（sender は AreaItem）</summary>
        public event RoutedEventHandler onAreaSelect;

        /// <summary>エリアの地図表示が求められた（sender は AreaItem）</summary>
        public event EventHandler<RecvArg> MapChange;

        /// <summary>モニタがクリックされた（sender は MonitorItem）</summary>
        public event RoutedEventHandler onMonitorSelect;

        /// <summary>モニタがダブルクリックされた：ロック（sender は MonitorItem）</summary>
        public event MouseButtonEventHandler onMonitorLock;

        /// <summary>モニタのロック解除が選ばれた（sender は MonitorItem）</summary>
        public event EventHandler onMonitorRelease;

        /// <summary>画面分割が選ばれた（sender は MonitorStyleWindow）</summary>
        public event EventHandler onSeparateChange;

        /// <summary>カメラがクリックされた（sender は CameraItem）</summary>
        public event RoutedEventHandler onCameraSelect;

        /// <summary>録画装置がクリックされた（sender は RecorderItem）</summary>
        public event RoutedEventHandler onDVRMultiScreenSelect;

        /// <summary>ユニット見出しがダブルクリックされた（sender は CameraUnitGroup）</summary>
        public event RoutedEventHandler onUnitTitleClicked;

        /// <summary>構成XMLに不正な項目があった</summary>
        public event EventHandler<RecvArg> onNotifyLogMessage;

        /// <summary>構成XMLを解析できなかった</summary>
        public event EventHandler<XmlAnalyzeArgs> onXmlAnalzeException;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainLeftPanel()
        {
            m_SimpleOpButton.Click += new RoutedEventHandler(m_SimpleOpButton_Click);
            m_Tabs.Items.Add(new TabItem { Header = "モニタ", Content = m_MonitorTree });
            m_Tabs.Items.Add(new TabItem { Header = "カメラ", Content = m_CameraTree });
            // SelectedIndex is set before the handler is attached, so the initial selection does
            // not write m_OpenMode.
            m_Tabs.SelectedIndex = 0;
            m_Tabs.SelectionChanged += new SelectionChangedEventHandler(m_Tabs_SelectionChanged);
            DockPanel dock = new DockPanel();
            // The area list and the button dock at the top in that order; the tabs, added last,
            // fill the rest.
            DockPanel.SetDock(m_AreaList, Dock.Top);
            DockPanel.SetDock(m_SimpleOpButton, Dock.Top);
            dock.Children.Add(m_AreaList);
            dock.Children.Add(m_SimpleOpButton);
            dock.Children.Add(m_Tabs);
            Content = dock;
            // Builds the simple operation tabs once; every simple operation window reuses them.
            buildSimpleOperation();
        }
        #endregion

        #region プロパティ
        /// <summary>XMLサーバ情報（表示ユニットは自ユニットに戻る）</summary>
        public XMLServerInfo XML_INFO
        {
            get { return m_XML; }
            set
            {
                m_XML = value;
                // The value must not be null; assigning it also resets the displayed unit to the
                // server info's own unit.
                m_NowUnitID = value.UnitID;
            }
        }

        /// <summary>エリア変更権限（"0" で変更できる）</summary>
        public string AreaChgRight { get; set; }

        /// <summary>モニタウィンドウ数（ホームモニタはこの数まで）</summary>
        public int CCNumber { get; set; }

        /// <summary>現在のエリア番号を得る関数</summary>
        public GetAreaNumberDelegate GetAreaNumberCall { get; set; }

        /// <summary>カメラ一覧（UnitID short, LogicalID int, Title, IPA（アナログは空）, Port int, HlsStatus int）</summary>
        public DataTable getCameraDataTable
        {
            get { return m_CameraTable; }
        }

        /// <summary>録画装置一覧（列はカメラ一覧と同じ）</summary>
        public DataTable getRecorderDataTable
        {
            get { return m_RecorderTable; }
        }

        /// <summary>表示中のユニット</summary>
        public short getNowSelectUnitID
        {
            get { return m_NowUnitID; }
        }
        #endregion

        #region エリア
        /// <summary>
        /// 自ユニットのエリア一覧を作る
        /// </summary>
        public void ScreenBuild_AreaPanel()
        {
            // Reads m_XML, so XML_INFO must be set before this call.
            AreaReBuildItem(m_XML.UnitID);
        }

        /// <summary>
        /// 指定ユニットを表示ユニットにしてエリア一覧を作り直す
        /// </summary>
        public void AreaReBuildItem(int unitID)
        {
            // The unit becomes the displayed unit, which also decides which unit group starts
            // expanded in the camera tree.
            m_NowUnitID = (short)unitID;
            m_AreaXml = loadXml(AreaStructure, unitID);
            if (unitID == m_XML.UnitID)
            {
                // m_HomeXml is replaced only when the own unit is loaded, so home monitors stay
                // this controller's while another unit's areas are shown; a failed own-unit load
                // sets it to null.
                m_HomeXml = m_AreaXml;
            }
            m_AreaList.Items.Clear();
            // A failed or unparsable load gives null here, and the list ends up empty.
            foreach (XElement area in m_AreaXml?.Elements("Area") ?? Enumerable.Empty<XElement>())
            {
                int id;
                int mapID;
                if (!tryId(area, "AreaNumber", out id))
                {
                    continue;
                }
                // MapID is -1 when the attribute is missing or not numeric.
                AreaItem item = new AreaItem { ID = id.ToString(), MapID = int.TryParse((string)area.Attribute("MapID"), out mapID) ? mapID : -1 };
                // クリックで選択は変えない（選択はMPUのエリア変更通知で変わる）
                TextBlock text = clickText(id.ToString() + " " + (string)area.Attribute("Title"), item, new MouseButtonEventHandler(areaText_MouseLeftButtonDown));
                // The map button's Tag carries the item so map_Click can read its area number.
                Button map = new Button { Content = "地図", Margin = new Thickness(4, 0, 0, 0), Tag = item };
                map.Click += new RoutedEventHandler(map_Click);
                item.Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { text, map } };
                m_AreaList.Items.Add(item);
            }
        }

        /// <summary>
        /// 起動時のエリアを選択表示する
        /// </summary>
        public void selectAreaItem(short areaNumber)
        {
            releaseNotSelectedItem(areaNumber);
        }

        /// <summary>
        /// 指定エリアだけを選択表示にする
        /// </summary>
        public void releaseNotSelectedItem(int areaNumber)
        {
            foreach (AreaItem item in m_AreaList.Items)
            {
                // Matching is by text, so area 5 selects the item with ID "5", and every other
                // item is deselected.
                item.IsSelected = item.ID == areaNumber.ToString();
            }
        }

        /// <summary>
        /// エリア項目にフォーカスを移す
        /// </summary>
        /// <param name="target">mode 0：エリア番号、mode 1：変更を取りやめた項目（現在のエリアに戻す）</param>
        /// <param name="mode">0:指定エリア 1:現在のエリア</param>
        public void focusSet(object target, int mode)
        {
            // Mode 1 goes back to the current area; otherwise target goes through Convert.ToInt32,
            // which gives 0 for null and throws for non-numeric text.
            int area = mode == 1 ? currentArea() : Convert.ToInt32(target);
            releaseNotSelectedItem(area);
            // Focus moves only when the area is in the list.
            findAreaItem(area)?.Focus();
        }
        #endregion

        #region モニタ
        /// <summary>
        /// エリアのモニタツリーを作る（ホームモニタと、エリアのモニタグループ）
        /// </summary>
        /// <param name="areaNumber">エリア番号</param>
        /// <param name="treeMode">0:グループ毎 1:一覧</param>
        public void ScreenBuild_MonitorTreePanel(int areaNumber, int treeMode)
        {
            m_AreaNumber = areaNumber;
            m_MonitorTreeMode = treeMode;
            // The old items are about to be removed, so the mark must not keep pointing at one of
            // them.
            m_MarkedMonitor = null;
            m_MonitorTree.Items.Clear();
            // Areas are matched on the text of the number; a missing area leaves area null, so
            // only home monitors appear, under a root titled with the number.
            XElement area = m_AreaXml?.Elements("Area").FirstOrDefault(a => (string)a.Attribute("AreaNumber") == areaNumber.ToString());
            // エリア見出しのクリックで現在のエリアの地図を出す
            TreeViewItem root = new TreeViewItem { IsExpanded = true };
            // The root's TextBlock has no Tag; root_MouseLeftButtonDown looks up the current area
            // instead.
            root.Header = clickText((string)area?.Attribute("Title") ?? areaNumber.ToString(), null, new MouseButtonEventHandler(root_MouseLeftButtonDown));
            m_MonitorTree.Items.Add(root);
            // Home monitors appear in every area: LogicalID 100, Count 3, Title A gives 100 "A-1",
            // 101 "A-2" and 102 "A-3", all with group HOME_MONITOR.
            foreach (XElement home in homeMonitors())
            {
                int id;
                if (tryId(home, "LogicalID", out id))
                {
                    ItemsControl parent = monitorGroup(root, (string)home.Attribute("Title"));
                    for (int ch = 0; ch < homeCount(home); ch++)
                    {
                        parent.Items.Add(newMonitorItem(id + ch, (string)home.Attribute("Title") + "-" + (ch + 1).ToString(), HomeGroup));
                    }
                }
            }
            // In group mode each MonitorGroup gets its own header even when titles repeat; in list
            // mode every monitor goes straight under the root.
            foreach (XElement group in area?.Elements("MonitorGroup") ?? Enumerable.Empty<XElement>())
            {
                string title = (string)group.Attribute("Title");
                ItemsControl parent = monitorGroup(root, title);
                foreach (XElement mon in group.Elements("Monitor"))
                {
                    int id;
                    if (tryId(mon, "LogicalID", out id))
                    {
                        parent.Items.Add(newMonitorItem(id, (string)mon.Attribute("Title"), title));
                    }
                }
            }
        }

        /// <summary>
        /// 選択中モニタの項目を太字にする（同じエリアのツリーを表示中の場合）
        /// </summary>
        /// <param name="monitorNumber">モニタ論理ID</param>
        /// <param name="bringIntoView">項目が見えるようにスクロールする</param>
        /// <param name="areaNumber">モニタのエリア番号</param>
        public void setMonItemBorderVisibility(string monitorNumber, bool bringIntoView, string areaNumber)
        {
            MonitorItem item = null;
            // A monitor of another area is not in this tree, so item stays null and mark only
            // removes the old bold.
            if (areaNumber == m_AreaNumber.ToString())
            {
                // The first match wins when the same ID appears both as a home screen and in a
                // group.
                item = itemsOf<MonitorItem>(m_MonitorTree).FirstOrDefault(i => i.LogicalID == monitorNumber);
            }
            mark(ref m_MarkedMonitor, item, bringIntoView);
        }

        /// <summary>
        /// モニタウィンドウの画面のモニタ論理ID
        /// </summary>
        /// <param name="ch">画面位置（0から）</param>
        /// <param name="windowNumber">モニタウィンドウ番号（1から）</param>
        /// <returns>モニタ論理ID（無い場合 -1）</returns>
        public short HomeMonitorId(int ch, int windowNumber)
        {
            int id;
            // Window is compared as text, so windowNumber 1 matches only Window="1".
            XElement home = homeMonitors().FirstOrDefault(h => (string)h.Attribute("Window") == windowNumber.ToString());
            // ch must lie in 0..Count-1: LogicalID 100 with Count 4 and ch 2 returns 102, while ch
            // 4 returns -1.
            if (home == null || !int.TryParse((string)home.Attribute("LogicalID"), out id) || ch < 0 || ch >= homeCount(home))
            {
                return -1;
            }
            return (short)(id + ch);
        }

        /// <summary>
        /// ホームモニタの画面位置
        /// </summary>
        /// <param name="monitorNumber">モニタ論理ID</param>
        /// <returns>画面位置（0から、ホームモニタでない場合 -1）</returns>
        public int HomeMonitorChannel(string monitorNumber)
        {
            int ch;
            // With LogicalID 100 and Count 4, monitor "102" gives 2; a non-numeric ID or one that
            // is not a home screen gives -1.
            return findHome(monitorNumber, out ch) != null ? ch : -1;
        }

        /// <summary>
        /// ホームモニタかどうか
        /// </summary>
        /// <param name="monitorNumber">モニタ論理ID</param>
        /// <param name="textlabel">ホームモニタ名、ホームモニタでない場合はモニタ名（不明なモニタは変更しない）</param>
        public bool isHomeMonitor(string monitorNumber, ref string textlabel)
        {
            int ch;
            XElement home = findHome(monitorNumber, out ch);
            if (home != null)
            {
                // Home screens get the label Title-n with n counted from 1, as in the monitor
                // tree.
                textlabel = (string)home.Attribute("Title") + "-" + (ch + 1).ToString();
                return true;
            }
            // Searches every area of the displayed unit's XML; an unknown monitor leaves textlabel
            // unchanged, and a Monitor without a Title sets it to null.
            XElement mon = m_AreaXml?.Descendants("Monitor").FirstOrDefault(m => (string)m.Attribute("LogicalID") == monitorNumber);
            if (mon != null)
            {
                textlabel = (string)mon.Attribute("Title");
            }
            return false;
        }
        #endregion

        #region カメラ・録画装置
        /// <summary>
        /// 全ユニットのカメラ・録画装置一覧を読み直してカメラツリーを作る
        /// </summary>
        /// <param name="treeMode">0:カメラと録画装置 1:カメラのみ 2:録画装置のみ</param>
        public void ScreenBuild_CameraTreePanel(int treeMode)
        {
            m_CameraTable.Clear();
            m_RecorderTable.Clear();
            m_Units.Clear();
            // An empty UnitIdList falls back to the own unit alone.
            m_Units.AddRange(m_XML.UnitIdList);
            if (m_Units.Count == 0)
            {
                m_Units.Add(m_XML.UnitID);
            }
            foreach (short unit in m_Units)
            {
                // A unit whose lists cannot be loaded adds no rows, and the other units still
                // load.
                fillTable(m_CameraTable, loadXml(CameraStructure, unit), "Camera", unit);
                fillTable(m_RecorderTable, loadXml(RecorderStructure, unit), "Recorder", unit);
            }
            // Rebuilds the tree from the freshly filled tables.
            ScreenRebuild_CameraTreePanel(treeMode);
        }

        /// <summary>
        /// 読込済みの一覧からカメラツリーを作り直す
        /// </summary>
        /// <param name="treeMode">0:カメラと録画装置 1:カメラのみ 2:録画装置のみ</param>
        public void ScreenRebuild_CameraTreePanel(int treeMode)
        {
            // Cleared because the items they point to are removed below.
            m_MarkedCamera = null;
            m_MarkedRecorder = null;
            m_CameraTree.Items.Clear();
            foreach (short unit in m_Units)
            {
                // Only the displayed unit's group starts expanded.
                CameraUnitGroup group = new CameraUnitGroup { UnitID = unit, IsExpanded = unit == m_NowUnitID };
                group.Header = clickText("Unit " + unit.ToString(), group, new MouseButtonEventHandler(group_MouseLeftButtonDown));
                if (treeMode != 2)
                {
                    // treeMode 0 lists cameras then recorders, 1 cameras only and 2 recorders
                    // only; the filter reads like "UnitID = 3".
                    foreach (DataRow row in m_CameraTable.Select("UnitID = " + unit.ToString()))
                    {
                        group.Items.Add(newCameraItem(row));
                    }
                }
                if (treeMode != 1)
                {
                    foreach (DataRow row in m_RecorderTable.Select("UnitID = " + unit.ToString()))
                    {
                        group.Items.Add(newRecorderItem(row));
                    }
                }
                m_CameraTree.Items.Add(group);
            }
        }

        /// <summary>
        /// 選択中モニタのカメラ・録画装置の項目を太字にする（-1 は無し）
        /// </summary>
        /// <param name="cameraID">カメラ番号</param>
        /// <param name="dvrID">録画装置番号</param>
        /// <param name="unitID">ユニットID</param>
        /// <param name="bringIntoView">項目が見えるようにスクロールする</param>
        public void setCamItemVisibility(int cameraID, int dvrID, int unitID, bool bringIntoView)
        {
            // An ID of -1 or an unknown ID finds no item, which clears the previous bold; camera
            // items hold UnitID as text, recorder items as an int.
            mark(ref m_MarkedCamera, itemsOf<CameraItem>(m_CameraTree).FirstOrDefault(c => c.UnitID == unitID.ToString() && c.LogicalID == cameraID), bringIntoView);
            mark(ref m_MarkedRecorder, itemsOf<RecorderItem>(m_CameraTree).FirstOrDefault(r => r.UnitID == unitID && r.DvrID == dvrID), bringIntoView);
        }

        /// <summary>
        /// 選択中モニタのカメラの項目をツリーで選択状態にする
        /// </summary>
        public void setCameraSelected()
        {
            if (m_MarkedCamera != null)
            {
                // Changes only the tree selection, which mark never touches.
                m_MarkedCamera.IsSelected = true;
            }
        }

        /// <summary>
        /// 一覧の機器状態（HlsStatus）をユニットの項目に反映する（0 以外は灰色）
        /// </summary>
        public void UpdateHlsStatus(short unitID)
        {
            // Status comes from the HlsStatus column of the tables, so the caller must update
            // those rows first; this method only recolours the items.
            foreach (CameraItem item in itemsOf<CameraItem>(m_CameraTree).Where(c => c.UnitID == unitID.ToString()))
            {
                showStatus(item, m_CameraTable, unitID, item.LogicalID);
            }
            foreach (RecorderItem item in itemsOf<RecorderItem>(m_CameraTree).Where(r => r.UnitID == unitID))
            {
                showStatus(item, m_RecorderTable, unitID, item.DvrID);
            }
        }

        /// <summary>
        /// ASR500 のカメラID表（カメラ項目のツールチップに出す）
        /// </summary>
        public void SetASR500CamID(DataTable dt)
        {
            // The table is read each time a camera tooltip opens, so a later call affects the next
            // tooltip shown.
            m_ASR500 = dt;
        }

        /// <summary>
        /// VI-SVR のカメラID表（カメラ項目のツールチップに出す）
        /// </summary>
        public void SetVISVRCamID(DataTable dt)
        {
            m_VISVR = dt;
        }

        /// <summary>
        /// 録画装置の履歴（録画装置項目のツールチップに出す）
        /// </summary>
        public void SetRecorderHistory(DataTable dt)
        {
            m_RecHistory = dt;
        }

        /// <summary>
        /// 前回の動作モードのタブを開く
        /// </summary>
        public void ChgOpenMode()
        {
            // Setting SelectedIndex raises SelectionChanged, whose handler writes the same mode
            // back.
            m_Tabs.SelectedIndex = m_OpenMode == openmode.CAMERA ? 1 : 0;
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// 機器一覧の表を作る
        /// </summary>
        private static DataTable newDeviceTable()
        {
            DataTable table = new DataTable();
            // The column types fix the casts used elsewhere: UnitID is read as short and LogicalID
            // as int.
            table.Columns.Add("UnitID", typeof(short));
            table.Columns.Add("LogicalID", typeof(int));
            table.Columns.Add("Title", typeof(string));
            table.Columns.Add("IPA", typeof(string));
            table.Columns.Add("Port", typeof(int));
            table.Columns.Add("HlsStatus", typeof(int));
            return table;
        }

        /// <summary>
        /// ストラクチャリストを読む（取得できない場合 null、解析できない場合は onXmlAnalzeException）
        /// </summary>
        private XElement loadXml(int type, int unitID)
        {
            ResultDat result = m_XML.getStructureList(type, 0, unitID);
            // Only ErrorCode -1 counts as unavailable; with any other code XmlData is still
            // parsed.
            if (result.ErrorCode == -1)
            {
                return null;
            }
            try
            {
                return XElement.Parse(result.XmlData);
            }
            catch (Exception ex)
            {
                if (onXmlAnalzeException != null)
                {
                    // The error is reported with structure type and unit, as in
                    // "[LPanel]structure4 Unit[2] ...", and the list is then treated as missing.
                    onXmlAnalzeException(this, new XmlAnalyzeArgs("[LPanel]structure" + type.ToString() + " Unit[" + unitID.ToString() + "] " + ex.Message));
                }
                return null;
            }
        }

        /// <summary>
        /// 要素の数値属性を読む（数値でなければ onNotifyLogMessage）
        /// </summary>
        private bool tryId(XElement element, string attr, out int id)
        {
            if (int.TryParse((string)element.Attribute(attr), out id))
            {
                return true;
            }
            // A missing attribute prints empty brackets; id is 0 after the failed parse.
            RecvArg arg = new RecvArg(EventArgs.Empty, "[LPanel]invalid " + element.Name.LocalName + " " + attr + "[" + (string)element.Attribute(attr) + "]");
            arg.LogLevel = LogLevel.ERROR;
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(this, arg);
            }
            return false;
        }

        /// <summary>
        /// クリックを受ける見出し（Tag は見出しの項目）
        /// </summary>
        private static TextBlock clickText(string text, object tag, MouseButtonEventHandler onClick)
        {
            // Tag links the header back to its item, which the click handlers cast from sender.
            TextBlock block = new TextBlock { Text = text, Tag = tag };
            block.MouseLeftButtonDown += onClick;
            return block;
        }

        /// <summary>
        /// 項目の見出しを太字にして前の項目を戻す
        /// </summary>
        private static void mark<T>(ref T marked, T item, bool bringIntoView) where T : TreeViewItem
        {
            // Headers are the TextBlocks made by clickText; passing null as item only removes the
            // old bold.
            if (marked != null)
            {
                ((TextBlock)marked.Header).FontWeight = FontWeights.Normal;
            }
            marked = item;
            // The new item is stored even when null, so the next call has nothing to unbold.
            if (item != null)
            {
                ((TextBlock)item.Header).FontWeight = FontWeights.Bold;
                // Only the direct parent is expanded before the item is scrolled into view.
                if (bringIntoView)
                {
                    (item.Parent as TreeViewItem)?.SetValue(TreeViewItem.IsExpandedProperty, true);
                    item.BringIntoView();
                }
            }
        }

        /// <summary>
        /// ツリーの項目を深さ優先で列挙する
        /// </summary>
        private static IEnumerable<T> itemsOf<T>(ItemsControl parent) where T : class
        {
            // Enumerated lazily, so callers such as FirstOrDefault stop at the first match.
            foreach (object child in parent.Items)
            {
                // Each matching item is yielded before its children; TreeViewItem is an
                // ItemsControl, so the walk reaches every level.
                T item = child as T;
                if (item != null)
                {
                    yield return item;
                }
                ItemsControl nested = child as ItemsControl;
                if (nested != null)
                {
                    foreach (T sub in itemsOf<T>(nested))
                    {
                        yield return sub;
                    }
                }
            }
        }

        /// <summary>
        /// 現在のエリア番号
        /// </summary>
        private int currentArea()
        {
            // The caller's delegate wins; without it the area of the last built monitor tree is
            // used.
            return GetAreaNumberCall != null ? GetAreaNumberCall() : m_AreaNumber;
        }

        /// <summary>
        /// エリア番号の項目
        /// </summary>
        private AreaItem findAreaItem(int areaNumber)
        {
            return m_AreaList.Items.OfType<AreaItem>().FirstOrDefault(i => i.ID == areaNumber.ToString());
        }

        /// <summary>
        /// このコントローラのモニタウィンドウ（1..CCNumber）のホームモニタ
        /// </summary>
        private IEnumerable<XElement> homeMonitors()
        {
            int window;
            // The query is lazy, so m_HomeXml, ControllerID and CCNumber are read each time it is
            // enumerated; with CCNumber 0 nothing matches.
            return (m_HomeXml?.Elements("HomeMonitor") ?? Enumerable.Empty<XElement>()).Where(h =>
                (string)h.Attribute("ControllerID") == m_XML.ControllerID.ToString()
                && int.TryParse((string)h.Attribute("Window"), out window) && window >= 1 && window <= CCNumber);
        }

        /// <summary>
        /// ホームモニタの画面数
        /// </summary>
        private static int homeCount(XElement home)
        {
            int count;
            // A Count above 16 is capped (20 gives 16), a missing or non-numeric Count gives 16,
            // and a negative Count gives no screens in the callers' loops.
            return int.TryParse((string)home.Attribute("Count"), out count) ? Math.Min(count, MaxHomeScreens) : MaxHomeScreens;
        }

        /// <summary>
        /// モニタを画面に持つホームモニタ
        /// </summary>
        private XElement findHome(string monitorNumber, out int ch)
        {
            int mon;
            int id;
            ch = -1;
            if (!int.TryParse(monitorNumber, out mon))
            {
                return null;
            }
            foreach (XElement home in homeMonitors())
            {
                // The range is [LogicalID, LogicalID + count); the first home monitor whose range
                // holds the ID wins.
                if (int.TryParse((string)home.Attribute("LogicalID"), out id) && mon >= id && mon < id + homeCount(home))
                {
                    ch = mon - id;
                    return home;
                }
            }
            return null;
        }

        /// <summary>
        /// モニタ項目の親（グループ毎の形式ではグループ見出しを作る）
        /// </summary>
        private ItemsControl monitorGroup(TreeViewItem root, string title)
        {
            // List mode (1) puts monitors straight under the root; group mode makes a new header
            // on each call.
            if (m_MonitorTreeMode == 1)
            {
                return root;
            }
            TreeViewItem group = new TreeViewItem { Header = title, IsExpanded = true };
            root.Items.Add(group);
            return group;
        }

        /// <summary>
        /// モニタ項目（クリック：選択、ダブルクリック：ロック、メニュー：解除・画面分割）
        /// </summary>
        private MonitorItem newMonitorItem(int id, string title, string group)
        {
            // Title holds the group name, HOME_MONITOR for home screens, not the monitor's own
            // title.
            MonitorItem item = new MonitorItem { LogicalID = id.ToString(), Title = group };
            item.Header = clickText(id.ToString() + " " + title, item, new MouseButtonEventHandler(monitorItem_MouseLeftButtonDown));
            MenuItem release = new MenuItem { Header = "ロック解除", Tag = item };
            release.Click += new RoutedEventHandler(release_Click);
            // The display title travels with the item as the fallback label for the split window.
            MenuItem style = new MenuItem { Header = "画面分割", Tag = Tuple.Create(item, title) };
            style.Click += new RoutedEventHandler(style_Click);
            item.ContextMenu = new ContextMenu { ItemsSource = new[] { release, style } };
            return item;
        }

        /// <summary>
        /// ストラクチャリストの機器を一覧に加える（機器状態は前回保存した値）
        /// </summary>
        private void fillTable(DataTable table, XElement root, string element, short unit)
        {
            foreach (XElement dev in root?.Elements(element) ?? Enumerable.Empty<XElement>())
            {
                int id;
                int port;
                int status;
                if (!tryId(dev, "LogicalID", out id))
                {
                    continue;
                }
                if (element == "Camera")
                {
                    // Status is the value saved in the server info, not a live reading.
                    m_XML.getHlsStsCamFromXML(unit, id, out status);
                }
                else
                {
                    m_XML.getHlsStsRecFromXML(unit, id, out status);
                }
                // Port stays 0 when missing or non-numeric; a missing Title or IPA becomes an
                // empty string, and an empty IPA shows as Analog in the tooltip.
                int.TryParse((string)dev.Attribute("Port"), out port);
                table.Rows.Add(unit, id, (string)dev.Attribute("Title") ?? string.Empty, (string)dev.Attribute("IPA") ?? string.Empty, port, status);
            }
        }

        /// <summary>
        /// カメラ項目（クリック：選択中モニタに表示）
        /// </summary>
        private CameraItem newCameraItem(DataRow row)
        {
            short unit = (short)row["UnitID"];
            int id = (int)row["LogicalID"];
            // With non-global numbering, unit 3 and camera 12 give CameraLID 300012.
            CameraItem item = new CameraItem { UnitID = unit.ToString(), LogicalID = id, CameraLID = m_XML.isGlobal ? id : unit * 100000 + id, Tag = row };
            item.Header = clickText(id.ToString("D4") + " " + (string)row["Title"], item, new MouseButtonEventHandler(cameraItem_MouseLeftButtonDown));
            // An empty tooltip is set so that WPF raises ToolTipOpening; the handler then puts in
            // the real text.
            item.ToolTip = string.Empty;
            item.ToolTipOpening += new ToolTipEventHandler(cameraItem_ToolTipOpening);
            // Status is read from m_CameraTable, so the tables must be filled before any item is
            // made.
            showStatus(item, m_CameraTable, unit, id);
            return item;
        }

        /// <summary>
        /// 録画装置項目（クリック：選択中モニタに表示）
        /// </summary>
        private RecorderItem newRecorderItem(DataRow row)
        {
            short unit = (short)row["UnitID"];
            int id = (int)row["LogicalID"];
            RecorderItem item = new RecorderItem { UnitID = unit, DvrID = id, Tag = row };
            item.Header = clickText((string)row["Title"], item, new MouseButtonEventHandler(recorderItem_MouseLeftButtonDown));
            item.ToolTip = string.Empty;
            item.ToolTipOpening += new ToolTipEventHandler(recorderItem_ToolTipOpening);
            showStatus(item, m_RecorderTable, unit, id);
            return item;
        }

        /// <summary>
        /// 一覧の機器状態を項目に出す（0 以外は灰色）
        /// </summary>
        private static void showStatus(TreeViewItem item, DataTable table, short unit, int id)
        {
            int status = 0;
            // Rows are looked up by unit and ID; with no row the status stays 0 and the item is
            // black.
            DataRow[] rows = table.Select("UnitID = " + unit.ToString() + " AND LogicalID = " + id.ToString());
            if (rows.Length > 0)
            {
                int.TryParse(rows[0]["HlsStatus"].ToString(), out status);
            }
            ((TextBlock)item.Header).Foreground = status == 0 ? Brushes.Black : Brushes.Gray;
        }

        /// <summary>
        /// 簡易操作ボタン：簡易操作画面を開く
        /// </summary>
        private void m_SimpleOpButton_Click(object sender, RoutedEventArgs e)
        {
            showSimpleOperation();
        }

        /// <summary>
        /// モニタ・カメラのタブの切替：開いているタブを覚える（中の一覧の選択は除く）
        /// </summary>
        private void m_Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selectors inside the tabs can raise it too;
            // only the tab control's own change is stored, index 0 as MONITOR and 1 as CAMERA.
            if (e.Source == m_Tabs)
            {
                m_OpenMode = (openmode)m_Tabs.SelectedIndex;
            }
        }

        /// <summary>
        /// エリアのクリック：エリアが選ばれたことを知らせる（一覧の選択は変えない）
        /// </summary>
        private void areaText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AreaItem item = (AreaItem)((TextBlock)sender).Tag;
            // Handled stops the press from reaching the ListBoxItem, so the list selection is left
            // to releaseNotSelectedItem.
            e.Handled = true;
            if (onAreaSelect != null)
            {
                onAreaSelect(item, e);
            }
        }

        /// <summary>
        /// エリアの地図ボタン：エリアの地図表示を求める
        /// </summary>
        private void map_Click(object sender, RoutedEventArgs e)
        {
            AreaItem item = (AreaItem)((Button)sender).Tag;
            if (MapChange != null)
            {
                // The area number is passed as the RecvArg text.
                MapChange(item, new RecvArg(e, item.ID));
            }
        }

        /// <summary>
        /// エリア見出しのクリック：現在のエリアの地図表示を求める
        /// </summary>
        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the current area, not necessarily the one the tree was built for; nothing is
            // raised if that area is not in the list.
            AreaItem item = findAreaItem(currentArea());
            if (item != null)
            {
                if (MapChange != null)
                {
                    MapChange(item, new RecvArg(e, item.ID));
                }
            }
        }

        /// <summary>
        /// ユニット見出しのダブルクリック：知らせる
        /// </summary>
        private void group_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CameraUnitGroup group = (CameraUnitGroup)((TextBlock)sender).Tag;
            // Only a double click raises the event.
            if (e.ClickCount == 2)
            {
                if (onUnitTitleClicked != null)
                {
                    onUnitTitleClicked(group, e);
                }
            }
        }

        /// <summary>
        /// モニタのクリック：選択を、ダブルクリック：ロックを知らせる
        /// </summary>
        private void monitorItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MonitorItem item = (MonitorItem)((TextBlock)sender).Tag;
            // The first press of a double click arrives with ClickCount 1, so a double click
            // raises select and then lock.
            if (e.ClickCount == 2)
            {
                if (onMonitorLock != null)
                {
                    onMonitorLock(item, e);
                }
            }
            else
            {
                if (onMonitorSelect != null)
                {
                    onMonitorSelect(item, e);
                }
            }
        }

        /// <summary>
        /// モニタのメニュー「ロック解除」：知らせる
        /// </summary>
        private void release_Click(object sender, RoutedEventArgs e)
        {
            MonitorItem item = (MonitorItem)((MenuItem)sender).Tag;
            if (onMonitorRelease != null)
            {
                onMonitorRelease(item, e);
            }
        }

        /// <summary>
        /// モニタのメニュー「画面分割」：モニタを選択して画面分割の画面を開く
        /// </summary>
        private void style_Click(object sender, RoutedEventArgs e)
        {
            Tuple<MonitorItem, string> target = (Tuple<MonitorItem, string>)((MenuItem)sender).Tag;
            MonitorItem item = target.Item1;
            // 分割は選択中のモニタに掛かるので先に選択する
            if (onMonitorSelect != null)
            {
                onMonitorSelect(item, e);
            }
            string label = target.Item2;
            // A new split window is opened for every request.
            MonitorStyleWindow window = new MonitorStyleWindow { Owner = Window.GetWindow(this) };
            // isHomeMonitor may replace the label with the home screen name or the monitor title;
            // any monitor that is not a home screen is treated as receiver output.
            window.SelectMonitorID(isHomeMonitor(item.LogicalID, ref label) ? MonDevice.HOME : MonDevice.RX);
            window.TextLable = item.LogicalID + " " + label;
            window.onMonitoDivided += new RoutedEventHandler(window_onMonitoDivided);
            window.Show();
        }

        /// <summary>
        /// 画面分割の画面で分割が選ばれた：知らせる（sender は MonitorStyleWindow）
        /// </summary>
        private void window_onMonitoDivided(object sender, RoutedEventArgs e)
        {
            if (onSeparateChange != null)
            {
                onSeparateChange(sender, e);
            }
        }

        /// <summary>
        /// カメラのクリック：知らせる
        /// </summary>
        private void cameraItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CameraItem item = (CameraItem)((TextBlock)sender).Tag;
            if (onCameraSelect != null)
            {
                onCameraSelect(item, e);
            }
        }

        /// <summary>
        /// カメラのツールチップ：カメラのアドレスと録画装置側のカメラIDを出す
        /// </summary>
        private void cameraItem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            CameraItem item = (CameraItem)sender;
            DataRow row = (DataRow)item.Tag;
            short unit = (short)row["UnitID"];
            int id = (int)row["LogicalID"];
            // An empty IPA means an analog camera; otherwise the tip shows the address and port.
            string tip = string.IsNullOrEmpty((string)row["IPA"]) ? "Analog" : (string)row["IPA"] + ":" + row["Port"].ToString();
            // 録画装置側のカメラID（ASR500 / VI-SVR）
            ASM970.Lib.RemoteTransObject.clsRecorder rec = m_XML.getRecorderInfo(unit, id);
            // Without recorder info the tip shows only the camera line.
            if (rec != null)
            {
                string asr = XMLServerInfo.getASR500CameraID((short)rec.ChNo, rec.IPAddr, m_ASR500);
                string vis = XMLServerInfo.getVISVRCameraID((short)rec.ChNo, rec.IPAddr, m_VISVR);
                // IDs from the two stored camera ID tables are appended only when they are not
                // empty.
                tip += "\nRecorder " + rec.IPAddr + ":" + rec.PortNo.ToString() + " CH" + rec.ChNo.ToString()
                    + (asr.Length > 0 ? " ASR500[" + asr + "]" : string.Empty) + (vis.Length > 0 ? " VI-SVR[" + vis + "]" : string.Empty);
            }
            item.ToolTip = tip;
        }

        /// <summary>
        /// 録画装置のクリック：知らせる
        /// </summary>
        private void recorderItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RecorderItem item = (RecorderItem)((TextBlock)sender).Tag;
            if (onDVRMultiScreenSelect != null)
            {
                onDVRMultiScreenSelect(item, e);
            }
        }

        /// <summary>
        /// 録画装置のツールチップ：録画装置のアドレスと履歴（本線・予備）を出す
        /// </summary>
        private void recorderItem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            RecorderItem item = (RecorderItem)sender;
            DataRow row = (DataRow)item.Tag;
            short unit = (short)row["UnitID"];
            int id = (int)row["LogicalID"];
            // The first line is the recorder's own address and port from its table row.
            string tip = (string)row["IPA"] + ":" + row["Port"].ToString();
            // 録画装置の履歴（本線・予備）
            if (m_RecHistory != null)
            {
                // History rows are matched on UnitID and RecIDLID; each adds one line with its
                // period and its main and backup addresses.
                foreach (DataRow hist in m_RecHistory.Select("UnitID = " + unit.ToString() + " AND RecIDLID = " + id.ToString()))
                {
                    tip += "\n" + hist["StartTime"].ToString() + "-" + hist["EndTime"].ToString() + " Main " + hist["MainIPA"].ToString() + ":" + hist["MainPort"].ToString()
                        + " Backup " + hist["BackupIPA"].ToString() + ":" + hist["BackupPort"].ToString();
                }
            }
            item.ToolTip = tip;
        }
        #endregion
    }
}
