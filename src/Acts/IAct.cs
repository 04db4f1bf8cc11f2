using System;

namespace Hi.Numerical.Acts;

/// <summary>
/// One thing the machine does, in the order NcProc yields them.
/// </summary>
public interface IAct
{
}

/// <summary>
/// An act that takes time.
/// </summary>
public interface IActDuration : IAct
{
	TimeSpan ActDuration { get; }
}

public enum SpindleDirection
{
	CW,
	CCW,
	Stop,
}
