using System.Collections.Generic;

namespace Hi.Milling.Cutters;

/// <summary>
/// A milling cutter and the profile it sweeps when turning.
/// </summary>
public class MillingCutter
{
	public ShaperProfile ShaperProfile { get; set; }
}

/// <summary>
/// The cutter's outline as (Z, R) points: height along the axis and radius there.
/// </summary>
public class ShaperProfile
{
	public List<(double Z, double R)> ZrList { get; set; } = new();
	public List<(double Z, double R)> GetZrList() => ZrList;
}
