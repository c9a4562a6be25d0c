/*
 * Shows the face being looked up beside a list of matched registered persons. SetFace clears any
 * previous result list, so old matches never sit next to a new face, and SetResult binds the list
 * directly. KnowWhoData keeps a face rectangle as unparsed strings, the same form FaceImage.Crop
 * accepts.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ASM970.control.GUI.FMPanel.Genetec.Sdk;

namespace ASM970.control.GUI.FMPanel.FaceMatching.UserControls
{
    /// <summary>
    /// KnowWho検索ページ（調べる顔と、見つかった登録人物）
    /// </summary>
    public partial class UCKnowWhoSearch : UserControl
    {
        /// <summary>
        /// 画像の中の顔の位置（ピクセル、文字列）
        /// </summary>
        public class KnowWhoData
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public KnowWhoData(string x, string y, string w, string h)
            {
                X = x;
                Y = y;
                W = w;
                H = h;
            }

            /// <summary>顔位置X</summary>
            public string X { get; }

            /// <summary>顔位置Y</summary>
            public string Y { get; }

            /// <summary>顔幅</summary>
            public string W { get; }

            /// <summary>顔高さ</summary>
            public string H { get; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UCKnowWhoSearch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 調べる顔を表示し、前の結果を消す
        /// </summary>
        internal void SetFace(BitmapSource face)
        {
            img_Face.Source = face;
            // Clearing ItemsSource leaves the list empty until SetResult is called for this face.
            lv_Result.ItemsSource = null;
        }

        /// <summary>
        /// 見つかった登録人物を表示する
        /// </summary>
        internal void SetResult(List<FaceAlarm> persons)
        {
            // The list is bound as given; a null argument leaves the list empty.
            lv_Result.ItemsSource = persons;
        }
    }
}
