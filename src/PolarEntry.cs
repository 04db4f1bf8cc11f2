/*
 * Keeps one polar-mode position as a parsed initial offset plus a program position stored relative
 * to it, both with the first component as a radius. CodePolarDxcz gives the same position in the
 * diameter form of the code. CentralProgramPolarRxcz gives the sum of both parts. Both
 * constructors consume words from the line text.
 */
using Hi.Common.Messages;
using Hi.Geom;
using Hi.NcParsers;
using Hi.Numerical.Args;
using Localization;
using System.Collections;

namespace Hi.Numerical;
public class PolarEntry
{
	public PolarModeDirEnum PolarModeDir { get; set; }
	public vec3d_t InitProgramPolarRxcz { get; set; }
	public vec3d_t ProgramPolarRxcz { get; set; }
	/// <summary>
	/// X is doubled on read and halved on write. A radius X of 5 reads as 10.
	/// </summary>
	public vec3d_t CodePolarDxcz
	{
		get
		{
			return new vec3d_t(ProgramPolarRxcz.X * 2, ProgramPolarRxcz.Y, ProgramPolarRxcz.Z);
		}
		set
		{
			ProgramPolarRxcz = new vec3d_t(value.x / 2, value.y, value.z);
		}
	}
	/// <summary>
	/// The setter subtracts InitProgramPolarRxcz, so reading it back returns the value that was
	/// set.
	/// </summary>
	public vec3d_t CentralProgramPolarRxcz
	{
		get
		{
			return InitProgramPolarRxcz + ProgramPolarRxcz;
		}
		set
		{
			ProgramPolarRxcz = value - InitProgramPolarRxcz;
		}
	}

	internal PolarEntry(ref string line, HardNcEnv env, vec3d_t initProgramPolarRxcz)
	{
		InitProgramPolarRxcz = new vec3d_t
			(
				MathUtil.AlterIfNan(HardNcUtil.GrabDoubleValue(ref line, StringTable.DecodedString77(), env.EnableIntegerShrinkOnPositionCommand), 0) / 2,//直径→半径
				MathUtil.AlterIfNan(HardNcUtil.GrabDoubleValue(ref line, StringTable.DecodedString62(), env.EnableIntegerShrinkOnPositionCommand), 0),
				0
			);

		// The given position is stored relative to the parsed initial point. A given X of 10 with
		// a parsed word of 8 gives an initial X of 4 and a relative X of 6.
		ProgramPolarRxcz = initProgramPolarRxcz - InitProgramPolarRxcz;
	}

	internal PolarEntry(ref string line, HardNcEnv env, PolarEntry src, BitArray lastNcFlag)
	{
		InitProgramPolarRxcz = src.InitProgramPolarRxcz;
		// Unlike the first constructor, missing words are not replaced by 0 here.
		var syntaxRxcz = new vec3d_t
				(
					HardNcUtil.GrabDoubleValue(ref line, StringTable.DecodedString77(), env.EnableIntegerShrinkOnPositionCommand) / 2,//直径→半径
					HardNcUtil.GrabDoubleValue(ref line, StringTable.DecodedString62(), env.EnableIntegerShrinkOnPositionCommand),
					HardNcUtil.GrabDoubleValue(ref line, StringTable.DecodedString79(), env.EnableIntegerShrinkOnPositionCommand)
				);
		// The previous line's group 03 modal flag decides how the parsed values combine with src's
		// program position.
		ProgramPolarRxcz = NcFlagUtil.GetNcFromSyntax(NcFlagUtil.GetModalNcFlag<NcGroup03>(lastNcFlag), syntaxRxcz, src.ProgramPolarRxcz);
	}

	public override string ToString()
	{
		return $"初期位置{InitProgramPolarRxcz} 加工位置{ProgramPolarRxcz}";
	}
}
