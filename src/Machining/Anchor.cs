namespace Hi.Mech.Topo;

/// <summary>
/// A frame of the machine model that displayed items attach to.
/// </summary>
public class Anchor
{
	public string Name { get; set; }
}

/// <summary>
/// Something drawn in the frame of an anchor.
/// </summary>
public interface IAnchoredDisplayee
{
	void Display(Hi.Disp.Bind bind);
	void ExpandToBox3d(Hi.Geom.Box3d dst);
	Anchor GetAnchor();
}
