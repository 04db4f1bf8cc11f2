/*
 * Checks that building an environment from a brand alone throws UnauthorizedAccessException with
 * exactly that message.
 */
using System;
using Xunit;

namespace Hi.Numerical.Tests;

public class SmokeTests
{
	[Fact]
	public void LicenceRefuses()
	{
		var e = Assert.Throws<UnauthorizedAccessException>(() => new HardNcEnv(CncBrand.Fanuc));
		Assert.Equal("no licence key present", e.Message);
	}
}
