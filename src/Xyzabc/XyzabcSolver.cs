using Hi.Geom;

namespace Hi.Numerical.Xyzabc;

/// <summary>
/// Five-axis machine model: the rotary axes it has and where the tool attacher sits in table
/// coordinates at machine zero.
/// </summary>
public class XyzabcSolver : IMachineKinematics
{
	public bool HasAxisA { get; }
	public bool HasAxisB { get; }
	public bool HasAxisC { get; }
	public vec3d_t AttacherAtMcZero { get; }

	public XyzabcSolver(bool hasAxisA, bool hasAxisB, bool hasAxisC, vec3d_t attacherAtMcZero)
	{
		HasAxisA = hasAxisA;
		HasAxisB = hasAxisB;
		HasAxisC = hasAxisC;
		AttacherAtMcZero = attacherAtMcZero;
	}

	public bool IsAxisAExisted() => HasAxisA;
	public bool IsAxisBExisted() => HasAxisB;
	public bool IsAxisCExisted() => HasAxisC;

	/// <summary>
	/// Machine XYZABC (mm, rad) to the attacher point and tool direction in table coordinates:
	/// rotated by the existing rotary axes (A about X, B about Y, C about Z), then shifted by the
	/// attacher offset. Angles of missing axes are ignored.
	/// </summary>
	public dvec3d_t McToPn(dvec3d_t mc)
	{
		var abc = new vec3d_t(HasAxisA ? mc.Normal.x : 0, HasAxisB ? mc.Normal.y : 0, HasAxisC ? mc.Normal.z : 0);
		var r = mat4d_t.Rotation(new vec3d_t(0, 0, 1), abc.z) * mat4d_t.Rotation(new vec3d_t(0, 1, 0), abc.y) * mat4d_t.Rotation(new vec3d_t(1, 0, 0), abc.x);
		return new dvec3d_t(r.TransformPoint(mc.Point) + AttacherAtMcZero, r.TransformVector(new vec3d_t(0, 0, 1)));
	}
}
