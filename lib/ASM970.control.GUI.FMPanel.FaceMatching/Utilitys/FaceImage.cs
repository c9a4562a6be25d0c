/*
 * Prepares face images for the face recognition server. Crop cuts a rectangle given as text out of
 * an image, and ToJpeg encodes the result as JPEG bytes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ASM970.control.GUI.FMPanel.FaceMatching.Utilitys
{
    /// <summary>
    /// 顔画像の切り出しとJPEG化（顔認識サーバへ送る形）
    /// </summary>
    internal static class FaceImage
    {
        /// <summary>
        /// 画像から顔の位置を切り出す（位置が無い・画像からはみ出す場合は画像全体）
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="x">顔位置X（ピクセル、文字列）</param>
        /// <param name="y">顔位置Y</param>
        /// <param name="w">顔幅</param>
        /// <param name="h">顔高さ</param>
        internal static BitmapSource Crop(BitmapSource image, string x, string y, string w, string h)
        {
            int ix, iy, iw, ih;
            // All four values must parse and the rectangle must lie fully inside the image; for
            // example, x 100 with w 50 on a 120-pixel-wide image fails, and the original is
            // returned.
            if (int.TryParse(x, out ix) && int.TryParse(y, out iy) && int.TryParse(w, out iw) && int.TryParse(h, out ih)
                && ix >= 0 && iy >= 0 && iw > 0 && ih > 0 && ix + iw <= image.PixelWidth && iy + ih <= image.PixelHeight)
            {
                return new CroppedBitmap(image, new Int32Rect(ix, iy, iw, ih));
            }
            return image;
        }

        /// <summary>
        /// JPEGにする
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="quality">画質（レジストリ FaceMatching\JpegQuality、1～100）</param>
        internal static byte[] ToJpeg(BitmapSource image, int quality)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // Quality is clamped to 1..100, so 0 becomes 1 and 150 becomes 100.
            encoder.QualityLevel = Math.Max(1, Math.Min(100, quality));
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                // ToArray copies the encoded bytes out before the stream is disposed.
                return ms.ToArray();
            }
        }
    }
}
