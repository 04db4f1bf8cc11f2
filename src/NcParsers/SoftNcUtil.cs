using System.Globalization;
using System.Text.RegularExpressions;

namespace Hi.NcParsers;

/// <summary>
/// Reads and removes words of an NC line's text.
/// </summary>
public static class SoftNcUtil
{
	/// <summary>
	/// Removes the standalone word tag and tells whether it was there: in "O123 Z0 S1", "O123" is
	/// found and "S2" is not.
	/// </summary>
	public static bool GrabFlag(ref string text, string tag)
	{
		var match = Regex.Match(text, @"(?<![\w.+-])" + Regex.Escape(tag) + @"(?![\w.+-])", RegexOptions.IgnoreCase);
		if (!match.Success) return false;
		text = text.Remove(match.Index, match.Length);
		return true;
	}

	/// <summary>
	/// Removes tag and its number and returns the number, NaN when absent. With integer shrink on,
	/// a number without a decimal point is taken in thousandths: "X15" gives 0.015.
	/// </summary>
	public static double GrabDouble(ref string text, string tag, bool enableIntegerShrink)
	{
		var match = Regex.Match(text, @"(?<![A-Za-z_])" + Regex.Escape(tag) + @"\s*([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
		if (!match.Success) return double.NaN;
		var number = match.Groups[1].Value;
		text = text.Remove(match.Index, match.Length);
		var value = double.Parse(number, CultureInfo.InvariantCulture);
		return enableIntegerShrink && !number.Contains('.') ? value * 0.001 : value;
	}
}
