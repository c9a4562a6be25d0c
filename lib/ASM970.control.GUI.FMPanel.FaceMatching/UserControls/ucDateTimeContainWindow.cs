/*
 * Base window holding one date-time format shared by derived windows. SetCulture changes both that
 * format's culture and the window's WPF Language, so built-in controls such as calendars follow
 * it. SetDayFormat only stores the day and time styles on the same format.
 */
using System.Windows;
using System.Windows.Markup;
using ASM970.control.GUI.SRPanel;

namespace ASM970.control.GUI.FMPanel.FaceMatching.UserControls
{
    /// <summary>
    /// 日時を表示するウィンドウの基底（言語と日時書式を持つ）
    /// </summary>
    public class ucDateTimeContainWindow : Window
    {
        /// <summary>日時の表示</summary>
        internal ResultFormat DateTimeFormat { get; } = new ResultFormat();

        /// <summary>
        /// 言語を指定する（ウィンドウ内のカレンダー等もこの言語になる）
        /// </summary>
        /// <param name="langType">0:英語 1:中国語 3:英語(GB)</param>
        public void SetCulture(int langType)
        {
            DateTimeFormat.SetCulture(langType);
            // Language is inherited down the element tree, so every child control uses this tag.
            Language = XmlLanguage.GetLanguage(DateTimeFormat.Culture.IetfLanguageTag);
        }

        /// <summary>
        /// 日時の表示書式を指定する
        /// </summary>
        /// <param name="dayType">年月日の表示タイプ（0～4）</param>
        /// <param name="timeType">時刻の表示タイプ（0:24時間 1:12時間）</param>
        public void SetDayFormat(int dayType, int timeType)
        {
            DateTimeFormat.DayFormat = dayType;
            DateTimeFormat.TimeFormat = timeType;
        }
    }
}
