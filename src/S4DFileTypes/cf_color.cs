/*
 * Holds an RGBA color as four floats and converts it to a GDI+ Color.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace S4DFileTypes
{
	//skeletal mesh structures
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct cf_color
	{
		public float r;
		public float g;
		public float b;
		public float a;
		/// <summary>
		/// Each channel is scaled by 255 and truncated, so 0.5 gives 127; FromArgb throws for
		/// channels outside 0 to 1.
		/// </summary>
		public Color GetColor() { return Color.FromArgb((int)(255*a), (int)(255*r), (int)(255*g), (int)(255*b)); }
	}
}
