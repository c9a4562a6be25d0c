// Stand-in for the CU950 operator keyboard and its driver: the arguments of its events.

using System;

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// キー操作イベントの引数
    /// </summary>
    public class Cu950KeyEventArgs : EventArgs
    {
        /// <summary>キーの機能コード</summary>
        public Cu950Function Code { get; set; }
        /// <summary>キーと一緒に入力された番号（モニター・カメラ・シーケンス番号など）</summary>
        public int Number { get; set; }
        /// <summary>リモート出力の方向（0 は正方向）</summary>
        public int N_Forward { get; set; }
        /// <summary>検索日時（DateTime.MaxValue は指定なし）</summary>
        public DateTime SearchDttm { get; set; } = DateTime.MaxValue;
    }

    /// <summary>
    /// ジョイスティック操作イベントの引数
    /// </summary>
    public class Cu950JoystickEventArgs : EventArgs
    {
        /// <summary>パン（負は左）</summary>
        public int Pan { get; set; }
        /// <summary>チルト（負は下）</summary>
        public int Tilt { get; set; }
        /// <summary>ズーム</summary>
        public int Zoom { get; set; }
    }

    /// <summary>
    /// エラーイベントの引数
    /// </summary>
    public class Cu950ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="error">エラー内容</param>
        public Cu950ErrorEventArgs(string error)
        {
            Error = error;
        }

        /// <summary>エラー内容</summary>
        public string Error { get; private set; }
    }
}
