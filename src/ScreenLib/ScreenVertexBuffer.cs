using System;
using Microsoft.DirectX.Direct3D;
using System.Diagnostics;

namespace ScreenLib
{
    /// <summary>
    /// ScreenVertexBuffer is an abstraction of vertex buffers
    ///
    /// it is useful for storage and fast-hardware rendering of large peices of geometry
    /// you just change the vertex-type on the draw call
    /// and have to create your own type
    /// </summary>
    public class ScreenVertexBuffer
    {
        public VertexBuffer VB=null;//the actual Vertex Buffer
        protected System.Type vertexType;//used to create the buffer
        protected int size=0;//how many, used to determine how many vertices we rendered
        public int Size
        {get{return size;}}

        public ScreenVertexBuffer(System.Type type, int numVertices, ScreenManager SM,
            Microsoft.DirectX.Direct3D.Usage usage, Microsoft.DirectX.Direct3D.VertexFormats format, 
            Microsoft.DirectX.Direct3D.Pool memoryPool)
        {
            vertexType=type;
            try{
                // On any failure VB stays null and Size is 0, so callers must check VB before
                // using the buffer.
                VB=new VertexBuffer(type,numVertices, SM.device, usage, format,memoryPool);
                size=numVertices;
            }catch(OutOfMemoryException)
            {Debug.WriteLine("Could not create vertex buffer: Out of system memory");
                size=0;VB=null;}
            catch(OutOfVideoMemoryException)
            {Debug.WriteLine("Could not create vertex buffer: Out of video memory");
                size=0;VB=null;}
            catch{
                if (numVertices<=0)
                    Debug.WriteLine("Could not create vertex buffer: No vertices supplied");
                size=0;VB=null;
            }
        }

        //need to 'reserve' the view of this vertexBuffer
        //and set misc attributes for vertex color, luminance, image color, and such
        public void Fill(Array array)
        {
            try{
                // Lock(0,0) locks the whole buffer; Discard is meant for dynamic buffers. An array
                // larger than the buffer fails the write, and the buffer is unlocked all the same.
                Microsoft.DirectX.GraphicsStream gs= VB.Lock(0,0,LockFlags.Discard );
                try{gs.Write(array);}
                finally{VB.Unlock();}

            }
            catch
            {Debug.WriteLine("Could not fill vertex buffer");}           
        }
    }
}
