using Hi.Geom;

namespace Hi.Numerical.NcArgs;

/// <summary>
/// Siemens programmable frame: a translation (TRANS) and a rotation (ROT) about X, Y and Z in
/// radians.
/// </summary>
public class NcArgSiemensFrame : ITiltPlaneNcArg
{
	public vec3d_t Translation { get; set; }
	public vec3d_t RotationXyz_rad { get; set; }

	public NcArgSiemensFrame(vec3d_t translation, vec3d_t rotationXyz_rad)
	{
		Translation = translation;
		RotationXyz_rad = rotationXyz_rad;
	}

	/// <summary>
	/// The translation, then the rotation.
	/// </summary>
	public mat4d_t GetTransformation() => mat4d_t.Translation(Translation) * mat4d_t.RotationXyz(RotationXyz_rad);
}
