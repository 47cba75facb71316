using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Diagnostics;

namespace ScreenLib
{
    /// <summary>
    /// TextureManager
    /// C# hashed key-named texture manager!
    /// May not work quite as smoothly as I thought it would
    /// </summary>
    public class TextureManager
    {
	    public Hashtable TextureHash;
        private ScreenManager SM;

        ///keeps track of textures that take the 'avalanche' device lost bug
        public ArrayList volatileTextureList=null;
        public TextureManager(ScreenManager sm)
        {SM=sm;
            try{
                TextureHash=new Hashtable();
                volatileTextureList=new ArrayList();
            }
            catch
            {Debug.WriteLine("Could not create Texture Hash","OH SNAP");}
        }
        public ScreenTexture ReserveSpace(string filename)
        {
            // The cache key is the file name string exactly, so different paths to one file load
            // it twice.
            ScreenTexture texture=(ScreenTexture) TextureHash[filename];

            if (texture==null)
            {
                ScreenTexture tempTexture=null;
                try{
                     tempTexture=new ScreenTexture(SM, filename);
                }
                catch
                {
                    // A load failure is not cached, so the next call with that name tries loading
                    // the file again.
                    return null;            
                }
                TextureHash[filename]=tempTexture;
                return tempTexture;
            }
            else
                return texture;
        }

    }
}
