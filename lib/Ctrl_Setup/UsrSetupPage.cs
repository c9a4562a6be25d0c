/*
 * Lays out one row per registry setting item: a name label, an input chosen by the item's type
 * and, for numbers typed as text, a hidden range label. Every input change writes into its
 * ClsSetupItem and keeps blnAllChgFlg true while any item has a change, while m_Showing mutes that
 * path while registry values are loaded. Showing the page reloads from the registry unless edits
 * are pending. opeRegData writes the changed items, logs them, reloads, then raises MySetRegistMes
 * for each written item. Subclasses reach rows, inputs and range labels by item name through the
 * protected dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ASM970.Lib.Common;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.WriteLog;
using ASM970.control.GUI.WriteLog;

namespace ASM970.control.GUI.Setup
{
    /// <summary>
    /// レジストリ設定画面：項目毎に名前と入力欄（選択肢か数値の少ない項目はコンボボックス、他はテキスト）を並べる。
    /// 表示される度にレジストリから読み直し（変更中を除く）、登録で変更を書き込んで項目毎に MySetRegistMes を通知する
    /// </summary>
    public class UsrSetupPage : UserControl
    {
        #region 変数
        /// <summary>項目</summary>
        private readonly ClsSetupItem[] m_Items;

        /// <summary>項目名毎の行（名前・入力欄・範囲外表示）</summary>
        protected readonly Dictionary<string, StackPanel> m_Rows = new Dictionary<string, StackPanel>();

        /// <summary>項目名毎の入力欄</summary>
        protected readonly Dictionary<string, Control> m_Inputs = new Dictionary<string, Control>();

        /// <summary>項目名毎の範囲外表示（テキスト入力の数値項目のみ）</summary>
        protected readonly Dictionary<string, Label> m_Warnings = new Dictionary<string, Label>();

        /// <summary>レジストリの値を入力欄へ表示中（変更として扱わない）</summary>
        private bool m_Showing;

        /// <summary>コントローラログ</summary>
        private static readonly ClsOutputCtrLog OutputLog = new ClsOutputCtrLog();
        #endregion

        #region イベント
        /// <summary>
        /// 登録した項目毎の通知（MyMes:値の名前、最後の通知の MyMesList:登録した全ての名前）
        /// </summary>
        public event EventHandler<RecvArg> MySetRegistMes;
        #endregion

        #region プロパティ
        /// <summary>ログインユーザID（変更のログに出す）</summary>
        public int UserID { get; set; }

        /// <summary>未登録の変更があるか</summary>
        public bool blnAllChgFlg { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 項目の行を作る
        /// </summary>
        /// <param name="items">項目</param>
        public UsrSetupPage(ClsSetupItem[] items)
        {
            m_Items = items;
            StackPanel list = new StackPanel();
            foreach (ClsSetupItem item in items)
            {
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5) };
                row.Children.Add(new Label { Content = item.Name, Width = 200 });
                Control input;
                // A combo box is used for choice lists and for numbers spanning at most 10; for
                // example, Min 0 and Max 10 give a combo of 11 entries, while Min 0 and Max 11
                // give a text box.
                if (item.IsText || (item.Choices == null && item.Max - item.Min > 10))
                {
                    TextBox text = new TextBox { Width = 250, VerticalContentAlignment = VerticalAlignment.Center, Tag = item };
                    text.TextChanged += new TextChangedEventHandler(text_TextChanged);
                    input = text;
                }
                else
                {
                    ComboBox combo = new ComboBox { Width = 250, Tag = item };
                    for (int value = item.Min; value <= item.Max; value++)
                    {
                        // Entry i stands for value Min + i, so Choices must hold Max - Min + 1
                        // names in value order; showValue and combo_SelectionChanged use the same
                        // offset.
                        combo.Items.Add(item.Choices == null ? value.ToString() : item.Choices[value - item.Min]);
                    }
                    combo.SelectionChanged += new SelectionChangedEventHandler(combo_SelectionChanged);
                    input = combo;
                }
                row.Children.Add(input);
                // Only numeric items that fell back to a text box get a range label, for example
                // "1 - 300" for Min 1 and Max 300, because a combo box cannot hold a value outside
                // its range.
                if (!item.IsText && input is TextBox)
                {
                    Label warning = new Label { Content = item.Min.ToString() + " - " + item.Max.ToString(), Visibility = Visibility.Collapsed };
                    row.Children.Add(warning);
                    m_Warnings.Add(item.Name, warning);
                }
                list.Children.Add(row);
                // Item names are the dictionary keys, so two items with the same Name on one page
                // make Add throw during construction.
                m_Rows.Add(item.Name, row);
                m_Inputs.Add(item.Name, input);
            }
            Content = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            // 表示の度に、変更中でなければ読み直す（閉じる時に破棄された変更を捨てる）
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(UsrSetupPage_IsVisibleChanged);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// レジストリの値を読んで表示する（リセット）
        /// </summary>
        public void ShowRegData()
        {
            ClsRegAccess reg = new ClsRegAccess();
            // m_Showing is raised before values reach the inputs, because setting Text or
            // SelectedIndex fires the change handlers, which would otherwise count the loaded
            // values as edits.
            m_Showing = true;
            foreach (ClsSetupItem item in m_Items)
            {
                item.Read(reg);
                showValue(item);
            }
            m_Showing = false;
            blnAllChgFlg = false;
        }

        /// <summary>
        /// 変更を登録する：レジストリへ書き込み、書き込んだ項目毎に MySetRegistMes を通知する
        /// </summary>
        public void opeRegData()
        {
            // WriteChanged returns only the items it wrote, and each one is logged with the user
            // ID as key\name = value.
            List<ClsSetupItem> written = ClsSetupItem.WriteChanged(m_Items, new ClsRegAccess());
            foreach (ClsSetupItem item in written)
            {
                OutputLog.OutputLog("[SETUP]UserID[" + UserID.ToString() + "] " + item.Key + "\\" + item.Name + " = " + item.Value, LogLevel.Information);
            }
            // 書き込めなかった値はレジストリの値に戻っている
            ShowRegData();
            for (int i = 0; i < written.Count; i++)
            {
                RecvArg arg = new RecvArg(EventArgs.Empty, written[i].Name);
                // Only the last notice carries every written name in MyMesList; writing A and B
                // gives a notice for A alone, then one for B with [A, B], and nothing is raised
                // when nothing was written.
                if (i == written.Count - 1)
                {
                    arg.MyMesList.AddRange(written.Select(item => item.Name));
                }
                if (MySetRegistMes != null)
                {
                    MySetRegistMes(this, arg);
                }
            }
        }

        /// <summary>
        /// 項目の値を入力欄に表示する
        /// </summary>
        private void showValue(ClsSetupItem item)
        {
            // A combo box selects entry value - Min, so Value "3" with Min 1 selects entry 2;
            // showing a value also hides any range label left from a rejected entry.
            Control input = m_Inputs[item.Name];
            if (input is TextBox)
            {
                ((TextBox)input).Text = item.Value;
            }
            else
            {
                ((ComboBox)input).SelectedIndex = int.Parse(item.Value) - item.Min;
            }
            Label warning;
            if (m_Warnings.TryGetValue(item.Name, out warning))
            {
                warning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 入力欄の変更：変更フラグを更新し、書き込めない値なら範囲を表示する
        /// </summary>
        private void onInput(ClsSetupItem item, string value)
        {
            // Registry loads also pass through here and are ignored, so they change neither the
            // item nor the flag.
            if (m_Showing)
            {
                return;
            }
            item.Value = value;
            // The flag is recomputed from every item's IsChanged rather than simply set, so it
            // follows the items' own comparison.
            blnAllChgFlg = m_Items.Any(i => i.IsChanged);
            Label warning;
            if (m_Warnings.TryGetValue(item.Name, out warning))
            {
                warning.Visibility = item.IsValid ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// テキスト入力欄の変更（Tag が項目）
        /// </summary>
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox text = (TextBox)sender;
            onInput((ClsSetupItem)text.Tag, text.Text);
        }

        /// <summary>
        /// コンボボックスの選択（Tag が項目、選択位置 + 最小値が値）
        /// </summary>
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            ClsSetupItem target = (ClsSetupItem)combo.Tag;
            // The value is the entry index plus Min, so entry 2 with Min 1 gives "3".
            onInput(target, (combo.SelectedIndex + target.Min).ToString());
        }

        /// <summary>
        /// 表示された：変更中でなければ読み直す
        /// </summary>
        private void UsrSetupPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Pending edits survive hiding and showing again; when there are none, the page
            // reloads so values changed elsewhere appear.
            if (IsVisible && !blnAllChgFlg)
            {
                ShowRegData();
            }
        }
        #endregion
    }
}
