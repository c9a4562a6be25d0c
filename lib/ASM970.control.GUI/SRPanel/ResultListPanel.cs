/*
 * Shows search results in a table whose columns come from the headers a subclass passes in, and
 * keeps each result as its raw string array in m_Rows. Adding, clearing, or changing the date
 * format or language all end in Refill, which rebuilds every displayed row from those raw arrays
 * through m_Format. The date-time columns can therefore be shown again in a new format without
 * losing the original values. The close button only raises onCloseWindow, and showing or hiding is
 * left to the caller through VisibleChangeResultWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ASM970.control.GUI.SRPanel
{
    /// <summary>
    /// 検索結果一覧（録画・アラームログ・操作ログ共通）：閉じるボタン、件数、結果の表。
    /// 結果は検索結果の行（カンマ区切り）で受け、日時の欄を表示書式で出す
    /// </summary>
    public class ResultListPanel : UserControl
    {
        #region メンバ
        /// <summary>結果の表（行は表示する欄の配列）</summary>
        protected readonly ListView m_List = new ListView();

        /// <summary>ボタンと件数の欄</summary>
        protected readonly StackPanel m_Bar = new StackPanel { Orientation = Orientation.Horizontal };

        /// <summary>受けた結果の行（表の行と同じ順）</summary>
        protected readonly List<string[]> m_Rows = new List<string[]>();

        /// <summary>
        /// Shows the row count written by Refill; it stays collapsed until InfoVisibleChange makes
        /// it visible.
        /// </summary>
        private readonly TextBlock m_Info = new TextBlock { Visibility = Visibility.Collapsed };
        private readonly ResultFormat m_Format = new ResultFormat();
        /// <summary>
        /// Each incoming result line is split into this many fields, one per header.
        /// </summary>
        private readonly int m_FieldCount;
        /// <summary>
        /// Positions in a row that m_Format renders as date-times; every other field is shown as
        /// received.
        /// </summary>
        private readonly int[] m_TimeFields;
        #endregion

        #region イベント
        /// <summary>閉じるボタンが押された</summary>
        public event EventHandler onCloseWindow;
        #endregion

        /// <summary>
        /// コンストラクタ（最初は隠れている）
        /// </summary>
        /// <param name="headers">欄の見出し（結果の行の欄の順）</param>
        /// <param name="timeFields">日時の欄の番号</param>
        protected ResultListPanel(string[] headers, params int[] timeFields)
        {
            m_FieldCount = headers.Length;
            m_TimeFields = timeFields;
            GridView view = new GridView();
            for (int i = 0; i < headers.Length; i++)
            {
                // The binding path "[i]" indexes the displayed row array, so column i shows
                // element i; for example, the third header binds to "[2]".
                view.Columns.Add(new GridViewColumn { Header = headers[i], DisplayMemberBinding = new Binding("[" + i + "]") });
            }
            m_List.View = view;

            Button close = new Button { Content = "Close" };
            close.Click += new RoutedEventHandler(close_Click);
            m_Bar.Children.Add(close);
            m_Bar.Children.Add(m_Info);

            DockPanel dock = new DockPanel();
            // The bar is added first and docked to the top, so the list is the last child and
            // fills the remaining space.
            DockPanel.SetDock(m_Bar, Dock.Top);
            dock.Children.Add(m_Bar);
            dock.Children.Add(m_List);
            Content = dock;
            // The panel starts hidden; VisibleChangeResultWindow is what shows it.
            Visibility = Visibility.Collapsed;
        }

        #region メソッド
        /// <summary>
        /// 結果を消す
        /// </summary>
        public void Clear()
        {
            m_Rows.Clear();
            Refill();
        }

        /// <summary>
        /// 検索結果の行を足す
        /// </summary>
        /// <param name="result">検索結果（1件1行）</param>
        public void AddItemOfResultData(string result)
        {
            // Results are appended to the rows already held, so they build up across calls until
            // Clear; each call then rebuilds the whole table.
            m_Rows.AddRange(ResultFormat.Split(result, m_FieldCount));
            Refill();
        }

        /// <summary>
        /// 日付・時刻フォーマットを変える
        /// </summary>
        /// <param name="dayFormat">日付フォーマット</param>
        /// <param name="timeFormat">時刻フォーマット（0:24時間 1:12時間）</param>
        public void SetDayFormat(int dayFormat, int timeFormat)
        {
            m_Format.DayFormat = dayFormat;
            m_Format.TimeFormat = timeFormat;
            Refill();
        }

        /// <summary>
        /// 表示の言語を変える
        /// </summary>
        /// <param name="langType">言語（0:英語 1:中国語 3:英語(GB)）</param>
        public void setCulture(int langType)
        {
            m_Format.SetCulture(langType);
            Refill();
        }

        /// <summary>
        /// 結果一覧を出す・隠す
        /// </summary>
        public void VisibleChangeResultWindow(bool isVisible)
        {
            Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 件数の表示を出す・隠す
        /// </summary>
        public void InfoVisibleChange(Visibility visibility)
        {
            m_Info.Visibility = visibility;
        }

        /// <summary>
        /// 表を結果の行から作り直す
        /// </summary>
        protected virtual void Refill()
        {
            // Displayed rows are built from m_Rows in the same order, so list index i always
            // corresponds to m_Rows[i]; subclasses map selections back to raw rows by that index.
            m_List.ItemsSource = m_Rows.Select(row => m_Format.Cells(row, m_TimeFields)).ToList();
            // For example, three held rows give "3 items".
            m_Info.Text = m_Rows.Count + " items";
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// 閉じるボタン：閉じるよう知らせる
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing, because the panel never hides itself.
            if (onCloseWindow != null)
            {
                onCloseWindow(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
