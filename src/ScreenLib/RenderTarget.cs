/*
 * Wraps a lockable render-target surface of a given size and format. It copies the surface's
 * pixels into a ScreenTexture, optionally flipped vertically, then rebuilds that texture's mip
 * levels.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using MathLib;

namespace ScreenLib
{
	/// <summary>
	/// Summary description for Render_Target.
	/// </summary>
	public class RenderTarget : IDisposable
	{
		private ScreenManager screenRef;
		public Surface RenderSurface { get { return renderSurface; } }
		private Surface renderSurface = null;
		public RenderTarget(ScreenManager _screen, int _width, int _height, Format _format)
		{
			// The final true makes the surface lockable, which WriteManagedTexture relies on when
			// it reads the pixels.
			renderSurface = _screen.device.CreateRenderTarget(_width,_height,_format,MultiSampleType.None,0,true);
			screenRef = _screen;
		}
		public void	Dispose()
		{	 
			renderSurface.Dispose();
		}
		~RenderTarget()
		{
			this.Dispose();
		}
		public ScreenTexture MakeManagedTexture()
		{
			ScreenTexture manTex = new ScreenTexture(screenRef,renderSurface.Description.Width,renderSurface.Description.Height,renderSurface.Description.Format,false);
			this.WriteManagedTexture(manTex,false);
			return manTex;
		}
		/// <summary>
		/// The sizes must match exactly, or an Exception is thrown before anything is locked. Each
		/// pixel moves as one uint indexed [row, column]. With mirrorY, source row y goes to row
		/// h-1-y, so in a 4-row image row 0 lands in row 3.
		/// </summary>
		public void	WriteManagedTexture(ScreenTexture managedTex, bool mirrorY)
		{
			// check size of destination texture
			if(renderSurface.Description.Width != managedTex.Width ||
				renderSurface.Description.Height != managedTex.Height)
				throw new Exception("Texture resolutions do not match");
			// copy texture
			int w = renderSurface.Description.Width;
			int h = renderSurface.Description.Height;
			Texture dest = managedTex.DXT;
			uint[,]  destData = (uint[,])dest.LockRectangle(typeof(uint),0,0, new int[2]{h,w});
			uint[,]  srcData = (uint[,])renderSurface.LockRectangle(typeof(uint),0,new int[2]{h,w});
			int destY = 0;
			for(int y=0; y< h; y++)
			{
				for(int x=0; x< w; x++)
				{
					if(mirrorY)
						destY = h - 1 - y;
					else
						destY = y;
					destData[destY,x] = srcData[y,x];
				}
			}
			// Both locks are released before GenerateMipSubLevels rebuilds the smaller levels from
			// the new top level.
			renderSurface.UnlockRectangle();
			managedTex.DXT.UnlockRectangle(0);
			managedTex.DXT.GenerateMipSubLevels();
		}
	}
}
