namespace Hi.Common.FileLines;

/// <summary>
/// One line of a file with its zero-based index.
/// </summary>
public class IndexedFileLine
{
	public string Line { get; set; }
	public int LineIndex { get; set; }

	public IndexedFileLine(string line, int lineIndex)
	{
		Line = line;
		LineIndex = lineIndex;
	}

	public override string ToString() => $"[{LineIndex + 1}] {Line}";
}
