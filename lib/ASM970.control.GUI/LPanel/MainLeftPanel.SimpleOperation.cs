/*
 * Runs the simple operation window: tiles for this controller's home monitors, buttons for every
 * loaded camera, and a cropping tab that is hidden at first. Clicking a tile, or dropping camera
 * text on it, calls selectTile. selectTile records the monitor, raises the selection event, asks
 * for a snapshot and asks whether cropping may be shown. SetImage later delivers that snapshot to
 * the tile and the crop preview. If the snapshot's monitor is the marked monitor, SetImage also
 * caches it under the marked camera for RequireGetImage. The tab control is built once and moved
 * into a new Window each time the window is opened after a close. The cropping tab reads and
 * writes the caller's CroppingInfos dictionary and reports a save through onNotifyCroppingSetting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using ASM970.Lib.Common;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;

namespace ASM970.control.GUI.LPanel
{
    /// <summary>
    /// 左パネルの簡易操作画面：ホームモニタの画面（スナップショット付き）とカメラの一覧、クロッピング設定タブ。
    /// 画面をクリックするとそのモニタを選択し、カメラを押すかカメラを画面へドロップ（文字列 "ユニットID,カメラ番号"）すると表示する。
    /// </summary>
    public partial class MainLeftPanel
    {
        #region メンバ
        /// <summary>簡易操作画面（閉じると null）</summary>
        private Window m_SimpleOpWindow;

        /// <summary>簡易操作画面の中身</summary>
        private readonly TabControl m_SimpleOpTabs = new TabControl();

        /// <summary>モニタ画面の並び</summary>
        private readonly WrapPanel m_Tiles = new WrapPanel();

        /// <summary>カメラボタンの並び</summary>
        private readonly StackPanel m_SimpleCameras = new StackPanel();

        /// <summary>クロッピング設定タブ</summary>
        private readonly TabItem m_CropTab = new TabItem { Header = "クロッピング", Visibility = Visibility.Collapsed };

        /// <summary>選択中の画面のスナップショット</summary>
        private readonly Image m_CropImage = new Image { Height = 180 };

        /// <summary>クロッピング設定のキー</summary>
        private readonly ComboBox m_CropKeys = new ComboBox { MinWidth = 160 };

        /// <summary>基準の幅</summary>
        private readonly TextBox m_CropWidth = new TextBox { Width = 60 };

        /// <summary>基準の高さ</summary>
        private readonly TextBox m_CropHeight = new TextBox { Width = 60 };

        /// <summary>画面のモニタ論理IDと画像</summary>
        private readonly Dictionary<int, Image> m_TileImages = new Dictionary<int, Image>();

        /// <summary>カメラ（"ユニットID,カメラ番号"）の最新のスナップショット</summary>
        private readonly Dictionary<string, ImageSource> m_CameraImages = new Dictionary<string, ImageSource>();

        /// <summary>簡易操作画面で選んだモニタ（-1 は無し）</summary>
        private int m_SelectedTile = -1;

        /// <summary>最後にスナップショットを求めたモニタ（-1 は無し）</summary>
        private int m_SnapMonitor = -1;
        #endregion

        #region イベント
        /// <summary>モニタ画面のスナップショットが必要</summary>
        public event EventHandler<RequireImageEventArgs> onRequireImage;

        /// <summary>クロッピング設定が変更された（設定は CroppingInfos に反映済み）</summary>
        public event EventHandler<CroppingSettingEventArgs> onNotifyCroppingSetting;

        /// <summary>モニタのクロッピング設定タブを出せるか確かめる</summary>
        public event EventHandler<MonitorIDEventArgs> onCheckDisplayableCroppingSetting;

        /// <summary>簡易操作画面でモニタが選ばれた</summary>
        public event SimpleOperationMointorSelectEventHandler onMonitorSelectFromSimpleOperationWindow;

        /// <summary>簡易操作画面でカメラが選ばれた</summary>
        public event SimpleOperationCameraSelectEventHandler onCameraSelectFromSimpleOperationWindow;
        #endregion

        #region プロパティ
        /// <summary>クロッピング設定（キー："IPアドレス チャネル"、呼び出し側と共有）</summary>
        public Dictionary<string, ClsCroppingInfo> CroppingInfos { get; set; }

        /// <summary>クロッピングの共通設定</summary>
        public ClsCroppingCommonSettings CroppingCommonSettings { get; } = new ClsCroppingCommonSettings();

        /// <summary>簡易操作画面のモニタ操作設定</summary>
        public ClsMonitorControlSettings SimpleOperationWindowMonitorControlSettings { get; } = new ClsMonitorControlSettings();
        #endregion

        #region メソッド
        /// <summary>
        /// 簡易操作画面を開くボタンを出す・隠す
        /// </summary>
        public void DispSimpleOperationWindowButton(bool visible)
        {
            m_SimpleOpButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 簡易操作画面（スナップショットを並べる画面）を用意する
        /// </summary>
        public void SetupOneShotImageObj()
        {
            // Only one window exists at a time; the tab control it shows is built once by
            // buildSimpleOperation and reused by every window.
            if (m_SimpleOpWindow != null)
            {
                return;
            }
            m_SimpleOpWindow = new Window { Title = "簡易操作", Width = 760, Height = 480, Content = m_SimpleOpTabs };
            // The Closed handler detaches the tabs and clears this field, so the next call makes a
            // fresh Window; a closed WPF Window cannot be shown again.
            m_SimpleOpWindow.Closed += new EventHandler(m_SimpleOpWindow_Closed);
        }

        /// <summary>
        /// 簡易操作画面を閉じる
        /// </summary>
        public void hideSimpleOperation()
        {
            // Does nothing when no window is open; closing raises Closed, which clears the field.
            m_SimpleOpWindow?.Close();
        }

        /// <summary>
        /// スナップショットを、求めたモニタの画面とクロッピング設定タブに出す
        /// </summary>
        public void SetImage(ClsMonitorImageSnapShot snapShot)
        {
            // The snapshot carries no monitor ID here; it is taken to belong to m_SnapMonitor, the
            // monitor selectTile last asked for, and it is dropped until some monitor has been
            // asked for.
            if (snapShot?.SnapShotImage == null || m_SnapMonitor == -1)
            {
                return;
            }
            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the MemoryStream is not read
                // later; Freeze makes the bitmap immutable so several Image controls can share it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(snapShot.SnapShotImage);
                image.EndInit();
                image.Freeze();
            }
            catch (Exception ex)
            {
                // Bad image bytes are logged with the requested monitor, and every image already
                // shown stays as it was.
                RecvArg arg = new RecvArg(EventArgs.Empty, "[LPanel]SetImage Monitor[" + m_SnapMonitor.ToString() + "] " + ex.Message);
                arg.LogLevel = LogLevel.ERROR;
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(this, arg);
                }
                return;
            }
            Image tile;
            // A tile exists only if the monitor was a home monitor when the window was last built;
            // otherwise only the crop preview and the camera cache below can change.
            if (m_TileImages.TryGetValue(m_SnapMonitor, out tile))
            {
                tile.Source = image;
            }
            // selectTile sets both fields together, so the crop preview follows the selected
            // monitor.
            if (m_SnapMonitor == m_SelectedTile)
            {
                m_CropImage.Source = image;
            }
            // 選択中モニタの画像はそのカメラの画像として地図のドラッグに使う
            if (m_MarkedMonitor != null && m_MarkedCamera != null && m_MarkedMonitor.LogicalID == m_SnapMonitor.ToString())
            {
                // Same key form as RequireGetImage: a camera with UnitID "3" and LogicalID 12 is
                // stored under "3,12", and a later snapshot replaces the entry.
                m_CameraImages[m_MarkedCamera.UnitID + "," + m_MarkedCamera.LogicalID.ToString()] = image;
            }
        }

        /// <summary>
        /// カメラの最新のスナップショットを渡す（無い場合は null）
        /// </summary>
        public void RequireGetImage(DelegateSetImage setImage, int unitID, int cameraID)
        {
            ImageSource image;
            // On a miss TryGetValue leaves image null, so the callback is always called, with null
            // when nothing is cached.
            m_CameraImages.TryGetValue(unitID.ToString() + "," + cameraID.ToString(), out image);
            setImage(image);
        }

        /// <summary>
        /// クロッピング設定タブを出す
        /// </summary>
        public void showSimpleOperationCroppingTab()
        {
            // Keys and values are refreshed from the shared CroppingInfos first, since it may have
            // changed while the tab was hidden.
            UpdateCroppingSettingDisp();
            m_CropTab.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// クロッピング設定タブを隠す
        /// </summary>
        public void hideSimpleOperationCroppingTab()
        {
            m_CropTab.Visibility = Visibility.Collapsed;
            // Moves back to the monitor tab, index 0 because buildSimpleOperation adds it first,
            // so a collapsed tab is not left selected.
            m_SimpleOpTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// クロッピング設定の表示を CroppingInfos から作り直す
        /// </summary>
        public void UpdateCroppingSettingDisp()
        {
            // The selected key is saved before ItemsSource is replaced and set again afterwards,
            // so a refresh keeps the user's choice when the key still exists; a null CroppingInfos
            // leaves the list empty.
            object selected = m_CropKeys.SelectedItem;
            m_CropKeys.ItemsSource = CroppingInfos?.Keys.ToList();
            m_CropKeys.SelectedItem = selected;
            // Called explicitly so the width and height boxes show the current data even when the
            // selection did not change.
            showCropping();
        }

        /// <summary>
        /// 選んだモニタのクロッピング設定タブを出せるか確かめ直す
        /// </summary>
        public void CheckDisplayableCroppingSetting()
        {
            // With no monitor selected there is nothing to check, and no event is raised.
            if (m_SelectedTile != -1)
            {
                if (onCheckDisplayableCroppingSetting != null)
                {
                    onCheckDisplayableCroppingSetting(this, new MonitorIDEventArgs(m_SelectedTile.ToString()));
                }
            }
        }
        #endregion

        #region 内部処理
        /// <summary>
        /// 簡易操作画面の中身を作る
        /// </summary>
        private void buildSimpleOperation()
        {
            // The camera list docks right at a fixed width; the tile scroller is added last, so
            // the DockPanel gives it the rest of the space.
            ScrollViewer cameras = new ScrollViewer { Content = m_SimpleCameras, Width = 180 };
            DockPanel.SetDock(cameras, Dock.Right);
            DockPanel monitors = new DockPanel();
            monitors.Children.Add(cameras);
            monitors.Children.Add(new ScrollViewer { Content = m_Tiles });
            // Added first, so the monitor tab is index 0, which hideSimpleOperationCroppingTab
            // relies on.
            m_SimpleOpTabs.Items.Add(new TabItem { Header = "モニタ", Content = monitors });

            Button save = new Button { Content = "保存", Margin = new Thickness(4, 0, 0, 0) };
            save.Click += new RoutedEventHandler(save_Click);
            m_CropKeys.SelectionChanged += new SelectionChangedEventHandler(m_CropKeys_SelectionChanged);
            m_CropTab.Content = new StackPanel
            {
                Children =
                {
                    m_CropImage,
                    m_CropKeys,
                    new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = "W" }, m_CropWidth, new TextBlock { Text = "H" }, m_CropHeight, save } },
                },
            };
            // The crop tab starts collapsed and becomes visible only through
            // showSimpleOperationCroppingTab.
            m_SimpleOpTabs.Items.Add(m_CropTab);
        }

        /// <summary>
        /// 簡易操作画面をホームモニタとカメラ一覧で作り直して開く
        /// </summary>
        private void showSimpleOperation()
        {
            SetupOneShotImageObj();
            // MonitorFitMode true stretches each snapshot to fill the 160x90 tile; false keeps its
            // aspect ratio.
            Stretch stretch = SimpleOperationWindowMonitorControlSettings.CustomInfo.MonitorFitMode ? Stretch.Fill : Stretch.Uniform;
            m_Tiles.Children.Clear();
            // Tiles and their images are cleared together, so snapshots never go to the Image of a
            // tile that was removed.
            m_TileImages.Clear();
            foreach (XElement home in homeMonitors())
            {
                int id;
                if (tryId(home, "LogicalID", out id))
                {
                    // Each home monitor gives consecutive IDs, so LogicalID 100 with Count 4 makes
                    // tiles 100 to 103; an entry without a numeric LogicalID is logged by tryId
                    // and skipped.
                    for (int ch = 0; ch < homeCount(home); ch++)
                    {
                        m_Tiles.Children.Add(newTile(id + ch, stretch));
                    }
                }
            }
            m_SimpleCameras.Children.Clear();
            // Buttons come from m_CameraTable, which ScreenBuild_CameraTreePanel fills; before
            // that call the list stays empty.
            foreach (DataRow row in m_CameraTable.Rows)
            {
                short unit = (short)row["UnitID"];
                int id = (int)row["LogicalID"];
                // Tag keeps the unit and camera number for camera_Click; D4 pads the number, so
                // camera 7 is shown as 0007.
                Button camera = new Button { Content = id.ToString("D4") + " " + (string)row["Title"], Margin = new Thickness(2), Tag = new int[] { unit, id } };
                camera.Click += new RoutedEventHandler(camera_Click);
                m_SimpleCameras.Children.Add(camera);
            }
            // Owner is set on every show because the window may be a new one after a close.
            m_SimpleOpWindow.Owner = Window.GetWindow(this);
            m_SimpleOpWindow.Show();
            // Activate brings an already open window to the front.
            m_SimpleOpWindow.Activate();
        }

        /// <summary>
        /// モニタ画面（クリック：選択、カメラのドロップ：選択して表示）
        /// </summary>
        private Button newTile(int monitorID, Stretch stretch)
        {
            Image image = new Image { Width = 160, Height = 90, Stretch = stretch };
            // The indexer overwrites, so if two home monitors share an ID only the last tile's
            // image receives snapshots.
            m_TileImages[monitorID] = image;
            // AllowDrop must be true for Drop to fire; Tag holds the monitor ID that tile_Click
            // and tile_Drop read back.
            Button tile = new Button { Margin = new Thickness(2), AllowDrop = true, Tag = monitorID };
            tile.Content = new StackPanel { Children = { image, new TextBlock { Text = monitorID.ToString() } } };
            tile.Click += new RoutedEventHandler(tile_Click);
            tile.Drop += new DragEventHandler(tile_Drop);
            return tile;
        }

        /// <summary>
        /// 簡易操作画面でモニタを選ぶ（スナップショットとクロッピング可否も求める）
        /// </summary>
        private void selectTile(int monitorID)
        {
            // Both fields are set before any event is raised, so a handler that answers
            // onRequireImage at once finds m_SnapMonitor already set when it calls SetImage.
            m_SelectedTile = monitorID;
            m_SnapMonitor = monitorID;
            // Shows the tile's last snapshot straight away, or nothing if the monitor has no tile,
            // until the new snapshot arrives.
            m_CropImage.Source = m_TileImages.ContainsKey(monitorID) ? m_TileImages[monitorID].Source : null;
            if (onMonitorSelectFromSimpleOperationWindow != null)
            {
                onMonitorSelectFromSimpleOperationWindow(this, monitorID);
            }
            if (onRequireImage != null)
            {
                onRequireImage(this, new RequireImageEventArgs(monitorID.ToString(), 0));
            }
            if (onCheckDisplayableCroppingSetting != null)
            {
                onCheckDisplayableCroppingSetting(this, new MonitorIDEventArgs(monitorID.ToString()));
            }
        }

        /// <summary>
        /// 選んだキーのクロッピング設定を表示する
        /// </summary>
        private void showCropping()
        {
            ClsCroppingInfo info = null;
            string key = m_CropKeys.SelectedItem as string;
            if (key != null && CroppingInfos != null)
            {
                CroppingInfos.TryGetValue(key, out info);
            }
            // Only the base size of Crop5A_ID1 is shown; no key, no entry or no area info leaves
            // both boxes empty.
            m_CropWidth.Text = info?.Crop5A_ID1?.BaseWidth.ToString() ?? string.Empty;
            m_CropHeight.Text = info?.Crop5A_ID1?.BaseHeight.ToString() ?? string.Empty;
        }

        /// <summary>
        /// 入力した基準解像度を CroppingInfos に入れて保存を求める（対応範囲外は入れない）
        /// </summary>
        private void saveCropping()
        {
            string key = m_CropKeys.SelectedItem as string;
            // The key must be "IPA CH" with exactly one space; its two parts become the camera and
            // channel of the save event.
            string[] part = key?.Split(' ');
            int width;
            int height;
            // A key of another shape or text that does not parse returns silently, leaving the
            // boxes as typed.
            if (part == null || part.Length != 2 || CroppingInfos == null || !int.TryParse(m_CropWidth.Text, out width) || !int.TryParse(m_CropHeight.Text, out height))
            {
                return;
            }
            ClsCroppingCommonInfo common = CroppingCommonSettings.Info;
            // The size is checked against the supported width and height in the common settings
            // before anything is stored.
            if (!ClsCroppingFunc.IsSupportCroppingResolution(width, height, common.SuportResolutionWidth, common.SuportResolutionHeight))
            {
                RecvArg arg = new RecvArg(EventArgs.Empty, "[LPanel]Cropping " + key + " unsupported resolution " + width.ToString() + "x" + height.ToString());
                arg.LogLevel = LogLevel.ERROR;
                if (onNotifyLogMessage != null)
                {
                    onNotifyLogMessage(this, arg);
                }
                // Refills the boxes from the stored setting, which discards the rejected values.
                showCropping();
                return;
            }
            // The entry is replaced by a new info holding only Crop5A_ID1 with the entered size;
            // the previous object for this key is not reused.
            CroppingInfos[key] = new ClsCroppingInfo { Crop5A_ID1 = new ClsCroppingAreaInfo { BaseWidth = width, BaseHeight = height } };
            if (onNotifyCroppingSetting != null)
            {
                // Subscribers read the new size from the shared CroppingInfos; the event itself
                // only names the camera and channel.
                onNotifyCroppingSetting(this, new CroppingSettingEventArgs { IPA = part[0], CH = part[1], Target = ClsCroppingSettings.SaveTargetType.All });
            }
        }

        /// <summary>
        /// 簡易操作画面が閉じた：中身を外して次に開くときは作り直す
        /// </summary>
        private void m_SimpleOpWindow_Closed(object sender, EventArgs e)
        {
            // Detaching the content frees m_SimpleOpTabs to become the content of the next window,
            // since a WPF element can have only one logical parent.
            m_SimpleOpWindow.Content = null;
            m_SimpleOpWindow = null;
        }

        /// <summary>
        /// 保存ボタン：入力した基準解像度を保存する
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            saveCropping();
        }

        /// <summary>
        /// クロッピング設定のキーの選択：その設定を表示する
        /// </summary>
        private void m_CropKeys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showCropping();
        }

        /// <summary>
        /// カメラボタン：カメラが選ばれたことを知らせる
        /// </summary>
        private void camera_Click(object sender, RoutedEventArgs e)
        {
            int[] camera = (int[])((Button)sender).Tag;
            if (onCameraSelectFromSimpleOperationWindow != null)
            {
                // With global numbering the camera number is sent alone; otherwise unit 2, camera
                // 15 is sent as 2 * 100000 + 15 = 200015.
                onCameraSelectFromSimpleOperationWindow(this, m_XML.isGlobal ? camera[1] : camera[0] * 100000 + camera[1]);
            }
        }

        /// <summary>
        /// モニタ画面のクリック：そのモニタを選ぶ
        /// </summary>
        private void tile_Click(object sender, RoutedEventArgs e)
        {
            selectTile((int)((Button)sender).Tag);
        }

        /// <summary>
        /// モニタ画面へのカメラのドロップ：そのモニタを選び、カメラが選ばれたことを知らせる
        /// </summary>
        private void tile_Drop(object sender, DragEventArgs e)
        {
            // Dropped text must be "unit,camera", for example "2,15"; with no text the empty
            // string splits into one part and the drop is ignored.
            string[] camera = ((string)e.Data.GetData(DataFormats.StringFormat) ?? string.Empty).Split(',');
            short unit;
            int id;
            if (camera.Length == 2 && short.TryParse(camera[0], out unit) && int.TryParse(camera[1], out id))
            {
                // The monitor is selected before the camera event is raised, so the camera goes to
                // the monitor it was dropped on.
                selectTile((int)((Button)sender).Tag);
                if (onCameraSelectFromSimpleOperationWindow != null)
                {
                    onCameraSelectFromSimpleOperationWindow(this, m_XML.isGlobal ? id : unit * 100000 + id);
                }
            }
        }
        #endregion
    }
}
