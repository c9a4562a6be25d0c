using ASM970.control.GUI.FMPanel.Genetec.Sdk;

namespace ASM970.control.GUI.FMPanel.FaceMatching
{
    /// <summary>
    /// 顔認識サーバへの接続（顔照合パネルが SetupDataFromXML でログオンし、顔登録画面も使う）
    /// </summary>
    internal static class FaceServer
    {
        /// <summary>ログオン中の接続（未接続は null）</summary>
        internal static Engine Engine;

        /// <summary>顔登録が許可されている（ライセンス FaceRegControl）</summary>
        internal static bool CanRegist;

        /// <summary>サーバへ送るJPEGの画質（レジストリ FaceMatching\JpegQuality）</summary>
        internal static int JpegQuality = 100;
    }
}
