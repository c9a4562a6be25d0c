// Stand-in for the controller server's client SDK (SX850Lib): the argument constants of its commands.

namespace SX850Lib
{
    /// <summary>
    /// SequenceSelect の選択モード
    /// </summary>
    public enum SelectMode
    {
        /// <summary>シーケンスのみ選択する</summary>
        SEQUENCE_ONLY = 0,
    }

    /// <summary>
    /// SequenceSelect の方向
    /// </summary>
    public enum Direction
    {
        /// <summary>方向指定なし</summary>
        NOT_DESIGNATED = 0,
    }
}
