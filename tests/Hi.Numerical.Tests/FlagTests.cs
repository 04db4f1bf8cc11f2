/*
 * Tests the NcFlag bit array that holds a line's G and M state: switching modal flags within a
 * group, clearing one-shot flags, querying group members and names, the predicates built on the
 * flags, absolute versus incremental position resolution, and the working-plane normal. Most tests
 * start from a new HardNcLine's flag array, which holds the PowerOn set. FlagQueriesAndNames uses
 * a bare BitArray sized to the enum instead.
 */
using System;
using System.Collections;
using System.Linq;
using Hi.Common;
using Hi.Geom;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// Modal flag state, absolute and incremental positions, and the working plane.
/// </summary>
public class FlagTests
{
	/// <summary>
	/// These are the flags a new HardNcLine starts with, in the order GetNcFlags returns them,
	/// since the comparison is ordered.
	/// </summary>
	static readonly NcFlag[] PowerOn = { NcFlag.G00, NcFlag.G17, NcFlag.G21, NcFlag.G40, NcFlag.G49, NcFlag.G54Series, NcFlag.G64,
		NcFlag.G69, NcFlag.G80, NcFlag.G90, NcFlag.G94, NcFlag.G97, NcFlag.G98, NcFlag.SpindleStop };

	[Fact]
	public void ModalAssignSwitchesWithinItsGroup()
	{
		var flags = new HardNcLine(TestEnv.Load()).NcFlagBitArray;
		// G28 is a one-shot member of group 01. Assigning G01 clears the group's modal G00 but
		// leaves G28 set, and G17 from group 02 also stays set.
		flags[(int)NcFlag.G28] = true;
		flags.ModalExclusiveAssign(NcFlag.G01);
		Assert.Equal(NcGroup01.G01, flags.GetModalNcFlag<NcGroup01>());
		Assert.False(flags[(int)NcFlag.G00]);
		Assert.True(flags[(int)NcFlag.G28]);
		Assert.True(flags[(int)NcFlag.G17]);

		// A one-shot flag throws before any bit changes.
		var before = (BitArray)flags.Clone();
		Assert.Throws<SystemException>(() => flags.ModalExclusiveAssign(NcFlag.G04));
		Assert.Equal(before.Cast<bool>(), flags.Cast<bool>());

		// The group-typed form: a modal member switches, a one-shot member turns the group's modal bits off.
		flags.ModalExclusiveAssign(NcGroup08.G43);
		Assert.Equal(NcGroup08.G43, flags.GetModalNcFlag<NcGroup08>());
		Assert.False(flags[(int)NcFlag.G49]);
		// NcGroup01.G28 is one-shot, so after this group 01 has no modal flag set.
		flags.ModalExclusiveAssign(NcGroup01.G28);
		Assert.False(flags.HasModalFlag(out NcGroup01 _));
	}

	[Fact]
	public void ResetClearsOneShotFlagsOnly()
	{
		var flags = new HardNcLine(TestEnv.Load()).NcFlagBitArray;
		Assert.Equal(PowerOn, flags.GetNcFlags());
		// Sets a mix of one-shot flags plus Undefined. After the reset, the listed flags equal
		// PowerOn again.
		foreach (var f in new[] { NcFlag.G04, NcFlag.G28, NcFlag.G53, NcFlag.M06, NcFlag.HeidenhainToolCall, NcFlag.Cycle33, NcFlag.Undefined })
			flags[(int)f] = true;
		flags.ResetOneShotFlag();
		// Undefined is not one-shot, so it stays set, but GetNcFlags never lists it.
		Assert.True(flags[(int)NcFlag.Undefined]);
		Assert.Equal(PowerOn, flags.GetNcFlags());
	}

