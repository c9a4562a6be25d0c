/*
 * Shows a time-stamped message log, newest first, in a list box that is the control's whole
 * content.
 */
using System;
using System.Windows.Controls;

namespace ASM970.control.GUI.MsgPanel
{
    /// <summary>
    /// メッセージ欄：表示したメッセージを時刻付きで新しい順に並べる
    /// </summary>
    public class MessagePanel : UserControl
    {
        /// <summary>メッセージの一覧</summary>
        private readonly ListBox m_List = new ListBox();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MessagePanel()
        {
            Content = m_List;
        }

        /// <summary>
        /// メッセージを先頭に加える
        /// </summary>
        public void MessageDisplay(string message)
        {
            // Inserting at index 0 keeps the newest on top; the stamp uses the local clock, e.g.
            // "14:05:09 Saved".
            m_List.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss") + " " + message);
        }

        /// <summary>
        /// メッセージを消す
        /// </summary>
        public void MessageClear()
        {
            m_List.Items.Clear();
        }
    }
}
