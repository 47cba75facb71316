using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FileLib;
using MathLib;

namespace ScreenLib
{
	public class Camera3D
	{
		private enum CameraMod { LockZoom }
		public Vector3					Position;
		public Quaternion				Rotation;
		public float					Yaw;
		public float					Pitch;
		public float					Roll;
		public float					Zoom;
		/// <summary>
		/// Returns the inverse of the zoom (Zoom units back along the camera's own Z), rotation,
		/// then translation. Rotation is rebuilt from Yaw, Pitch and Roll on every call,
		/// overwriting any value assigned to it directly.
		/// </summary>
		public Matrix GetCameraMatrix()
		{
			Matrix zoom		= new Matrix();
			Matrix trans	= new Matrix();
			Matrix rotate	= new Matrix();
			Matrix final	= new Matrix();
			
			Rotation.RotateYawPitchRoll(Yaw, Pitch, Roll);
			zoom.Translate(0, 0, -Zoom);
			trans.Translate(Position.X, Position.Y, Position.Z);
			rotate.RotateQuaternion(Rotation);

			final = zoom * rotate * trans;
			final.Invert();

			return final;
		}

		/// <summary>
		/// Same rotation as GetCameraMatrix with no translation; it also overwrites Rotation.
		/// </summary>
		public Matrix GetCameraRotationMatrix()
		{
			Rotation.RotateYawPitchRoll(Yaw, Pitch, Roll);
			Matrix rotMatrix = Matrix.Identity;
			rotMatrix.RotateQuaternion(Rotation);
			rotMatrix.Invert();
			return(rotMatrix);
		}
	}
}
