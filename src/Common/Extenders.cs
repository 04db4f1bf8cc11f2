using System;

namespace Hi.Common.Extenders;

public static class StringExtender
{
	/// <summary>
	/// Hands the string to the action, so a null-conditional chain can end in a call.
	/// </summary>
	public static void InvokeSelf(this string src, Action<string> action) => action(src);
}
