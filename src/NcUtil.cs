/*
 * Parses and edits single lines of NC program text for several CNC brands, using regex matches and
 * text replacement. GrabComment lifts one comment out of a line by brand-specific rules, and the
 * script helpers build on it to read or strip the line-begin and line-end C# script markers inside
 * that comment. Each Grab* value reader finds a tag and its number, removes the matched text from
 * the string passed by ref, and returns the parsed value, with NaN or -1 when the tag is absent;
 * SetTagNumber writes numbers back in the tag order kept by InsertTagNumberForSorting.
 * ApproachFloor advances an enumerator of indexed lines only as far as a target index needs, and
 * the IsFlag* extensions compare NC flag bits between consecutive lines. Every pattern and mark
 * comes from the shared NcParseHelper instance.
 */
using Hi.Common.FileLines;
using Hi.Geom;
using Hi.Numerical.SoftParsers;
using Hi.Numerical.Xyzabc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Hi.Numerical
{
    public static class NcUtil
    {
        /// <summary>
        /// Built once, when the class is first used, from the helper's line-begin script mark
        /// followed by the shared content pattern. The mark is escaped, so it matches literally,
        /// and later changes to the helper's strings do not reach this regex.
        /// </summary>
        static readonly Regex lineBeginCsScriptRegex =
            new Regex(Regex.Escape(Helper.NcParseHelper.Instance.LineBeginCsScript) + RegexGeneralUtil.ContentNumPattern);
        public static Regex LineBeginCsScriptRegex => lineBeginCsScriptRegex;
        /// <summary>
        /// Built the same way as the line-begin regex, but from the line-end script mark.
        /// </summary>
        static readonly Regex lineEndCsScriptRegex =
            new Regex(Regex.Escape(Helper.NcParseHelper.Instance.LineEndCsScript) + RegexGeneralUtil.ContentNumPattern);
        public static Regex LineEndCsScriptRegex => lineEndCsScriptRegex;
        public const string RelNcFileTemplateReplacingKeyword = "[NcFile]";       // Template changing text
        public const string NcNameTemplateReplacingKeyword = "[NcName]";
        /// <summary>
        /// Swaps the first regex match for the keep text; string.Replace swaps every occurrence of
        /// that matched text, not only the first. A match that already equals the keep text leaves
        /// the text unchanged.
        /// </summary>
        static string RemoveScriptUnit(string text, Regex regex)
        {
            string matched = regex.Match(text)?.Value;
            if (matched != null && !matched.Equals(Helper.NcParseHelper.Instance.KeepText))
                return text.Replace(matched, Helper.NcParseHelper.Instance.KeepText);
            return text;
        }
        /// <summary>
        /// Removes C# script markers from the line's comment and returns the line with the comment
        /// re-attached at its end, because GrabComment has cut the comment out of its original
        /// position. A line without the helper's comment mark is returned untouched before any
        /// brand parsing, so a quote or double-slash comment on such a line keeps its scripts.
        /// </summary>
        public static string RemoveAllCsScript(string ncLineText, CncBrand cncBrand)
        {
            if (ncLineText.IndexOf(Helper.NcParseHelper.Instance.CommentMark) == -1)
                return ncLineText;

            string result;
            HardNcComment ncComment;
            result = GrabComment(ncLineText, cncBrand, out ncComment);
            if (ncComment != null)
            {
                // Quote comments are rebuilt from their content between fresh quote marks; other
                // marks are stripped through their full text, which is then appended as it is.
                if (ncComment.CommentMark == CommentMark.Quote)
                {
                    string content = ncComment.Content;
                    content = RemoveScriptUnit(content, LineBeginCsScriptRegex);
                    content = RemoveScriptUnit(content, LineEndCsScriptRegex);

                    // A quote comment that is empty or blank once the scripts are gone is dropped
                    // entirely, rather than written back as an empty pair of quotes.
                    if ((content?.Trim()?.Count() ?? 0) == 0)
                        return result;

                    return result + Helper.NcParseHelper.Instance.Quote + content + Helper.NcParseHelper.Instance.Quote;
                }
                else
                {
                    string text = ncComment.FullText;
                    text = RemoveScriptUnit(text, LineBeginCsScriptRegex);
                    text = RemoveScriptUnit(text, LineEndCsScriptRegex);
                    return result + text;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports each script found in the line's comment with its mark cut off. A value is null
        /// when the line has no comment mark, when no comment is grabbed, or when the match equals
        /// the keep text. The brand rules of GrabComment choose the comment, and a quote comment is
        /// searched in its content only.
        /// </summary>
        public static void GetSimCsScript
            (string ncLineText, CncBrand cncBrand, out string lineBeginCsScript, out string lineEndCsScript)
        {
            lineBeginCsScript = null;
            lineEndCsScript = null;
            if (ncLineText.IndexOf(Helper.NcParseHelper.Instance.CommentMark) == -1)
                return;

            _ = GrabComment(ncLineText, cncBrand, out HardNcComment ncComment);
            if (ncComment == null)
                return;

            if (ncComment.CommentMark == CommentMark.Quote)
            {
                lineBeginCsScript = LineBeginCsScriptRegex.Match(ncComment.Content)?.Value;
                lineEndCsScript = LineEndCsScriptRegex.Match(ncComment.Content)?.Value;
            }
            else
            {
                lineBeginCsScript = LineBeginCsScriptRegex.Match(ncComment.FullText)?.Value;
                lineEndCsScript = LineEndCsScriptRegex.Match(ncComment.FullText)?.Value;
            }

            if (lineBeginCsScript.Equals(Helper.NcParseHelper.Instance.KeepText))
                lineBeginCsScript = null;
            else
                lineBeginCsScript = lineBeginCsScript.Substring(Helper.NcParseHelper.Instance.LineBeginCsScript.Count());

            if (lineEndCsScript.Equals(Helper.NcParseHelper.Instance.KeepText))
            {
                lineEndCsScript = null;
                return;
            }
            lineEndCsScript = lineEndCsScript.Substring(Helper.NcParseHelper.Instance.LineEndCsScript.Count());
        }
        /// <summary>
        /// Passed to the helper's GetSentence to build TagPrefixPattern.
        /// </summary>
        const string AtSentenceMark = ";@";

        const string HashSentenceMark = ";#";
        /// <summary>
        /// Recomputed from the helper on every access because it is an expression-bodied property.
        /// Every Grab* tag pattern, and SetTagNumber, puts it in front of the tag.
        /// </summary>
        static string TagPrefixPattern => Helper.NcParseHelper.Instance.GetSentence(AtSentenceMark);

        /// <summary>
        /// Native entry point in core.dll. GrabInt, GrabIntegerBy1 and GrabIntegerBy1000 pass it a
        /// parsed number and a factor, and return its int result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("core.dll", EntryPoint = "IsoNC_Proc")]
        static extern int IsoNcProc(double value, double factor);

        /// <summary>
        /// The helper's quote string is placed on both sides of the any-content pattern as regex
        /// text, without escaping.
        /// </summary>
        static readonly Regex quoteCommentRegex =
                    new Regex(Helper.NcParseHelper.Instance.Quote +
                        RegexGeneralUtil.ContentAnyPattern +
                        Helper.NcParseHelper.Instance.Quote);
        static Regex QuoteCommentRegex => quoteCommentRegex;
        /// <summary>
        /// Cuts the first quoted comment out of the text by replacing every copy of it with the
        /// keep text, and returns the remaining line. The content is the match with its first and
        /// last character removed, so a match of length 7 gives the 5 characters between them.
        /// </summary>
        static string GrabQuoteComment(string text, out HardNcComment comment)
        {
            Match match = QuoteCommentRegex.Match(text);
            if (match.Success)
            {
                string value = match.Value;
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                comment = new HardNcComment(
                    value.Substring(1, value.Count() - 2),
                    CommentMark.Quote);
                return text;
            }
            else
            {
                comment = null;
                return text;
            }
        }
        /// <summary>
        /// Uses the same grab-and-replace scheme for a head percent comment: the helper's percent
        /// string followed by the unreserved letter-or-digit content pattern. Substring(1) removes
        /// only the first character of the match to form the content.
        /// </summary>
        public static string GrabHeadPercentComment(string ncLineText, out HardNcComment ncComment)
        {
            string pattern = Helper.NcParseHelper.Instance.Percent +
                            RegexGeneralUtil.ContentUnreservedLetterOrDigitPattern;

            if (Regex.Match(ncLineText, pattern) is Match match &&
                 match.Success)
            {
                ncLineText = ncLineText.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                ncComment = new HardNcComment(match.Value.Substring(1), CommentMark.HeadPercent);
                return ncLineText;
            }
            else
            {
                ncComment = null;
                return ncLineText;
            }
        }
        /// <summary>
        /// Works like the percent grab but for any mark. The mark is escaped so it matches
        /// literally, and exactly markText.Length characters are cut from the front of the match to
        /// leave the content.
        /// </summary>
        static string GrabMarkedComment(string text, CommentMark commentMark, string markText, out HardNcComment comment)
        {
            string contentPattern = Helper.NcParseHelper.Instance.GetPatternOfLetterOrDigital();
            string pattern = Regex.Escape(markText) + contentPattern;

            if (Regex.Match(text, pattern
                ) is Match match &&
                match.Success)
            {
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                comment = new HardNcComment(match.Value.Substring(markText.Length), commentMark);
                return text;
            }
            else
            {
                comment = null;
                return text;
            }
        }
        /// <summary>
        /// Dispatches to the grab for one mark kind; any mark outside the four handled cases throws
        /// NotImplementedException.
        /// </summary>
        static string GrabCommentByMark(string text, CommentMark commentMark, out HardNcComment comment)
        {
            comment = null;
            switch (commentMark)
            {
                case CommentMark.Quote:
                    text = GrabQuoteComment(text, out comment);
                    break;
                case CommentMark.Semicolon:
                    text = GrabMarkedComment(text, commentMark, Helper.NcParseHelper.Instance.CommentMark, out comment);
                    break;
                case CommentMark.DoubleSlash:
                    text = GrabMarkedComment(text, commentMark, Helper.NcParseHelper.Instance.DoubleSlash, out comment);
                    break;
                case CommentMark.HeadPercent:
                    text = GrabHeadPercentComment(text, out comment);
                    break;
                default:
                    throw new NotImplementedException(Hi.Base.Lan.NotImplemented);
            }
            return text;
        }
        /// <summary>
        /// Tries each comment form of the brand in a fixed order and stops at the first hit, so one
        /// call grabs at most one comment and leaves any others in the returned text. Fanuc, Mazak
        /// and Syntec try head percent and then quote; Siemens tries head percent and then
        /// semicolon; Heidenhain tries double slash and then quote. Any other brand throws. With no
        /// hit, the comment is null and the text comes back unchanged.
        /// </summary>
        public static string GrabComment(string srcNcLineText, CncBrand brand, out HardNcComment ncComment)
        {
            string text = srcNcLineText;
            switch (brand)
            {
                case CncBrand.Fanuc:
                case CncBrand.Mazak:
                case CncBrand.Syntec:
                    text = GrabHeadPercentComment(text, out ncComment);
                    if (ncComment != null)
                        return text;

                    text = GrabQuoteComment(text, out ncComment);
                    if (ncComment != null)
                        return text;
                    break;
                case CncBrand.Siemens:
                    text = GrabHeadPercentComment(text, out ncComment);
                    if (ncComment != null)
                        return text;

                    text = GrabCommentByMark(text, CommentMark.Semicolon, out ncComment);
                    if (ncComment != null)
                        return text;
                    break;
                case CncBrand.Heidenhain:
                    text = GrabCommentByMark(text, CommentMark.DoubleSlash, out ncComment);
                    if (ncComment != null)
                        return text;

                    text = GrabQuoteComment(text, out ncComment);
                    if (ncComment != null)
                        return text;
                    break;
                default:
                    throw new NotImplementedException(Hi.Base.Lan.NotImplemented);
            }
            return text;
        }
        /// <summary>
        /// Delegates to SoftNcUtil.GrabFlag.
        /// </summary>
        public static bool GrabFlag(ref string text, string tag)
        {
            return SoftNcUtil.GrabFlag(ref text, tag);
        }
        /// <summary>
        /// Removes a key-and-tag flag from the text and reports whether it was present. The tag is
        /// appended to the key pattern unescaped, and every copy of the match is replaced.
        /// </summary>
        internal static bool GrabKeyFlag(ref string text, string tag)
        {
            Match match = Regex.Match(text, Helper.NcParseHelper.Instance.GetPatternOfKey() + tag);
            if (match.Success)
            {
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Returns the text before the double quote, which is the tag part, and sends the quoted
        /// text out through value. Both come from splitting the matched text on the double quote.
        /// </summary>
        internal static string GrabQuotedText(ref string text, out string value)
        {
            Match match = Regex.Match(text, TagPrefixPattern + Helper.NcParseHelper.Instance.GetPatternOfDoubleQuote());
            if (match.Success)
            {
                // The match is removed from the text before splitting, and TrimEntries strips
                // whitespace around the tag part and the value part.
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                string[] parts = match.Value.Split(Helper.NcParseHelper.Instance.DoubleQuote, StringSplitOptions.TrimEntries);
                value = parts[1];
                return parts[0];
            }
            else
            {
                value = null;
                return null;
            }
        }
        /// <summary>
        /// Finds the tag prefix, the tag and an integer, and removes that text. It returns the
        /// native call's result for the number with factor 1, or -1 when the tag is not found.
        /// </summary>
        internal static int GrabInt(ref string text, string tag)
        {
            Match match = Regex.Match(text, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfInteger());
            if (match.Success)
            {
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return IsoNcProc(double.Parse(match.Value.Replace(tag, Helper.NcParseHelper.Instance.KeepText).Trim()), 1);
            }
            else
                return -1;
        }
        /// <summary>
        /// Has the same shape as GrabInt for a decimal number, but returns the parsed double
        /// itself, or NaN when the tag is absent. The value is parsed before the text is edited.
        /// </summary>
        internal static double GrabDouble(ref string text, string tag)
        {
            Match match = Regex.Match(text, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfDouble());
            if (match.Success)
            {
                double value = double.Parse(match.Value.Replace(tag, Helper.NcParseHelper.Instance.KeepText).Trim());
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return value;
            }
            return double.NaN;
        }
        /// <summary>
        /// A variant of GrabInt that uses the helper's Integer1 pattern; unlike GrabInt, it does
        /// not trim the remainder before parsing.
        /// </summary>
        internal static int GrabIntegerBy1(ref string text, string tag)
        {
            Match match = Regex.Match(text, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfInteger1());
            if (match.Success)
            {
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return IsoNcProc(double.Parse(match.Value.Replace(tag, Helper.NcParseHelper.Instance.KeepText)), 1);
            }
            return -1;
        }
        /// <summary>
        /// Matches a decimal number as GrabDouble does, but passes it to the native call with
        /// factor 1000 and returns that int, or -1 when the tag is absent.
        /// </summary>
        internal static int GrabIntegerBy1000(ref string text, string tag)
        {
            Match match = Regex.Match(text, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfDouble());
            if (match.Success)
            {
                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return IsoNcProc(double.Parse(match.Value.Replace(tag, Helper.NcParseHelper.Instance.KeepText)), 1000);
            }
            return -1;
        }
        /// <summary>
        /// A value is returned scaled only when enableIntegerShrink is set and it has no decimal
        /// point. For example, "X1500" becomes 1.5, while "X1500." stays 1500. NaN means the tag is
        /// absent.
        /// </summary>
        internal static double GrabShrinkableDouble(ref string text, string tag, bool enableIntegerShrink)
        {
            Match match = Regex.Match(text, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfShrinkableDouble());
            if (match.Success)
            {
                double value = double.Parse(match.Value.Replace(tag, Helper.NcParseHelper.Instance.KeepText));
                // The decimal-point test runs on the whole matched text. For example, with shrink
                // enabled, Y-250 gives -0.25 while Y-250.0 gives -250.
                if (enableIntegerShrink && match.Value.IndexOf('.') == -1)
                    value *= 0.001;

                text = text.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                return value;
            }
            return double.NaN;
        }
        /// <summary>
        /// Reads X, Y and Z in that order, and each call removes its match from the text before the
        /// next one runs; an absent axis gives a NaN component.
        /// </summary>
        public static Vec3d GrabDoubleXYZ(ref string text, bool enableIntegerShrink)
            => new Vec3d(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.X, enableIntegerShrink),
                                   GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.Y, enableIntegerShrink),
                                   GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.Z, enableIntegerShrink));
        /// <summary>
        /// Reads A, B and C the same way into a Vec3d, without converting them; GrabRadABC is the
        /// converting form.
        /// </summary>
        public static Vec3d GrabDoubleABC(ref string text, bool enableIntegerShrink)
            => new Vec3d(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.A, enableIntegerShrink),
                                   GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.B, enableIntegerShrink),
                                   GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.C, enableIntegerShrink));
        /// <summary>
        /// Performs the same three-axis read for I, J and K.
        /// </summary>
        internal static Vec3d GrabDoubleIJK(ref string text, bool enableIntegerShrink)
        {
            return new Vec3d(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.I, enableIntegerShrink),
                             GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.J, enableIntegerShrink),
                             GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.K, enableIntegerShrink));
        }
        /// <summary>
        /// Reads A, B and C like GrabDoubleABC but passes each through MathUtil.ToRad into an Abc;
        /// an absent axis hands NaN to ToRad.
        /// </summary>
        internal static Abc GrabRadABC(ref string text, bool enableIntegerShrink)
        {
            return new Abc(
                        MathUtil.ToRad(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.A, enableIntegerShrink)),
                        MathUtil.ToRad(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.B, enableIntegerShrink)),
                        MathUtil.ToRad(GrabShrinkableDouble(ref text, Helper.NcParseHelper.Instance.C, enableIntegerShrink)));
        }
        /// <summary>
        /// Rewrites or removes a tag's number in a line whose comment has been taken out. A present
        /// tag is replaced by the tag and the formatted number, or removed when tagNumber is NaN.
        /// An absent tag with a real number is inserted through InsertTagNumberForSorting, and an
        /// absent tag with NaN leaves the text alone.
        /// </summary>
        public static void SetTagNumber(ref string ncLineTextWithoutComment, string tag, double tagNumber, string tagNumberFormat)//EditTextToSetDoubleNumber
        {
            Match match = Regex.Match(ncLineTextWithoutComment, TagPrefixPattern + tag + Helper.NcParseHelper.Instance.GetPatternOfShrinkableDouble());
            if (match.Success)
            {
                if (double.IsNaN(tagNumber))
                {
                    ncLineTextWithoutComment = ncLineTextWithoutComment.Replace(match.Value, Helper.NcParseHelper.Instance.KeepText);
                    return;
                }
                // For example, with format "0.000", 1.5 gives "1.500", which is trimmed to "1.5";
                // 2 gives "2.000", trimmed to "2.", and the kept point stops GrabShrinkableDouble
                // from scaling it on a later read.
                string str = tagNumber.ToString(tagNumberFormat);
                if (str.Contains('.'))
                    str = str.TrimEnd('0');//恢复标签后缀的数值时，不保留0。

                // The replacement is only the tag and the number, so text the tag prefix pattern
                // matched in front of the tag is not written back; every copy of the matched text
                // is replaced.
                ncLineTextWithoutComment = ncLineTextWithoutComment.Replace(match.Value, tag + str);
                return;
            }

            if (!double.IsNaN(tagNumber))
            {
                string insert = tagNumber.ToString(tagNumberFormat);
                if (insert.Contains('.'))
                    insert = insert.TrimEnd('0');//恢复标签后缀的数值时，不保留0。
                InsertTagNumberForSorting(ref ncLineTextWithoutComment, tag, insert);
            }
        }
        /// <summary>
        /// Keeps the word order X, Y, Z, I, J, K, A, B, C, Frate, Tool when adding a tag. X goes
        /// right before the first later tag present, and any other listed tag goes right after the
        /// nearest earlier tag present. For example, with only an X word present, a new Z word
        /// lands right after it and ahead of any A word.
        /// </summary>
        static void InsertTagNumberForSorting(ref string text, string tag, string valueString)
        {
            List<string> tags = new List<string>{
                Helper.NcParseHelper.Instance.X, Helper.NcParseHelper.Instance.Y, Helper.NcParseHelper.Instance.Z,
                Helper.NcParseHelper.Instance.I, Helper.NcParseHelper.Instance.J, Helper.NcParseHelper.Instance.K,
                Helper.NcParseHelper.Instance.A, Helper.NcParseHelper.Instance.B, Helper.NcParseHelper.Instance.C,
                Helper.NcParseHelper.Instance.Frate, Helper.NcParseHelper.Instance.Tool};
            int tagIndex = tags.IndexOf(tag);
            if (tagIndex == -1)//找不到，说明是不规范的G/M代码。
            {
                text += Helper.NcParseHelper.Instance.Space + tag + valueString;
                return;
            }
            if (tagIndex == 0)// tag，即X标签，最先
            {
                for (int i = 1; i < tags.Count; i++)
                {
                    Match match = Regex.Match(text, TagPrefixPattern + tags[i] + Helper.NcParseHelper.Instance.GetPatternOfShrinkableDouble());
                    if (match.Success)
                    {
                        // The found match, prefix included, is kept whole after the new word, so
                        // the new X word lands in front of that prefix text.
                        text = text.Replace(match.Value, tag + valueString + Helper.NcParseHelper.Instance.Space + match.Value);
                        return;
                    }
                }
            }
            else
            {
                for (int j = tagIndex - 1; j >= 0; j--)
                {
                    Match match = Regex.Match(text, TagPrefixPattern + tags[j] + Helper.NcParseHelper.Instance.GetPatternOfShrinkableDouble());
                    if (match.Success)
                    {
                        text = text.Replace(match.Value, match.Value + Helper.NcParseHelper.Instance.Space + tag + valueString);
                        return;
                    }
                }
            }
            // Reached when none of the tag's neighbours in the order is present in the text, so
            // the word is appended at the end.
            text += Helper.NcParseHelper.Instance.Space + tag + valueString;
        }

        /// <summary>
        /// Returns the item from src with the largest mixed index not above the target, reading src
        /// only as far as needed. The buffer carries state between calls and holds at most two
        /// consecutive items when only this method fills it, so calls sharing one buffer and
        /// enumerator should give non-decreasing targets. The result is default when src is empty
        /// or the target lies before the first item.
        /// </summary>
        public static T ApproachFloor<T>
            (IFileLineIndex fileLineIndex, List<T> buffer, IEnumerator<T> src) where T : IFileLineIndex
        {
            T ncLine;
            ncLine = default;
            int targetIndex = FileLineUtil.MixedIndex(fileLineIndex);
            if (buffer.Count == 0 && src.MoveNext())
                buffer.Add(src.Current);

            if (buffer.Count == 1)
            {
                // A target past the only buffered item pulls in one more item; if src is
                // exhausted, that single item is the floor.
                if (targetIndex > FileLineUtil.MixedIndex(buffer[0]))
                {
                    if (src.MoveNext())
                        buffer.Add(src.Current);
                    else
                        ncLine = buffer[0];
                }
                else if (targetIndex >= FileLineUtil.MixedIndex(buffer[0]))
                    ncLine = buffer[0];
            }

            if (buffer.Count == 2)
            {
                // Slides the two-item window forward while the target is past its second item;
                // when src runs out, the last item read is the floor. For example, with indices
                // 10, 20 and 30 and a target of 25, the buffer goes from [10] to [10, 20], then to
                // [20, 30], and 20 is returned.
                while (targetIndex > FileLineUtil.MixedIndex(buffer[1]))
                {
                    buffer.RemoveAt(0);
                    if (src.MoveNext())
                        buffer.Add(src.Current);
                    else
                        return buffer[0];
                }

                // An exact hit on the second item drops the first one, so the buffer starts at the
                // returned item and holds one item for the next call.
                if (targetIndex == FileLineUtil.MixedIndex(buffer[1]))
                {
                    buffer.RemoveAt(0);
                    ncLine = buffer[0];
                }
                else
                    ncLine = buffer[0];
            }
            return ncLine;
        }
        /// <summary>
        /// Treats the first node, or one whose previous value is null, as a change; otherwise it
        /// compares the flag bit of the two lines.
        /// </summary>
        public static bool IsFlagChanging(this LinkedListNode<HardNcLine> curNcLineNode, NcFlag ncFlag)
        {
            var pre_node = curNcLineNode.Previous;
            if (pre_node?.Value == null) // 起点，记录。
                return true;

            if (pre_node.Value.NcFlagBitArray[(int)ncFlag] != curNcLineNode.Value.NcFlagBitArray[(int)ncFlag])
                return true;
            return false;
        }
        public static bool IsFlagChanging(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag)
        {
            if (preNcLine == null) // 起点，记录。
                return true;

            if (preNcLine.NcFlagBitArray[(int)ncFlag] == curNcLine.NcFlagBitArray[(int)ncFlag])
                return false; // 和前面状态一样（没变化），可以跳过。
            return true; // 状态变化，记录。
        }
        /// <summary>
        /// Works like IsFlagChanging but is true only when the flag turns to changingOn; at the
        /// first node, it is true whenever the flag already equals changingOn.
        /// </summary>
        public static bool IsFlagChanging(this LinkedListNode<HardNcLine> curNcLineNode, NcFlag ncFlag, bool changingOn)
        {
            var pre_node = curNcLineNode.Previous;
            if (pre_node?.Value == null)
                return curNcLineNode.Value.NcFlagBitArray[(int)ncFlag] == changingOn;

            return IsFlagChanging(curNcLineNode.Value, pre_node.Value, ncFlag, changingOn);
        }
        /// <summary>
        /// For example, with changingOn true, a previous false and a current true give true, while
        /// a current true after true, or a current false, gives false.
        /// </summary>
        public static bool IsFlagChanging(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag, bool changingOn)
        {
            if (curNcLine.NcFlagBitArray[(int)ncFlag] != changingOn) // 不处于目标状态，返回false。
                return false;

            if (preNcLine == null) // 起点，记录。
                return true;

            if (preNcLine.NcFlagBitArray[(int)ncFlag] == curNcLine.NcFlagBitArray[(int)ncFlag])
                return false; // 和前面状态一样（没变化），可以跳过。
            return true; // 状态变化，记录。
        }
        /// <summary>
        /// Is true while a flag stays at keepingOn across two lines, and false for the first line.
        /// For G54Series, G54SeriesCoordinateNum1000 must also be equal on both lines, so a change
        /// of that number while the flag stays set gives false.
        /// </summary>
        public static bool IsFlagKeeping(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag, bool keepingOn)
        {
            if (curNcLine.NcFlagBitArray[(int)ncFlag] != keepingOn) // 不处于目标状态，返回false。
                return false;

            if (preNcLine == null) // 起点，不记录。
                return false;

            if (preNcLine.NcFlagBitArray[(int)ncFlag] != curNcLine.NcFlagBitArray[(int)ncFlag])
                return false;

            if (ncFlag == NcFlag.G54Series)
            {
                if (preNcLine.G54SeriesCoordinateNum1000 == curNcLine.G54SeriesCoordinateNum1000)
                    return true;
            }
            else
                return true; // 状态持续，记录。
            return false;
        }
    }
}
