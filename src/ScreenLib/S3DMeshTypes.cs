using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using MathLib;
using FileLib;
using S3DFileTypes;

namespace ScreenLib
{	
	/// <summary>
	/// Field order must match Format: position, normal, then one texture coordinate pair.
	/// </summary>
	public struct S3DMeshVertex
	{
		public Vector3	 v;
		public Vector3	 normal;
		public float	 tu;
		public float	 tv;
		public static readonly VertexFormats Format = 
		VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
	}
	
	public class S3DMaterial
	{
		public Material					material;
		public ScreenTexture			texture = null;
		public S3DMaterial(ScreenManager s, String meshpath, String texturename, String alphatexture, S3DFileTypes.cf_material m)
		{
			// With no backslash in meshpath the index is -1, so the texture name is used without a
			// directory.
			int		index			= meshpath.LastIndexOf("\\");
			String	pathname		= meshpath.Substring(0, index+1);
			String	filename		= pathname + texturename;
			try
			{
				// Any failure to load the texture leaves it null, and SetTexture then unbinds
				// stage 0.
				texture				= s.TM.ReserveSpace(filename);
			}
			catch
			{
				texture				= null;
			}
			material.Ambient		= m.ambient_rgba.GetColor();
			material.Diffuse		= m.diffuse_rgba.GetColor();
			material.Emissive		= m.emissive_rgba.GetColor();
			material.Specular		= m.specular_rgba.GetColor();
		}
		public void	SetRenderStates(ScreenManager screen)
		{
			screen.device.Material	= material;
			SetTexture(screen);
		}
		/// <summary>
		/// A null texture clears stage 0 so the previous material's texture is not drawn on this
		/// one.
		/// </summary>
		public void	SetTexture(ScreenManager screen)
		{
			if(texture != null)
				screen.device.SetTexture(0, texture.DXT);
            else
				screen.device.SetTexture(0, null);
		}

	}

	public struct S3DTriangle
	{
		public		Vector3		v0;
		public		Vector3		v1;
		public		Vector3		v2;
		public S3DTriangle(Vector3 x0, Vector3 x1, Vector3 x2)
		{
			this.v0 = x0;
			this.v1 = x1;
			this.v2 = x2;
		}
	}
}
