/*
 * Tests how HardNcLine turns tool-table rows and work-offset tables into compensation heights,
 * radii and coordinate offsets, and how those reach the machine position. WithTools loads an
 * environment with tool 1 of height 100 and tool 2 of radius 5. For Heidenhain it also adds a
 * solver whose attacher is (0,0,100), which the Heidenhain offset sums depend on. Heidenhain
 * offsets come from NcFlagUtil, which also stores zero rows for most ids it does not find.
 */
using System;
using System.Linq;
using Hi.Common;
using Hi.Common.Messages;
using Hi.Geom;
using Hi.Numerical.NcArgs;
using Hi.Numerical.Xyzabc;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// Compensation amounts and work offsets, through HardNcLine where the library joins them.
/// </summary>
public class OffsetTests
{
	static HardNcEnv WithTools(CncBrand brand = CncBrand.Fanuc)
	{
		var env = TestEnv.Load(brand);
		if (brand == CncBrand.Heidenhain)
			env.XyzabcSolver = new XyzabcSolver(false, true, true, new vec3d_t(0, 0, 100));
		env.MillingToolOffsetTable[1] = new MillingToolOffsetTableRow { IdealHeight_mm = 100 };
		env.MillingToolOffsetTable[2] = new MillingToolOffsetTableRow { IdealRadius_mm = 5 };
		return env;
	}

