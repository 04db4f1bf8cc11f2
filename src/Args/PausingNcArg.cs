using System;

namespace Hi.Numerical.Args;

/// <summary>
/// Dwell of a G04 block.
/// </summary>
public class PausingNcArg
{
	public TimeSpan TotalPauseTime { get; set; }
}
