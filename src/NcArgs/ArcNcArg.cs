/*
 * Holds the arguments of an arc command and finds the arc centre on the plane through the begin
 * point. The centre comes from R unless R is NaN; otherwise it comes from Ijk, read as an absolute
 * centre or as an offset from the begin point. RepeatCount and HelixPitch are only stored and
 * copied.
 */
using Hi.Geom;
using System;

namespace Hi.Numerical.NcArgs;
public class ArcNcArg
{
	public vec3d_t Ijk { get; set; }
	public bool IsIjkAbsolute { get; set; }
	public double R { get; set; }
	public int RepeatCount { get; set; }
	public double HelixPitch { get; set; }

	public ArcNcArg()
	{

	}
	public ArcNcArg(ArcNcArg src)
	{
		Ijk = new(src.Ijk);
		IsIjkAbsolute = src.IsIjkAbsolute;
		R = src.R;
		RepeatCount = src.RepeatCount;
		HelixPitch = src.HelixPitch;
	}

    /// <summary>
    /// The axis given by the normal's largest component is flattened to the begin point's value, so
    /// any helical travel along the normal does not move the centre.
    /// </summary>
    public vec3d_t GetCenterOrCenterOnBeginPlane(vec3d_t beginXyz, vec3d_t endXyz, vec3d_t programOrthogonalPlaneNormal, bool isCcw)
	{
		if (!double.IsNaN(R))
		{
			static vec3d_t calcCenterR(
				vec3d_t beginXyz, vec3d_t endXyz,
				vec3d_t plane, bool isCcw, double R)
			{
				var n = plane.MaxAbsDir;
				// Z 揃え
				var endOnBeginPlane = new vec3d_t(endXyz); endOnBeginPlane[n] = beginXyz.At(n);

				var mid = (beginXyz + endOnBeginPlane) / 2;
				var chord = endOnBeginPlane - beginXyz;

				double r2 = R * R;
				var half = chord / 2;
				double d2 = r2 - half.LengthSquare;
				// d is the distance from the chord midpoint to the centre. For example, begin
				// (0,0,0), end (2,0,0), normal (0,0,1), counter-clockwise and R 2 give d = √3,
				// chord normal (0,2,0) and centre (1,1.732,0). A negative R puts the centre on the
				// other side of the chord. A chord longer than 2|R| clamps d to 0, which gives the
				// midpoint.
				double d = d2 > 0 ? Math.Sqrt(d2) : 0;

				var dir = plane * (isCcw ? 1 : -1);
				var chordNormal = dir.GetCross(chord);
				var toCenter = chordNormal.GetNormalized() * d * ((R >= 0) ? 1 : -1);

				return mid + toCenter;
			}


			return calcCenterR(beginXyz, endXyz, programOrthogonalPlaneNormal, isCcw, R);
		}
		else
		{
			static vec3d_t GetCenterIJK(vec3d_t beginXyz, vec3d_t ijk, bool isAbs, vec3d_t plane)
			{
				vec3d_t center;
				if (isAbs)
				{
					// In absolute mode, any NaN component of the centre falls back to the begin
					// point's coordinate.
					var cx = double.IsNaN(ijk.X) ? beginXyz.X : ijk.X;
					var cy = double.IsNaN(ijk.Y) ? beginXyz.Y : ijk.Y;
					var cz = double.IsNaN(ijk.Z) ? beginXyz.Z : ijk.Z;
					center = new vec3d_t(cx, cy, cz);

					var n = plane.MaxAbsDir;
					center[n] = beginXyz.At(n);
					return center;
				}
				else
				{
					// In incremental mode, NaN offsets count as 0 and the offset along the plane
					// normal is dropped.
					var offset = ijk.GetEachNanToZero();

					var n = plane.MaxAbsDir;
					offset[n] = 0.0;
					return beginXyz + offset;
				}
			}

			return GetCenterIJK(beginXyz, Ijk, IsIjkAbsolute, programOrthogonalPlaneNormal);
		}
	}
}
