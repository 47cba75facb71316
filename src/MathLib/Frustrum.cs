using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace MathLib
{
	/// <summary>
	/// The six planes of the view volume, taken from the device's view and projection transforms.
	/// A point is inside a plane when a*x + b*y + c*z + d is 0 or more.
	/// </summary>
	public class Frustrum
	{
		float[,] planes = new float[6, 4];

		/// <summary>
		/// Only the device's transforms shape the planes; the other arguments are not needed for them.
		/// </summary>
		public Frustrum(Device device, Vector3 position, float yaw, float pitch, int width, int height)
		{
			UpdateFrustrum(device);
		}

		public void UpdateFrustrum(Device device)
		{
			Matrix m = device.Transform.View * device.Transform.Projection;
			// The columns of m give clip x, y, z and w; Direct3D keeps -w <= x, y <= w and 0 <= z <= w.
			float[,] c = { { m.M11, m.M21, m.M31, m.M41 }, { m.M12, m.M22, m.M32, m.M42 },
							 { m.M13, m.M23, m.M33, m.M43 }, { m.M14, m.M24, m.M34, m.M44 } };
			for(int i=0; i<4; i++)
			{
				planes[0, i] = c[3, i] + c[0, i];
				planes[1, i] = c[3, i] - c[0, i];
				planes[2, i] = c[3, i] + c[1, i];
				planes[3, i] = c[3, i] - c[1, i];
				planes[4, i] = c[2, i];
				planes[5, i] = c[3, i] - c[2, i];
			}
			for(int p=0; p<6; p++)
			{
				float length = (float)Math.Sqrt(planes[p, 0] * planes[p, 0] + planes[p, 1] * planes[p, 1] + planes[p, 2] * planes[p, 2]);
				for(int i=0; i<4; i++)
					planes[p, i] /= length;
			}
		}

		float Distance(int p, Vector3 v)
		{
			return planes[p, 0] * v.X + planes[p, 1] * v.Y + planes[p, 2] * v.Z + planes[p, 3];
		}

		/// <summary>
		/// False only when the sphere lies wholly outside one plane.
		/// </summary>
		public bool SphereInFrustrum(Vector3 center, float radius)
		{
			for(int p=0; p<6; p++)
				if(Distance(p, center) < -radius)
					return false;
			return true;
		}

		/// <summary>
		/// False only when every point lies outside one same plane.
		/// </summary>
		public bool TriangleInFrustrum(Vector3[] points)
		{
			for(int p=0; p<6; p++)
			{
				bool outside = true;
				foreach(Vector3 v in points)
					if(Distance(p, v) >= 0)
						outside = false;
				if(outside)
					return false;
			}
			return true;
		}
	}
}
