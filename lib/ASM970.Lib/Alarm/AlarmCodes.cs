namespace ASM970.Lib.Alarm
{
    /// <summary>
    /// 制御PCへ送るアラーム制御コード（m_mpu.AlarmControl の引数）
    /// 2(留保)と3(動作)は設定画面の警戒/解除キューから選択の後に送られ、監視状態通知(0x01)で次のキューへ進む
    /// </summary>
    public enum AlarmControl : short
    {
        /// <summary>確定（選択したアラームを表示）</summary>
        SELECT = 1,
        /// <summary>留保</summary>
        SUSPEND = 2,
        /// <summary>動作</summary>
        ARMED = 3,
        /// <summary>確定解除（表示中のアラームを外す）</summary>
        CANCEL = 4,
        /// <summary>解除</summary>
        RELEASE = 5,
        /// <summary>処置</summary>
        ACK = 6,
        /// <summary>削除</summary>
        DELETE = 7,
    }

    /// <summary>
    /// 制御PCから通知されるアラームの状態（AlarmStatus イベントの AlarmState）
    /// </summary>
    public enum AlarmStatus : short
    {
        /// <summary>解除済み（一覧から消える）</summary>
        Released = 0,
        /// <summary>発生</summary>
        Occurred = 1,
        /// <summary>留保中</summary>
        Suspended = 2,
        /// <summary>実行中（選択されて表示中、カメラ操作はアラームのカメラ制御になる）</summary>
        Executed = 3,
    }

    /// <summary>
    /// アラーム関連のコマンドコード
    /// </summary>
    public enum CmdEvent : short
    {
        /// <summary>確定解除</summary>
        AlarmDisplayCancel = AlarmControl.CANCEL,
    }

    /// <summary>
    /// アラーム発生元の機器種別（SrcDevType）
    /// </summary>
    public enum DevCmd : int
    {
        /// <summary>カメラ</summary>
        CAM = 0,
    }
}
