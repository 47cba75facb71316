// Stand-in for Managed DirectX 9: the math that ScreenLib calls, in Direct3D's conventions (row vectors,
// v * M, left-handed). Products, inverses and rotations are handed on to System.Numerics, which shares them.
using System;
using System.Collections;
using Num = System.Numerics;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		public void Normalize()
		{
			float length = Length();
			if(length > 0)
				this = this * (1 / length);
		}
		public void TransformCoordinate(Matrix m) { this = TransformCoordinate(this, m); }
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
			return (TransformNormal(v, m) + new Vector3(m.M41, m.M42, m.M43)) * (1 / w);
		}
		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
		}
	}

	public struct Quaternion
	{
		public float X, Y, Z, W;
		public void RotateYawPitchRoll(float yaw, float pitch, float roll)
		{
			Num.Quaternion q = Num.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);
			X = q.X; Y = q.Y; Z = q.Z; W = q.W;
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		static Num.Matrix4x4 To(Matrix m)
		{
			return new Num.Matrix4x4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
				m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
		}
		static Matrix From(Num.Matrix4x4 n)
		{
			Matrix m;
			m.M11 = n.M11; m.M12 = n.M12; m.M13 = n.M13; m.M14 = n.M14;
			m.M21 = n.M21; m.M22 = n.M22; m.M23 = n.M23; m.M24 = n.M24;
			m.M31 = n.M31; m.M32 = n.M32; m.M33 = n.M33; m.M34 = n.M34;
			m.M41 = n.M41; m.M42 = n.M42; m.M43 = n.M43; m.M44 = n.M44;
			return m;
		}

		public static Matrix Identity { get { return From(Num.Matrix4x4.Identity); } }
		public static Matrix operator *(Matrix a, Matrix b) { return From(To(a) * To(b)); }
		public void Invert()
		{
			Num.Matrix4x4 inverse;
			Num.Matrix4x4.Invert(To(this), out inverse);
			this = From(inverse);
		}
		public void Translate(float x, float y, float z) { this = Translation(x, y, z); }
		public void RotateQuaternion(Quaternion q) { this = From(Num.Matrix4x4.CreateFromQuaternion(new Num.Quaternion(q.X, q.Y, q.Z, q.W))); }
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll) { return From(Num.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll)); }
		public static Matrix Translation(float x, float y, float z) { return From(Num.Matrix4x4.CreateTranslation(x, y, z)); }
		public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }
		public static Matrix Scaling(float x, float y, float z) { return From(Num.Matrix4x4.CreateScale(x, y, z)); }
		public static Matrix OrthoLH(float width, float height, float zNear, float zFar)
		{
			Matrix m = Scaling(2 / width, 2 / height, 1 / (zFar - zNear));
			m.M43 = zNear / (zNear - zFar);
			return m;
		}
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zNear, float zFar)
		{
			float yScale = (float)(1 / Math.Tan(fieldOfViewY / 2));
			Matrix m = Scaling(yScale / aspectRatio, yScale, zFar / (zFar - zNear));
			m.M34 = 1;
			m.M43 = -zNear * zFar / (zFar - zNear);
			m.M44 = 0;
			return m;
		}
	}
}

namespace Microsoft.DirectX.Direct3D
{
	public class MatrixStack
	{
		Stack stack = new Stack();
		Matrix top = Matrix.Identity;
		public Matrix Top { get { return top; } }
		public void Push() { stack.Push(top); }
		public void Pop() { top = (Matrix)stack.Pop(); }
		public void LoadIdentity() { top = Matrix.Identity; }
		public void LoadMatrix(Matrix m) { top = m; }
		// Right-multiplies, so the given matrix applies after the current one.
		public void MultiplyMatrix(Matrix m) { top = top * m; }
	}

	public struct IntersectInformation
	{
		public float Dist, U, V;
	}

	public class Geometry
	{
		static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
		static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }

		// True when the ray from rayPosition along rayDirection meets the triangle at a distance of 0 or more.
		public static bool IntersectTri(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 rayPosition, Vector3 rayDirection, out IntersectInformation hit)
		{
			hit = new IntersectInformation();
			Vector3 edge1 = p1 - p0, edge2 = p2 - p0;
			Vector3 p = Cross(rayDirection, edge2);
			float det = Dot(edge1, p);
			if(det == 0)
				return false;
			Vector3 s = rayPosition - p0;
			Vector3 q = Cross(s, edge1);
			hit.U = Dot(s, p) / det;
			hit.V = Dot(rayDirection, q) / det;
			hit.Dist = Dot(edge2, q) / det;
			return hit.U >= 0 && hit.V >= 0 && hit.U + hit.V <= 1 && hit.Dist >= 0;
		}
	}
}
