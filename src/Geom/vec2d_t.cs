using System;

namespace Hi.Geom;

/// <summary>
/// Two doubles: a point or a vector in a plane.
/// </summary>
public struct vec2d_t
{
	public double X { get; set; }
	public double Y { get; set; }

	public vec2d_t(double x, double y)
	{
		X = x;
		Y = y;
	}

	/// <summary>
	/// True when both components differ by no more than the tolerance.
	/// </summary>
	public bool Equals(vec2d_t other, double tolerance) => Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance;
}
