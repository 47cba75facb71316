using System;
using Microsoft.DirectX;

namespace MathLib
{
	/// <summary>
	/// Axis-aligned box. A new box is empty: min lies above max, so it holds no point and adding it
	/// to another box changes nothing.
	/// </summary>
	public class BoundingBox
	{
		public Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		public Vector3 max = new Vector3(-float.MaxValue, -float.MaxValue, -float.MaxValue);

		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); }
		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)); }

		public void AddPoint(Vector3 point)
		{
			min = Min(min, point);
			max = Max(max, point);
		}

		public void AddBox(BoundingBox box)
		{
			min = Min(min, box.min);
			max = Max(max, box.max);
		}

		public Vector3 GetCenter()
		{
			return (min + max) * 0.5f;
		}
	}
}
