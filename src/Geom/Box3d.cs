using System;
using System.Xml.Linq;

namespace Hi.Geom;

/// <summary>
/// Growable bounding box; it is empty until the first point is added.
/// </summary>
public class Box3d
{
	public box3d_t? Box { get; private set; }

	public Box3d() { }

	public Box3d(box3d_t box)
	{
		Box = box;
	}

	/// <summary>
	/// Registers the generator that builds a Box3d from the element box3d_t writes.
	/// </summary>
	public static void Reg(Common.XmlUtils.XFactory factory)
	{
		factory.Generators.TryAdd(box3d_t.XName, (XElement element, string baseDirectory, string relFile, IProgress<Common.Messages.IMessage> progress, object[] args) => new Box3d(new box3d_t(element)));
	}

	/// <summary>
	/// Grows the box to hold the point; null grows nothing.
	/// </summary>
	public void Expand(vec3d_t? point)
	{
		if (point is not vec3d_t p) return;
		Box = Box is box3d_t b
			? new box3d_t(new vec3d_t(Math.Min(b.Min.x, p.x), Math.Min(b.Min.y, p.y), Math.Min(b.Min.z, p.z)),
				new vec3d_t(Math.Max(b.Max.x, p.x), Math.Max(b.Max.y, p.y), Math.Max(b.Max.z, p.z)))
			: new box3d_t(p, p);
	}
}
