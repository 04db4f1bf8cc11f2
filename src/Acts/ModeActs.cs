using System;

namespace Hi.Numerical.Acts;

/// <summary>
/// Coolant switched on or off.
/// </summary>
public class ActCooling : IAct
{
	public bool IsCoolingOn { get; }
	public ActCooling(bool isCoolingOn) => IsCoolingOn = isCoolingOn;
	public override string ToString() => $"Cooling {(IsCoolingOn ? "on" : "off")}";
}

public class ActSpindleDirection : IAct
{
	public SpindleDirection SpindleDirection { get; }
	public ActSpindleDirection(SpindleDirection spindleDirection) => SpindleDirection = spindleDirection;
	public override string ToString() => $"Spindle {SpindleDirection}";
}

public class ActSpindleSpeed : IAct
{
	public double SpindleSpeed_rpm { get; set; }
	public override string ToString() => $"Spindle speed {SpindleSpeed_rpm} rpm";
}

/// <summary>
/// The moves that follow run at the rapid rate.
/// </summary>
public class ActRapid : IAct
{
	public double Feedrate_mmds { get; }
	public ActRapid(double feedrate_mmds) => Feedrate_mmds = feedrate_mmds;
	public override string ToString() => $"Rapid {Feedrate_mmds} mm/s";
}

/// <summary>
/// The moves that follow run at this feedrate.
/// </summary>
public class ActFeedrate : IAct
{
	public double Feedrate_mmds { get; }
	public ActFeedrate(double feedrate_mmds) => Feedrate_mmds = feedrate_mmds;
	public override string ToString() => $"Feedrate {Feedrate_mmds} mm/s";
}

/// <summary>
/// A pause.
/// </summary>
public class ActDelay : IActDuration
{
	public TimeSpan ActDuration { get; set; }
	public ActDelay() { }
	public ActDelay(TimeSpan actDuration) => ActDuration = actDuration;
	public override string ToString() => $"Delay {ActDuration.TotalSeconds} s";
}

/// <summary>
/// A tool change to the tool number, taking the environment's tooling time.
/// </summary>
public class ActToolingStep : IActDuration
{
	public int ToolNumber { get; }
	public TimeSpan ActDuration { get; }
	public ActToolingStep(int toolNumber, TimeSpan actDuration)
	{
		ToolNumber = toolNumber;
		ActDuration = actDuration;
	}
	public override string ToString() => $"Tool change T{ToolNumber} {ActDuration.TotalSeconds} s";
}
