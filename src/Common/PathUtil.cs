using System.IO;

namespace Hi.Common.PathUtils;

public static class PathUtil
{
	/// <summary>
	/// The folder of relFile under baseDirectory; baseDirectory itself when relFile is null.
	/// </summary>
	public static string GetFileDirectory(string baseDirectory, string relFile) =>
		relFile == null ? baseDirectory : Path.GetDirectoryName(Path.Combine(baseDirectory ?? "", relFile));
}
