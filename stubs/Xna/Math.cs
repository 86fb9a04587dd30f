// Stand-in for the XNA Framework 3.1 (not the real framework): vectors, matrices and quaternions.
// The maths is handed on to System.Numerics, which uses the same row-vector conventions.
using System;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework
{
	public struct Vector2
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float value) { X = Y = value; }
		internal Vector2(Num.Vector2 v) { X = v.X; Y = v.Y; }
		internal Num.Vector2 V { get { return new Num.Vector2(X, Y); } }

		public static Vector2 Zero { get { return new Vector2(); } }
		public static Vector2 One { get { return new Vector2(1); } }
		public static Vector2 UnitX { get { return new Vector2(1, 0); } }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
		public static Vector2 operator *(float s, Vector2 a) { return a * s; }
		public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector2 && (Vector2)o == this; }
		public override int GetHashCode() { return V.GetHashCode(); }
		/// <summary>
		/// Formats as System.Numerics does, in angle brackets, not in XNA's {X:1 Y:2} form.
		/// </summary>
		public override string ToString() { return V.ToString(); }

		public float Length() { return V.Length(); }
		public float LengthSquared() { return V.LengthSquared(); }
		public void Normalize() { this = Normalize(this); }
		public static Vector2 Normalize(Vector2 v) { return new Vector2(Num.Vector2.Normalize(v.V)); }
		public static float Dot(Vector2 a, Vector2 b) { return Num.Vector2.Dot(a.V, b.V); }
		public static Vector2 Transform(Vector2 v, Matrix m) { return new Vector2(Num.Vector2.Transform(v.V, m.m)); }
		public static Vector2 Transform(Vector2 v, Quaternion q) { return new Vector2(Num.Vector2.Transform(v.V, q.q)); }
	}

	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public Vector3(Vector2 v, float z) : this(v.X, v.Y, z) { }
		internal Vector3(Num.Vector3 v) : this(v.X, v.Y, v.Z) { }
		internal Num.Vector3 V { get { return new Num.Vector3(X, Y, Z); } }

		public static Vector3 Zero { get { return new Vector3(); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.V + b.V); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.V - b.V); }
		public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.V * s); }
		public static Vector3 operator *(Vector3 a, float s) { return s * a; }

		public static Vector3 Normalize(Vector3 v) { return new Vector3(Num.Vector3.Normalize(v.V)); }
		public static Vector3 Transform(Vector3 v, Matrix m) { return new Vector3(Num.Vector3.Transform(v.V, m.m)); }
		public static void Transform(ref Vector3 v, ref Matrix m, out Vector3 result) { result = Transform(v, m); }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(Vector2 v, float z, float w) { X = v.X; Y = v.Y; Z = z; W = w; }
	}

	public struct Matrix
	{
		internal Num.Matrix4x4 m;
		Matrix(Num.Matrix4x4 m) { this.m = m; }

		public static Matrix Identity { get { return new Matrix(Num.Matrix4x4.Identity); } }
		public static Matrix CreateScale(float s) { return new Matrix(Num.Matrix4x4.CreateScale(s)); }
		public static Matrix CreateRotationZ(float r) { return new Matrix(Num.Matrix4x4.CreateRotationZ(r)); }
		public static Matrix CreateTranslation(float x, float y, float z) { return new Matrix(Num.Matrix4x4.CreateTranslation(x, y, z)); }
		public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float near, float far)
		{
			return new Matrix(Num.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, near, far));
		}
		public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }
	}

	public struct Quaternion
	{
		internal Num.Quaternion q;
		Quaternion(Num.Quaternion q) { this.q = q; }

		public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			return new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
		}
		public static Quaternion Conjugate(Quaternion a) { return new Quaternion(Num.Quaternion.Conjugate(a.q)); }
		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
	}

	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = (float)(2 * Math.PI);
	}
}
