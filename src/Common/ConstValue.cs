namespace Hi.Integration;

/// <summary>
/// Marks that open or wrap a comment.
/// </summary>
public static class ConstValue
{
	public const string DOUBLE_QUOTATION_MARK_FULL_WIDTH_LEFT = "\u201C";
	public const string DOUBLE_QUOTATION_MARK_FULL_WIDTH_RIGHT = "\u201D";
	public const string COMMENT_MASK_SEMICOLON = ";";
	public const string COMMENT_MASK_DOUBLE_SLASH = "//";
	public const string COMMENT_MASK_PERCENT = "%";
}
