using System.Xml.Linq;

namespace Hi.Geom;

/// <summary>
/// Axis-aligned box given by its two corners.
/// </summary>
public struct box3d_t
{
	public static string XName => "Box3d";

	public vec3d_t Min { get; set; }
	public vec3d_t Max { get; set; }

	public box3d_t(vec3d_t min, vec3d_t max)
	{
		Min = min;
		Max = max;
	}

	/// <summary>
	/// Reads the element that <see cref="MakeXmlSource"/> writes.
	/// </summary>
	public box3d_t(XElement src) : this(new vec3d_t(src.Element(nameof(Min)).Value), new vec3d_t(src.Element(nameof(Max)).Value)) { }

	public XElement MakeXmlSource() => new(XName, new XElement(nameof(Min), Min), new XElement(nameof(Max), Max));

	/// <summary>
	/// The box that holds every point.
	/// </summary>
	public static box3d_t InfiniteBox => new(vec3d_t.All(double.NegativeInfinity), vec3d_t.All(double.PositiveInfinity));

	/// <summary>
	/// True when Min lies above Max on some axis.
	/// </summary>
	public bool IsReversedPoleBox => Min.x > Max.x || Min.y > Max.y || Min.z > Max.z;
}
