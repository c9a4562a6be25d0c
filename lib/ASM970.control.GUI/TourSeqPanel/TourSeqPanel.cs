/*
 * Builds a horizontal bar holding a title and five control buttons for one sequence. Each button's
 * position (Play 0 to Stop 4) is stored in its Tag, and a click reports that number through
 * onSeqCtlClick. Setting SeqID rewrites the title using the word chosen at construction, so a
 * subclass can reuse the same layout with another type and title word.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ASM970.control.GUI.TourSeqPanel
{
    /// <summary>
    /// ツアーシーケンスの操作パネル：選んだツアーを示し、操作ボタンを知らせる
    /// </summary>
    public class TourSeqPanel : UserControl
    {
        #region メンバ
        private readonly TextBlock m_Title = new TextBlock();
        /// <summary>表題の語（"Tour " / "Group "）</summary>
        private readonly string m_TitleWord;
        /// <summary>
        /// Backing field for SeqID, kept so the setter can update the title in the same step.
        /// </summary>
        private int m_SeqID;
        #endregion

        #region プロパティ・イベント
        /// <summary>シーケンス種別（ASM970.Lib.Common.SeqType、既定は TOUR）</summary>
        public int SeqType { get; set; }

        /// <summary>操作するシーケンスのID</summary>
        public int SeqID
        {
            get { return m_SeqID; }
            set
            {
                m_SeqID = value;
                // For example, a panel built with "Tour " and given the ID 5 shows "Tour 5".
                m_Title.Text = m_TitleWord + value;
            }
        }

        /// <summary>操作ボタンが押された（0:再生 1:一時停止 2:前 3:次 4:停止）</summary>
        public event EventHandler<int> onSeqCtlClick;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TourSeqPanel() : this((int)Lib.Common.SeqType.TOUR, "Tour ")
        {
        }

        /// <summary>
        /// 種別と表題の語を決めて作る（グループシーケンスの操作パネルも同じ作り）
        /// </summary>
        protected TourSeqPanel(int seqType, string titleWord)
        {
            // The parameterless constructor passes SeqType.TOUR and "Tour "; a subclass passes its
            // own type and title word.
            SeqType = seqType;
            m_TitleWord = titleWord;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(m_Title);
            string[] captions = { "Play", "Pause", "Up", "Down", "Stop" };
            for (int i = 0; i < captions.Length; i++)
            {
                // The Tag holds the caption index, which is the number reported, from Play 0 to
                // Stop 4.
                Button button = new Button { Content = captions[i], Tag = i };
                button.Click += new RoutedEventHandler(button_Click);
                panel.Children.Add(button);
            }
            Content = panel;
        }

        #region イベントハンドラ
        /// <summary>
        /// 操作ボタン：押されたボタンの番号を知らせる
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (onSeqCtlClick != null)
            {
                // The Tag is cast back to int, so the reported number is the button's caption
                // index.
                onSeqCtlClick(this, (int)((Button)sender).Tag);
            }
        }
        #endregion
    }
}
