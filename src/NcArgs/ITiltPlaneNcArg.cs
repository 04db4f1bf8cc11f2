namespace Hi.Numerical.NcArgs;

/// <summary>
/// Marks the argument of a tilted or rotated working plane (group 16 and the like).
/// </summary>
public interface ITiltPlaneNcArg
{
}
