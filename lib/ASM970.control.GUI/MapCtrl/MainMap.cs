/*
 * Draws one unit's maps as a canvas with a background image and positioned icons, and turns
 * clicks, list selections and drags into events for the host. setXML loads the map and alarm
 * structure lists, refills the map list and clears the view. The MapViewChg methods pick a map,
 * and every state change ends in drawMap, which rebuilds the whole canvas from m_Maps,
 * m_IconLevels and the camera table. Alarm marks are kept in m_IconLevels under "TYPE:ID" keys and
 * are drawn only when the shown unit is the XML server's own unit. MapXMLSetup must run first,
 * because load reads m_XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using ASM970.control.GUI.LPanel;
using ASM970.Lib.Alarm;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;

namespace ASM970.control.GUI.MapCtrl
{
    #region イベント引数
    /// <summary>
    /// 地図の切替要求
    /// </summary>
    public class MapIDArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public MapIDArg(int mapid)
        {
            this.mapid = mapid;
        }

        /// <summary>地図ID（-1 は既定の地図）</summary>
        public int mapid { get; private set; }
    }

    /// <summary>
    /// 地図のアイコンがクリックされた
    /// </summary>
    public class RecvCamIDArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public RecvCamIDArg(int myIconID, string myIconType)
        {
            MyIconID = myIconID;
            MyIconType = myIconType;
        }

        /// <summary>カメラ番号（"CAM"）または地図ID（"MAP"）</summary>
        public int MyIconID { get; private set; }

        /// <summary>アイコン種別（"CAM" / "MAP"）</summary>
        public string MyIconType { get; private set; }
    }

    /// <summary>
    /// 地図からのログ出力依頼
    /// </summary>
    public class myLogRecvArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public myLogRecvArg(string myMes, LogLevel logLevel)
        {
            MyMes = myMes;
            LogLevel = logLevel;
        }

        /// <summary>メッセージ</summary>
        public string MyMes { get; private set; }

        /// <summary>ログレベル</summary>
        public LogLevel LogLevel { get; private set; }
    }
    #endregion

    /// <summary>
    /// 地図上のカメラアイコン（ドラッグ中はカメラの画像を出す）
    /// </summary>
    public class CameraIcon : Border
    {
        /// <summary>通常の表示</summary>
        private readonly TextBlock m_Text;

        /// <summary>コンストラクタ</summary>
        public CameraIcon(int camIconID, string title)
        {
            // The text child is kept in m_Text so EndDragging can put it back after
            // SetDraggingImage replaces Child.
            CamIconID = camIconID;
            m_Text = new TextBlock { Text = title };
            Child = m_Text;
        }

        /// <summary>カメラ番号</summary>
        public int CamIconID { get; private set; }

        /// <summary>ドラッグ中の画像の合わせ方</summary>
        internal Stretch DragStretch { get; set; }

        /// <summary>左ボタンが押されている（離せばクリック、動かせばドラッグ）</summary>
        internal bool Pressed { get; set; }

        /// <summary>左ボタンを押した位置</summary>
        internal Point PressPoint { get; set; }

        /// <summary>
        /// ドラッグ中に出す画像（null は通常の表示のまま）
        /// </summary>
        public void SetDraggingImage(ImageSource image)
        {
            // A null image leaves the text showing. Otherwise the image is twice the icon's
            // rendered size: a 40×20 icon shows an 80×40 image, fitted with DragStretch.
            if (image != null)
            {
                Child = new Image { Source = image, Width = ActualWidth * 2, Height = ActualHeight * 2, Stretch = DragStretch };
            }
        }

        /// <summary>
        /// ドラッグが終わったら通常の表示に戻す
        /// </summary>
        internal void EndDragging()
        {
            Child = m_Text;
        }
    }

    /// <summary>
    /// 地図：ユニットの地図（ストラクチャリスト種別2）にカメラ・アラーム・地図リンクのアイコンを置き、アラームの出ているアイコンに印を付ける。
    /// &lt;Map MapID Title Image（実行フォルダからの画像ファイル） Satellite（"1" は衛星図面）&gt;&lt;Icon Type（CAM / ALM / MAP） ID X Y/&gt;&lt;/Map&gt;。
    /// カメラアイコンはクリックで選択、ドラッグで文字列 "ユニットID,カメラ番号" を運ぶ。
    /// </summary>
    public class MainMap : UserControl
    {
        #region 定数
        /// <summary>地図構成のストラクチャリスト種別</summary>
        private const int MapStructure = 2;

        /// <summary>アラーム属性のストラクチャリスト種別</summary>
        private const int AlarmStructure = 7;

        /// <summary>印の色（0:無し 1:アラーム 2:選択中のアラーム）</summary>
        private static readonly Brush[] LevelBrushes = { Brushes.Gray, Brushes.Red, Brushes.Magenta };
        #endregion

        #region メンバ
        /// <summary>XMLサーバ情報</summary>
        private XMLServerInfo m_XML;

        /// <summary>表示ユニットの地図構成</summary>
        private XElement m_Maps;

        /// <summary>表示ユニットのアラーム属性</summary>
        private XElement m_Alarms;

        /// <summary>表示中の地図（-1 は無し）</summary>
        private int m_MapID = -1;

        /// <summary>アイコンの幅</summary>
        private double m_IconSize = 32;

        /// <summary>地図一覧の更新中（選択イベントを出さない）</summary>
        private bool m_Updating;

        /// <summary>アイコン（"CAM:番号" / "ALM:番号"）の印</summary>
        private readonly Dictionary<string, int> m_IconLevels = new Dictionary<string, int>();

        /// <summary>地図を描く面</summary>
        private readonly Canvas m_Canvas = new Canvas();

        /// <summary>地図一覧</summary>
        private readonly ComboBox m_MapList = new ComboBox { MinWidth = 160 };
        #endregion

        #region イベント
        /// <summary>カメラ・地図リンクのアイコンがクリックされた</summary>
        public event EventHandler<RecvCamIDArg> MyCamIconClick;

        /// <summary>地図一覧で地図が選ばれた（既定の地図ボタンは -1）</summary>
        public event EventHandler<MapIDArg> MyMapChange;

        /// <summary>ログ出力依頼</summary>
        public event EventHandler<myLogRecvArg> onNotifyLogMessage;

        /// <summary>カメラアイコンのドラッグ開始：画像が必要（sender は CameraIcon）</summary>
        public event EventHandler requireGetImage;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainMap()
        {
            Button home = new Button { Content = "既定の地図", Margin = new Thickness(4, 0, 0, 0) };
            home.Click += new RoutedEventHandler(home_Click);
            m_MapList.SelectionChanged += new SelectionChangedEventHandler(m_MapList_SelectionChanged);
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal, Children = { m_MapList, home } };
            DockPanel.SetDock(bar, Dock.Top);
            DockPanel dock = new DockPanel();
            dock.Children.Add(bar);
            dock.Children.Add(new ScrollViewer { Content = m_Canvas, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = dock;
        }
        #endregion

        #region プロパティ
        /// <summary>表示ユニット</summary>
        public short UnitID { get; set; }

        /// <summary>カメラ一覧（UnitID, LogicalID, Title, HlsStatus：名前と機器状態に使う）</summary>
        public DataTable GlobalCamTable { get; set; }

        /// <summary>モニタ操作設定（ドラッグ中の画像の合わせ方）</summary>
        public ClsMonitorControlCustomInfo MonitorControlCustomizeSetting { get; set; }

        /// <summary>既定の地図（地図構成の先頭の地図。無い場合 -1）</summary>
        public int DefaultMapID
        {
            // maps() has already dropped maps whose MapID is not integer text, so this cast sees
            // only valid IDs. With no maps, DefaultIfEmpty yields -1.
            get { return maps().Select(m => (int)m.Attribute("MapID")).DefaultIfEmpty(-1).First(); }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// XMLサーバ情報を受け取り自ユニットの地図を読む
        /// </summary>
        public void MapXMLSetup(XMLServerInfo xml)
        {
            // m_XML is assigned before setXML because load calls m_XML.getStructureList.
            m_XML = xml;
            UnitID = xml.UnitID;
            opeSetIconSize();
            setXML(UnitID);
        }

        /// <summary>
        /// ユニットの地図構成とアラーム属性を読み直す（表示は消える）
        /// </summary>
        public void setXML(short unitID)
        {
            // Either load may return null. maps() and iconKey treat a null element as having no
            // maps or no alarms.
            m_Maps = load(MapStructure, unitID);
            m_Alarms = load(AlarmStructure, unitID);
            // Clearing and refilling the list can fire SelectionChanged, so m_Updating keeps
            // MyMapChange from being raised meanwhile.
            m_Updating = true;
            m_MapList.Items.Clear();
            foreach (XElement map in maps())
            {
                m_MapList.Items.Add(new ComboBoxItem { Content = (string)map.Attribute("Title"), Tag = (int)map.Attribute("MapID") });
            }
            m_Updating = false;
            // Resets the shown map so the drawMap below clears the canvas until a MapViewChg
            // method picks a map.
            m_MapID = -1;
            drawMap();
        }

        /// <summary>
        /// 地図を表示する
        /// </summary>
        /// <returns>地図が無い場合 false</returns>
        public bool MapViewChgFromMapID(int mapID)
        {
            // An unknown ID leaves the current map and the list selection untouched, and is only
            // logged at DEBUG.
            if (!maps().Any(m => (int)m.Attribute("MapID") == mapID))
            {
                notify("[MapCtrl]Map not found Unit[" + UnitID.ToString() + "] MapID[" + mapID.ToString() + "]", LogLevel.DEBUG);
                return false;
            }
            m_MapID = mapID;
            // Setting SelectedItem here would otherwise raise MyMapChange back to the host. The
            // First lookup always finds an item, because setXML added one item per map from the
            // same maps() sequence and m_Maps changes only there.
            m_Updating = true;
            m_MapList.SelectedItem = m_MapList.Items.OfType<ComboBoxItem>().First(i => (int)i.Tag == mapID);
            m_Updating = false;
            drawMap();
            return true;
        }

        /// <summary>
        /// カメラのアイコンがある地図を表示する
        /// </summary>
        /// <param name="cameraID">カメラ番号（ユニット番号×100000＋カメラ番号も可）</param>
        public void MapViewChgFromCamID(int cameraID)
        {
            // Accepts both numbering forms. With UnitID 3, cameraID 300012 gives plain "12", so an
            // icon ID of "300012" or "12" matches. cameraID 12 gives "-299988" and matches only
            // the raw "12".
            string plain = (cameraID - UnitID * 100000).ToString();
            // The first map in document order that has a matching CAM icon wins. If none matches,
            // the view is left unchanged.
            XElement map = maps().FirstOrDefault(m => m.Elements("Icon").Any(i => (string)i.Attribute("Type") == "CAM"
                && ((string)i.Attribute("ID") == cameraID.ToString() || (string)i.Attribute("ID") == plain)));
            if (map != null)
            {
                MapViewChgFromMapID((int)map.Attribute("MapID"));
            }
        }

        /// <summary>
        /// 衛星図面を表示する
        /// </summary>
        public void MapViewChgSatelite()
        {
            // Only a Satellite value of exactly "1" counts. The first such map is shown, and
            // nothing changes if there is none.
            XElement map = maps().FirstOrDefault(m => (string)m.Attribute("Satellite") == "1");
            if (map != null)
            {
                MapViewChgFromMapID((int)map.Attribute("MapID"));
            }
        }

        /// <summary>
        /// カメラアイコンの印を変える
        /// </summary>
        /// <param name="alarmSrcID">アラーム発生元のカメラ番号</param>
        /// <param name="level">0:無し 1:アラーム 2:選択中のアラーム</param>
        public void opeIconStChg(int alarmSrcID, int level)
        {
            // Marks are stored per key and survive map switches, because drawMap looks them up for
            // whichever map is shown. setReceivedAlarm later replaces all of them.
            m_IconLevels["CAM:" + alarmSrcID.ToString()] = level;
            drawMap();
        }

        /// <summary>
        /// アラーム（接点・センサ）アイコンの印を変える
        /// </summary>
        /// <param name="alarmID">アラームID</param>
        /// <param name="level">0:無し 1:アラーム 2:選択中のアラーム</param>
        public void opeIconStaChgIO(int alarmID, int level)
        {
            m_IconLevels["ALM:" + alarmID.ToString()] = level;
            drawMap();
        }

        /// <summary>
        /// 発生中のアラームでアイコンの印を付け直す。設定で地図切替が有効なら最後のアラームの地図を出す
        /// </summary>
        /// <param name="alarm">発生中のアラーム</param>
        /// <param name="setting">アラーム設定</param>
        /// <param name="selectedAlarmID">選択中のアラーム</param>
        public void setReceivedAlarm(ref ClsAlarm alarm, AlarmSettingData setting, int selectedAlarmID)
        {
            string lastKey = null;
            // Clearing first makes the current alarm list the only source of marks, dropping any
            // set earlier by opeIconStChg or opeIconStaChgIO.
            m_IconLevels.Clear();
            // The list object itself is locked while it is enumerated, so code taking the same
            // lock cannot change it during the loop.
            lock (alarm.AlarmList)
            {
                foreach (AlarmData data in alarm.AlarmList)
                {
                    string key = iconKey(data);
                    if (key != null)
                    {
                        // Alarms on the same icon share a key, and the last one processed sets its
                        // level. lastKey ends as the key of the last alarm that maps to an icon.
                        m_IconLevels[key] = data.nAlarmID == selectedAlarmID ? 2 : 1;
                        lastKey = key;
                    }
                }
            }
            // If no alarm mapped to an icon, lastKey stays null and no "Type:ID" string equals it,
            // so map is null and the view does not switch.
            XElement map = maps().FirstOrDefault(m => m.Elements("Icon").Any(i => (string)i.Attribute("Type") + ":" + (string)i.Attribute("ID") == lastKey));
            // The map switch happens only when the setting's Map value is 1. The drawMap below
            // still shows the new marks when no switch happens.
            if (setting != null && setting.Map == 1 && map != null)
            {
                MapViewChgFromMapID((int)map.Attribute("MapID"));
            }
            drawMap();
        }

        /// <summary>
        /// アイコンを置き直す（画面の大きさが変わった後）
        /// </summary>
        public void SetReArrangeIcon()
        {
            drawMap();
        }

        /// <summary>
        /// アイコンの幅を設定（レジストリ Map\IconWidth、16..64、既定32）から読み直す
        /// </summary>
        public void opeSetIconSize()
        {
            // Per the summary, 32 is the default and 16..64 the allowed range. The new width takes
            // effect at once through the redraw.
            m_IconSize = new ClsRegAccess().getRegData(@"SOFTWARE\Lorvolin\ASM970\Map", "IconWidth", 32, 16, 64);
            drawMap();
        }

        /// <summary>
        /// カメラ一覧の機器状態を表示中のユニットのアイコンに反映する
        /// </summary>
        public void UpdateHlsStatus(short unitID)
        {
            // Status changes for other units are ignored. drawMap re-reads HlsStatus from
            // GlobalCamTable through newCameraIcon.
            if (unitID == UnitID)
            {
                drawMap();
            }
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// ストラクチャリストを読む（読めない場合 null）
        /// </summary>
        private XElement load(int type, short unitID)
        {
            // An ErrorCode of -1 yields null without logging. A parse failure is logged at ERROR
            // and also yields null.
            ResultDat result = m_XML.getStructureList(type, 0, unitID);
            try
            {
                return result.ErrorCode == -1 ? null : XElement.Parse(result.XmlData);
            }
            catch (Exception ex)
            {
                notify("[MapCtrl]structure" + type.ToString() + " Unit[" + unitID.ToString() + "] " + ex.Message, LogLevel.ERROR);
                return null;
            }
        }

        /// <summary>
        /// ログ出力を依頼する
        /// </summary>
        private void notify(string message, LogLevel level)
        {
            if (onNotifyLogMessage != null)
            {
                onNotifyLogMessage(this, new myLogRecvArg(message, level));
            }
        }

        /// <summary>
        /// 地図ID のある地図
        /// </summary>
        private IEnumerable<XElement> maps()
        {
            int id;
            // A null m_Maps becomes an empty sequence, and Map elements whose MapID is missing or
            // not an integer are skipped. This means the (int) casts that callers apply to MapID
            // only ever see integer text.
            return (m_Maps?.Elements("Map") ?? Enumerable.Empty<XElement>()).Where(m => int.TryParse((string)m.Attribute("MapID"), out id));
        }

        /// <summary>
        /// アラームの印を付けるアイコン（接点・センサはアラームID、カメラ発生（類似カメラ除く）は発生元カメラ）
        /// </summary>
        private string iconKey(AlarmData data)
        {
            // Source types 1 and 3 mark the ALM icon that has the alarm's own ID.
            if (data.nSourceType == 1 || data.nSourceType == 3)
            {
                return "ALM:" + data.nAlarmID.ToString();
            }
            // For other source types, the Alarm whose LogicalID equals the alarm ID is looked up.
            // If its SrcDevType is "0" and the source type is not 6, it marks the CAM icon named
            // by SrcLID: alarm 45 with SrcLID "7" gives "CAM:7". Anything else gets no mark.
            XElement src = m_Alarms?.Elements("Alarm").FirstOrDefault(a => (string)a.Attribute("LogicalID") == data.nAlarmID.ToString());
            if (src != null && (string)src.Attribute("SrcDevType") == "0" && data.nSourceType != 6)
            {
                return "CAM:" + (string)src.Attribute("SrcLID");
            }
            return null;
        }

        /// <summary>
        /// 表示中の地図を描き直す（印は自ユニットの地図だけに付ける）
        /// </summary>
        private void drawMap()
        {
            // The canvas is reset to a white, auto-sized surface first, so a missing map or image
            // leaves a blank view rather than the previous one.
            m_Canvas.Children.Clear();
            m_Canvas.Background = Brushes.White;
            m_Canvas.Width = double.NaN;
            m_Canvas.Height = double.NaN;
            XElement map = maps().FirstOrDefault(m => (int)m.Attribute("MapID") == m_MapID);
            if (map == null)
            {
                return;
            }
            string image = (string)map.Attribute("Image");
            // Image paths are relative to the application base folder. A missing file just leaves
            // the white background.
            string path = string.IsNullOrEmpty(image) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, image);
            if (path != null && File.Exists(path))
            {
                BitmapImage bitmap = new BitmapImage(new Uri(path));
                m_Canvas.Background = new ImageBrush(bitmap);
                // The canvas takes the bitmap's pixel dimensions, so icon X and Y are placed on a
                // surface of that size and the ScrollViewer can scroll across it.
                m_Canvas.Width = bitmap.PixelWidth;
                m_Canvas.Height = bitmap.PixelHeight;
            }
            // Marks are shown only when the displayed unit is the XML server's own unit. For any
            // other unit, every border is gray and thin.
            bool local = m_XML != null && UnitID == m_XML.UnitID;
            foreach (XElement icon in map.Elements("Icon"))
            {
                int id;
                double x;
                double y;
                string type = (string)icon.Attribute("Type");
                // An icon whose ID is not an integer or whose X/Y is not numeric is logged and
                // skipped, and the remaining icons are still drawn.
                if (!int.TryParse((string)icon.Attribute("ID"), out id) || !double.TryParse((string)icon.Attribute("X"), out x) || !double.TryParse((string)icon.Attribute("Y"), out y))
                {
                    notify("[MapCtrl]invalid Icon MapID[" + m_MapID.ToString() + "] " + icon.ToString(), LogLevel.ERROR);
                    continue;
                }
                Border element = type == "CAM" ? newCameraIcon(id) : newIcon(type, id);
                int level;
                // A missing key leaves level at 0. The brush index is clamped to 0..2, so level 5
                // draws magenta and -1 draws gray. The thick border needs a level above 0.
                m_IconLevels.TryGetValue(type + ":" + id.ToString(), out level);
                element.BorderBrush = LevelBrushes[local ? Math.Max(0, Math.Min(level, 2)) : 0];
                element.BorderThickness = new Thickness(level > 0 && local ? 3 : 1);
                // Only MinWidth is set, so a long camera title can make an icon wider than
                // m_IconSize.
                element.MinWidth = m_IconSize;
                element.Background = Brushes.White;
                Canvas.SetLeft(element, x);
                Canvas.SetTop(element, y);
                m_Canvas.Children.Add(element);
            }
        }

        /// <summary>
        /// 地図リンク（クリックで MyCamIconClick "MAP"）・アラームのアイコン
        /// </summary>
        private Border newIcon(string type, int id)
        {
            Border icon = new Border();
            if (type == "MAP")
            {
                XElement target = maps().FirstOrDefault(m => (int)m.Attribute("MapID") == id);
                // A link to a map that is not in the list shows the arrow with the raw ID instead
                // of a title.
                icon.Child = new TextBlock { Text = "→" + ((string)target?.Attribute("Title") ?? id.ToString()) };
                // The target map ID is kept in Tag for mapIcon_MouseLeftButtonUp.
                icon.Tag = id;
                icon.MouseLeftButtonUp += new MouseButtonEventHandler(mapIcon_MouseLeftButtonUp);
            }
            else
            {
                // ALM and any other type that is neither CAM nor MAP get a plain label and no
                // click handler.
                icon.Child = new TextBlock { Text = "!" + id.ToString() };
            }
            return icon;
        }

        /// <summary>
        /// カメラアイコン（クリックで MyCamIconClick "CAM"、ドラッグで画像を求めてからドラッグ）
        /// </summary>
        private CameraIcon newCameraIcon(int id)
        {
            string title = id.ToString();
            int status = 0;
            // With no camera table or no matching row, the icon shows only the number and counts
            // as status 0.
            DataRow[] rows = GlobalCamTable?.Select("UnitID = " + UnitID.ToString() + " AND LogicalID = " + id.ToString()) ?? new DataRow[0];
            if (rows.Length > 0)
            {
                title += " " + rows[0]["Title"].ToString();
                // An HlsStatus that does not parse leaves status at 0. Any non-zero status draws
                // the icon at half opacity.
                int.TryParse(rows[0]["HlsStatus"].ToString(), out status);
            }
            CameraIcon icon = new CameraIcon(id, title)
            {
                Opacity = status == 0 ? 1.0 : 0.5,
                DragStretch = MonitorControlCustomizeSetting != null && MonitorControlCustomizeSetting.MonitorFitMode ? Stretch.Fill : Stretch.Uniform,
            };
            icon.MouseLeftButtonDown += new MouseButtonEventHandler(cameraIcon_MouseLeftButtonDown);
            icon.MouseLeftButtonUp += new MouseButtonEventHandler(cameraIcon_MouseLeftButtonUp);
            icon.MouseMove += new MouseEventHandler(cameraIcon_MouseMove);
            return icon;
        }

        /// <summary>
        /// 既定の地図ボタン：既定の地図への切替を求める
        /// </summary>
        private void home_Click(object sender, RoutedEventArgs e)
        {
            if (MyMapChange != null)
            {
                // -1 asks the handler for the default map. The control does not switch by itself;
                // DefaultMapID gives the ID to use.
                MyMapChange(this, new MapIDArg(-1));
            }
        }

        /// <summary>
        /// 地図一覧の選択：選んだ地図への切替を求める（一覧の更新中は求めない）
        /// </summary>
        private void m_MapList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = m_MapList.SelectedItem as ComboBoxItem;
            // The control only reports the choice and does not redraw here. The shown map changes
            // only through a MapViewChg call.
            if (!m_Updating && item != null)
            {
                if (MyMapChange != null)
                {
                    MyMapChange(this, new MapIDArg((int)item.Tag));
                }
            }
        }

        /// <summary>
        /// 地図リンクのアイコン：クリックを知らせる（MAP）
        /// </summary>
        private void mapIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MyCamIconClick != null)
            {
                MyCamIconClick(this, new RecvCamIDArg((int)((Border)sender).Tag, "MAP"));
            }
        }

        /// <summary>
        /// カメラアイコンの左ボタン押下：押した位置を覚える
        /// </summary>
        private void cameraIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CameraIcon icon = (CameraIcon)sender;
            icon.Pressed = true;
            // The press position is taken relative to the icon, the same reference MouseMove
            // measures against.
            icon.PressPoint = e.GetPosition(icon);
        }

        /// <summary>
        /// カメラアイコンの左ボタンを離した：押していたらクリックを知らせる（CAM）
        /// </summary>
        private void cameraIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CameraIcon icon = (CameraIcon)sender;
            // Pressed is cleared when a drag starts, so releasing the button after a drag does not
            // also report a click.
            if (icon.Pressed)
            {
                icon.Pressed = false;
                if (MyCamIconClick != null)
                {
                    MyCamIconClick(this, new RecvCamIDArg(icon.CamIconID, "CAM"));
                }
            }
        }

        /// <summary>
        /// カメラアイコンを押して動かした：画像を求めてからドラッグする
        /// </summary>
        private void cameraIcon_MouseMove(object sender, MouseEventArgs e)
        {
            CameraIcon icon = (CameraIcon)sender;
            Vector move = e.GetPosition(icon) - icon.PressPoint;
            // A drag starts only while a press is still pending, the left button is held, and the
            // pointer has moved at least the system drag distance on either axis. With thresholds
            // of 4, a move of (2, 5) starts a drag and (3, 3) does not.
            if (!icon.Pressed || e.LeftButton != MouseButtonState.Pressed
                || (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            // Clearing Pressed first stops later move events from starting a second drag and stops
            // the button release from reporting a click.
            icon.Pressed = false;
            if (requireGetImage != null)
            {
                // The icon is passed as sender so a handler can call SetDraggingImage before the
                // drag begins. With no handler, the text stays showing.
                requireGetImage(icon, EventArgs.Empty);
            }
            // DoDragDrop returns only when the drag ends. The payload is "unit,camera": unit 3,
            // camera 12 gives "3,12".
            DragDrop.DoDragDrop(icon, UnitID.ToString() + "," + icon.CamIconID.ToString(), DragDropEffects.Copy);
            // The text child is restored after every drag, whether or not an image was set.
            icon.EndDragging();
        }
        #endregion
    }
}
