namespace Hi.Geom;

/// <summary>
/// Two vectors held together: a point and a normal, or a machine XYZ and its ABC angles.
/// </summary>
public struct dvec3d_t
{
	public vec3d_t Point;
	public vec3d_t Normal;

	public dvec3d_t(vec3d_t point, vec3d_t normal)
	{
		Point = point;
		Normal = normal;
	}

	public dvec3d_t(double x, double y, double z, double a, double b, double c) : this(new vec3d_t(x, y, z), new vec3d_t(a, b, c)) { }

	public dvec3d_t(dvec3d_t src) : this(src.Point, src.Normal) { }

	public dvec3d_t GetEachValueAbs() => new(Point.GetEachValueAbs(), Normal.GetEachValueAbs());

	public static dvec3d_t operator -(dvec3d_t a, dvec3d_t b) => new(a.Point - b.Point, a.Normal - b.Normal);

	public override string ToString() => $"{Point};{Normal}";
}
