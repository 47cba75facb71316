/*
 * Declares fixed-layout record types for a binary 3D model file: a header with an ID and mesh,
 * material and animation-time counts, per-material colours plus shininess and transparency,
 * per-mesh counts, normals, and triangles that hold six int indices.
 */
namespace S3DFileTypes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sequential layout with Pack=1 keeps fields in declared order with no padding, so each struct
    /// maps byte for byte onto its record; cf_header_t is 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct cf_header_t
    {
        public uint ID;
        public int MeshCount;
        public int MaterialCount;
        public int AnimationTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct cf_material
    {
        public cf_color ambient_rgba;
        public cf_color diffuse_rgba;
        public cf_color specular_rgba;
        public cf_color emissive_rgba;
        public float shininess;
        public float transparency;
    }

    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct cf_mesh
    {
        public int nVertices;
        public int nNormals;
        public int nTriangles;
        public int material;
    }

    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct cf_normal
    {
        public float x;
        public float y;
        public float z;
    }

    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct cf_triangle
    {
        public int v1;
        public int v2;
        public int v3;
        public int n1;
        public int n2;
        public int n3;
    }
}
