/*
 * Checks the argument holders behind NC words: G28 stores degrees as radians, the drilling-cycle
 * copy constructor keeps every field, a Heidenhain cycle-7 argument has a text form, and
 * PolarEntry converts between diameter and radius and splits a position into an initial offset
 * plus a relative part. Each test builds objects directly or with an environment from
 * TestEnv.Load, then asserts on the properties read back.
 */
using System;
using Hi.Geom;
using Hi.Numerical.NcArgs;
using Localization;
using Xunit;

namespace Hi.Numerical.Tests;

public class ArgTests
{
	[Fact]
	public void G28DegreesAreStoredAsRadians()
	{
		var arg = new G28Arg { IntermediateNcXyz = new vec3d_t(1, 2, 3) };
		// Degrees go in and radians come out: 90 becomes π/2 and -180 becomes -π. The XYZ set in
		// the initializer comes back as the Point of the combined XYZABC.
		arg.IntermediateNcAbc_deg = new vec3d_t(90, 0, -180);
		Assert.Equal(new vec3d_t(Math.PI / 2, 0, -Math.PI), arg.IntermediateNcAbc_rad);
		Assert.Equal(new vec3d_t(1, 2, 3), arg.IntermediateNcXyzabc.Point);
	}

	[Fact]
	public void Group09CopyKeepsEveryField()
	{
		var src = new Group09NcArg { DrillDepth = -12, RetractHeight = 2, PeckDepth = 5, RepeatCount = 3, DwellTime = 0.5, SiemensCycleType = 83 };
		var copy = new Group09NcArg(src);
		// Comparing one tuple covers all six fields at once, so a field the copy drops fails the
		// test.
		Assert.Equal((-12d, 2d, 5d, 3, 0.5, 83), (copy.DrillDepth, copy.RetractHeight, copy.PeckDepth, copy.RepeatCount, copy.DwellTime, copy.SiemensCycleType));
	}

	[Fact]
	public void CycleDef7TextPrefersTheShift()
	{
		var arg = new HeidenhainCycleDef7Arg { DatumTableId = 5 };
		Assert.Equal(StringTable.DecodedString118() + "5", arg.ToString());
		// Once a shift is set, ToString gives the shift's text in place of the table-id form.
		arg.SyntaxShift = new vec3d_t(1, 2, 3);
		Assert.Equal(new vec3d_t(1, 2, 3).ToString(StringTable.DecodedString260()), arg.ToString());
	}

	[Fact]
	public void PolarDiameterIsDoubledOnReadAndHalvedOnWrite()
	{
		var env = TestEnv.Load();
		var line = "X40 C30";
		// The tag letters are hidden strings, so no word is found: the initial offset is zero and
		// the position handed in stays as it is.
		var polar = new PolarEntry(ref line, env, new vec3d_t(7, 8, 9));
		Assert.Equal(vec3d_t.Zero, polar.InitProgramPolarRxcz);
		Assert.Equal(new vec3d_t(7, 8, 9), polar.ProgramPolarRxcz);

		// Writing diameter 40 stores radius 20. Reading CodePolarDxcz doubles it back to 40, and C
		// and Z pass through unchanged.
		polar.CodePolarDxcz = new vec3d_t(40, 30, 5);
		Assert.Equal(new vec3d_t(20, 30, 5), polar.ProgramPolarRxcz);
		Assert.Equal(new vec3d_t(40, 30, 5), polar.CodePolarDxcz);
	}

	[Fact]
	public void PolarCentralPositionKeepsTheInitialOffset()
	{
		var env = TestEnv.Load();
		var line = "";
		var first = new PolarEntry(ref line, env, vec3d_t.Zero) { InitProgramPolarRxcz = new vec3d_t(5, 0, 0) };
		// The central position is the initial offset plus the position, so writing (25,1,2) with
		// offset (5,0,0) leaves ProgramPolarRxcz at (20,1,2).
		first.CentralProgramPolarRxcz = new vec3d_t(25, 1, 2);
		Assert.Equal(new vec3d_t(5, 0, 0), first.InitProgramPolarRxcz);
		Assert.Equal(new vec3d_t(20, 1, 2), first.ProgramPolarRxcz);
		Assert.Equal(new vec3d_t(25, 1, 2), first.CentralProgramPolarRxcz);

		// The next block keeps the offset and, writing no word, the position.
		var next = new PolarEntry(ref line, env, first, new HardNcLine(env).NcFlagBitArray);
		Assert.Equal(new vec3d_t(5, 0, 0), next.InitProgramPolarRxcz);
		Assert.Equal(new vec3d_t(20, 1, 2), next.ProgramPolarRxcz);
	}
}
