namespace Hi.Numerical;

/// <summary>
/// What the radius column of the tool offset table holds.
/// </summary>
public enum RadiusOffsetBasis
{
	/// <summary>
	/// The cutter's largest radius, the ball or fillet arc with the length to the tool centre.
	/// </summary>
	BallOrFilletArc_LengthMurillToolCenter = 0,
	/// <summary>
	/// The programmed path already holds the radius, so the table's radius is 0.
	/// </summary>
	DiameterDivisionByTwo = 1,
}
