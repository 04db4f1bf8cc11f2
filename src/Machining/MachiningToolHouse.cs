using System.Collections.Generic;

namespace Hi.Machining;

/// <summary>
/// The machine's tools by tool number.
/// </summary>
public class MachiningToolHouse : Dictionary<int, MachiningTool>
{
}

/// <summary>
/// A tool as mounted on the spindle; Cutter is its cutting part.
/// </summary>
public class MachiningTool
{
	public object Cutter { get; set; }
}
