using System;
using System.Collections.Generic;

namespace Hi.Numerical.Acts;

/// <summary>
/// Checks that an arc's begin and end lie at the same distance from its centre.
/// </summary>
public static class ArcRadialClosure
{
	/// <summary>
	/// Radii differing by more than this, in mm, do not close the arc.
	/// </summary>
	public const double Tolerance_mm = 1e-3;

	/// <summary>
	/// True, with a message and its figures, when the begin and end radii differ by more than
	/// <see cref="Tolerance_mm"/>.
	/// </summary>
	public static bool TryDescribe(double beginRadius, double endRadius, double arcLength, double chord, out string message, out Dictionary<string, object?> data)
	{
		data = new Dictionary<string, object?>
		{
			["beginRadius"] = beginRadius,
			["endRadius"] = endRadius,
			["arcLength"] = arcLength,
			["chord"] = chord,
		};
		if (Math.Abs(beginRadius - endRadius) <= Tolerance_mm)
		{
			message = null;
			return false;
		}
		message = FormattableString.Invariant($"Arc begin radius {beginRadius} and end radius {endRadius} differ by more than {Tolerance_mm} mm (chord {chord}, arc length {arcLength}).");
		return true;
	}
}
