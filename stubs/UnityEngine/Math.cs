// Stand-in for the Unity engine (UnityEngine): the math types. Written from the game's calls; plain float math.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Float helpers as the game calls them.
	/// </summary>
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public const float Epsilon = float.Epsilon;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] vValues)
		{
			if (vValues.Length == 0) return 0f;
			float fMin = vValues[0];
			for (int i = 1; i < vValues.Length; i++) if (vValues[i] < fMin) fMin = vValues[i];
			return fMin;
		}

		public static int Min(params int[] vValues)
		{
			if (vValues.Length == 0) return 0;
			int iMin = vValues[0];
			for (int i = 1; i < vValues.Length; i++) if (vValues[i] < iMin) iMin = vValues[i];
			return iMin;
		}

		public static float Max(params float[] vValues)
		{
			if (vValues.Length == 0) return 0f;
			float fMax = vValues[0];
			for (int i = 1; i < vValues.Length; i++) if (vValues[i] > fMax) fMax = vValues[i];
			return fMax;
		}

		public static int Max(params int[] vValues)
		{
			if (vValues.Length == 0) return 0;
			int iMax = vValues[0];
			for (int i = 1; i < vValues.Length; i++) if (vValues[i] > iMax) iMax = vValues[i];
			return iMax;
		}

		public static float Clamp(float f, float fMin, float fMax) { return f < fMin ? fMin : (f > fMax ? fMax : f); }
		public static int Clamp(int i, int iMin, int iMax) { return i < iMin ? iMin : (i > iMax ? iMax : i); }
		public static float Clamp01(float f) { return Clamp(f, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float InverseLerp(float a, float b, float f) { return a == b ? 0f : Clamp01((f - a) / (b - a)); }

		public static float MoveTowards(float fCurrent, float fTarget, float fMaxDelta)
		{
			if (Math.Abs(fTarget - fCurrent) <= fMaxDelta) return fTarget;
			return fCurrent + Math.Sign(fTarget - fCurrent) * fMaxDelta;
		}

		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Exp(float f) { return (float)Math.Exp(f); }
		public static float Log(float f) { return (float)Math.Log(f); }
		public static float Log(float f, float fBase) { return (float)Math.Log(f, fBase); }
		public static float Log10(float f) { return (float)Math.Log10(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public static Vector2 up { get { return new Vector2(0f, 1f); } }
		public static Vector2 right { get { return new Vector2(1f, 0f); } }

		public float this[int i]
		{
			get { return i == 0 ? x : (i == 1 ? y : throw new IndexOutOfRangeException("Invalid Vector2 index!")); }
			set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException("Invalid Vector2 index!"); }
		}

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

		public Vector2 normalized
		{
			get { float fMag = magnitude; return fMag > 1E-05f ? this / fMag : zero; }
		}

		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
		public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static Vector2 Min(Vector2 a, Vector2 b) { return new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }
		public static Vector2 Max(Vector2 a, Vector2 b) { return new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public override bool Equals(object other) { return other is Vector2 v && x.Equals(v.x) && y.Equals(v.y); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; this.z = 0f; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set
			{
				switch (i)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

		public Vector3 normalized
		{
			get { float fMag = magnitude; return fMag > 1E-05f ? this / fMag : zero; }
		}

		public void Normalize() { this = normalized; }
		public void Set(float fX, float fY, float fZ) { x = fX; y = fY; z = fZ; }
		public void Scale(Vector3 v) { x *= v.x; y *= v.y; z *= v.z; }

		public static float SqrMagnitude(Vector3 v) { return v.sqrMagnitude; }
		public static Vector3 Normalize(Vector3 v) { return v.normalized; }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

		public static Vector3 MoveTowards(Vector3 vCurrent, Vector3 vTarget, float fMaxDistance)
		{
			Vector3 vDelta = vTarget - vCurrent;
			float fDistance = vDelta.magnitude;
			if (fDistance <= fMaxDistance || fDistance == 0f) return vTarget;
			return vCurrent + vDelta / fDistance * fMaxDistance;
		}

		/// <summary>
		/// Angle in degrees between two directions (0..180).
		/// </summary>
		public static float Angle(Vector3 from, Vector3 to)
		{
			float fDot = Mathf.Clamp(Dot(from.normalized, to.normalized), -1f, 1f);
			return (float)Math.Acos(fDot) * Mathf.Rad2Deg;
		}

		public static Vector3 Project(Vector3 v, Vector3 vNormal)
		{
			float fSqr = Dot(vNormal, vNormal);
			return fSqr < Mathf.Epsilon ? zero : vNormal * Dot(v, vNormal) / fSqr;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object other) { return other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
		public string ToString(string sFormat) { return "(" + x.ToString(sFormat) + ", " + y.ToString(sFormat) + ", " + z.ToString(sFormat) + ")"; }
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }

		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
					default: throw new IndexOutOfRangeException("Invalid Vector4 index!");
				}
			}
			set
			{
				switch (i)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector4 index!");
				}
			}
		}

		public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		public static implicit operator Vector3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// <summary>
		/// Rotation by fAngle degrees around vAxis.
		/// </summary>
		public static Quaternion AngleAxis(float fAngle, Vector3 vAxis)
		{
			Vector3 vN = vAxis.normalized;
			double dHalf = fAngle * Mathf.Deg2Rad * 0.5;
			float fSin = (float)Math.Sin(dHalf);
			return new Quaternion(vN.x * fSin, vN.y * fSin, vN.z * fSin, (float)Math.Cos(dHalf));
		}

		/// <summary>
		/// Rotates around z, then x, then y (degrees), as the engine orders Euler angles.
		/// </summary>
		public static Quaternion Euler(float fX, float fY, float fZ)
		{
			return AngleAxis(fY, Vector3.up) * AngleAxis(fX, Vector3.right) * AngleAxis(fZ, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 vEuler) { return Euler(vEuler.x, vEuler.y, vEuler.z); }

		public Vector3 eulerAngles
		{
			get
			{
				// Rotation matrix entries needed for the z-x-y decomposition.
				float m00 = 1f - 2f * (y * y + z * z);
				float m02 = 2f * (x * z + w * y);
				float m10 = 2f * (x * y + w * z);
				float m11 = 1f - 2f * (x * x + z * z);
				float m12 = 2f * (y * z - w * x);
				float m20 = 2f * (x * z - w * y);
				float m22 = 1f - 2f * (x * x + y * y);
				float fX, fY, fZ;
				float fSinX = Mathf.Clamp(-m12, -1f, 1f);
				fX = (float)Math.Asin(fSinX);
				if (Math.Abs(fSinX) < 0.99999f)
				{
					fY = (float)Math.Atan2(m02, m22);
					fZ = (float)Math.Atan2(m10, m11);
				}
				else
				{
					fY = (float)Math.Atan2(-m20, m00);
					fZ = 0f;
				}
				return new Vector3(NormalizeAngle(fX * Mathf.Rad2Deg), NormalizeAngle(fY * Mathf.Rad2Deg), NormalizeAngle(fZ * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}

		private static float NormalizeAngle(float fAngle)
		{
			fAngle %= 360f;
			if (fAngle < 0f) fAngle += 360f;
			return fAngle;
		}

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public static float Angle(Quaternion a, Quaternion b)
		{
			float fDot = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return (float)Math.Acos(fDot) * 2f * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Rotation whose forward (z) is vForward and whose up is as close to vUp as possible.
		/// </summary>
		public static Quaternion LookRotation(Vector3 vForward, Vector3 vUp)
		{
			Vector3 vZ = vForward.normalized;
			// A zero forward gives identity with no message in this stub, while Unity also logs
			// that the look rotation viewing vector is zero.
			if (vZ.sqrMagnitude < 1E-10f) return identity;
			Vector3 vX = Vector3.Cross(vUp, vZ);
			if (vX.sqrMagnitude < 1E-10f) vX = Vector3.Cross(Math.Abs(vZ.y) < 0.9f ? Vector3.up : Vector3.forward, vZ);
			vX = vX.normalized;
			Vector3 vY = Vector3.Cross(vZ, vX);
			return FromMatrix(vX.x, vY.x, vZ.x, vX.y, vY.y, vZ.y, vX.z, vY.z, vZ.z);
		}

		public static Quaternion LookRotation(Vector3 vForward) { return LookRotation(vForward, Vector3.up); }

		public static Quaternion FromToRotation(Vector3 vFrom, Vector3 vTo)
		{
			Vector3 vA = vFrom.normalized, vB = vTo.normalized;
			float fDot = Vector3.Dot(vA, vB);
			if (fDot < -0.999999f)
			{
				Vector3 vAxis = Vector3.Cross(Vector3.right, vA);
				if (vAxis.sqrMagnitude < 1E-06f) vAxis = Vector3.Cross(Vector3.up, vA);
				return AngleAxis(180f, vAxis);
			}
			Vector3 vC = Vector3.Cross(vA, vB);
			return Normalize(new Quaternion(vC.x, vC.y, vC.z, 1f + fDot));
		}

		/// <summary>
		/// Quaternion from a rotation matrix given row by row.
		/// </summary>
		internal static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
		{
			Quaternion q;
			float fTrace = m00 + m11 + m22;
			if (fTrace > 0f)
			{
				float s = (float)Math.Sqrt(fTrace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		private static Quaternion Normalize(Quaternion q)
		{
			float fMag = (float)Math.Sqrt(Dot(q, q));
			return fMag < 1E-10f ? identity : new Quaternion(q.x / fMag, q.y / fMag, q.z / fMag, q.w / fMag);
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float fDot = Dot(a, b);
			if (fDot < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); fDot = -fDot; }
			if (fDot > 0.9995f) return LerpUnclamped(a, b, t);
			double dTheta = Math.Acos(fDot);
			double dSin = Math.Sin(dTheta);
			float fA = (float)(Math.Sin((1 - t) * dTheta) / dSin);
			float fB = (float)(Math.Sin(t * dTheta) / dSin);
			return Normalize(new Quaternion(a.x * fA + b.x * fB, a.y * fA + b.y * fB, a.z * fA + b.z * fB, a.w * fA + b.w * fB));
		}

		private static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float fMaxDegrees)
		{
			float fAngle = Angle(from, to);
			if (fAngle == 0f) return to;
			return SlerpUnclamped(from, to, Math.Min(1f, fMaxDegrees / fAngle));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 vU = new Vector3(q.x, q.y, q.z);
			Vector3 vT = 2f * Vector3.Cross(vU, v);
			return v + q.w * vT + Vector3.Cross(vU, vT);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public override bool Equals(object other) { return other is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}

	/// <summary>
	/// 4x4 matrix, row-major fields mRC.
	/// </summary>
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 identity
		{
			get { Matrix4x4 m = new Matrix4x4(); m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f; return m; }
		}

		public float this[int iRow, int iColumn]
		{
			get
			{
				switch (iRow * 4 + iColumn)
				{
					case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
					case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
					case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
					case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (iRow * 4 + iColumn)
				{
					case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
					case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
					case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
					case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		/// <summary>
		/// Translation * rotation * scale.
		/// </summary>
		public static Matrix4x4 TRS(Vector3 vPos, Quaternion q, Vector3 vScale)
		{
			Matrix4x4 m = new Matrix4x4();
			Vector3 vX = q * new Vector3(vScale.x, 0f, 0f);
			Vector3 vY = q * new Vector3(0f, vScale.y, 0f);
			Vector3 vZ = q * new Vector3(0f, 0f, vScale.z);
			m.m00 = vX.x; m.m01 = vY.x; m.m02 = vZ.x; m.m03 = vPos.x;
			m.m10 = vX.y; m.m11 = vY.y; m.m12 = vZ.y; m.m13 = vPos.y;
			m.m20 = vX.z; m.m21 = vY.z; m.m22 = vZ.z; m.m23 = vPos.z;
			m.m33 = 1f;
			return m;
		}

		public Vector3 MultiplyPoint(Vector3 v)
		{
			float fX = m00 * v.x + m01 * v.y + m02 * v.z + m03;
			float fY = m10 * v.x + m11 * v.y + m12 * v.z + m13;
			float fZ = m20 * v.x + m21 * v.y + m22 * v.z + m23;
			float fW = m30 * v.x + m31 * v.y + m32 * v.z + m33;
			// A w of 0 leaves the point undivided here, whereas Unity always divides by w, so
			// there a w of 0 gives infinite or NaN components.
			if (fW != 0f && fW != 1f) { fX /= fW; fY /= fW; fZ /= fW; }
			return new Vector3(fX, fY, fZ);
		}

		public Matrix4x4 transpose
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++)
						m[r, c] = this[c, r];
				return m;
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 v)
		{
			return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z + m03, m10 * v.x + m11 * v.y + m12 * v.z + m13, m20 * v.x + m21 * v.y + m22 * v.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}

		/// <summary>
		/// General inverse by cofactors; zero matrix when singular.
		/// </summary>
		public Matrix4x4 inverse
		{
			get
			{
				float[] a = new float[16];
				for (int i = 0; i < 16; i++) a[i] = this[i / 4, i % 4];
				float[] inv = new float[16];
				inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
				inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
				inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
				inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
				inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
				inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
				inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
				inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
				inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
				inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
				inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
				inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
				inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
				inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
				inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
				inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
				float fDet = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
				Matrix4x4 m = new Matrix4x4();
				if (fDet == 0f) return m;
				for (int i = 0; i < 16; i++) m[i / 4, i % 4] = inv[i] / fDet;
				return m;
			}
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; this.a = 1f; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float f) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		public static Color operator *(float f, Color a) { return new Color(a.r * f, a.g * f, a.b * f, a.a * f); }
		public static Color operator /(Color a, float f) { return new Color(a.r / f, a.g / f, a.b / f, a.a / f); }
		/// <summary>
		/// Equal within the engine's vector tolerance (as colours are compared as vectors).
		/// </summary>
		public static bool operator ==(Color a, Color b)
		{
			float r = a.r - b.r, g = a.g - b.g, bl = a.b - b.b, al = a.a - b.a;
			return r * r + g * g + bl * bl + al * al < 9.99999944E-11f;
		}
		public static bool operator !=(Color a, Color b) { return !(a == b); }
		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		/// <summary>
		/// Equals uses the tolerant == in this stub, while Unity's Equals compares each channel
		/// exactly; two colours that differ by 1E-6 in every channel give a squared difference of
		/// 4E-12, below 1E-10, so they are equal here but not in Unity.
		/// </summary>
		public override bool Equals(object other) { return other is Color c && this == c; }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public static implicit operator Color32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		/// <summary>
		/// The scaled value is truncated here, where Unity rounds it with Mathf.Round: 0.5 scales
		/// to 127.5, which becomes 127 in this stub and 128 in Unity.
		/// </summary>
		private static byte ToByte(float f) { return (byte)(Mathf.Clamp01(f) * 255f); }

		public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}

	public struct Rect
	{
		private float m_fX;
		private float m_fY;
		private float m_fWidth;
		private float m_fHeight;

		public Rect(float fLeft, float fTop, float fWidth, float fHeight) { m_fX = fLeft; m_fY = fTop; m_fWidth = fWidth; m_fHeight = fHeight; }

		public float x { get { return m_fX; } set { m_fX = value; } }
		public float y { get { return m_fY; } set { m_fY = value; } }
		public float width { get { return m_fWidth; } set { m_fWidth = value; } }
		public float height { get { return m_fHeight; } set { m_fHeight = value; } }
		public float xMin { get { return m_fX; } set { float fXMax = xMax; m_fX = value; m_fWidth = fXMax - m_fX; } }
		public float yMin { get { return m_fY; } set { float fYMax = yMax; m_fY = value; m_fHeight = fYMax - m_fY; } }
		public float xMax { get { return m_fX + m_fWidth; } set { m_fWidth = value - m_fX; } }
		public float yMax { get { return m_fY + m_fHeight; } set { m_fHeight = value - m_fY; } }
		public Vector2 center { get { return new Vector2(m_fX + m_fWidth / 2f, m_fY + m_fHeight / 2f); } }

		public bool Contains(Vector2 vPoint) { return vPoint.x >= xMin && vPoint.x < xMax && vPoint.y >= yMin && vPoint.y < yMax; }
		public bool Contains(Vector3 vPoint) { return Contains(new Vector2(vPoint.x, vPoint.y)); }

		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_fX, m_fY, m_fWidth, m_fHeight); }
	}

	public struct Bounds
	{
		private Vector3 m_vCenter;
		private Vector3 m_vExtents;

		public Bounds(Vector3 vCenter, Vector3 vSize) { m_vCenter = vCenter; m_vExtents = vSize * 0.5f; }

		public Vector3 center { get { return m_vCenter; } set { m_vCenter = value; } }
		public Vector3 extents { get { return m_vExtents; } set { m_vExtents = value; } }
		public Vector3 size { get { return m_vExtents * 2f; } set { m_vExtents = value * 0.5f; } }
		public Vector3 min { get { return m_vCenter - m_vExtents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_vCenter + m_vExtents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 vMin, Vector3 vMax)
		{
			m_vExtents = (vMax - vMin) * 0.5f;
			m_vCenter = vMin + m_vExtents;
		}

		public void Encapsulate(Vector3 vPoint) { SetMinMax(Vector3.Min(min, vPoint), Vector3.Max(max, vPoint)); }

		public void Encapsulate(Bounds pBounds)
		{
			Encapsulate(pBounds.min);
			Encapsulate(pBounds.max);
		}

		public bool Contains(Vector3 vPoint)
		{
			Vector3 vMin = min, vMax = max;
			return vPoint.x >= vMin.x && vPoint.x <= vMax.x && vPoint.y >= vMin.y && vPoint.y <= vMax.y && vPoint.z >= vMin.z && vPoint.z <= vMax.z;
		}

		public override string ToString() { return "Center: " + m_vCenter + ", Extents: " + m_vExtents; }
	}

	public struct Ray
	{
		private Vector3 m_vOrigin;
		private Vector3 m_vDirection;

		public Ray(Vector3 vOrigin, Vector3 vDirection) { m_vOrigin = vOrigin; m_vDirection = vDirection.normalized; }

		public Vector3 origin { get { return m_vOrigin; } set { m_vOrigin = value; } }
		public Vector3 direction { get { return m_vDirection; } set { m_vDirection = value.normalized; } }
		public Vector3 GetPoint(float fDistance) { return m_vOrigin + m_vDirection * fDistance; }
	}

	public struct Plane
	{
		private Vector3 m_vNormal;
		private float m_fDistance;

		public Plane(Vector3 vNormal, Vector3 vPoint) { m_vNormal = vNormal.normalized; m_fDistance = -Vector3.Dot(m_vNormal, vPoint); }
		public Plane(Vector3 vNormal, float fDistance) { m_vNormal = vNormal.normalized; m_fDistance = fDistance; }

		public Vector3 normal { get { return m_vNormal; } set { m_vNormal = value; } }
		public float distance { get { return m_fDistance; } set { m_fDistance = value; } }

		public float GetDistanceToPoint(Vector3 vPoint) { return Vector3.Dot(m_vNormal, vPoint) + m_fDistance; }

		public bool Raycast(Ray pRay, out float fEnter)
		{
			float fDenom = Vector3.Dot(pRay.direction, m_vNormal);
			float fNum = -Vector3.Dot(pRay.origin, m_vNormal) - m_fDistance;
			if (Math.Abs(fDenom) < Mathf.Epsilon) { fEnter = 0f; return false; }
			fEnter = fNum / fDenom;
			return fEnter > 0f;
		}
	}
}
