using System;
using System.Globalization;
using System.Linq;

namespace Hi.Geom;

/// <summary>
/// Homogeneous 4x4 transformation acting on column vectors, stored row by row.
/// </summary>
public struct mat4d_t
{
	readonly double[] m;

	mat4d_t(double[] m)
	{
		this.m = m;
	}

	public static mat4d_t Idt => new(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

	public static mat4d_t Translation(vec3d_t t) => new(new double[] { 1, 0, 0, t.x, 0, 1, 0, t.y, 0, 0, 1, t.z, 0, 0, 0, 1 });

	/// <summary>
	/// Right-handed rotation by the angle about the axis through the origin.
	/// </summary>
	public static mat4d_t Rotation(vec3d_t axis, double angle_rad)
	{
		var u = axis.GetNormalized();
		double c = Math.Cos(angle_rad), s = Math.Sin(angle_rad), t = 1 - c;
		return new(new double[] {
			t * u.x * u.x + c, t * u.x * u.y - s * u.z, t * u.x * u.z + s * u.y, 0,
			t * u.x * u.y + s * u.z, t * u.y * u.y + c, t * u.y * u.z - s * u.x, 0,
			t * u.x * u.z - s * u.y, t * u.y * u.z + s * u.x, t * u.z * u.z + c, 0,
			0, 0, 0, 1 });
	}

	/// <summary>
	/// Rotation about Z by c, then Y by b, then X by a, all fixed axes: Rx(a) * Ry(b) * Rz(c).
	/// </summary>
	public static mat4d_t RotationXyz(vec3d_t abc_rad) =>
		Rotation(new vec3d_t(1, 0, 0), abc_rad.x) * Rotation(new vec3d_t(0, 1, 0), abc_rad.y) * Rotation(new vec3d_t(0, 0, 1), abc_rad.z);

	public static mat4d_t operator *(mat4d_t a, mat4d_t b)
	{
		var r = new double[16];
		for (int i = 0; i < 4; i++)
			for (int j = 0; j < 4; j++)
				for (int k = 0; k < 4; k++)
					r[i * 4 + j] += a.m[i * 4 + k] * b.m[k * 4 + j];
		return new(r);
	}

	public vec3d_t TransformPoint(vec3d_t p) => TransformVector(p) + new vec3d_t(m[3], m[7], m[11]);

	public vec3d_t TransformVector(vec3d_t v) => new(
		m[0] * v.x + m[1] * v.y + m[2] * v.z,
		m[4] * v.x + m[5] * v.y + m[6] * v.z,
		m[8] * v.x + m[9] * v.y + m[10] * v.z);

	public override string ToString()
	{
		var a = m;
		return string.Join(";", Enumerable.Range(0, 4).Select(i => string.Join(",", a.Skip(i * 4).Take(4).Select(v => v.ToString(CultureInfo.InvariantCulture)))));
	}
}
