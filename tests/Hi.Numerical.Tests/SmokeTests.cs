using System;
using System.Linq;
using Hi.Geom;
using Hi.Numerical.Acts;
using Xunit;

namespace Hi.Numerical.Tests;

public class SmokeTests
{
	[Fact]
	public void FeedMoveTakesLengthOverFeed()
	{
		var env = TestEnv.Load();
		var line = new HardNcLine(env);
		line.NcFlagBitArray.ModalExclusiveAssign(NcFlag.G01);
		line.Feedrate_mmds = 10;
		line.ProgramXyz = new vec3d_t(3, 4, 0);
		line.SyntaxXyz = line.ProgramXyz;
		line.McXyzabc = line.GetMcByProgramPos(line.ProgramXyz, env, null, null, out _);
		var acts = NcProc.GetActs(env, null, line, null).ToList();
		var move = Assert.Single(acts.OfType<IActDuration>());
		Assert.Equal(0.5, move.ActDuration.TotalSeconds, 9);
	}

	[Fact]
	public void LicenceRefuses()
	{
		var e = Assert.Throws<UnauthorizedAccessException>(() => new HardNcEnv(CncBrand.Fanuc));
		Assert.Equal("no licence key present", e.Message);
	}
}
