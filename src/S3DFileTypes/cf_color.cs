using System.Drawing;
using System.Runtime.InteropServices;

namespace S3DFileTypes
{	
	// CF = C File, these are structures exactly as they appear in in file.
	[StructLayout(LayoutKind.Sequential, Pack=1) ]	
	public struct cf_color
	{
		public float r;
		public float g;
		public float b;
		public float a;
		public Color GetColor()
		{
			// Components run 0 to 1 and scale to 0 to 255, e.g. 0.5 gives 127; values outside make
			// FromArgb throw.
			return Color.FromArgb((int)(a*255), (int)(r*255), (int)(g*255), (int)(b*255));
		}
	}

}
