namespace Hi.Numerical.Args;

/// <summary>
/// The linear axis that polar interpolation pairs with the rotary C axis.
/// </summary>
public enum PolarModeDirEnum
{
	XC = 0,
	YC = 1,
}
