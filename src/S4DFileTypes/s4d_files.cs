/*
 * Declares data records with a fixed layout. Fields sit in declaration order with no padding, so
 * each struct's byte size is the sum of its fields. None has methods; they only describe the shape
 * of the data. cf_material embeds four cf_color values.
 */
using System.Runtime.InteropServices;

namespace S4DFileTypes
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_vertex
    {
        public float x;
        public float y;
        public float z;
        public float u;
        public float v;
        /// <summary>
        /// This int makes the struct 24 bytes, four more than the S3D vertex with the same five
        /// floats.
        /// </summary>
        public int BoneIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_bone
    {
        public float x;
        public float y;
        public float z;
        public float Yaw;
        public float Pitch;
        public float Roll;
        /// <summary>
        /// The struct totals 28 bytes: six floats, then this int.
        /// </summary>
        public int PositionKeys;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_bone_position_key
    {
        public float x;
        public float y;
        public float z;
        public float Yaw;
        public float Pitch;
        public float Roll;
        /// <summary>
        /// Seven floats make 28 bytes, the same size as cf_bone, though the last field here is a
        /// float.
        /// </summary>
        public float Time;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_material
    {
        public cf_color ambient_rgba;
        public cf_color diffuse_rgba;
        public cf_color specular_rgba;
        public cf_color emissive_rgba;
        public float shininess;
        public float transparency;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_mesh
    {
        /// <summary>
        /// The struct is four ints, 16 bytes.
        /// </summary>
        public int nVertices;
        public int nNormals;
        public int nTriangles;
        public int material;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_normal
    {
        public float x;
        public float y;
        public float z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_triangle
    {
        public int v1;
        public int v2;
        public int v3;
        public int n1;
        public int n2;
        /// <summary>
        /// Six ints make 24 bytes per triangle.
        /// </summary>
        public int n3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cf_header_t
    {
        public uint ID;
        public int MeshCount;
        public int MaterialCount;
        /// <summary>
        /// The header is four 4-byte fields, 16 bytes.
        /// </summary>
        public int BoneCount;
    }
}
