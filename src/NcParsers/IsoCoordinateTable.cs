using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Hi.Common.XmlUtils;
using Hi.Geom;

namespace Hi.NcParsers.Dependencys.Generic;

/// <summary>
/// ISO work offsets by id ("G54", "G59.1", ...), each the offset of the program zero in machine
/// coordinates.
/// </summary>
public class IsoCoordinateTable : Dictionary<string, vec3d_t>, IMakeXmlSource
{
	public static string XName => "IsoCoordinateTable";
	const string EntryName = "Entry";
	const string IdName = "Id";

	public static void Reg(XFactory factory)
	{
		factory.Generators.TryAdd(XName, (XElement element, string baseDirectory, string relFile, IProgress<Common.Messages.IMessage> progress, object[] args) => new IsoCoordinateTable(element));
	}

	/// <summary>
	/// The fifteen standard offsets G54 to G59 and G59.1 to G59.9, all at zero.
	/// </summary>
	public IsoCoordinateTable()
	{
		foreach (var id in Enumerable.Range(54, 6).Select(n => $"G{n}").Concat(Enumerable.Range(1, 9).Select(n => $"G59.{n}")))
			this[id] = vec3d_t.Zero;
	}

	/// <summary>
	/// Holds only the entries of the element; a null element gives the standard entries.
	/// </summary>
	public IsoCoordinateTable(XElement src) : this()
	{
		if (src == null) return;
		Clear();
		foreach (var entry in src.Elements(EntryName))
			this[entry.Attribute(IdName).Value] = new vec3d_t(entry.Value);
	}

	public XElement MakeXmlSource(string baseDirectory, string relFile, bool exhibitionOnly) =>
		new(XName, this.Select(p => new XElement(EntryName, new XAttribute(IdName, p.Key), p.Value)));
}
