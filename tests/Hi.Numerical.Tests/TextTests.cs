/*
 * Checks HardNcUtil's text helpers, the flag comparisons between lines, comment text and the note
 * summary, each test on text or lines it builds itself. Word helpers are checked by what they
 * return and what they leave in the text passed by ref: on a miss the text must come back
 * unchanged. Flag comparisons run in two shapes: a line against a given previous line (or null),
 * and a linked-list node against the node before it. HardNcLine needs an environment, which
 * TestEnv.Load supplies.
 */
using System;
using System.Collections.Generic;
using Buffers;
using Hi.Numerical;
using Localization;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// The text helpers of HardNcUtil, the comment text and the note summary.
/// </summary>
public class TextTests
{
	/// <summary>
	/// Sample has two words headed by C (C4 and C-23.409) and others whose prefixes look like
	/// words, so whole-word matching can be told apart from substring matching.
	/// </summary>
	const string Sample = "O123 Z0 W2.5 S1 A2 B23.3 C4 C-23.409";
	const string NcLine = "N10 G01 X1.5 Y-2 Z3 A10 B20 C30 F400 (ROUGH) ;finish";

	/// <summary>
	/// Texts are compared word by word, so spaces left where a word was removed do not matter.
	/// </summary>
	static string[] Words(string text) => text.Split(' ', StringSplitOptions.RemoveEmptyEntries);

	[Fact]
	public void GrabFlagFindsAndRemovesStandaloneWord()
	{
		var text = Sample;
		Assert.True(HardNcUtil.GrabFlag(ref text, "O123"));
		Assert.Equal(Words("Z0 W2.5 S1 A2 B23.3 C4 C-23.409"), Words(text));
		text = Sample;
		// S2 is absent (only S1 is present), so the call returns false and the text must be the
		// very same string.
		Assert.False(HardNcUtil.GrabFlag(ref text, "S2"));
		Assert.Equal(Sample, text);
	}

	[Fact]
	public void GrabFlagTakesWholeWordsOnly()
	{
		var text = Sample;
		// Only C4 goes; C-23.409 shares the head C but is a different word and stays.
		Assert.True(HardNcUtil.GrabFlag(ref text, "C4"));
		Assert.Equal(Words("O123 Z0 W2.5 S1 A2 B23.3 C-23.409"), Words(text));
		// Parts of a word are not standalone words: the head, the address or the value alone.
		foreach (var part in new[] { "O12", "S", "C", "23.409", "B23" })
		{
			text = Sample;
			Assert.False(HardNcUtil.GrabFlag(ref text, part), part);
			Assert.Equal(Sample, text);
		}
	}

