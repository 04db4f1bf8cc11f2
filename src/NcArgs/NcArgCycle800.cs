using Hi.Geom;

namespace Hi.Numerical.NcArgs;

/// <summary>
/// Siemens CYCLE800 swivel plane: a shift and rotations about X, Y and Z in radians.
/// </summary>
public class NcArgCycle800 : ITiltPlaneNcArg
{
	public vec3d_t Shift { get; set; }
	public vec3d_t RotationXyz_rad { get; set; }

	public NcArgCycle800(vec3d_t shift, vec3d_t rotationXyz_rad)
	{
		Shift = shift;
		RotationXyz_rad = rotationXyz_rad;
	}

	/// <summary>
	/// Maps feature coordinates to table coordinates: the shift, then the rotation.
	/// </summary>
	public mat4d_t GetTableToFeatureMat4d() => mat4d_t.Translation(Shift) * mat4d_t.RotationXyz(RotationXyz_rad);
}
