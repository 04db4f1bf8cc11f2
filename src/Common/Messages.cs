/*
 * A Message carries a key, a text, a severity and optional figures, and MessageUtil builds one and
 * passes it to an IProgress sink. The Fmt helpers format their interpolated text with the
 * invariant culture, so numbers keep a dot decimal separator whatever the thread culture. Warnings
 * and errors differ only in the severity attached, and the helpers do nothing beyond reporting.
 */
using System;
using System.Collections.Generic;

namespace Hi.Common.Messages;

public enum MessageSeverity
{
	Warning,
	Error,
}

/// <summary>
/// One report sent to a progress sink.
/// </summary>
public interface IMessage
{
	string Key { get; }
	string Text { get; }
	MessageSeverity Severity { get; }
	/// <summary>
	/// Named figures behind the text, such as the radii dictionary ArcRadialClosure.TryDescribe
	/// builds; null when there are none.
	/// </summary>
	Dictionary<string, object?>? Data { get; }
}

public class Message : IMessage
{
	public string Key { get; }
	public string Text { get; }
	public MessageSeverity Severity { get; }
	public Dictionary<string, object?>? Data { get; }

	public Message(string key, string text, MessageSeverity severity, Dictionary<string, object?>? data = null)
	{
		Key = key;
		Text = text;
		Severity = severity;
		Data = data;
	}

	public override string ToString() => $"{Severity} {Key}: {Text}";
}

/// <summary>
/// Each helper reports one message to the progress; a null progress hears nothing.
/// </summary>
public static class MessageUtil
{
	/// <summary>
	/// With a null progress the null-conditional call skips the whole invocation, including
	/// building the Message.
	/// </summary>
	static void Report(IProgress<IMessage>? progress, string key, string text, MessageSeverity severity, Dictionary<string, object?>? data) =>
		progress?.Report(new Message(key, text, severity, data));

	public static void ConfigurationWarningFmt(IProgress<IMessage>? progress, string key, FormattableString text, Dictionary<string, object?>? data) =>
		Report(progress, key, FormattableString.Invariant(text), MessageSeverity.Warning, data);

	public static void ValidationWarningFmt(this IProgress<IMessage>? progress, string key, FormattableString text) =>
		Report(progress, key, FormattableString.Invariant(text), MessageSeverity.Warning, null);

	public static void ValidationWarning(this IProgress<IMessage>? progress, string key, string text, Dictionary<string, object?>? data) =>
		Report(progress, key, text, MessageSeverity.Warning, data);

	public static void ValidationErrorFmt(IProgress<IMessage>? progress, string key, FormattableString text) =>
		Report(progress, key, FormattableString.Invariant(text), MessageSeverity.Error, null);
}