	[Fact]
	public void IsFlagChangingAllForms()
	{
		var env = TestEnv.Load();
		// off and off2 have no G01; on and on2 get it through ModalExclusiveAssign, so each pair
		// agrees and each cross pair differs.
		var off = new HardNcLine(env);
		var off2 = new HardNcLine(env);
		var on = new HardNcLine(env);
		on.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G01);
		var on2 = new HardNcLine(env);
		on2.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G01);
		var f = NcFlag.G01;

		// Line pair, any direction.
		Assert.True(on.IsFlagChanging(null, f));
		// Without a direction, any difference counts, whichever side has the flag; a null previous
		// line also counts when the current line has the flag.
		Assert.True(on.IsFlagChanging(off, f));
		Assert.True(off.IsFlagChanging(on, f));
		Assert.False(off.IsFlagChanging(off2, f));
		Assert.False(on.IsFlagChanging(on2, f));

		// Line pair, towards changingOn only.
		Assert.True(on.IsFlagChanging(off, f, true));
		// With a direction, true means the current line has the flag and the previous lacks it;
		// false means the reverse.
		Assert.False(on.IsFlagChanging(off, f, false));
		Assert.True(off.IsFlagChanging(on, f, false));
		Assert.False(off.IsFlagChanging(on, f, true));
		Assert.True(on.IsFlagChanging(null, f, true));
		Assert.False(on.IsFlagChanging(on2, f, true));

		// Nodes: the first line has no previous one.
		var switched = new LinkedList<HardNcLine>(new[] { off, on });
		var kept = new LinkedList<HardNcLine>(new[] { on, on2 });
		// A node compares with its previous node; the first node has none, so it counts as
		// changing with no direction given, even when it lacks the flag.
		Assert.True(switched.First!.IsFlagChanging(f));
		Assert.True(switched.Last!.IsFlagChanging(f));
		Assert.False(kept.Last!.IsFlagChanging(f));
		// With a direction, a first node counts only as switching to its own state: kept.First has
		// G01, so on is true and off is false.
		Assert.True(kept.First!.IsFlagChanging(f, true));
		Assert.False(kept.First!.IsFlagChanging(f, false));
		Assert.False(switched.First!.IsFlagChanging(f, true));
		Assert.True(switched.Last!.IsFlagChanging(f, true));
		Assert.False(switched.Last!.IsFlagChanging(f, false));
		Assert.False(kept.Last!.IsFlagChanging(f, true));
	}

	[Fact]
	public void IsFlagKeepingComparesG54Number()
	{
		var env = TestEnv.Load();
		var pre = new HardNcLine(env);
		var cur = new HardNcLine(env);
		// Two fresh lines both have the G54 series on, so keeping it on holds and keeping it off
		// does not.
		Assert.True(cur.IsFlagKeeping(pre, NcFlag.G54Series, true));
		Assert.False(cur.IsFlagKeeping(pre, NcFlag.G54Series, false));
		// With no previous line nothing is kept.
		Assert.False(cur.IsFlagKeeping(null, NcFlag.G54Series, true));
		Assert.True(cur.IsFlagKeeping(pre, NcFlag.G01, false));

		// The flags still agree, but the previous line now carries a different G54 number, so the
		// series no longer counts as kept.
		pre.G54SeriesCoordinateNum1000 = 55000;
		Assert.False(cur.IsFlagKeeping(pre, NcFlag.G54Series, true));
		// The number belongs to the G54 series only.
		Assert.True(cur.IsFlagKeeping(pre, NcFlag.G00, true));

		// Only cur has G01 now, so G01 is not kept on.
		cur.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G01);
		Assert.False(cur.IsFlagKeeping(pre, NcFlag.G01, true));
	}

	[Fact]
	public void CommentTagAndScriptHelpersFindNothingInRealLine()
	{
		// Their patterns are hidden strings: on a real line they run and find nothing.
		foreach (var brand in Enum.GetValues<CncBrand>())
		{
			Assert.Equal(NcLine, HardNcUtil.RemoveAllCsScript(NcLine, brand));
			HardNcUtil.GetSimCsScript(NcLine, brand, out var begin, out var end);
			Assert.Null(begin);
			Assert.Null(end);
			Assert.Equal(NcLine, HardNcUtil.GrabComment(NcLine, brand, out var comment));
			Assert.Null(comment);
		}
		// A value outside the brands makes GrabComment throw rather than return the text.
		Assert.Throws<NotImplementedException>(() => HardNcUtil.GrabComment(NcLine, (CncBrand)99, out _));
		Assert.Equal("%O1000", HardNcUtil.GrabHeadPercentComment("%O1000", out var percent));
		Assert.Null(percent);

		var text = NcLine;
		var xyz = HardNcUtil.GrabDoubleXYZ(ref text, false);
		var abc = HardNcUtil.GrabDoubleABC(ref text, false);
		// NaN in every component means no coordinate was found.
		Assert.True(double.IsNaN(xyz.x) && double.IsNaN(xyz.y) && double.IsNaN(xyz.z));
		Assert.True(double.IsNaN(abc.x) && double.IsNaN(abc.y) && double.IsNaN(abc.z));
		xyz = HardNcUtil.GrabXyz(ref text, true);
		var rad = HardNcUtil.GrabAbc(ref text, true);
		Assert.True(double.IsNaN(xyz.x) && double.IsNaN(xyz.y) && double.IsNaN(xyz.z));
		Assert.True(double.IsNaN(rad.A_rad) && double.IsNaN(rad.B_rad) && double.IsNaN(rad.C_rad));
		Assert.False(HardNcUtil.TryGrabFlag(ref text, "G01"));
		Assert.Null(HardNcUtil.GrabNamedValue(ref text, out var value));
		Assert.Null(value);
		// The integer grabbers report a miss with -1 instead of NaN.
		Assert.Equal(-1, HardNcUtil.GrabIntegerTag(ref text, "N"));
		Assert.True(double.IsNaN(HardNcUtil.GrabDoubleTag(ref text, "F")));
		Assert.Equal(-1, HardNcUtil.GrabRawIntTag(ref text, "N"));
		Assert.Equal(-1, HardNcUtil.GrabThousandthsTag(ref text, "X"));
		NcLinePatternMatcher.MatchPatterns(NcLine, out var m1, out var m2, out var m3, out var m4);
		Assert.False(m1 || m2 || m3 || m4);
		// A null line gives four false results rather than an exception.
		NcLinePatternMatcher.MatchPatterns(null!, out m1, out m2, out m3, out m4);
		Assert.False(m1 || m2 || m3 || m4);
		// After every grab above, the text is still the whole line: none of them removed anything.
		Assert.Equal(NcLine, text);

		// No tag found: NaN removes nothing; a number goes at the end, trailing zeros trimmed.
		HardNcUtil.SetTagNumber(ref text, "X", double.NaN, "0.000");
		Assert.Equal(NcLine, text);
		HardNcUtil.SetTagNumber(ref text, "X", 1.5, "0.000");
		Assert.Equal(NcLine + StringTable.DecodedString181() + "X1.5", text);
	}

	[Fact]
	public void FullTextPutsEachMark()
	{
		// Quote wraps the text in curly quotes; every other mark is written in front of it.
		Assert.Equal("\u201CROUGH\u201D", new HardNcComment("ROUGH", CommentMark.Quote).FullText);
		Assert.Equal(";ROUGH", new HardNcComment("ROUGH", CommentMark.Semicolon).FullText);
		Assert.Equal("//ROUGH", new HardNcComment("ROUGH", CommentMark.DoubleSlash).FullText);
		Assert.Equal("%ROUGH", new HardNcComment("ROUGH", CommentMark.HeadPercent).FullText);
	}

	[Fact]
	public void FullTextOfUnknownMarkThrows()
	{
		// default is none of the marks, so FullText throws, and ToString throws as well.
		var comment = new HardNcComment("ROUGH", default);
		Assert.Throws<NotImplementedException>(() => comment.FullText);
		Assert.Throws<NotImplementedException>(() => comment.ToString());
	}

	[Fact]
	public void NoteTextJoinsUnexpectedUnsupportedUnknown()
	{
		var note = new NcNoteCache();
		note.UnExpectedFlags.AddRange(new[] { "G02", "G03" });
		note.UnSupportedFlags.Add("G05.1");
		note.UnknownFlags.Add("M999");
		string S(string head, string list) => head + list + StringTable.DecodedString178();
		// Each non-empty list gives one section, in the order unexpected, unsupported, unknown:
		// its head, its items joined, a closing string; sections are joined by another string.
		var expected = string.Join(StringTable.DecodedString229(),
			S(StringTable.DecodedString225(), "G02" + StringTable.DecodedString226() + "G03"),
			S(StringTable.DecodedString227(), "G05.1"),
			S(StringTable.DecodedString228(), "M999"));
		Assert.Equal(expected, note.Text);
	}

	[Fact]
	public void NoteTextEmptyWithoutThoseLists()
	{
		var note = new NcNoteCache();
		// A new cache has all lists empty, so its text is empty.
		Assert.Equal("", note.Text);
		// Skipped codes and warnings never show; a list set to null reads as empty.
		note.SkippedFlags.Add("G05.1");
		note.Warnings.Add("overcut");
		note.UnknownFlags = null!;
		Assert.Equal("", note.Text);
	}
}
