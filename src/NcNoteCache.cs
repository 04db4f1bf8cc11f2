/*
 * Collects notes as string lists of flags by category plus warnings, and an optional index number
 * cut from the front of the source text. Each list is created empty on its first read, so callers
 * can add items without null checks. Text joins only the unexpected, unsupported and unknown lists
 * into one string, in that order; skipped flags and warnings are left out of it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Localization;
namespace Hi.Numerical;
public class NcNoteCache {
	private List<string> skippedFlags;
	private List<string> unSupportedFlags;
	private List<string> unknownFlags;
	private List<string> unExpectedFlags;
	private List<string> warnings;

	/// <summary>
	/// Assigning null is allowed, because the next read creates a fresh empty list.
	/// </summary>
	public List<string> SkippedFlags { get => skippedFlags ??= new List<string>(0); set => skippedFlags = value; }

	public List<string> UnSupportedFlags { get => unSupportedFlags ??= new List<string>(0); set => unSupportedFlags = value; }

	public List<string> UnknownFlags { get => unknownFlags ??= new List<string>(0); set => unknownFlags = value; }

	public List<string> UnExpectedFlags { get => unExpectedFlags ??= new List<string>(0); set => unExpectedFlags = value; }


	public List<string> Warnings { get => warnings ??= new List<string>(0); set => warnings = value; }

	public int? IndexNote { get; set; }

	/// <summary>
	/// Tries the first pattern and parses its match without the first character. Otherwise it tries
	/// the second pattern and parses the whole match. A length equal to the match is then cut from
	/// the front of srcText through the ref parameter. With no match, IndexNote becomes null and
	/// the text is left as it was. A number too large for int makes int.Parse throw
	/// OverflowException.
	/// </summary>
	internal void ExtractIndexNote( ref string srcText ) {
		Match m = Regex.Match(srcText, StringTable.DecodedString224());
		if (m.Success) {
			this.IndexNote = int.Parse(m.Value.Substring(1));
			srcText = srcText.Substring(m.Value.Length);
		}
		else {
			m = Regex.Match(srcText, StringTable.DecodedString82());
			if (m.Success) {
				this.IndexNote = int.Parse(m.Value);
				srcText = srcText.Substring(m.Value.Length);
			}
			else {
				IndexNote = null;
			}
		}
	}


	/// <summary>
	/// The internal constructor limits creation to code in the same assembly.
	/// </summary>
	internal NcNoteCache() { }

		public string Text {
		get {
			List<string> parts = new List<string>();
			// Empty categories add no part, so when all three lists are empty Text is the empty
			// join result.
			if (UnExpectedFlags.Count > 0) {
				parts.Add(StringTable.DecodedString225() + string.Join(StringTable.DecodedString226(), UnExpectedFlags) + StringTable.DecodedString178());
			}
			if (UnSupportedFlags.Count > 0) {
				parts.Add(StringTable.DecodedString227() + string.Join(StringTable.DecodedString226(), UnSupportedFlags) + StringTable.DecodedString178());
			}
			if (UnknownFlags.Count > 0) {
				parts.Add(StringTable.DecodedString228() + string.Join(StringTable.DecodedString226(), UnknownFlags) + StringTable.DecodedString178());
			}
			return string.Join(StringTable.DecodedString229(), parts);
		}
	}
}
