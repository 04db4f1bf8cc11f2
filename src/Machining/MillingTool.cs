namespace Hi.Milling.MillingTools;

/// <summary>
/// A milling tool; its length from the spindle mount to the tool tip is the ideal offset height.
/// </summary>
public class MillingTool : Machining.MachiningTool
{
	public double SpindleMountToToolTipLength { get; set; }
}
