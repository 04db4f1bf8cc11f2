namespace Hi.NcParsers.Coordinates;

/// <summary>
/// Three rotary angles A, B and C in radians.
/// </summary>
public class Abc
{
	public double A_rad { get; }
	public double B_rad { get; }
	public double C_rad { get; }

	public Abc(double a_rad, double b_rad, double c_rad)
	{
		A_rad = a_rad;
		B_rad = b_rad;
		C_rad = c_rad;
	}
}
