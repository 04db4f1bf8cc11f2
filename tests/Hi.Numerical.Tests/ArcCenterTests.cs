using Hi.Geom;
using Hi.Numerical.NcArgs;
using Xunit;

namespace Hi.Numerical.Tests;

/// <summary>
/// The arc centre from R or IJK, with a line's arc words and plane as NcProc passes them.
/// </summary>
public class ArcCenterTests
{
	static vec3d_t Center(HardNcLine line, vec3d_t begin, vec3d_t end) =>
		line.ArcNcArg.GetCenterOrCenterOnBeginPlane(begin, end, line.ProgramOrthogonalPlaneNormal, line.NcFlagBitArray[(int)NcFlag.G03]);

	[Fact]
	public void RadiusPutsCentreOffTheChord()
	{
		var line = new HardNcLine(TestEnv.Load());
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G03);
		line.ArcNcArg.R = 13;
		Assert.Equal(new vec3d_t(5, 12, 0), Center(line, vec3d_t.Zero, new vec3d_t(10, 0, 0)));
	}

	[Fact]
	public void RadiusSideAndShortRadius()
	{
		var line = new HardNcLine(TestEnv.Load());
		var begin = vec3d_t.Zero;
		var end = new vec3d_t(10, 0, 0);
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G02);
		line.ArcNcArg.R = 13;
		Assert.Equal(new vec3d_t(5, -12, 0), Center(line, begin, end));
		// -R (the long way round) takes the other side.
		line.ArcNcArg.R = -13;
		Assert.Equal(new vec3d_t(5, 12, 0), Center(line, begin, end));
		// R at or under half the chord: the midpoint.
		line.ArcNcArg.R = 5;
		Assert.Equal(new vec3d_t(5, 0, 0), Center(line, begin, end));
		line.ArcNcArg.R = 3;
		Assert.Equal(new vec3d_t(5, 0, 0), Center(line, begin, end));

		// A helix: the rise along the normal stays out of the chord, the centre on the begin plane.
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G03);
		line.ArcNcArg.R = 13;
		Assert.Equal(new vec3d_t(5, 12, 2), Center(line, new vec3d_t(0, 0, 2), new vec3d_t(10, 0, 9)));
	}

	[Fact]
	public void IjkIncrementalAndAbsolute()
	{
		var line = new HardNcLine(TestEnv.Load());
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G02);
		var begin = new vec3d_t(10, 4, 5);
		// Incremental: missing words are 0 and the plane normal's word is dropped.
		line.ArcNcArg.Ijk = new vec3d_t(-10, double.NaN, 3);
		Assert.Equal(new vec3d_t(0, 4, 5), Center(line, begin, new vec3d_t(-10, 4, 5)));
		// Absolute: missing words take the begin point's, the normal's word is the begin's.
		line.ArcNcArg.IsIjkAbsolute = true;
		line.ArcNcArg.Ijk = new vec3d_t(3, double.NaN, 99);
		Assert.Equal(new vec3d_t(3, 4, 5), Center(line, begin, begin));
	}
}
