using System;

namespace ASM970.control.GUI.CPanel
{
    /// <summary>
    /// レンズ操作（フォーカス・ズーム 1000 は変えない、0 は止める、±1 は向き。アイリス 0 は変えない、±1 は開・閉）
    /// </summary>
    public class CameraCtlElemEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CameraCtlElemEventArg(short focus, short zoom, short iris)
        {
            Focus = focus;
            Zoom = zoom;
            this.iris = iris;
        }

        /// <summary>フォーカス（+1:遠 -1:近）</summary>
        public short Focus { get; private set; }

        /// <summary>ズーム（+1:テレ -1:ワイド）</summary>
        public short Zoom { get; private set; }

        /// <summary>アイリス（+1:開 -1:閉）</summary>
        public short iris { get; private set; }
    }

    /// <summary>
    /// パン・チルト（速度 -100..100、0 は停止）
    /// </summary>
    public class MousePointEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public MousePointEventArg(int pan, int tilt)
        {
            Pan = pan;
            Tilt = tilt;
        }

        /// <summary>パン（正：右）</summary>
        public int Pan { get; private set; }

        /// <summary>チルト（正：上）</summary>
        public int Tilt { get; private set; }
    }

    /// <summary>
    /// プリセット
    /// </summary>
    public class CamPresetElemEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CamPresetElemEventArg(int presetMode, int presetNumber, bool positionSet)
        {
            PresetMode = presetMode;
            PresetNumber = presetNumber;
            PositionSet = positionSet;
        }

        /// <summary>プリセットの種別（0:カメラの位置）</summary>
        public int PresetMode { get; private set; }

        /// <summary>プリセット番号</summary>
        public int PresetNumber { get; private set; }

        /// <summary>true：今の位置を登録 false：呼び出し</summary>
        public bool PositionSet { get; private set; }
    }

    /// <summary>
    /// カメラメニュー操作（0:開 1:閉 2:上 3:下 4:左 5:右 6:決定 10:リセット）
    /// </summary>
    public class CameraMenuCtlElemEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CameraMenuCtlElemEventArg(int menuCode)
        {
            MenuCode = menuCode;
        }

        /// <summary>メニューコード</summary>
        public int MenuCode { get; private set; }
    }

    /// <summary>
    /// 補助機器（1:AUX1 2:AUX2 3:デフロスタ 4:ワイパ、コード 1:入 0:切。10～17 は CU950 の補助キー）
    /// </summary>
    public class CameraRcvrCtlElemEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CameraRcvrCtlElemEventArg(int controlType, int controlCode)
        {
            ControlType = controlType;
            ControlCode = controlCode;
        }

        /// <summary>機器</summary>
        public int ControlType { get; private set; }

        /// <summary>入切</summary>
        public int ControlCode { get; private set; }
    }

    /// <summary>
    /// バックフォーカス（種別0:オート）・画質調整（種別1:明るさ、コード ±1）
    /// </summary>
    public class CameraBackFocusCtlElemEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CameraBackFocusCtlElemEventArg(int controlType, int controlCode)
        {
            ControlType = controlType;
            ControlCode = controlCode;
        }

        /// <summary>種別</summary>
        public int ControlType { get; private set; }

        /// <summary>コード</summary>
        public int ControlCode { get; private set; }
    }

    /// <summary>
    /// 霧補正（0:レベルのみ 1:切 2:入とレベル 3:レベル自動）
    /// </summary>
    public class CameraCtlFogCompEventArg : EventArgs
    {
        /// <summary>コンストラクタ</summary>
        public CameraCtlFogCompEventArg(int control, short level)
        {
            Control = control;
            Level = level;
        }

        /// <summary>操作</summary>
        public int Control { get; private set; }

        /// <summary>補正レベル</summary>
        public short Level { get; private set; }
    }
}
