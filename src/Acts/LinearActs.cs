using System;
using Hi.Common;
using Hi.Geom;
using Hi.Numerical.Args;
using Hi.Numerical.Xyzabc;

namespace Hi.Numerical.Acts;

/// <summary>
/// Straight move of the machine XYZ.
/// </summary>
public class ActMcXyzLinearContour : IActDuration
{
	public SeqPair<vec3d_t> McXyzs { get; }
	public TimeSpan ActDuration { get; }
	public ActMcXyzLinearContour(SeqPair<vec3d_t> mcXyzs, TimeSpan actDuration)
	{
		McXyzs = mcXyzs;
		ActDuration = actDuration;
	}
	public override string ToString() => $"Linear XYZ {McXyzs.pre} -> {McXyzs.cur} {ActDuration.TotalSeconds} s";
}

/// <summary>
/// Straight move of the machine XYZABC, each axis interpolated linearly.
/// </summary>
public class ActMcXyzabcLinearContour : IActDuration
{
	public SeqPair<dvec3d_t> McXyzabcs { get; }
	public TimeSpan ActDuration { get; }
	public XyzabcSolver XyzabcSolver { get; }
	public ActMcXyzabcLinearContour(SeqPair<dvec3d_t> mcXyzabcs, TimeSpan actDuration, XyzabcSolver xyzabcSolver)
	{
		McXyzabcs = mcXyzabcs;
		ActDuration = actDuration;
		XyzabcSolver = xyzabcSolver;
	}
	public override string ToString() => $"Linear XYZABC {McXyzabcs.pre} -> {McXyzabcs.cur} {ActDuration.TotalSeconds} s";
}

/// <summary>
/// Move under tool centre point management: the cutter location runs straight while the machine
/// XYZABC follows it.
/// </summary>
public class ActClLinearMcXyzabcContour : IActDuration
{
	public SeqPair<dvec3d_t> McXyzabcs { get; }
	public SeqPair<vec3d_t> Cls { get; }
	public double CompensationHeight { get; }
	public TimeSpan ActDuration { get; }
	public XyzabcSolver XyzabcSolver { get; }
	public ActClLinearMcXyzabcContour(SeqPair<dvec3d_t> mcXyzabcs, SeqPair<vec3d_t> cls, double compensationHeight, TimeSpan actDuration, XyzabcSolver xyzabcSolver)
	{
		McXyzabcs = mcXyzabcs;
		Cls = cls;
		CompensationHeight = compensationHeight;
		ActDuration = actDuration;
		XyzabcSolver = xyzabcSolver;
	}
	public override string ToString() => $"Linear CL {Cls.pre} -> {Cls.cur} {ActDuration.TotalSeconds} s";
}

/// <summary>
/// Straight move in polar program coordinates (radius, C, Z) from a machine pose.
/// </summary>
public class ActMcPolarLinearContour : IActDuration
{
	public dvec3d_t BeginMcXyzabc { get; }
	public SeqPair<vec3d_t> ProgramPolarRxczs { get; }
	public TimeSpan ActDuration { get; }
	public double Height { get; }
	public PolarModeDirEnum PolarModeDir { get; }
	public ActMcPolarLinearContour(dvec3d_t beginMcXyzabc, SeqPair<vec3d_t> programPolarRxczs, TimeSpan actDuration, double height, PolarModeDirEnum polarModeDir)
	{
		BeginMcXyzabc = beginMcXyzabc;
		ProgramPolarRxczs = programPolarRxczs;
		ActDuration = actDuration;
		Height = height;
		PolarModeDir = polarModeDir;
	}
	public override string ToString() => $"Linear polar {ProgramPolarRxczs.pre} -> {ProgramPolarRxczs.cur} {ActDuration.TotalSeconds} s";
}
