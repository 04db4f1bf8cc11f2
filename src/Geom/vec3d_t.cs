using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Hi.Geom;

/// <summary>
/// Three doubles: a point, a vector or three angles. Text forms use the invariant culture, "x,y,z".
/// </summary>
public struct vec3d_t : IEquatable<vec3d_t>
{
	public double x;
	public double y;
	public double z;

	public double X { get => x; set => x = value; }
	public double Y { get => y; set => y = value; }
	public double Z { get => z; set => z = value; }

	/// <summary>
	/// Index 0, 1 and 2 are X, Y and Z; any other index throws.
	/// </summary>
	public double this[int i]
	{
		get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
		set
		{
			switch (i)
			{
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new IndexOutOfRangeException();
			}
		}
	}

	public double At(int i) => this[i];

	public vec3d_t(double x, double y, double z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public vec3d_t(vec3d_t src) : this(src.x, src.y, src.z) { }

	/// <summary>
	/// Takes the first three values.
	/// </summary>
	public vec3d_t(IEnumerable<double> src)
	{
		var a = src.Take(3).ToArray();
		x = a[0];
		y = a[1];
		z = a[2];
	}

	/// <summary>
	/// Puts a at index n, b at n+1 and c at n+2, wrapping around; (n, 1, 0, 0) is the unit vector
	/// of axis n.
	/// </summary>
	public vec3d_t(int n, double a, double b, double c) : this(0, 0, 0)
	{
		this[n % 3] = a;
		this[(n + 1) % 3] = b;
		this[(n + 2) % 3] = c;
	}

	/// <summary>
	/// Reads the text that <see cref="ToString()"/> writes.
	/// </summary>
	public vec3d_t(string text) : this(ParseByCsv(text)) { }

	public static vec3d_t Zero => new(0, 0, 0);
	public static vec3d_t All(double v) => new(v, v, v);

	/// <summary>
	/// Index of the component with the largest absolute value; the first one on a tie.
	/// </summary>
	public int MaxAbsDir
	{
		get
		{
			int n = 0;
			for (int i = 1; i < 3; i++)
				if (Math.Abs(this[i]) > Math.Abs(this[n])) n = i;
			return n;
		}
	}

	public double LengthSquare => x * x + y * y + z * z;
	public double Length => Math.Sqrt(LengthSquare);
	public vec2d_t XY => new(x, y);

	/// <summary>
	/// The two components left when the given axis is dropped, in cyclic order.
	/// </summary>
	public vec2d_t GetVec2dByPlaneDir(int droppedDir) => new(this[(droppedDir + 1) % 3], this[(droppedDir + 2) % 3]);

	public vec3d_t GetNormalized() => this / Length;
	public vec3d_t GetCross(vec3d_t b) => new(y * b.z - z * b.y, z * b.x - x * b.z, x * b.y - y * b.x);
	public double Dot(vec3d_t b) => x * b.x + y * b.y + z * b.z;
	public vec3d_t GetTransform(Func<double, double> f) => new(f(x), f(y), f(z));
	public vec3d_t GetEachNanToZero() => GetTransform(v => double.IsNaN(v) ? 0 : v);
	public vec3d_t GetEachValueAbs() => GetTransform(Math.Abs);
	public IEnumerable<double> Enumerate()
	{
		yield return x;
		yield return y;
		yield return z;
	}

	public string CsvText => ToString();

	public static vec3d_t ParseByCsv(string text)
	{
		var parts = text.Trim().Trim('(', ')').Split(',');
		return new(parts.Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)));
	}

	public override string ToString() => ToString("R");
	public string ToString(string format) => string.Join(",", Enumerate().Select(v => v.ToString(format, CultureInfo.InvariantCulture)));

	public static vec3d_t operator +(vec3d_t a, vec3d_t b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static vec3d_t operator -(vec3d_t a, vec3d_t b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public static vec3d_t operator -(vec3d_t a) => new(-a.x, -a.y, -a.z);
	public static vec3d_t operator *(vec3d_t a, double s) => new(a.x * s, a.y * s, a.z * s);
	public static vec3d_t operator /(vec3d_t a, double s) => new(a.x / s, a.y / s, a.z / s);
	public static bool operator ==(vec3d_t a, vec3d_t b) => a.Equals(b);
	public static bool operator !=(vec3d_t a, vec3d_t b) => !a.Equals(b);

	public bool Equals(vec3d_t other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
	public override bool Equals(object obj) => obj is vec3d_t v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(x, y, z);
}
