using System;
using System.Collections;
using System.Globalization;
using Hi.Common.FileLines;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.Args;
using Hi.Numerical.NcArgs;

namespace Hi.Numerical;

/// <summary>
/// The state of one NC block: its modal flags, words and positions. The caller builds it and sets
/// its state; program positions are in the work coordinate, machine positions in mm and rad.
/// </summary>
public class HardNcLine
{
	/// <summary>
	/// One bit per NcFlag value.
	/// </summary>
	public BitArray NcFlagBitArray { get; set; } = new BitArray(Enum.GetValues<NcFlag>().Length);
	public IndexedFileLine IndexedFileLine { get; set; }
	public vec3d_t ProgramXyz { get; set; }
	public dvec3d_t McXyzabc { get; set; }
	public vec3d_t McXyz { get => McXyzabc.Point; set => McXyzabc = new(value, McXyzabc.Normal); }
	public vec3d_t McAbc_rad { get => McXyzabc.Normal; set => McXyzabc = new(McXyzabc.Point, value); }
	/// <summary>
	/// The XYZ words the block writes, NaN where none.
	/// </summary>
	public vec3d_t SyntaxXyz { get; set; } = vec3d_t.All(double.NaN);
	public double Feedrate_mmds { get; set; }
	public double SpindleSpeed_rpm { get; set; }
	public double SpindleSpeed_radds => SpindleSpeed_rpm.Convert_rpm_To_radds();
	public int ToolNumber { get; set; }
	public int Group07_D { get; set; }
	public int Group08_H { get; set; }
	/// <summary>
	/// The work offset number times 1000: 54000 is G54, 59100 is G59.1.
	/// </summary>
	public int G54SeriesCoordinateNum1000 { get; set; } = 54000;
	public int HeidenhainCycleDef247Q339 { get; set; }
	public HeidenhainCycleDef7Arg HeidenhainCycleDef7Arg { get; set; }
	public ArcNcArg ArcNcArg { get; set; } = new ArcNcArg { R = double.NaN, RepeatCount = -1 };
	public Group09NcArg Group09NcArg { get; set; } = new Group09NcArg();
	public G28Arg G28Arg { get; set; } = new G28Arg();
	public PausingNcArg PausingNcArg { get; set; } = new PausingNcArg();
	public PolarEntry PolarEntry { get; set; }
	public CoordinateInterpolationMode CoordinateInterpolationMode { get; set; } = CoordinateInterpolationMode.Cartesian;

	private RadiusCompensationBuf _radiusCompensationBuf;
	/// <summary>
	/// Null without radius compensation; on a G41/G42 line it is made on first read at the line's
	/// program position.
	/// </summary>
	public RadiusCompensationBuf RadiusCompensationBuf
	{
		get => _radiusCompensationBuf ??= IsRadiusCompensationEnabled ? new RadiusCompensationBuf { CompensatedPosOnProgramCoordinate = ProgramPos } : null;
		set => _radiusCompensationBuf = value;
	}

	/// <summary>
	/// The power-on state: the machine at the environment's home with the rotary axes at 0, and
	/// G00 G17 G21 G40 G49 G54 G64 G69 G80 G90 G94 G97 G98, spindle stopped, and PLANE RESET on a
	/// Heidenhain environment only.
	/// </summary>
	public HardNcLine(HardNcEnv env)
	{
		foreach (var flag in new[] { NcFlag.G00, NcFlag.G17, NcFlag.G21, NcFlag.G40, NcFlag.G49, NcFlag.G54Series, NcFlag.G64, NcFlag.G69,
			NcFlag.G80, NcFlag.G90, NcFlag.G94, NcFlag.G97, NcFlag.G98, NcFlag.SpindleStop })
			NcFlagBitArray[(int)flag] = true;
		NcFlagBitArray[(int)NcFlag.HeidenhainPlaneReset] = env.CncBrand == CncBrand.Heidenhain;
		McXyzabc = new dvec3d_t(env.HomeMc, vec3d_t.Zero);
		UpdateProgramXyzFromMc(env, null, null);
	}

