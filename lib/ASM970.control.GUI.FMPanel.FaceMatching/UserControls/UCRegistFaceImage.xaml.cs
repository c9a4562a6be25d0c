/*
 * Registers a selected face under a typed name. The caller fills the public fields, then calls
 * initializeWindow, which crops the face and decides whether to show only the face or the whole
 * image with a frame. The register button sends the cropped face as JPEG to the engine and closes
 * the window on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ASM970.control.GUI.FMPanel.FaceMatching.Utilitys;
using ASM970.control.GUI.FMPanel.Genetec.Sdk;

namespace ASM970.control.GUI.FMPanel.FaceMatching.UserControls
{
    /// <summary>
    /// 顔登録画面（モニター画面で選ばれた顔に名前を付けて顔認識サーバに登録する）
    /// </summary>
    public partial class UCRegistFaceImage : Window
    {
        #region 設定（initializeWindow の前に設定する）
        /// <summary>呼出し元の画面（0:アラーム画面 3:入退画面）</summary>
        public int screenClass;

        /// <summary>顔を含む画像</summary>
        public BitmapImage imgSrc;

        /// <summary>true:画像全体に顔の枠を描いて見せる（複数の顔が写る入退画面）　false:顔だけを見せる</summary>
        public bool bFaceSelectList;

        /// <summary>顔位置X（ピクセル）</summary>
        public int facePos_x;

        /// <summary>顔位置Y</summary>
        public int facePos_y;

        /// <summary>顔幅</summary>
        public int facePos_w;

        /// <summary>顔高さ</summary>
        public int facePos_h;
        #endregion

        /// <summary>登録する顔</summary>
        private BitmapSource m_Face;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UCRegistFaceImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 設定した画像と顔位置で画面を作る
        /// </summary>
        public void initializeWindow()
        {
            Title = screenClass == 3 ? "Face registration (entry/exit)" : "Face registration (alarm)";
            // Crop falls back to the whole image when the rectangle is invalid, for example width
            // 0, or x 600 with width 100 on a 640-pixel-wide image.
            m_Face = FaceImage.Crop(imgSrc, facePos_x.ToString(), facePos_y.ToString(), facePos_w.ToString(), facePos_h.ToString());
            // 枠をピクセル位置で描くため、画像はピクセルの大きさで見せる
            bool whole = bFaceSelectList && m_Face != imgSrc;
            BitmapSource shown = whole ? imgSrc : m_Face;
            img_Face.Source = shown;
            img_Face.Width = shown.PixelWidth;
            img_Face.Height = shown.PixelHeight;
            if (whole)
            {
                rct_Face.Width = facePos_w;
                rct_Face.Height = facePos_h;
                Canvas.SetLeft(rct_Face, facePos_x);
                Canvas.SetTop(rct_Face, facePos_y);
                rct_Face.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 登録：顔を名前で顔認識サーバに登録して閉じる
        /// </summary>
        private void btn_Regist_Click(object sender, RoutedEventArgs e)
        {
            Engine engine = FaceServer.Engine;
            if (engine == null || !FaceServer.CanRegist)
            {
                txt_Message.Text = "Face registration is not available.";
                return;
            }
            // Checks run in order, engine availability first and then a non-blank name; each
            // failure shows a message and keeps the window open.
            if (string.IsNullOrWhiteSpace(txt_Name.Text))
            {
                txt_Message.Text = "Enter a name.";
                return;
            }
            try
            {
                engine.EnrollFace(FaceImage.ToJpeg(m_Face, FaceServer.JpegQuality), txt_Name.Text.Trim());
                Close();
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and its message shown, and the window stays
                // open so registration can be retried.
                ExceptionAfterProc.AfterProc(ex);
                txt_Message.Text = ex.Message;
            }
        }
    }
}
