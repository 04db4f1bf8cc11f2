namespace Hi.Numerical.NcArgs;
/// <summary>
/// NaN on depth, retract height and peck depth marks a word not given. Repeat count, dwell and
/// cycle type default to 0.
/// </summary>
public class Group09NcArg
{
    /// <summary>
    /// Z cordinate((absolute or relative position)
    /// </summary>
    public double DrillDepth { get; set; } = double.NaN;
    /// <summary>
    /// R limit((ralative position)
    /// </summary>
    public double RetractHeight { get; set; } = double.NaN;
    /// <summary>
    /// Depth of per cut.
    /// </summary>
    public double PeckDepth { get; set; } = double.NaN;
    public int RepeatCount { get; set; }
    public double DwellTime { get; set; }
    public int SiemensCycleType { get; set; }

    public Group09NcArg()
    {

    }
    /// <summary>
    /// Copies every field one by one, so each new field needs a line here.
    /// </summary>
    public Group09NcArg(Group09NcArg src)
    {
        DrillDepth = src.DrillDepth;
        RetractHeight = src.RetractHeight;
        PeckDepth = src.PeckDepth;
        RepeatCount = src.RepeatCount;
        DwellTime = src.DwellTime;
        SiemensCycleType = src.SiemensCycleType;
    }
}
