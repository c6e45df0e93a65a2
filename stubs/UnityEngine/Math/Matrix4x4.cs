// Stand-in for UnityEngine.Matrix4x4 (the engine is not rebuilt): 4x4 transform matrices (mRowColumn) acting on column vectors.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public float this[int row, int col]
		{
			get { return this[row + col * 4]; }
			set { this[row + col * 4] = value; }
		}

		// Column-major order: index = row + column * 4.
		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (i)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

		// ------------------------------------------------------
		public static Matrix4x4 Translate(Vector3 v)
		{
			Matrix4x4 m = identity;
			m.m03 = v.x;
			m.m13 = v.y;
			m.m23 = v.z;
			return m;
		}

		public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };

		public static Matrix4x4 Rotate(Quaternion q)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			return new Matrix4x4
			{
				m00 = 1f - 2f * (y * y + z * z), m01 = 2f * (x * y - w * z), m02 = 2f * (x * z + w * y),
				m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z), m12 = 2f * (y * z - w * x),
				m20 = 2f * (x * z - w * y), m21 = 2f * (y * z + w * x), m22 = 1f - 2f * (x * x + y * y),
				m33 = 1f
			};
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => Translate(pos) * Rotate(q) * Scale(s);

		public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 m = identity;
			m.m00 = 2f / (right - left);
			m.m11 = 2f / (top - bottom);
			m.m22 = -2f / (zFar - zNear);
			m.m03 = -(right + left) / (right - left);
			m.m13 = -(top + bottom) / (top - bottom);
			m.m23 = -(zFar + zNear) / (zFar - zNear);
			return m;
		}

		public Matrix4x4 inverse => Inverse(this);

		// Cofactor inverse; a singular matrix gives the zero matrix.
		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			float[] a = new float[16], inv = new float[16];
			for (int i = 0; i < 16; i++)
			{
				a[i] = m[i];
			}
			for (int i = 0; i < 16; i++)
			{
				int r = i % 4, c = i / 4;
				// inv[r, c] = cofactor(c, r) / det
				inv[i] = Cofactor(a, c, r);
			}
			float det = 0f;
			for (int c = 0; c < 4; c++)
			{
				det += a[c * 4] * inv[c];
			}
			Matrix4x4 res = new Matrix4x4();
			if (det == 0f)
			{
				return res;
			}
			for (int i = 0; i < 16; i++)
			{
				res[i] = inv[i] / det;
			}
			return res;
		}

		static float Cofactor(float[] a, int row, int col)
		{
			float[] s = new float[9];
			int k = 0;
			for (int c = 0; c < 4; c++)
			{
				for (int r = 0; r < 4; r++)
				{
					if (r != row && c != col)
					{
						s[k++] = a[r + c * 4];
					}
				}
			}
			float minor = s[0] * (s[4] * s[8] - s[7] * s[5]) - s[3] * (s[1] * s[8] - s[7] * s[2]) + s[6] * (s[1] * s[5] - s[4] * s[2]);
			return ((row + col) & 1) == 0 ? minor : -minor;
		}

		// ------------------------------------------------------
		public Vector3 MultiplyPoint(Vector3 p)
		{
			Vector3 v = MultiplyPoint3x4(p);
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			// A w of exactly 0 returns the point undivided in this stub. Unity's MultiplyPoint
			// always multiplies the result by 1 / w, so a w of 0 gives infinite or NaN components
			// there.
			return w == 0f || w == 1f ? v : v / w;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
				}
			}
			return m;
		}
	}
}
