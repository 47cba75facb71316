/*
 * Wraps a Direct3D texture that is either created empty at a given size and format or loaded from
 * an image file. Empty render-target textures live in the Default pool, so they hook the device's
 * lost and reset events to dispose and recreate themselves; other textures stay in the Managed
 * pool. Every instance disposes its texture when the device is disposed.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	/// <summary>
	/// automatic texture management, for dx9
	/// </summary>
	public class ScreenTexture
	{
        //in direct3d 9, using render target textures changes the lost/
        //reset cycle of textures greatly.  Many textures can be managed in 
        //a toggling fashion.

        //actual d3d texture
        public Microsoft.DirectX.Direct3D.Texture DXT=null;

        //name of texture
        protected string name="";

        //size, 0 by default
        private int _width=0;
        private int _height=0;
        private Format _format=Format.A8R8G8B8;

        //whether the texture is a render target
        private bool _renderTarget = false;


        public ScreenManager _screen; //layer of obfuscation

        //should we restore ourself (when device goes out-of-scope)
        private bool lost=false;        

        public string Name
        {
            get{return name;}
            set{name=value;}
        }

        public int Width
        {
            get{return DXT.GetLevelDescription(0).Width;}
        }
        public int Height
        {
            get{return DXT.GetLevelDescription(0).Height;}
        }

        /// <summary>
        /// Ordinary textures get no usage flags, the Managed pool and one mip level; render targets
        /// switch to RenderTarget usage and the Default pool.
        /// </summary>
        public ScreenTexture(ScreenManager screen, int width, int height,
            Microsoft.DirectX.Direct3D.Format fmt, bool renderTarget)
        {
            _screen = screen;

            Microsoft.DirectX.Direct3D.Usage usage = 0;
            Microsoft.DirectX.Direct3D.Pool pool = Microsoft.DirectX.Direct3D.Pool.Managed;
            int miplevel = 1;
            _width = width;
            _height = height;
            _format = fmt;
            _renderTarget = renderTarget;

            if(renderTarget)
            {
                usage = Microsoft.DirectX.Direct3D.Usage.RenderTarget;
                pool = Microsoft.DirectX.Direct3D.Pool.Default;
                miplevel = 1;
            }

            try
            {
                DXT=new Microsoft.DirectX.Direct3D.Texture(screen.device,width,height,miplevel,usage,fmt,pool);
                if (renderTarget)
                {
                    // Only Default-pool render targets subscribe to lost and reset, since those
                    // are the textures a device reset requires to be released first.
                    screen.device.DeviceReset+=new EventHandler(RestoreDeviceObjects);
                    screen.device.DeviceLost+=new EventHandler(InvalidateDeviceObjects);
                }
                screen.device.Disposing+=new EventHandler(DeleteDeviceObjects);
            }
            catch(DirectXException excep)
            {
                System.Diagnostics.Debug.WriteLine("Texture creation failed (blank texture): "+
                    width+" "+height+" "+fmt.ToString(), "DXError");

                System.Diagnostics.Debug.WriteLine(excep.ToString());
                
                throw excep;
            }
            // Size is read back from level 0 of the created texture, because it may differ from
            // the size requested.
            _width=Width;
            _height=Height;
        }
        /// <summary>
        /// The file name becomes the Name, which TextureManager also uses as its hash key; no lost
        /// or reset handlers are added because TextureLoader.FromFile uses the Managed pool.
        /// </summary>
        public ScreenTexture(ScreenManager Screen, string filename)
        {
            try
            {
                DXT=Microsoft.DirectX.Direct3D.TextureLoader.FromFile(Screen.device, filename);
                _screen=Screen;
                _format=DXT.GetLevelDescription(0).Format;
                Screen.device.Disposing+=new EventHandler(DeleteDeviceObjects);
                name=filename;
                _width=Width;
                _height=Height;
            }
            catch(Exception excep)
            {
                System.Diagnostics.Debug.WriteLine("Texture creation failed (bitmap texture): "+
                    filename+" ("+excep.Message+")", "DXError");
                throw excep;

            }
        }
        /// <summary>
        /// Makes a new, empty Managed texture of the same size and format; the contents are not
        /// copied.
        /// </summary>
        public ScreenTexture MakeManagedTexture()
        {
            return new ScreenTexture(_screen,Width,Height,_format,false);
        }

        /// <summary>
        /// The lost flag makes disposal happen once; until the reset, DXT is null and Width or
        /// Height would throw NullReferenceException.
        /// </summary>
        public void InvalidateDeviceObjects(object sender, EventArgs e)
        {

            if (!lost)
            {
                DXT.Dispose();
                DXT=null;
                lost=true;
                System.Diagnostics.Debug.WriteLine("Disposed of texture ");
            }
        }
        /// <summary>
        /// Recreates the texture from the stored size and format, so its earlier contents are gone
        /// and must be rendered again.
        /// </summary>
        public void RestoreDeviceObjects(object sender, EventArgs e)
        {
            if (lost)
            {
                DXT=new Microsoft.DirectX.Direct3D.Texture(_screen.device, _width, _height, 1,
                    Usage.RenderTarget, _format, Pool.Default);
                lost=false;
                System.Diagnostics.Debug.WriteLine("Recreating texture ");
            }
        }
        /// <summary>
        /// DXT is disposed here but not set to null.
        /// </summary>
        public void DeleteDeviceObjects(object sender, EventArgs e)
        {

            if (DXT!=null)
                DXT.Dispose();

        }
	}
}
