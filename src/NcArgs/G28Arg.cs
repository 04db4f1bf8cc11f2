/*
 * Stores the G28 intermediate position as one dvec3d_t, with XYZ in Point and ABC in radians in
 * Normal. Each setter rebuilds the pair and keeps the other half.
 */
using Hi.Geom;
using Hi.NcParsers;

namespace Hi.Numerical.NcArgs;
public class G28Arg
{
	public dvec3d_t IntermediateNcXyzabc { get; set; }
	public vec3d_t IntermediateNcXyz { get => IntermediateNcXyzabc.Point; set => IntermediateNcXyzabc = new(value, IntermediateNcXyzabc.Normal); }
	public vec3d_t IntermediateNcAbc_rad { get => IntermediateNcXyzabc.Normal; set => IntermediateNcXyzabc = new(IntermediateNcXyzabc.Point, value); }
	/// <summary>
	/// This is write-only: it converts the angles from degrees to radians and stores them through
	/// IntermediateNcAbc_rad.
	/// </summary>
	public vec3d_t IntermediateNcAbc_deg { set => IntermediateNcAbc_rad = value.GetTransform(MathUtil.ToRad); }

	public G28Arg()
	{

	}
}
