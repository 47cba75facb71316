using System;

namespace MathLib
{
	public class Etc
	{
		public static float DegreeToRadian(float degree)
		{
			return degree * (float)Math.PI / 180;
		}

		public static float RadianToDegree(float radian)
		{
			return radian * 180 / (float)Math.PI;
		}

		/// <summary>
		/// The angle in degrees, from 0 up to 360, of the direction (x, z) measured from +X toward
		/// +Z: CheckAngle(1, 0) is 0 and CheckAngle(0, 1) is 90.
		/// </summary>
		public static float CheckAngle(float x, float z)
		{
			float angle = RadianToDegree((float)Math.Atan2(z, x));
			if(angle < 0)
				angle += 360;
			return angle;
		}
	}
}
