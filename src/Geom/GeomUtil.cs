using System;

namespace Hi.Geom;

/// <summary>
/// Nearest points and intersections of lines.
/// </summary>
public static class GeomUtil
{
	/// <summary>
	/// The point of segment a-b nearest p; a when the segment has no length.
	/// </summary>
	public static vec2d_t GetNearestPointOnLineSegment(vec2d_t p, vec2d_t a, vec2d_t b)
	{
		double dx = b.X - a.X, dy = b.Y - a.Y;
		double l2 = dx * dx + dy * dy;
		if (l2 == 0) return a;
		double t = Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2, 0, 1);
		return new vec2d_t(a.X + t * dx, a.Y + t * dy);
	}

	/// <summary>
	/// The meeting point of the line through p1 along d1 and the line through p2 along d2; for
	/// skew lines the midpoint of their closest approach. Parallel lines give NaN.
	/// </summary>
	public static vec3d_t GetRayIntersection(vec3d_t p1, vec3d_t d1, vec3d_t p2, vec3d_t d2)
	{
		var w = p1 - p2;
		double a = d1.Dot(d1), b = d1.Dot(d2), c = d2.Dot(d2), d = d1.Dot(w), e = d2.Dot(w);
		double den = a * c - b * b;
		double s = (b * e - c * d) / den;
		double t = (a * e - b * d) / den;
		return ((p1 + d1 * s) + (p2 + d2 * t)) / 2;
	}
}