	[Fact]
	public void FlagQueriesAndNames()
	{
		// One bit per NcFlag member, all off, so no power-on state interferes with the queries.
		var flags = new BitArray(Enum.GetValues<NcFlag>().Length);
		flags[(int)NcFlag.G28] = true;
		// HasModalFlag skips one-shot members, GetNcFlag does not.
		Assert.False(flags.HasModalFlag(out NcGroup01 _));
		Assert.Equal(NcGroup01.G28, flags.GetNcFlag<NcGroup01>());
		flags[(int)NcFlag.G28] = false;

		// On an empty array this only sets G19, so group 02 reports G19 through both query forms.
		flags.ModalExclusiveAssign(NcFlag.G19);
		Assert.True(flags.HasModalFlag(out NcGroup02 plane));
		Assert.Equal(NcGroup02.G19, plane);
		Assert.Equal(NcGroup02.G19, flags.GetModalNcFlag<NcGroup02>());

		flags[(int)NcFlag.G43p4] = true;
		// The separator is a hidden string, which reads as its own name here.
		Assert.Equal("G19DecodedString181G43p4", flags.ToNcFlagString());

		// GetNcName gives the written form: G43p4 reads as G43.4, and the Heidenhain tool call
		// reads as its word form.
		Assert.Equal("G43.4", NcFlag.G43p4.GetNcName());
		Assert.Equal("TOOL CALL", NcFlag.HeidenhainToolCall.GetNcName());
		Assert.Equal("G00", NcFlag.G00.GetNcName());

		var modals = NcLifeCycleMode.Modal.GetFlags();
		var oneShots = NcLifeCycleMode.OneShot.GetFlags();
		Assert.Contains(NcFlag.G00, modals);
		Assert.Contains(NcFlag.M02, modals);
		Assert.DoesNotContain(NcFlag.G04, modals);
		Assert.Contains(NcFlag.G04, oneShots);
		Assert.Contains(NcFlag.M03, oneShots);
		Assert.Equal(new[] { NcFlag.Undefined }, NcLifeCycleMode.Undefined.GetFlags());
		// Every member carries a life cycle (ResetOneShotFlag reads it on all of them).
		Assert.Equal(Enum.GetValues<NcFlag>().Length, modals.Length + oneShots.Length + 1);
		Assert.Equal(NcLifeCycleMode.OneShot, NcFlag.HeidenhainL.GetNcLifeCycleMode());
	}

	[Fact]
	public void PredicatesFollowTheState()
	{
		// From power-on state, G00 makes IsRapid true and G90 makes IsAbsolutePositioning true.
		// The power-on compensation, TCPM and tilt flags leave those predicates false.
		var flags = new HardNcLine(TestEnv.Load()).NcFlagBitArray;
		Assert.True(flags.IsRapid());
		Assert.False(flags.IsMacro());
		Assert.False(flags.IsToolChanging());
		Assert.False(flags.IsHeightCompensationEnabled());
		Assert.False(flags.IsRadiusCompensationEnabled());
		Assert.False(flags.IsToolCenterPointManagementEnabled());
		Assert.False(flags.IsToolNormalTiltable());
		Assert.True(flags.IsAbsolutePositioning());

		// Each assignment moves one group away from its power-on member. M06 is set by index
		// because it is one-shot.
		flags.ModalExclusiveAssign(NcFlag.G81);
		flags.ModalExclusiveAssign(NcFlag.G43p4);
		flags.ModalExclusiveAssign(NcFlag.G42);
		flags.ModalExclusiveAssign(NcFlag.G68p2);
		flags.ModalExclusiveAssign(NcFlag.G91);
		flags[(int)NcFlag.M06] = true;
		Assert.False(flags.IsRapid());
		Assert.True(flags.IsMacro());
		Assert.True(flags.IsToolChanging());
		Assert.True(flags.IsHeightCompensationEnabled());
		Assert.True(flags.IsRadiusCompensationEnabled());
		Assert.True(flags.IsToolCenterPointManagementEnabled());
		Assert.True(flags.IsToolNormalTiltable());
		Assert.False(flags.IsAbsolutePositioning());
	}

	[Fact]
	public void RapidAndMacroBranches()
	{
		var flags = new HardNcLine(TestEnv.Load()).NcFlagBitArray;
		// RotateCoordinates alone makes IsRapid false even under G00. The reset then clears
		// one-shot flags before the next case.
		flags[(int)NcFlag.RotateCoordinates] = true;
		Assert.False(flags.IsRapid());
		flags.ResetOneShotFlag();

		flags.ModalExclusiveAssign(NcFlag.G01);
		Assert.False(flags.IsRapid());
		// With G01 in force, HeidenhainMacro makes the line count as both rapid and macro.
		flags[(int)NcFlag.HeidenhainMacro] = true;
		Assert.True(flags.IsRapid());
		Assert.True(flags.IsMacro());
		flags.ResetOneShotFlag();
		flags[(int)NcFlag.HeidenhainToolCall] = true;
		Assert.True(flags.IsToolChanging());

		Assert.True(NcGroup08.HeidenhainM128.IsToolCenterPointManagementEnabled());
		Assert.False(NcGroup08.G43.IsToolCenterPointManagementEnabled());
		// The value 0 cast to the group type throws InternalException rather than returning false.
		Assert.Throws<InternalException>(() => ((NcGroup08)0).IsToolCenterPointManagementEnabled());
	}

