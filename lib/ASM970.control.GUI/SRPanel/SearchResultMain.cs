/*
 * Turns the shared result panel into a recording-search list whose columns are camera, start and
 * end, with the start and end fields shown as date-times. Selecting a row, deselecting all rows,
 * or double-clicking a row is reported through onSelectedSearchResult, with the raw start string
 * parsed back into a DateTime. The Download button asks for a folder and passes the raw rows of
 * every selected item to m_Download. While a download runs, the same button cancels it.
 * m_Download's status events are forwarded to outside subscribers and also keep the button's
 * caption and enabled state in step.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ASM970.control.GUI.SRPanel
{
    /// <summary>
    /// 録画検索の結果一覧（PSAPI_Service の結果：カメラID,開始日時,終了日時）。
    /// 行を選ぶと再生の対象に、ダブルクリックで再生。選んだ行の録画をダウンロードする
    /// </summary>
    public class SearchResultMain : ResultListPanel
    {
        #region メンバ
        private readonly ResultDownload m_Download = new ResultDownload();
        private readonly Button m_DownloadBtn = new Button { Content = "Download" };
        private Window m_Owner;
        /// <summary>
        /// Any value other than "0" refuses downloads, so downloads stay refused until setDownload
        /// passes "0".
        /// </summary>
        private string m_Right = "1";
        /// <summary>
        /// Holds the enable state requested from outside, so it can be restored when this panel's
        /// own download ends.
        /// </summary>
        private bool m_DownloadEnable = true;
        /// <summary>
        /// While this is set, a folder chosen in the dialog is discarded instead of starting a
        /// download.
        /// </summary>
        private bool m_ForceLogout;
        /// <summary>
        /// Suppresses selection notices while code, not the user, changes the selection
        /// (UnselectList and Refill).
        /// </summary>
        private bool m_Silent;
        #endregion

        #region イベント
        /// <summary>行が選ばれた・選択が外れた・再生を求められた</summary>
        public event EventHandler<SearchResultEventArgs> onSelectedSearchResult;

        /// <summary>メッセージ欄への知らせ</summary>
        public event EventHandler<MessageNotificationArgs> onMessageFromSearchResult;

        /// <summary>ダウンロード権限が無い</summary>
        public event EventHandler onProhibit;

        /// <summary>ダウンロード状態が変わった（sender は bool: true=ダウンロード中）</summary>
        public event EventHandler onChangeDownloadStatus
        {
            // Subscribers attach straight to m_Download, so this panel forwards the status events
            // without handling them itself.
            add { m_Download.onChangeDownloadStatus += value; }
            remove { m_Download.onChangeDownloadStatus -= value; }
        }

        /// <summary>ダウンロードの知らせ（sender はメッセージ文字列）</summary>
        public event EventHandler onFtpMassegeNotify
        {
            add { m_Download.onFtpMassegeNotify += value; }
            remove { m_Download.onFtpMassegeNotify -= value; }
        }
        #endregion

        #region プロパティ
        /// <summary>保存先フォルダの選択画面を出しているか</summary>
        public bool FolderSelectDlgState { get; private set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SearchResultMain()
            : base(new[] { "Camera", "Start", "End" }, 1, 2)
        {
            // Extended selection lets several rows be downloaded at once, while the selection
            // notices use only SelectedIndex, the first selected row.
            m_List.SelectionMode = SelectionMode.Extended;
            m_List.SelectionChanged += new SelectionChangedEventHandler(List_SelectionChanged);
            m_List.MouseDoubleClick += new MouseButtonEventHandler(List_MouseDoubleClick);
            m_DownloadBtn.Click += new RoutedEventHandler(DownloadBtn_Click);
            // Inserting at index 0 places Download before the Close button that the base class
            // already added.
            m_Bar.Children.Insert(0, m_DownloadBtn);
            // This internal handler runs alongside any outside subscribers attached through the
            // onChangeDownloadStatus accessor.
            m_Download.onChangeDownloadStatus += new EventHandler(m_Download_onChangeDownloadStatus);
        }

        #region メソッド
        /// <summary>
        /// 行の選択を外す（選択の知らせは出さない）
        /// </summary>
        public void UnselectList()
        {
            // The flag is set around UnselectAll so the SelectionChanged it raises is not reported
            // as a user deselection.
            m_Silent = true;
            m_List.UnselectAll();
            m_Silent = false;
        }

        /// <summary>
        /// 結果一覧の持ち主の画面（保存先フォルダ選択画面の親）
        /// </summary>
        public void setSRCOwner(Window owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// ダウンロード権限（"0" でダウンロードできる）
        /// </summary>
        public void setDownload(string right)
        {
            m_Right = right;
        }

        /// <summary>
        /// ダウンロードファイル1つの長さ（分）
        /// </summary>
        public void setDivTime(int minutes)
        {
            m_Download.DivTime = minutes;
        }

        /// <summary>
        /// ダウンロードボタンを使えるようにする・できなくする（他の画面がダウンロード中の間はできない）
        /// </summary>
        public void setDownloadEnable(bool isEnabled)
        {
            m_DownloadEnable = isEnabled;
            // The button stays enabled while this panel's own download is running, so Cancel
            // remains reachable even when another screen disables downloading.
            m_DownloadBtn.IsEnabled = isEnabled || m_Download.IsDownloading;
        }

        /// <summary>
        /// 強制ログアウト中か（中は保存先フォルダを選んでもダウンロードしない）
        /// </summary>
        public void setForceLogout(bool state)
        {
            m_ForceLogout = state;
        }

        /// <summary>
        /// 強制ログアウトでダウンロードをやめる
        /// </summary>
        public void ForceLogoutDownloadCancel()
        {
            m_Download.Cancel();
        }

        /// <summary>
        /// 録画装置のドライバを手放す（終了時）
        /// </summary>
        public void unloadPSAPI()
        {
            m_Download.Unload();
        }

        /// <summary>
        /// 冗長化録画装置の切替履歴（ダウンロード先の録画装置を決める）
        /// </summary>
        public void SetRecorderHistory(DataTable dt)
        {
            // Copy stores a separate table, so later changes to the caller's table do not reach
            // the download.
            m_Download.RecorderHistory = dt.Copy();
        }

        /// <summary>
        /// ASR500 のカメラID表（ASR500 からのダウンロードに使う）
        /// </summary>
        public void SetASR500CamID(DataTable dt)
        {
            m_Download.ASR500CamID = dt.Copy();
        }

        /// <summary>
        /// VI-SVR のカメラID表（VI-SVR からのダウンロードに使う）
        /// </summary>
        public void SetVISVRCamID(DataTable dt)
        {
            m_Download.VISVRCamID = dt.Copy();
        }

        /// <summary>
        /// 表を作り直す（選択が外れても知らせない）
        /// </summary>
        protected override void Refill()
        {
            // base.Refill replaces ItemsSource, which drops the selection and raises
            // SelectionChanged; the flag keeps that from being reported as a deselection.
            m_Silent = true;
            base.Refill();
            m_Silent = false;
        }

        /// <summary>
        /// 行の選択が変わった：選んだ行を再生の対象として知らせる。全部外れたら外した行を知らせる
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_Silent)
            {
                return;
            }
            // With several rows selected, only the first selected row is reported, with status 1
            // meaning selected.
            if (m_List.SelectedIndex >= 0)
            {
                Notify(0, 1, m_Rows[m_List.SelectedIndex]);
            }
            else if (e.RemovedItems.Count > 0)
            {
                // When nothing is selected any more, the first removed item is mapped back to its
                // raw row and reported with status 2.
                Notify(0, 2, m_Rows[m_List.Items.IndexOf(e.RemovedItems[0])]);
            }
        }

        /// <summary>
        /// 行をダブルクリックした：その録画の再生を求める
        /// </summary>
        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_List.SelectedIndex >= 0)
            {
                // clickType 1 marks a double-click, which requests playback, while 0 marks a plain
                // selection change.
                Notify(1, 1, m_Rows[m_List.SelectedIndex]);
            }
        }

        /// <summary>
        /// 行の選択・再生を知らせる
        /// </summary>
        private void Notify(int clickType, int status, string[] row)
        {
            if (onSelectedSearchResult != null)
            {
                // row[1] is the raw start string, which must match ResultFormat.RESULT_TIME
                // exactly; ParseExact throws otherwise.
                onSelectedSearchResult(this, new SearchResultEventArgs
                {
                    cameraId = row[0],
                    clickType = clickType,
                    status = status,
                    startDate = DateTime.ParseExact(row[1], ResultFormat.RESULT_TIME, CultureInfo.InvariantCulture),
                });
            }
        }

        /// <summary>
        /// ダウンロードボタン：ダウンロード中ならやめる。でなければ権限を確かめ、保存先フォルダを選んで
        /// 選んだ行の録画をダウンロードする
        /// </summary>
        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            // The single button acts as Cancel whenever a download is already running, so a second
            // click stops it.
            if (m_Download.IsDownloading)
            {
                m_Download.Cancel();
                return;
            }
            if (m_Right != "0")
            {
                if (onProhibit != null)
                {
                    onProhibit(this, EventArgs.Empty);
                }
                return;
            }
            // Each check returns early, so the folder dialog opens only after the permission and
            // selection checks have passed.
            if (m_List.SelectedItems.Count == 0)
            {
                if (onMessageFromSearchResult != null)
                {
                    onMessageFromSearchResult(this, new MessageNotificationArgs { Message = "Select the recordings to download." });
                }
                return;
            }
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = false };
            // The NativeWindow wraps the WPF owner's handle so the Windows Forms dialog is modal
            // to that window; with no owner set, it wraps no handle.
            System.Windows.Forms.NativeWindow owner = new System.Windows.Forms.NativeWindow();
            if (m_Owner != null)
            {
                owner.AssignHandle(new WindowInteropHelper(m_Owner).Handle);
            }
            // The flag is true only while the modal dialog is open, so other code can see that a
            // folder choice is pending.
            FolderSelectDlgState = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog(owner);
            FolderSelectDlgState = false;
            // The borrowed handle is released after the dialog closes, so the NativeWindow no
            // longer holds the WPF window's handle.
            owner.ReleaseHandle();
            // 選んでいる間に強制ログアウトになったら選択は捨てる
            if (result == System.Windows.Forms.DialogResult.OK && !m_ForceLogout)
            {
                // Each selected item is mapped back to its raw row by list index, so the download
                // receives the original strings rather than the formatted cells.
                m_Download.Start(m_List.SelectedItems.Cast<object>().Select(item => m_Rows[m_List.Items.IndexOf(item)]).ToList(), dialog.SelectedPath);
            }
        }

        /// <summary>
        /// ダウンロード状態が変わった：ボタンの表示と使える・使えないを合わせる（sender は bool: true=ダウンロード中）
        /// </summary>
        private void m_Download_onChangeDownloadStatus(object sender, EventArgs e)
        {
            // Invoke runs the update on the panel's dispatcher thread whichever thread raised the
            // status change, and it waits until the update is done.
            Dispatcher.Invoke(new Action(delegate
            {
                // sender carries the download state, where true means a download is running.
                m_DownloadBtn.Content = (bool)sender ? "Cancel download" : "Download";
                m_DownloadBtn.IsEnabled = m_DownloadEnable || (bool)sender;
            }));
        }
        #endregion
    }
}
