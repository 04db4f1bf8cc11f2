using System;
using System.Collections.Generic;
using Hi.Geom;

namespace Hi.Numerical;

/// <summary>
/// Finds overcut under cutter radius compensation.
/// </summary>
public static class RadiusCompInterference
{
	/// <summary>
	/// True when the compensated arc's radius falls to zero or below: the offset from the
	/// programmed end (entry) to the compensated end (exit) points towards the centre by at least
	/// the arc's radius. The dropped axis is left out of every distance.
	/// </summary>
	public static bool TryDescribeArc(vec3d_t entry, vec3d_t exit, vec3d_t center, int droppedAxis, double radius, int dNumber, out string message, out Dictionary<string, object?> data)
	{
		var toCenter = Flatten(center - entry, droppedAxis);
		bool isInward = Flatten(exit - entry, droppedAxis).Dot(toCenter) > 0;
		double arcRadius = toCenter.Length;
		double compensatedRadius = isInward ? arcRadius - radius : arcRadius + radius;
		data = new Dictionary<string, object?> { ["dNumber"] = dNumber, ["radius"] = radius, ["arcRadius"] = arcRadius };
		message = compensatedRadius > 0 ? null
			: FormattableString.Invariant($"Overcut: the tool radius {radius} of D{dNumber} is not smaller than the arc radius {arcRadius}.");
		return message != null;
	}

	/// <summary>
	/// True when the compensated move runs against the programmed one in the plane.
	/// </summary>
	public static bool TryDescribeLinear(vec3d_t programmedVector, vec3d_t compensatedVector, int droppedAxis, double radius, int dNumber, out string message, out Dictionary<string, object?> data)
	{
		bool isReversed = Flatten(programmedVector, droppedAxis).Dot(Flatten(compensatedVector, droppedAxis)) < 0;
		data = new Dictionary<string, object?> { ["dNumber"] = dNumber, ["radius"] = radius };
		message = isReversed
			? FormattableString.Invariant($"Overcut: with the tool radius {radius} of D{dNumber} the compensated move runs against the programmed one.")
			: null;
		return isReversed;
	}

	static vec3d_t Flatten(vec3d_t v, int droppedAxis)
	{
		v[droppedAxis] = 0;
		return v;
	}
}
