using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ASM970.control.GUI.FMPanel.FaceMatching.UserControls
{
    /// <summary>
    /// 顔アイコンのメニュー（この顔を検索の1・2へ）の引数
    /// </summary>
    public class TimelineIconContextMenuEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="routedEvent">ルーティングイベント（無い場合は null）</param>
        /// <param name="image">顔を含む画像</param>
        /// <param name="camId">カメラリストID（不明は空）</param>
        /// <param name="time">撮影日時（不明は new DateTime(0)）</param>
        /// <param name="source">メニューを出したアイコン（無い場合は null）</param>
        /// <param name="x">顔位置X（ピクセル）</param>
        /// <param name="y">顔位置Y</param>
        /// <param name="w">顔幅</param>
        /// <param name="h">顔高さ</param>
        public TimelineIconContextMenuEventArgs(RoutedEvent routedEvent, BitmapSource image, string camId, DateTime time, object source,
                                                string x, string y, string w, string h)
            : base(routedEvent, source)
        {
            Image = image;
            CamId = camId;
            Time = time;
            X = x;
            Y = y;
            W = w;
            H = h;
        }

        /// <summary>顔を含む画像</summary>
        public BitmapSource Image { get; }

        /// <summary>カメラリストID</summary>
        public string CamId { get; }

        /// <summary>撮影日時</summary>
        public DateTime Time { get; }

        /// <summary>顔位置X</summary>
        public string X { get; }

        /// <summary>顔位置Y</summary>
        public string Y { get; }

        /// <summary>顔幅</summary>
        public string W { get; }

        /// <summary>顔高さ</summary>
        public string H { get; }
    }
}
