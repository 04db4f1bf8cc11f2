/*
 * Strips comments from hard NC lines according to the controller brand, and pulls line-begin and
 * line-end C# script fragments out of those comments. It also removes or rewrites tagged numeric
 * parameters in a line's text, compares flag bits between consecutive lines, and keeps a milling
 * tool offset table that round-trips through XML. GrabComment is the hub: it picks which comment
 * kinds to try for a brand, and RemoveAllCsScript and GetSimCsScript both work on the comment it
 * returns. The Grab* helpers take the line by ref, so each one shrinks the shared text before the
 * next call reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Hi.Geom;
using Hi.Numerical.Xyzabc;
using Hi.NcParsers.Coordinates;
using Hi.NcParsers.Dependencys.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Localization;

namespace Buffers {
    /// <summary>
    /// Holds four compiled, case-insensitive regexes built once from string-table patterns, which
    /// MatchPatterns tests independently against one line.
    /// </summary>
    static class NcLinePatternMatcher {
        /// <summary>
        /// Zero-width lookahead that succeeds when the next character is a sign, '=', '#', '[', a
        /// digit or '.'.
        /// </summary>
        const string NumberLookahead = @"(?=[-+=#\[\d.])";
		static readonly Regex FirstPatternRegex = new Regex(StringTable.DecodedString185(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex SecondPatternRegex = new Regex(StringTable.DecodedString186(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex ThirdPatternRegex = new Regex(StringTable.DecodedString187(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex FourthPatternRegex = new Regex(StringTable.DecodedString188(), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static void MatchPatterns(string ncLineText, out bool matchesFirst, out bool matchesSecond, out bool matchesThird, out bool matchesFourth) {
			// A null line is swapped for the StringTable.DecodedString64 value, so all four
			// IsMatch calls get a non-null input.
			if(ncLineText == null) {
				ncLineText = StringTable.DecodedString64();
			}
			matchesFirst = FirstPatternRegex.IsMatch(ncLineText);
			matchesSecond = SecondPatternRegex.IsMatch(ncLineText);
			matchesThird = ThirdPatternRegex.IsMatch(ncLineText);
			matchesFourth = FourthPatternRegex.IsMatch(ncLineText);
		}
	}
}
namespace Hi.Numerical{
/// <summary>
/// HardNC 工具
/// </summary>
public static class HardNcUtil{
    #region use c#脚本来替换NC数据中的特征内容的一些全局设置常量。
    /// <summary>
    /// 替换为NC数据的相对路径的关键字
    ///  <para/>这是一个正则表达式字符串
    /// </summary>
    public const string RelNcFileTemplateReplacingKeyword = "[NcFile]";
    /// <summary>
    /// 替换CSScript脚本内容中表示当前NC程序名称的关键字
    ///  <para/>这是一个正则表达式字符串
    /// </summary>
    public const string NcNameTemplateReplacingKeyword = "[NcName]";
    const string LineBeginCsScriptPrefix = ";@";
    const string LineEndCsScriptPrefix = ";#";
    [DllImport("core.dll", EntryPoint = "IsoNC_Proc")]
    static extern int IsoNcProc(double value, double factor);
    /// <summary>
    /// 将NC行翻译为CsScript脚本字符串的正则表达式
    /// <para/>先write NC那边设置的，具体是在SetLineBeginCsScript和SetLineEndCsScript函数里
    /// </summary>
    public static Regex LineBeginCsScriptRegex {
        get {
            return lineBeginCsScriptRegex;
        }
    }
    /// <summary>
    /// 将NC行翻译为CsScript脚本字符串的正则表达式
    /// <para/>先write NC那边设置的，具体是在SetLineBeginCsScript和SetLineEndCsScript函数里
    /// </summary>
    public static Regex LineEndCsScriptRegex {
        get {
            return lineEndCsScriptRegex;
        }
    }
    #endregion
    /// <summary>
    /// 将正则匹配的字符串替换为空值，从原始的再执行字符串中去掉，以防影响下一次匹配
    /// </summary>
    /// <param name="text"></param>
    /// <param name="regex"></param>
    /// <returns></returns>
    static string RemoveMatch(string text, Regex regex) {
        // string.Replace below removes every occurrence of the matched text, not only the first
        // one.
        string matched = regex.Match(text)?.Value;
        if (matched != null && !matched.Equals(StringTable.DecodedString64())) {
            return text.Replace(matched, StringTable.DecodedString64());
        }
        return text;
    }
    /// <summary>
    /// 去掉nc行的注释部分及其c#脚本部分，返回非注释部分
    /// <para/>
    /// 注意：
    ///  <para/>1、这里是针对硬nc的函数
    ///       <para/>2、被excludeCsScript排除的被替换为空
    ///             <para/>3、ReplacingToCsScript的也替换为空
    ///        <para/>4、所有的nc块都会应用这个函数
    /// </summary>
    public static string RemoveAllCsScript(string ncLineText, CncBrand cncBrand){
        #region 去掉注释
        // Lines that lack the StringTable.DecodedString2 text return at once, without any comment
        // parsing. The Semicolon case of GrabCommentByMark searches for this same mark text.
        if (ncLineText.IndexOf(StringTable.DecodedString2()) == -1) {
            return ncLineText;
        }
        // GrabComment hands back the line without its single comment. The comment is then cleaned
        // here and appended again.
        var result = GrabComment(ncLineText, cncBrand, out var comment);
        if(comment != null) {
            #region 去掉C#脚本
            // A Quote comment keeps only its inner content. Once the scripts are removed, the
            // content is wrapped again in StringTable.DecodedString0/1 and appended. If nothing
            // but whitespace is left, the comment is dropped completely.
            if (comment.CommentMark == CommentMark.Quote) {
                string content = comment.Content;
                content = RemoveMatch(content, lineBeginCsScriptRegex);
                content = RemoveMatch(content, lineEndCsScriptRegex);
                return !string.IsNullOrWhiteSpace(content) ? result + StringTable.DecodedString0() + content + StringTable.DecodedString1() : result;
            }
            else {
                // Other comment kinds are cleaned on FullText, so their mark stays in the rebuilt
                // line.
                string fullText = comment.FullText;
                fullText = RemoveMatch(fullText, lineBeginCsScriptRegex);
                fullText = RemoveMatch(fullText, lineEndCsScriptRegex);
                return result + fullText;
            }
            #endregion
        } else{
            return result;
        }        
        #endregion
    }
    /// <summary>
    /// 获得nc行的c#脚本
    /// </summary>
    /// <param name="ncLineText"></param>
    /// <param name="lineBeginCsScript"></param>
    /// <param name="lineEndCsScript"></param>
    public static void GetSimCsScript(string ncLineText, CncBrand cncBrand, out string lineBeginCsScript, out string lineEndCsScript) {
        // Both outputs start as null, so every early return reports that no script was found.
        lineBeginCsScript = null;
        lineEndCsScript = null;
        #region 去掉注释
        if (ncLineText.IndexOf(StringTable.DecodedString2()) == -1) {
            return;
        }
        var result = GrabComment(ncLineText, cncBrand, out var comment);
        if (comment == null) {
            return;
        }
        // Quote comments are searched in Content and other kinds in FullText, the same split that
        // RemoveAllCsScript uses. This keeps extraction and removal in agreement.
        if(comment.CommentMark == CommentMark.Quote) {
            lineBeginCsScript = LineBeginCsScriptRegex.Match(comment.Content)?.Value;
            lineEndCsScript = LineEndCsScriptRegex.Match(comment.Content)?.Value;
        } else {
            lineBeginCsScript = LineBeginCsScriptRegex.Match(comment.FullText)?.Value;
            lineEndCsScript = LineEndCsScriptRegex.Match(comment.FullText)?.Value;
        }
        // Each script regex begins with the escaped prefix (DecodedString189 for begin,
        // DecodedString190 for end), so a successful match always starts with it. Cutting that
        // many characters leaves only the script body.
        if (lineBeginCsScript.Equals(StringTable.DecodedString64())) {
            lineBeginCsScript = null;
        } else {
            lineBeginCsScript = lineBeginCsScript.Substring(StringTable.DecodedString189().Length);
        }
        if (lineEndCsScript.Equals(StringTable.DecodedString64())) {
            lineEndCsScript = null;
            return;
        }
        lineEndCsScript = lineEndCsScript.Substring(StringTable.DecodedString190().Length);
        #endregion
    }
    /// <summary>
    /// TagPrefix is placed in front of the tag in the tag-search patterns of the Grab* and Set*
    /// helpers below.
    /// </summary>
    static string TagPrefix => StringTable.DecodedString43();
    static Regex QuoteCommentRegex => quoteCommentRegex;
	static readonly Regex quoteCommentRegex = new Regex(StringTable.DecodedString203());
    /// <summary>
    /// 从nc行获得圆括号注释，并去掉源字符串里面的圆括号注释
    /// </summary>
    /// <param name="text"></param>
    /// <param name="comment"></param>
    /// <returns></returns>
    static string GrabQuoteComment(string text, out HardNcComment comment) {
		// Only the first match is taken as the comment. Replace then removes every identical copy
		// of it from the line.
		var match = QuoteCommentRegex.Match(text);
		if (match.Success) {
			var matched = match.Value;
			text = text.Replace(match.Value, StringTable.DecodedString64());
			// The first and last character of the match are dropped, so a five-character match
			// yields its middle three characters as Content.
			comment = new HardNcComment(matched.Substring(1, matched.Length - 2), CommentMark.Quote);
			return text;
		}
		comment = null;
		return text;
    }
    /// <summary>
    /// 获得百分号注释的行，去百分号之外的公共方法
    /// <para/>除掉百分号的部分作为注释。
    /// </summary>
	public static string GrabHeadPercentComment(string ncLineText, out HardNcComment ncComment) {
		// On a match, the whole matched text is removed from the line. The comment keeps that text
		// minus its first character.
		var match = Regex.Match(ncLineText, StringTable.DecodedString191());
		if (match.Success) {
			ncLineText = ncLineText.Replace(match.Value, StringTable.DecodedString64());
			ncComment = new HardNcComment(match.Value.Substring(1), CommentMark.HeadPercent);
			return ncLineText;
		}
		ncComment = null;
		return ncLineText;
	}
    /// <summary>
    /// 获得分号或者方向注释的公共方法
    /// </summary>
    /// <param name="text"></param>
    /// <param name="commentMark"></param>
    /// <param name="markText"></param>
    /// <param name="comment"></param>
    /// <returns></returns>
    static string GrabLineComment(string text, CommentMark commentMark, string markText, out HardNcComment comment) {
		// The mark text is escaped so it is matched literally, followed by the string-table suffix
		// pattern. The comment content is the match with the mark's length cut from the front.
		var match = Regex.Match(text, Regex.Escape(markText) + StringTable.DecodedString192());
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			comment = new HardNcComment(match.Value.Substring(markText.Length), commentMark);
			return text;
		}
		comment = null;
		return text;
    }
    /// <summary>
    /// 获取各种注释，并且默认将原始文本里面的注释去掉
    /// </summary>
    static string GrabCommentByMark(string text, CommentMark commentMark, out HardNcComment comment) {
		comment = null;
		// Each supported mark goes to its own grabber. Any other mark throws
		// NotImplementedException instead of returning the text unchanged.
		switch (commentMark) {
			case CommentMark.Quote:
				text = GrabQuoteComment(text, out comment);
				break;
			case CommentMark.Semicolon:
				text = GrabLineComment(text, commentMark, StringTable.DecodedString2(), out comment);
				break;
			case CommentMark.DoubleSlash:
				text = GrabLineComment(text, commentMark, StringTable.DecodedString3(), out comment);
				break;
			case CommentMark.HeadPercent:
				text = GrabHeadPercentComment(text, out comment);
				break;
			default:
				throw new NotImplementedException(StringTable.DecodedString193());
		}
		return text;
    }
	/// <summary>
	/// Both script regexes share the suffix pattern DecodedString202 and differ only in the escaped
	/// prefix. GetSimCsScript depends on that prefix when it trims the match.
	/// </summary>
	static readonly Regex lineBeginCsScriptRegex = new Regex(Regex.Escape(StringTable.DecodedString189()) + StringTable.DecodedString202());
	static readonly Regex lineEndCsScriptRegex = new Regex(Regex.Escape(StringTable.DecodedString190()) + StringTable.DecodedString202());
    /// <summary>
    /// 操作原始字符串，去掉注释内容，原始字符串并没有被修改
    /// </summary>
	public static string GrabComment(string srcNcLineText, CncBrand brand, out HardNcComment ncComment) {
        // At most one comment is grabbed per line. The first kind found wins, and the second kind
        // is tried only when the first found nothing. The caller's string is never altered,
        // because only the local copy is reassigned.
        var ncLineText = srcNcLineText;
        switch (brand) {
            // Fanuc, Mazak and Syntec try the head-percent comment first, then the quote comment.
            case CncBrand.Fanuc:
            case CncBrand.Mazak:
            case CncBrand.Syntec:
            ncLineText = GrabHeadPercentComment(ncLineText, out ncComment);
            if (ncComment != null) {
                return ncLineText;
            }
            return GrabQuoteComment(ncLineText, out ncComment);
            // Siemens tries the head-percent comment, then the semicolon line comment.
            case CncBrand.Siemens:
            ncLineText = GrabHeadPercentComment(ncLineText, out ncComment);
            if (ncComment != null) {
                return ncLineText;
            }
            return GrabCommentByMark(ncLineText, CommentMark.Semicolon, out ncComment);
            // Heidenhain tries the double-slash line comment, then the quote comment.
            case CncBrand.Heidenhain:
            ncLineText = GrabCommentByMark(ncLineText, CommentMark.DoubleSlash, out ncComment);
            if (ncComment != null) {
                return ncLineText;
            }
            return GrabQuoteComment(ncLineText, out ncComment);
        }
        // Brands not listed above throw here, so a new CncBrand value needs its own case.
        throw new NotImplementedException(StringTable.DecodedString193());
    }
    /// <summary>
    /// 移除文本中的一个独立参数，并返回参数是否存在。如文本“O123 Z0 W2.5 S1 A2 B23.3 C4 C-23.409” GrabFlag("O123") == true；GrabFlag("S2") == false
    /// </summary>
	public static bool GrabFlag(ref string text,string tag) {
        // Delegates to SoftNcUtil.GrabFlag, which performs the removal described in the summary.
        return NcParsers.SoftNcUtil.GrabFlag(ref text, tag);
	}
    internal static bool TryGrabFlag(ref string text, string tag) {
		// The tag is concatenated without escaping, so any regex metacharacters in it act as regex
		// syntax. Every copy of the matched text is removed.
		var match = Regex.Match(text, StringTable.DecodedString194() + tag);
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			return true;
		}
		return false;
    }
    internal static string GrabNamedValue(ref string text, out string value) {
		var match = Regex.Match(text, TagPrefix + StringTable.DecodedString195());
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			// The match is split on StringTable.DecodedString86 with entries trimmed. parts[0] is
			// returned as the name, and parts[1] is passed out as the value.
			var parts = match.Value.Split(StringTable.DecodedString86(), StringSplitOptions.TrimEntries);
			value = parts[1];
			return parts[0];
		}
		value = null;
		return null;
    }
    internal static int GrabIntegerTag(ref string text, string tag) {
		var match = Regex.Match(text, TagPrefix + tag + StringTable.DecodedString196());
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			// Every occurrence of the tag is removed from the matched text, and the rest is
			// trimmed and parsed as a double. That number is sent with a factor of 1.0 to the
			// native IsoNC_Proc entry point in core.dll, whose int result is returned. An absent
			// tag gives -1.
			return IsoNcProc(double.Parse(match.Value.Replace(tag, StringTable.DecodedString64()).Trim()), 1.0);
		}
		return -1;
    }
    internal static double GrabDoubleTag(ref string text, string tag) {
		// The number is parsed before the line is edited. An absent tag returns NaN, not -1 as the
		// int variants do.
		var match = Regex.Match(text, TagPrefix + tag + StringTable.DecodedString197());
		if (match.Success) {
			var num = double.Parse(match.Value.Replace(tag, StringTable.DecodedString64()).Trim());
			text = text.Replace(match.Value, StringTable.DecodedString64());
			return num;
		}
		return double.NaN;
    }
    internal static int GrabRawIntTag(ref string text, string tag) {
		var match = Regex.Match(text, TagPrefix + tag + StringTable.DecodedString198());
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			// Unlike GrabIntegerTag, this uses the DecodedString198 suffix and does not Trim
			// before parsing.
			return IsoNcProc(double.Parse(match.Value.Replace(tag, StringTable.DecodedString64())), 1.0);
		}
		return -1;
    }
    internal static int GrabThousandthsTag(ref string text, string tag) {
		var match = Regex.Match(text, TagPrefix + tag + StringTable.DecodedString197());
		if (match.Success) {
			text = text.Replace(match.Value, StringTable.DecodedString64());
			// This uses the same match pattern as GrabDoubleTag but passes a factor of 1000.0 to
			// IsoNC_Proc rather than 1.0. An absent tag gives -1.
			return IsoNcProc(double.Parse(match.Value.Replace(tag, StringTable.DecodedString64())), 1000.0);
		}
		return -1;
    }
    internal static double GrabDoubleValue(ref string text, string tag, bool enableIntegerShrink) {
        // Delegates to SoftNcUtil.GrabDouble. The enableIntegerShrink flag is passed through
        // unchanged.
        return NcParsers.SoftNcUtil.GrabDouble(ref text, tag, enableIntegerShrink);
    }
    /// <summary>
	/// 获得文本中的XYZ参数，并且移除这些参数
	/// <para/> “G01X1Y2F400” 返回 XYZ(1,2,nan) ，并将字符串修改为 G01  F400
	/// </summary>
	public static vec3d_t GrabDoubleXYZ(ref string text, bool enableIntegerShrink) {
        // C# evaluates constructor arguments from left to right, so the three tags are removed in
        // this order, and each grab sees the text left by the one before it.
        return new(
            GrabDoubleValue(ref text, StringTable.DecodedString77(), enableIntegerShrink),
            GrabDoubleValue(ref text, StringTable.DecodedString78(), enableIntegerShrink),
            GrabDoubleValue(ref text, StringTable.DecodedString79(), enableIntegerShrink));        
    }
	/// <summary>
	/// 获得文本中的ABC参数，并且移除这些参数。
	/// <para/> “G01 A1 B2 F400” 返回 ABC(1,2,nan) ，并将字符串修改为 G01  F400
	/// </summary>
	public static vec3d_t GrabDoubleABC(ref string text, bool enableIntegerShrink) {
		// Like GrabDoubleXYZ, but reads the DecodedString60/61/62 tags in that order. The values
		// are returned as they are, with no angle conversion.
		return new(
			GrabDoubleValue(ref text, StringTable.DecodedString60(), enableIntegerShrink),
			GrabDoubleValue(ref text, StringTable.DecodedString61(), enableIntegerShrink),
			GrabDoubleValue(ref text, StringTable.DecodedString62(), enableIntegerShrink));
	}
    internal static vec3d_t GrabXyz(ref string text, bool enableIntegerShrink) {
		// This uses a different tag set (DecodedString199, 200 and 162) from GrabDoubleXYZ, again
		// grabbed left to right.
		return new vec3d_t(GrabDoubleValue(ref text, StringTable.DecodedString199(), enableIntegerShrink), GrabDoubleValue(ref text, StringTable.DecodedString200(), enableIntegerShrink), GrabDoubleValue(ref text, StringTable.DecodedString162(), enableIntegerShrink));
    }
    internal static Abc GrabAbc(ref string text, bool enableIntegerShrink) {
		// Each of the three values is passed through MathUtil.ToRad before the Abc is built,
		// unlike GrabDoubleABC.
		return new Abc(MathUtil.ToRad(GrabDoubleValue(ref text, StringTable.DecodedString60(), enableIntegerShrink)), MathUtil.ToRad(GrabDoubleValue(ref text, StringTable.DecodedString61(), enableIntegerShrink)), MathUtil.ToRad(GrabDoubleValue(ref text, StringTable.DecodedString62(), enableIntegerShrink)));
    }
	/// <summary>
	/// 可以在一个参数不存在些也能赋值，但是顺序靠后的等各个参数不可改变位置，否则失败
    /// <para/> tagNumber.ToString(tagNumberFormat)，如果不含小数点，则后面的0去掉尾随的0；
	/// </summary>
	public static void SetTagNumber(ref string ncLineTextWithoutComment, string tag, double tagNumber, string tagNumberFormat) {
        // There are four cases: tag present with NaN removes it; present with a number rewrites
        // it; absent with a number inserts it; absent with NaN leaves the text as it is.
        var match = Regex.Match(ncLineTextWithoutComment, TagPrefix + tag + StringTable.DecodedString201());
        string valueString;
        if (match.Success) {
            if (double.IsNaN(tagNumber)) {
                ncLineTextWithoutComment = ncLineTextWithoutComment.Replace(match.Value, StringTable.DecodedString64());
                return;
            } else {
                valueString = tagNumber.ToString(tagNumberFormat);
                // Trailing zeros are trimmed only when a literal '.' appears. For example,
                // "1.2500" becomes "1.25" and "2.000" becomes "2.", because only zeros are trimmed
                // and the dot stays. "100" is left untouched.
                if (valueString.Contains('.')) {
                    valueString = valueString.TrimEnd('0');
                }
                // Replace swaps every occurrence of the matched text for tag plus the new value.
                ncLineTextWithoutComment = ncLineTextWithoutComment.Replace(match.Value, tag + valueString);
                return;
            }
        }else if (!double.IsNaN(tagNumber)) {
            valueString = tagNumber.ToString(tagNumberFormat);
            if (valueString.Contains('.')) {
                valueString = valueString.TrimEnd('0');
            }
            // Formatting and trimming repeat the branch above, so an inserted value looks the same
            // as a rewritten one.
            InsertTagValue(ref ncLineTextWithoutComment, tag, valueString);
        }
	}
    static void InsertTagValue(ref string text, string tag, string valueString) {
		// This list fixes the order that the 11 known tags keep within a line. A new value is
		// placed next to its nearest neighbour in this order.
		var tags = new List<string> { StringTable.DecodedString77(), StringTable.DecodedString78(), StringTable.DecodedString79(), StringTable.DecodedString199(), StringTable.DecodedString200(), StringTable.DecodedString162(), StringTable.DecodedString60(), StringTable.DecodedString61(), StringTable.DecodedString62(), StringTable.DecodedString94(), StringTable.DecodedString143() };
		int tagIndex = tags.IndexOf(tag);
		// A tag not in the list is appended at the end, after the DecodedString181 separator.
		if (tagIndex == -1) {
			text = text + StringTable.DecodedString181() + tag + valueString;
			return;
		}
		// The first tag in the list goes in front of the first later tag found in the line,
		// searching from index 1 upward.
		if (tagIndex == 0) {
			for (int i = 1; i < tags.Count; i++) {
				var match = Regex.Match(text, TagPrefix + tags[i] + StringTable.DecodedString201());
				if (match.Success) {
					text = text.Replace(match.Value, tag + valueString + StringTable.DecodedString181() + match.Value);
					return;
				}
			}
		} else {
			// Any other tag goes right after the nearest earlier tag that is present. For example,
			// inserting tags[4] when tags[3] is absent but tags[2] is present puts it after the
			// tags[2] match.
			for (int j = tagIndex - 1; j >= 0; j--) {
				var match = Regex.Match(text, TagPrefix + tags[j] + StringTable.DecodedString201());
				if (match.Success) {
					text = text.Replace(match.Value, match.Value + StringTable.DecodedString181() + tag + valueString);
					return;
				}
			}
		}
		// If no neighbouring tag is found, the value is appended at the end of the line.
		text = text + StringTable.DecodedString181() + tag + valueString;
    }
    /// <summary>
    /// 这一行参数值改变时
    /// </summary>
    /// <param name="curNcLineNode"></param>
    /// <param name="ncFlag"></param>
    /// <returns></returns>
    public static bool IsFlagChanging(this LinkedListNode<HardNcLine> curNcLineNode, NcFlag ncFlag) {
        // With no previous node, or a previous node with a null Value, the flag counts as
        // changing. Otherwise the two lines' bits for this flag are compared.
        var node = curNcLineNode.Previous;
        if (node?.Value == null) return true;
        else {
            if (node.Value.NcFlagBitArray[(int)ncFlag] != curNcLineNode.Value.NcFlagBitArray[(int)ncFlag]) return true;
            else return false;
        }
    }
    public static bool IsFlagChanging(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag) {
        // Same as the node overload, but the previous line is passed in directly. A null previous
        // line counts as a change.
        if (preNcLine == null) return true;
        else {
            if (preNcLine.NcFlagBitArray[(int)ncFlag] != curNcLine.NcFlagBitArray[(int)ncFlag]) return true;
            else return false;
        }
    }
    /// <summary>
    /// 这一行参数值改变，并且发生变化时
    /// </summary>
    /// <param name="curNcLineNode"></param>
    /// <param name="ncFlag"></param>
    /// <param name="changingOn">默认true，和改变后的状态一致，如Nc文本为M03时，判定是M3则是true，如果被判断为M5（或者M04）则是假的，所以说这个参数是判断改变后状态的，而不是更改后状态的</param>
    /// <returns></returns>
    public static bool IsFlagChanging(this LinkedListNode<HardNcLine> curNcLineNode,NcFlag ncFlag, bool changingOn) {
        // For the first line, the result is true only when its bit equals changingOn. Otherwise
        // the check goes to the line-pair overload.
        var preNode = curNcLineNode.Previous;
        if (preNode?.Value == null) {
            return curNcLineNode.Value.NcFlagBitArray[(int)ncFlag] == changingOn;//直接按参数判断
        }
        else {
            return IsFlagChanging(curNcLineNode.Value,preNode.Value, ncFlag, changingOn);
        }
    }
    /// <summary>
    /// 这一行参数值改变，并且发生变化时
    /// <para/>前一个为null时，必变
    /// <para/>同一个为false时，必不变
    /// </summary>
    /// <param name="curNcLine"></param>
    /// <param name="preNcLine"></param>
    /// <param name="ncFlag"></param>
    /// <param name="changingOn">默认true，和改变后的状态一致，如Nc文本为M03时，判定是M3则是true，如果被判断为M5（或者M04）则是假的，所以说这个参数是判断改变后状态的，而不是更改后状态的</param>
    /// <returns></returns>
    public static bool IsFlagChanging(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag, bool changingOn) {
        // The current bit must equal changingOn first. Then a null previous line, or a previous
        // line with a different bit, gives true.
        if (curNcLine.NcFlagBitArray[(int)ncFlag] != changingOn) {
            return false;//直接按参数判断
        }
        if (preNcLine == null) {
            return true;
        } 
        else {
            if (preNcLine.NcFlagBitArray[(int)ncFlag] != curNcLine.NcFlagBitArray[(int)ncFlag]) return true;
            else return false;
        }
    }
    /// <summary>
    /// 这一行参数值保持，并且没有发生变化时
    /// <para/>前一个为null时，必不保持
    /// <para/>同一个为false时，必不保持
    /// <para/>前后差不同时，必不保持。但是G54系例外，需要比较编号
    /// </summary>
    /// <param name="curNcLine"></param>
    /// <param name="preNcLine"></param>
    /// <param name="ncFlag"></param>
    /// <param name="keepingOn">默认true，和保持的状态一致，如Nc文本为M03时，判定是M3则是true，如果被判断为M5（或者M04）则是假的</param>
    /// <returns></returns>
    public static bool IsFlagKeeping(this HardNcLine curNcLine, HardNcLine preNcLine, NcFlag ncFlag, bool keepingOn) {
        // Keeping needs three things: the current bit equals keepingOn, a previous line exists,
        // and the previous line has the same bit.
        if (curNcLine.NcFlagBitArray[(int)ncFlag] != keepingOn) {
            return false;//直接按参数判断
        }
        else {
            if (preNcLine == null) {
                return false;
            } else {
                if (preNcLine.NcFlagBitArray[(int)ncFlag] != curNcLine.NcFlagBitArray[(int)ncFlag]) return false;//前后参数值前后不同时，必不保持
            }
        }
        // preNcLine cannot be null here, because the earlier checks have already returned. For
        // G54Series, the coordinate numbers must also match. For example, two lines that both set
        // the flag but carry different G54SeriesCoordinateNum1000 values are not keeping.
        if(ncFlag == NcFlag.G54Series) {
            if (preNcLine.G54SeriesCoordinateNum1000 != curNcLine.G54SeriesCoordinateNum1000) return false;//比较G54系的编号
        }
        return true;
    }
}
/// <summary>
/// 铣刀补对照表
///  <para/>key是刀补编号
/// </summary>
public class MillingToolOffsetTable : Dictionary<int, MillingToolOffsetTableRow>, Common.XmlUtils.IMakeXmlSource {
    /// <summary>
    /// The root element name used by Reg, which registers the generator under it, and by
    /// MakeXmlSource.
    /// </summary>
    public static string XName = StringTable.DecodedString205();

    public static void Reg(Common.XmlUtils.XFactory factory = null) {
        // A null factory falls back to XFactory.Default. The row generator is registered first,
        // then the table generator. TryAdd leaves any generator already registered under a name in
        // place.
        factory ??= Common.XmlUtils.XFactory.Default;

        MillingToolOffsetTableRow.Reg(factory);
        factory.Generators.TryAdd( MillingToolOffsetTable.XName,
            (XElement element, string baseDirectory, string relFile, IProgress<Common.Messages.IMessage> fileProcessStatus, object[] args) => new MillingToolOffsetTable(element)
            );
    }
    public MillingToolOffsetTable() {

    }
    public MillingToolOffsetTable(MillingToolOffsetTable src) : base(src) {
    }
    public MillingToolOffsetTable(XElement src) {
        // Each child element carries the int key as an attribute and holds one row element. A key
        // that appears twice is stored through the indexer, so the last one wins. A key that does
        // not parse makes int.Parse throw.
        foreach (var element in src.Elements(StringTable.DecodedString35())) {
            var key = int.Parse(element.Attribute(StringTable.DecodedString204()).Value);
            var value = new MillingToolOffsetTableRow(element.Element(MillingToolOffsetTableRow.XName));
            this[key] = value;
        }
    }

    public XElement MakeXmlSource(string baseDirectory, string relFile, bool exhibitionOnly) {
        var result = new XElement(XName);
        foreach(var pair in this) {
            // Writes the same layout that the XElement constructor reads: one wrapper per key,
            // with the key attribute and the row's ToXElement output.
            result.Add(new XElement(StringTable.DecodedString35(),new XAttribute(StringTable.DecodedString204(),pair.Key),pair.Value.ToXElement()));
        }
        return result;
    }
    /// <summary>
    /// 更新理想长度和半径，会自动将齿刀具表格里面有，但是齿刀具家里没有的移除掉
    /// </summary>
    /// <param name="millingToolHouse"></param>
    /// <param name="radiusBasis"></param>
    public void UpdateIdealMillingToolOffsetTableByToolHouse(Machining.MachiningToolHouse millingToolHouse,RadiusOffsetBasis radiusBasis=RadiusOffsetBasis.BallOrFilletArc_LengthMurillToolCenter) {
        // Every tool-house key gets a row, which is created empty when missing. Wear values on
        // existing rows are not changed.
        foreach(var pair in millingToolHouse) {
            var key = pair.Key;
            if (!this.TryGetValue(key, out var row)) {
                row = new MillingToolOffsetTableRow();
                this.Add(key, row);
            }
            // The ideal height is SpindleMountToToolTipLength when the entry is a MillingTool, and
            // NaN otherwise.
            row.IdealHeight_mm = (pair.Value as Milling.MillingTools.MillingTool)?.SpindleMountToToolTipLength ?? double.NaN;
            // The radius is updated only when the cutter is a MillingCutter. DiameterDivisionByTwo
            // sets it to 0. Any other basis takes the largest R in the shaper profile's zr list,
            // or 0 when the profile or list is null.
            if(pair.Value?.Cutter is Milling.Cutters.MillingCutter millingCutter)
                row.IdealRadius_mm = (radiusBasis != RadiusOffsetBasis.DiameterDivisionByTwo) ? millingCutter.ShaperProfile?.GetZrList()?.Max(zr=>zr.R) ?? 0 : 0;
        }
        // The keys are copied into a new list first, so rows can be removed without changing the
        // dictionary while it is enumerated.
        foreach(var key in new List<int>(this.Keys)) {
            if (!millingToolHouse.ContainsKey(key)) {
                this.Remove(key);
            }
        }
    }
}

/// <summary>
/// Holds the ideal radius and height with their wear values for one offset number. The full values
/// are the ideal values minus wear.
/// </summary>
public class MillingToolOffsetTableRow {
    public static void Reg(Common.XmlUtils.XFactory factory = null) {
        factory ??= Common.XmlUtils.XFactory.Default;
        // Registered under the row's XName in the chosen factory, falling back to
        // XFactory.Default. TryAdd keeps an existing entry.
        factory.Generators.TryAdd(MillingToolOffsetTableRow.XName,
            (XElement element, string baseDirectory, string relFile, IProgress<Common.Messages.IMessage> fileProcessStatus, object[] args) => new MillingToolOffsetTableRow(element)
            );
    }

    double idealRadius_mm;
    /// <summary>
    /// 表格中的理想半径，如果使用齿半径补偿，则是球刀半径；如果是直径半径补偿，则自动归零
    /// </summary>
    public double IdealRadius_mm {
        get { return idealRadius_mm; }
        set { idealRadius_mm = value; }
    }
    double radialWear_mm;
    public double RadialWear_mm {
        get { return radialWear_mm; }
        set { radialWear_mm = value; }
    }
    double idealHeight_mm;
    /// <summary>
    /// 表格中的理想长度
    /// </summary>
    public double IdealHeight_mm {
        get { return idealHeight_mm; }
        set { idealHeight_mm = value; }
    }
    double axialWear_mm;
    /// <summary>
    /// 轴向磨损
    /// </summary>
    public double AxialWear_mm {
        get { return axialWear_mm; }
        set { axialWear_mm = value; }
    }

    [System.Xml.Serialization.XmlIgnore]
    public double FullHeight_mm {
        get {
            // Axial wear is subtracted from the ideal length. For example, 100 - 0.2 gives 99.8.
            return IdealHeight_mm - AxialWear_mm;
        }
    }
    [System.Xml.Serialization.XmlIgnore]
    public double FullRadius_mm {
        get {
            // Radial wear is subtracted from the ideal radius. For example, 5 - 0.05 gives 4.95.
            return IdealRadius_mm - RadialWear_mm;
        }
    }

    public static string XName => StringTable.DecodedString206();

    public XElement ToXElement() {
        return new XElement(XName, 
            new XElement(StringTable.DecodedString207(), IdealRadius_mm), 
            new XElement(StringTable.DecodedString208(), RadialWear_mm), 
            new XElement(StringTable.DecodedString209(), IdealHeight_mm), 
            new XElement(StringTable.DecodedString210(), AxialWear_mm)
            );
    }
    public MillingToolOffsetTableRow() {

    }
    public MillingToolOffsetTableRow(XElement src) {
        // Each of the four values is read only when its element exists. A missing element leaves
        // the field at 0.
        if (src.Element(StringTable.DecodedString207()) != null) {
            this.IdealRadius_mm = System.Xml.XmlConvert.ToDouble(src.Element(StringTable.DecodedString207()).Value);
        }
        if (src.Element(StringTable.DecodedString208()) != null) {
            this.RadialWear_mm = System.Xml.XmlConvert.ToDouble(src.Element(StringTable.DecodedString208()).Value);
        }
        if (src.Element(StringTable.DecodedString209()) != null) {
            this.IdealHeight_mm = System.Xml.XmlConvert.ToDouble(src.Element(StringTable.DecodedString209()).Value);
        }
        if (src.Element(StringTable.DecodedString210()) != null) {
            this.AxialWear_mm = System.Xml.XmlConvert.ToDouble(src.Element(StringTable.DecodedString210()).Value);
        }
    }
}
} // namespace