	[Fact]
	public void G43LiftsMachineZByToolHeightAboveG54()
	{
		var env = WithTools();
		env.IsoCoordinateTable["G54"] = new vec3d_t(10, 20, 30);
		var line = new HardNcLine(env) { Group08_H = 1 };
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G43);
		// The G54 offset (10,20,30) plus the tool height of 100 along Z maps program zero to
		// machine (10,20,130).
		var mc = line.GetMcByProgramPos(vec3d_t.Zero, env, null, null, out _);
		Assert.Equal(new vec3d_t(10, 20, 130), mc.Point);
	}

	[Fact]
	public void HeightFollowsLengthFlag()
	{
		var env = WithTools();
		var line = new HardNcLine(env) { Group08_H = 1 };
		var progress = new ListProgress();
		// Power-on G49 gives zero. G43 gives +100, G44 gives -100, and SiemensTraori counts as
		// +100.
		Assert.Equal(0, line.GetCompensationHeight(env, progress));
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G43);
		Assert.Equal(100, line.GetCompensationHeight(env, progress));
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G44);
		Assert.Equal(-100, line.GetCompensationHeight(env, progress));
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.SiemensTraori);
		Assert.Equal(100, line.GetCompensationHeight(env, progress));

		// H0 means no tool and gives zero with no message. An id missing from the table gives zero
		// and one warning.
		line.Group08_H = 0;
		Assert.Equal(0, line.GetCompensationHeight(env, progress));
		Assert.Empty(progress.Messages);
		line.Group08_H = 7;
		Assert.Equal(0, line.GetCompensationHeight(env, progress));
		var warning = Assert.Single(progress.Messages);
		Assert.Equal(MessageSeverity.Warning, warning.Severity);

		// Clearing SiemensTraori by index leaves group 08 with no flag set, and that throws.
		line.NcFlagBitArray[(int)NcFlag.SiemensTraori] = false;
		Assert.Throws<InternalException>(() => line.GetCompensationHeight(env, progress));

		// Heidenhain takes the table height whatever the flags say.
		var hd = WithTools(CncBrand.Heidenhain);
		var hdLine = new HardNcLine(hd) { Group08_H = 1 };
		Assert.Equal(100, hdLine.GetCompensationHeight(hd, progress));
		hdLine.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G44);
		Assert.Equal(100, hdLine.GetCompensationHeight(hd, progress));
	}

	[Fact]
	public void RadiusFollowsSideFlag()
	{
		var env = WithTools();
		var line = new HardNcLine(env) { Group07_D = 2 };
		var table = env.MillingToolOffsetTable;
		var progress = new ListProgress();
		// Power-on G40 gives zero. G41 gives +5 and G42 gives -5 from tool 2's radius.
		Assert.Equal(0, line.GetCompensationRadius(env.CncBrand, table, progress));
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G41);
		Assert.Equal(5, line.GetCompensationRadius(env.CncBrand, table, progress));
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G42);
		Assert.Equal(-5, line.GetCompensationRadius(env.CncBrand, table, progress));

		// D0 gives zero with no message. A missing D gives zero and one warning, and a null
		// progress takes the same path without throwing.
		line.Group07_D = 0;
		Assert.Equal(0, line.GetCompensationRadius(env.CncBrand, table, progress));
		Assert.Empty(progress.Messages);
		line.Group07_D = 9;
		Assert.Equal(0, line.GetCompensationRadius(env.CncBrand, table, progress));
		Assert.Equal(MessageSeverity.Warning, Assert.Single(progress.Messages).Severity);
		Assert.Equal(0, line.GetCompensationRadius(env.CncBrand, table, null));

		line.Group07_D = 2;
		// With G42 cleared by index, group 07 has no flag set, and that throws.
		line.NcFlagBitArray[(int)NcFlag.G42] = false;
		Assert.Throws<InternalException>(() => line.GetCompensationRadius(env.CncBrand, table, progress));
	}

	[Fact]
	public void IsoOffsetIsLookedUpByTheLinesId()
	{
		var env = TestEnv.Load();
		env.IsoCoordinateTable["G55"] = new vec3d_t(1, 2, 3);
		env.IsoCoordinateTable["G59.1"] = new vec3d_t(4, 5, 6);
		var line = new HardNcLine(env);
		// The default selection gives zero. G54SeriesCoordinateNum1000 holds the code number times
		// 1000, so 55000 selects G55 and 59100 selects G59.1.
		Assert.Equal(vec3d_t.Zero, line.GetG5xCoordinateOffset(env));
		line.G54SeriesCoordinateNum1000 = 55000;
		Assert.Equal(new vec3d_t(1, 2, 3), line.GetG5xCoordinateOffset(env));
		line.G54SeriesCoordinateNum1000 = 59100;
		Assert.Equal(new vec3d_t(4, 5, 6), line.GetG5xCoordinateOffset(env));
		// SiemensG500 switches the work offset off even while G59.1 is selected.
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.SiemensG500);
		Assert.Equal(vec3d_t.Zero, line.GetG5xCoordinateOffset(env));
	}

	[Fact]
	public void HeidenhainOffsetJoinsPresetAttacherAndShift()
	{
		var env = WithTools(CncBrand.Heidenhain);
		env.HeidenhainDatumPresetTable[1] = new vec3d_t(10, 0, 0);
		env.HeidenhainDatumShiftTable[2] = new vec3d_t(1, 2, 3);
		var line = new HardNcLine(env) { HeidenhainCycleDef247Q339 = 1, HeidenhainCycleDef7Arg = new HeidenhainCycleDef7Arg { DatumTableId = 2 } };
		// The preset (10,0,0) and the attacher (0,0,100) are subtracted and the shift (1,2,3) is
		// added: (-10+1, 0+2, -100+3) = (-9,2,-97). Without the cycle-7 argument the shift drops
		// out, leaving (-10,0,-100).
		Assert.Equal(new vec3d_t(-9, 2, -97), line.GetG5xCoordinateOffset(env));
		line.HeidenhainCycleDef7Arg = null;
		Assert.Equal(new vec3d_t(-10, 0, -100), line.GetG5xCoordinateOffset(env));
	}

	[Fact]
	public void HeidenhainOffsetRules()
	{
		var env = WithTools(CncBrand.Heidenhain);
		env.HeidenhainDatumPresetTable[1] = new vec3d_t(10, 0, 0);
		var syntaxShift = new HeidenhainCycleDef7Arg { DatumTableId = -1, SyntaxShift = new vec3d_t(1, 2, 3) };
		// DatumTableId -1 together with a SyntaxShift uses that shift directly, giving the same
		// (-9,2,-97) as table shift 2.
		Assert.Equal(new vec3d_t(-9, 2, -97), NcFlagUtil.GetHeidenhainCoordinateOffset(1, syntaxShift, env));
		// A default-constructed cycle-7 argument throws InvalidOperationException.
		Assert.Throws<InvalidOperationException>(() =>
			NcFlagUtil.GetHeidenhainCoordinateOffset(1, new HeidenhainCycleDef7Arg(), env));

		// Missing ids count as zero and are stored, except id 0.
		Assert.Equal(new vec3d_t(0, 0, -100), NcFlagUtil.GetHeidenhainCoordinateOffset(30, new HeidenhainCycleDef7Arg { DatumTableId = 31 }, env));
		Assert.True(env.HeidenhainDatumPresetTable.ContainsKey(30));
		Assert.True(env.HeidenhainDatumShiftTable.ContainsKey(31));
		NcFlagUtil.GetHeidenhainCoordinateOffset(0, new HeidenhainCycleDef7Arg { DatumTableId = 0 }, env);
		Assert.False(env.HeidenhainDatumPresetTable.ContainsKey(0));
		Assert.False(env.HeidenhainDatumShiftTable.ContainsKey(0));

		// Without a solver there is no attacher: it throws, unless Siemens G500 takes precedence.
		var bare = TestEnv.Load(CncBrand.Heidenhain);
		Assert.Throws<InvalidOperationException>(() => NcFlagUtil.GetHeidenhainCoordinateOffset(1, null, bare));
		Assert.Equal(vec3d_t.Zero, NcFlagUtil.GetCoordinateOffset(true, "G54", 1, null, bare));
	}
}
