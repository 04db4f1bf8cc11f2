using Hi.Geom;
using Hi.Numerical.Xyzabc;

namespace Hi.Numerical.NcArgs;

/// <summary>
/// G68.2 tilted working plane: a feature origin and the Euler angles I, J, K (Z, X, Z) in radians.
/// </summary>
public class NcArgG68p2 : ITiltPlaneNcArg
{
	public vec3d_t Origin { get; set; }
	public vec3d_t EulerZxz_rad { get; set; }

	public NcArgG68p2(vec3d_t origin, vec3d_t eulerZxz_rad)
	{
		Origin = origin;
		EulerZxz_rad = eulerZxz_rad;
	}

	/// <summary>
	/// Gives the plane's matrix always; returns true when the machine has an A or B axis to tilt
	/// the tool into it.
	/// </summary>
	public bool GetTransformation(IMachineKinematics kinematics, out mat4d_t mat)
	{
		var z = new vec3d_t(0, 0, 1);
		mat = mat4d_t.Translation(Origin) * mat4d_t.Rotation(z, EulerZxz_rad.x)
			* mat4d_t.Rotation(new vec3d_t(1, 0, 0), EulerZxz_rad.y) * mat4d_t.Rotation(z, EulerZxz_rad.z);
		return kinematics != null && (kinematics.IsAxisAExisted() || kinematics.IsAxisBExisted());
	}
}
