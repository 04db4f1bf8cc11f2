using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Hi.Common.Messages;

namespace Hi.Common.XmlUtils;

/// <summary>
/// An object that writes itself as an XML element.
/// </summary>
public interface IMakeXmlSource
{
	XElement MakeXmlSource(string baseDirectory, string relFile, bool exhibitionOnly);
}

/// <summary>
/// Builds objects from XML elements through generators registered by element name.
/// </summary>
public class XFactory
{
	public static XFactory Default { get; } = new XFactory();

	/// <summary>
	/// Element name to generator: (element, base directory, relative file, progress, extra arguments).
	/// </summary>
	public Dictionary<string, Func<XElement, string, string, IProgress<IMessage>, object[], object>> Generators { get; } = new();

	/// <summary>
	/// Builds the element through the generator the default factory holds for its name; throws
	/// when none is registered.
	/// </summary>
	public static T Gen<T>(XElement src, string baseDirectory, IProgress<IMessage> progress, bool exhibitionOnly)
	{
		var name = src.Name.LocalName;
		if (!Default.Generators.TryGetValue(name, out var generator))
			throw new InvalidOperationException($"No generator is registered for the XML element '{name}'.");
		return (T)generator(src, baseDirectory, null, progress, new object[] { exhibitionOnly });
	}
}

public static class XmlUtil
{
	public static XElement GetFirstChildElement(XElement src) => src.Elements().FirstOrDefault();
}
