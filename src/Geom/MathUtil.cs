using System;

namespace Hi.Geom;

/// <summary>
/// Unit conversions and small numeric helpers, usable as extensions on double.
/// </summary>
public static class MathUtil
{
	public static double ToRad(this double deg) => deg * Math.PI / 180;
	public static double ToDeg(this double rad) => rad * 180 / Math.PI;
	public static double Square(this double v) => v * v;
	public static double Convert_rpm_To_radds(this double rpm) => rpm * 2 * Math.PI / 60;
	public static double Convert_radds_To_rpm(this double radds) => radds * 60 / (2 * Math.PI);
	public static double Convert_mmdmin_To_mmds(this double mmdmin) => mmdmin / 60;
	public static double Convert_mmds_To_mmdmin(this double mmds) => mmds * 60;

	/// <summary>
	/// Moves the value by whole turns so that it lies nearest the reference; with enable false the
	/// value is returned as it is. Example: 350° against 0° gives -10°.
	/// </summary>
	public static double Cycle2Pi_rad(double value_rad, double reference_rad, bool enable)
	{
		if (!enable) return value_rad;
		return value_rad - 2 * Math.PI * Math.Round((value_rad - reference_rad) / (2 * Math.PI));
	}

	public static double Interpolate(double a, double b, double t) => a + (b - a) * t;

	public static double AlterIfNan(double v, double alt) => double.IsNaN(v) ? alt : v;
}