	[Fact]
	public void IncrementalAddsToThePreviousPosition()
	{
		var env = TestEnv.Load();
		var line = new HardNcLine(env) { ProgramXyz = new vec3d_t(10, 10, 10) };
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G91);
		// Under G91 the X word 2.5 adds to the previous 10, the NaN Y keeps 10, and Z adds 0. With
		// a zero offset and null arguments, the machine position equals the program position.
		var (mc, program) = line.ResolveProgramAndMc(env, new vec3d_t(2.5, double.NaN, 0), vec3d_t.Zero, null, null);
		Assert.Equal(new vec3d_t(12.5, 10, 10), program);
		Assert.Equal(program, mc);
	}

	[Fact]
	public void AbsoluteKeepsPreviousForMissingWords()
	{
		var pre = new vec3d_t(10, 10, 10);
		var syntax = new vec3d_t(2.5, double.NaN, -1);
		// G90 replaces each given axis and keeps pre where the word is NaN. G91 adds each given
		// axis to pre, so Z -1 gives 10 - 1 = 9.
		Assert.Equal(new vec3d_t(2.5, 10, -1), NcGroup03.G90.GetNcXyzFromSyntax(syntax, pre));
		Assert.Equal(new vec3d_t(12.5, 10, 9), NcGroup03.G91.GetNcXyzFromSyntax(syntax, pre));

		// Both parts of XYZABC follow the same mode.
		var preAbc = new dvec3d_t(pre, new vec3d_t(1, 2, 3));
		var syntaxAbc = new dvec3d_t(syntax, new vec3d_t(double.NaN, 0.5, 4));
		var abs = NcGroup03.G90.GetNcXyzabcFromSyntax(syntaxAbc, preAbc);
		Assert.Equal(new vec3d_t(2.5, 10, -1), abs.Point);
		Assert.Equal(new vec3d_t(1, 0.5, 4), abs.Normal);
		var inc = NcGroup03.G91.GetNcXyzabcFromSyntax(syntaxAbc, preAbc);
		Assert.Equal(new vec3d_t(12.5, 10, 9), inc.Point);
		// Incremental ABC treats NaN as 0: (1,2,3) + (0, 0.5, 4) = (1, 2.5, 7).
		Assert.Equal(new vec3d_t(1, 2.5, 7), inc.Normal);

		Assert.Equal(12.5, NcGroup03.G91.GetValue(2.5, 10));
		Assert.Equal(2.5, NcGroup03.G90.GetValue(2.5, 10));
		Assert.Throws<InternalException>(() => ((NcGroup03)0).GetNcXyzFromSyntax(syntax, pre));
		Assert.Throws<InternalException>(() => ((NcGroup03)0).GetValue(1, 2));
	}

	[Fact]
	public void PlaneNormalAndDirAgree()
	{
		var line = new HardNcLine(TestEnv.Load());
		// G17, G18 and G19 have their normals along indices 2, 1 and 0 (Z, Y, X). Each loop pass
		// checks that the normal and the direction index agree.
		foreach (var (flag, dir) in new[] { (NcGroup02.G17, 2), (NcGroup02.G18, 1), (NcGroup02.G19, 0) })
		{
			line.NcFlagBitArray.ModalExclusiveAssign(flag);
			var normal = line.ProgramOrthogonalPlaneNormal;
			Assert.Equal(dir, flag.GetPlaneDir());
			Assert.Equal(new vec3d_t(dir, 1, 0, 0), normal);
		}
		Assert.Throws<InternalException>(() => ((NcGroup02)0).GetPlaneNormal());
		Assert.Throws<InternalException>(() => ((NcGroup02)0).GetPlaneDir());
	}
}
