using Hi.Geom;

namespace Hi.Numerical.NcArgs;

/// <summary>
/// G68 coordinate rotation: a centre and an angle about the working plane's normal.
/// </summary>
public class NcArgG68 : ITiltPlaneNcArg
{
	public vec3d_t Center { get; set; }
	public double Angle_rad { get; set; }

	public NcArgG68(vec3d_t center, double angle_rad)
	{
		Center = center;
		Angle_rad = angle_rad;
	}

	/// <summary>
	/// Rotation by the angle about the plane normal through the centre.
	/// </summary>
	public mat4d_t GetTransformation(NcGroup02 plane) =>
		mat4d_t.Translation(Center) * mat4d_t.Rotation(plane.GetPlaneNormal(), Angle_rad) * mat4d_t.Translation(-Center);
}
