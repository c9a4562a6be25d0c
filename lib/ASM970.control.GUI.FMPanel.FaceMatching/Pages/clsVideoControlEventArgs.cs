using System;

namespace ASM970.control.GUI.FMPanel.FaceMatching.Pages
{
    /// <summary>
    /// カメラ選択・再生の要求
    /// </summary>
    /// <param name="sender">イベント発生元</param>
    /// <param name="e">要求の内容</param>
    public delegate void VideoControlEventHandler(object sender, clsVideoControlEventArgs e);

    /// <summary>
    /// カメラ選択・再生の要求の引数
    /// </summary>
    public class clsVideoControlEventArgs : EventArgs
    {
        /// <summary>
        /// 要求の種類
        /// </summary>
        public enum ControlTypes
        {
            /// <summary>カメラ選択（ライブ）</summary>
            CameraSelect,
            /// <summary>再生</summary>
            PlayBack,
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="controlType">要求の種類</param>
        /// <param name="camId">カメラリストID（グローバルでない場合は ユニットID×100000＋カメラID）</param>
        /// <param name="playTime">再生日時（カメラ選択では null）</param>
        public clsVideoControlEventArgs(ControlTypes controlType, uint camId, DateTime? playTime)
        {
            ControlType = controlType;
            CamId = camId.ToString();
            PlayTime = playTime;
        }

        /// <summary>要求の種類</summary>
        public ControlTypes ControlType { get; }

        /// <summary>カメラリストID（文字列）</summary>
        public string CamId { get; }

        /// <summary>再生日時</summary>
        public DateTime? PlayTime { get; }
    }
}
