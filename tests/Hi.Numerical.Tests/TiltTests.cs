using System;
using Hi.Common;
using Hi.Geom;
using Hi.Numerical.NcArgs;
using Hi.Numerical.Xyzabc;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// The tilted-plane matrix NcFlagUtil.GetTiltMat4d picks from a line's flags.
/// </summary>
public class TiltTests
{
	static void Near(vec3d_t expected, vec3d_t actual)
	{
		Assert.True((expected - actual).Length < 1e-9, $"expected {expected}, got {actual}");
	}

	static readonly double Quarter = Math.PI / 2;

	[Fact]
	public void G68TurnsAboutThePlaneNormal()
	{
		var line = new HardNcLine(TestEnv.Load());
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G68);
		var mat = line.NcFlagBitArray.GetTiltMat4d(new NcArgG68(vec3d_t.Zero, Quarter), NcGroup02.G17, null, out var ok);
		Near(new vec3d_t(0, 1, 0), mat.TransformPoint(new vec3d_t(1, 0, 0)));
		Assert.Null(ok);

		// About the centre (1,1,0): (2,1,0) goes to (1,2,0); in G19 the turn is about X.
		mat = line.NcFlagBitArray.GetTiltMat4d(new NcArgG68(new vec3d_t(1, 1, 0), Quarter), NcGroup02.G17, null, out _);
		Near(new vec3d_t(1, 2, 0), mat.TransformPoint(new vec3d_t(2, 1, 0)));
		mat = line.NcFlagBitArray.GetTiltMat4d(new NcArgG68(vec3d_t.Zero, Quarter), NcGroup02.G19, null, out _);
		Near(new vec3d_t(0, 0, 1), mat.TransformPoint(new vec3d_t(0, 1, 0)));
	}

	[Fact]
	public void G68p2ReportsWhetherTheToolCanTilt()
	{
		var flags = new HardNcLine(TestEnv.Load()).NcFlagBitArray;
		flags.ModalExclusiveAssign(NcFlag.G68p2);
		var arg = new NcArgG68p2(new vec3d_t(5, 0, 0), new vec3d_t(0, Quarter, 0));
		var mat = flags.GetTiltMat4d(arg, NcGroup02.G17, new XyzabcSolver(false, true, true, vec3d_t.Zero), out var ok);
		Assert.True(ok);
		Near(new vec3d_t(5, 0, 1), mat.TransformPoint(new vec3d_t(0, 1, 0)));

		// The matrix comes back either way; without an A or B axis the flag is false.
		mat = flags.GetTiltMat4d(arg, NcGroup02.G17, new XyzabcSolver(false, false, true, vec3d_t.Zero), out ok);
		Assert.False(ok);
		Near(new vec3d_t(5, 0, 1), mat.TransformPoint(new vec3d_t(0, 1, 0)));
		flags.GetTiltMat4d(arg, NcGroup02.G17, null, out ok);
		Assert.False(ok);
	}

	[Fact]
	public void OtherPlanesAndTheirPrecedence()
	{
		var p = new vec3d_t(1, 0, 0);
		var frame = new NcArgSiemensFrame(new vec3d_t(0, 0, 5), new vec3d_t(0, Quarter, 0));

		// A Heidenhain power-on block carries PLANE RESET, which comes before a frame: identity.
		var heidenhain = TestEnv.Load(CncBrand.Heidenhain);
		heidenhain.XyzabcSolver = new XyzabcSolver(false, false, false, vec3d_t.Zero);
		Near(p, new HardNcLine(heidenhain).NcFlagBitArray.GetTiltMat4d(frame, NcGroup02.G17, null, out _).TransformPoint(p));

		// A Siemens power-on block has G69 alone: identity, and a frame, picked by its type,
		// overrides it: translation, then rotation.
		var flags = new HardNcLine(TestEnv.Load(CncBrand.Siemens)).NcFlagBitArray;
		Near(p, flags.GetTiltMat4d(null, NcGroup02.G17, null, out var ok).TransformPoint(p));
		Assert.Null(ok);
		Near(new vec3d_t(0, 0, 4), flags.GetTiltMat4d(frame, NcGroup02.G17, null, out _).TransformPoint(p));

		// PLANE SPATIAL gives its own matrix.
		flags.ModalExclusiveAssign(NcFlag.HeidenhainPlaneSpatial);
		var spatial = new HeidenhainPlaneSpatialArg(vec3d_t.Zero, mat4d_t.Translation(new vec3d_t(0, 0, 7)));
		Near(new vec3d_t(1, 0, 7), flags.GetTiltMat4d(spatial, NcGroup02.G17, null, out _).TransformPoint(p));

		// CYCLE800: shift then rotation; a mismatched argument falls back to identity.
		flags.ModalExclusiveAssign(NcFlag.SiemensCycle800);
		var cycle = new NcArgCycle800(new vec3d_t(1, 2, 3), new vec3d_t(0, 0, Quarter));
		Near(new vec3d_t(1, 3, 3), flags.GetTiltMat4d(cycle, NcGroup02.G17, null, out _).TransformPoint(p));
		Near(p, flags.GetTiltMat4d(frame, NcGroup02.G17, null, out _).TransformPoint(p));

		// None of them: it throws.
		flags[(int)NcFlag.SiemensCycle800] = false;
		flags[(int)NcFlag.HeidenhainPlaneSpatial] = false;
		Assert.Throws<InternalException>(() => flags.GetTiltMat4d(null, NcGroup02.G17, null, out _));
	}
}
