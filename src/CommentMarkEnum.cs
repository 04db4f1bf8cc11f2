/*
 * Defines comment mark kinds as int values numbered one to four.
 */
namespace Hi.Numerical
{
    /// <summary>
    /// コメント記号
    /// </summary>
    public enum CommentMarkEnum : int
    {
        /// <summary>
        /// Zero, the enum's default value, names no member here.
        /// </summary>
        Quote = 1,
        Semicolon = 2,
        DoubleSlash = 3,
        HeadPercent = 4
    }
}
