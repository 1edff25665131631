// Stand-in for the Unity engine: Quaternion (rotations; Euler angles in Unity's Z, X, Y order, degrees).
using System;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return AxisAngle(0f, 1f, 0f, y) * AxisAngle(1f, 0f, 0f, x) * AxisAngle(0f, 0f, 1f, z);
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		static Quaternion AxisAngle(float p_x, float p_y, float p_z, float p_degrees)
		{
			double l_half = p_degrees * Mathf.Deg2Rad * 0.5;
			float l_s = (float)Math.Sin(l_half);
			return new Quaternion(p_x * l_s, p_y * l_s, p_z * l_s, (float)Math.Cos(l_half));
		}

		public Vector3 eulerAngles
		{
			get
			{
				float l_sinX = Mathf.Clamp(2f * (w * x - y * z), -1f, 1f);
				float l_ex = (float)Math.Asin(l_sinX);
				float l_ey, l_ez;
				if (Math.Abs(l_sinX) > 0.9999f)
				{
					l_ey = (float)Math.Atan2(2f * (x * z - w * y), 1f - 2f * (y * y + z * z)) * -1f;
					l_ez = 0f;
				}
				else
				{
					l_ey = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
					l_ez = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
				}
				return new Vector3(Wrap(l_ex * Mathf.Rad2Deg), Wrap(l_ey * Mathf.Rad2Deg), Wrap(l_ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}

		static float Wrap(float p_degrees)
		{
			p_degrees %= 360f;
			return p_degrees < 0f ? p_degrees + 360f : p_degrees;
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 l_f = forward.normalized;
			Vector3 l_r = Vector3.Cross(upwards, l_f).normalized;
			if (l_r.sqrMagnitude < 1e-10f) l_r = Vector3.Cross(Vector3.up, l_f).normalized;
			Vector3 l_u = Vector3.Cross(l_f, l_r);
			float m00 = l_r.x, m01 = l_u.x, m02 = l_f.x;
			float m10 = l_r.y, m11 = l_u.y, m12 = l_f.y;
			float m20 = l_r.z, m21 = l_u.z, m22 = l_f.z;
			float l_trace = m00 + m11 + m22;
			if (l_trace > 0f)
			{
				float s = (float)Math.Sqrt(l_trace + 1f) * 2f;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			float l_s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion((m02 + m20) / l_s, (m12 + m21) / l_s, 0.25f * l_s, (m10 - m01) / l_s);
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float l_n = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
			if (l_n < 1e-12f) return identity;
			return new Quaternion(-rotation.x / l_n, -rotation.y / l_n, -rotation.z / l_n, rotation.w / l_n);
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
			// v' = v + 2w(u x v) + 2(u x (u x v)), u = (x, y, z)
			Vector3 l_u = new Vector3(q.x, q.y, q.z);
			Vector3 l_t = 2f * Vector3.Cross(l_u, v);
			return v + q.w * l_t + Vector3.Cross(l_u, l_t);
		}

		public override string ToString()
		{
			return "(" + x.ToString("F5") + ", " + y.ToString("F5") + ", " + z.ToString("F5") + ", " + w.ToString("F5") + ")";
		}
	}
}
