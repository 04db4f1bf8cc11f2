using System;
using Hi.Geom;

namespace Hi.Numerical.Acts;

/// <summary>
/// Arc or helix in program coordinates, swept counter-clockwise about Normal; ProgramToMc maps a
/// program position on it to the machine pose.
/// </summary>
public class ActMcXyzSpiralContour : IActDuration
{
	public vec3d_t ProgramBegin { get; }
	public vec3d_t ProgramEnd { get; }
	public vec3d_t ProgramCenter { get; }
	public vec3d_t Normal { get; }
	public int Turns { get; }
	public TimeSpan ActDuration { get; }
	public Func<vec3d_t, dvec3d_t> ProgramToMc { get; }

	public ActMcXyzSpiralContour(vec3d_t programBegin, vec3d_t programEnd, vec3d_t programCenter, vec3d_t normal, int turns, TimeSpan actDuration, Func<vec3d_t, dvec3d_t> programToMc)
	{
		ProgramBegin = programBegin;
		ProgramEnd = programEnd;
		ProgramCenter = programCenter;
		Normal = normal;
		Turns = turns;
		ActDuration = actDuration;
		ProgramToMc = programToMc;
	}

	/// <summary>
	/// Radii and directions from the centre in the plane of the normal; the sweep counter-clockwise
	/// about the normal in [0, 2π) plus 2π per turn; the length of the spiral, its radius changing
	/// evenly from begin to end, with the rise along the normal.
	/// </summary>
	public static void GetDerivative(vec3d_t begin, vec3d_t end, vec3d_t center, vec3d_t normal, int turns,
		ref vec3d_t beginDir, ref double beginRadius, ref double endRadius, ref vec3d_t endDir, ref double sweepAngle, ref double arcLength)
	{
		var n = normal.GetNormalized();
		var b = begin - center;
		var e = end - center;
		b -= n * b.Dot(n);
		e -= n * e.Dot(n);
		beginRadius = b.Length;
		endRadius = e.Length;
		beginDir = b.GetNormalized();
		endDir = e.GetNormalized();
		double angle = Math.Atan2(b.GetCross(e).Dot(n), b.Dot(e));
		if (angle < 0) angle += 2 * Math.PI;
		sweepAngle = angle + 2 * Math.PI * turns;
		double planar = sweepAngle * (beginRadius + endRadius) / 2;
		double rise = (end - begin).Dot(n);
		arcLength = Math.Sqrt(planar * planar + rise * rise);
	}

	public override string ToString() => $"Arc {ProgramBegin} -> {ProgramEnd} about {ProgramCenter} {ActDuration.TotalSeconds} s";
}
