using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
    /// <summary>
    /// Loads a mesh from an .x file.
    /// </summary>
    public class XMesh
    {
        Mesh mesh;
        public XMesh(ScreenManager screen, string filename)
        {
            // The mesh is loaded with no mesh flags (0).
            mesh=Mesh.FromFile(filename, 0, screen.device);
        }
    }
}
