/*
 * Declares a vertex record packed without padding: five consecutive floats, 20 bytes in total.
 */
using System.Runtime.InteropServices;

namespace S3DFileTypes
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_vertex
    {
        public float x;
        public float y;
        public float z;
        public float u;
        public float v;
    }
}