	public vec3d_t ProgramPos => CoordinateInterpolationMode == CoordinateInterpolationMode.Polar ? PolarEntry.ProgramPolarRxcz : ProgramXyz;
	public vec3d_t ProgramOrthogonalPlaneNormal => NcFlagBitArray.GetModalNcFlag<NcGroup02>().GetPlaneNormal();
	public bool IsOnArcCommand => NcFlagBitArray.IsOnArcCommand();
	public bool IsRadiusCompensationEnabled => NcFlagBitArray.IsRadiusCompensationEnabled();

	/// <summary>
	/// True when the block writes any XYZ word.
	/// </summary>
	public bool HasSyntaxMotion(HardNcEnv env) => !(double.IsNaN(SyntaxXyz.x) && double.IsNaN(SyntaxXyz.y) && double.IsNaN(SyntaxXyz.z));

	public vec3d_t GetG5xCoordinateOffset(HardNcEnv env) => NcFlagUtil.GetCoordinateOffset(NcFlagBitArray[(int)NcFlag.SiemensG500],
		"G" + (G54SeriesCoordinateNum1000 / 1000d).ToString(CultureInfo.InvariantCulture), HeidenhainCycleDef247Q339, HeidenhainCycleDef7Arg, env);

	public double GetCompensationHeight(HardNcEnv env, IProgress<IMessage> progress) =>
		NcFlagBitArray.GetCompensationHeight(Group08_H, env.MillingToolOffsetTable, env.CncBrand, progress);

	public double GetCompensationRadius(CncBrand brand, MillingToolOffsetTable table, IProgress<IMessage> progress) =>
		NcFlagBitArray.GetCompensationRadius(Group07_D, table, brand, progress);

	/// <summary>
	/// Machine XYZ = program XYZ + work offset + (0, 0, compensation height).
	/// </summary>
	vec3d_t GetProgramToMcShift(HardNcEnv env, IProgress<IMessage> progress) =>
		GetG5xCoordinateOffset(env) + new vec3d_t(0, 0, GetCompensationHeight(env, progress));

	/// <summary>
	/// The machine pose of a program position, with this line's ABC; isInRange tells whether it
	/// lies inside the stroke limits.
	/// </summary>
	public dvec3d_t GetMcByProgramPos(vec3d_t programPos, HardNcEnv env, NcNoteCache? cache, IProgress<IMessage>? progress, out bool? isInRange) =>
		ProgramToMcPose(env, new dvec3d_t(programPos, McAbc_rad), out isInRange, progress);

	/// <summary>
	/// The machine pose of a program XYZ with its own ABC.
	/// </summary>
	public dvec3d_t ProgramToMcPose(HardNcEnv env, dvec3d_t programPose, out bool? isInRange, IProgress<IMessage>? progress)
	{
		var mc = new dvec3d_t(programPose.Point + GetProgramToMcShift(env, progress), programPose.Normal);
		isInRange = env.CheckStrokeLimit(mc, null);
		return mc;
	}

	public vec3d_t ProgramToMcXyz(HardNcEnv env, dvec3d_t programPose, out bool? isInRange, IProgress<IMessage>? progress) =>
		ProgramToMcPose(env, programPose, out isInRange, progress).Point;

	/// <summary>
	/// Sets ProgramXyz from McXyz.
	/// </summary>
	public void UpdateProgramXyzFromMc(HardNcEnv env, NcNoteCache? cache, IProgress<IMessage>? progress) =>
		ProgramXyz = McXyz - GetProgramToMcShift(env, progress);

	/// <summary>
	/// Resolves the syntax XYZ by this line's G90/G91 against its ProgramXyz, then maps it to the
	/// machine.
	/// </summary>
	public (vec3d_t McXyz, vec3d_t ProgramXyz) ResolveProgramAndMc(HardNcEnv env, vec3d_t syntaxXyz, vec3d_t abc, NcNoteCache? cache, IProgress<IMessage>? progress)
	{
		var programXyz = NcFlagBitArray.GetModalNcFlag<NcGroup03>().GetNcXyzFromSyntax(syntaxXyz, ProgramXyz);
		return (ProgramToMcXyz(env, new dvec3d_t(programXyz, abc), out _, progress), programXyz);
	}
}
