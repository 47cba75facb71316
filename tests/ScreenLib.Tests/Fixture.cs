using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenLib.Tests
{
	/// <summary>
	/// Makes screens on a Form, as a game does, and writes mesh files beside their texture in a temporary folder.
	/// </summary>
	static class Fixture
	{
		public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		// Each vertex: x, y, z, u, v and, in .s4d files, its bone.
		public static readonly float[] Quad = { 0,0,0, 0,0, 1,  2,0,0, 1,0, 1,  0,2,0, 0,1, 1,  2,2,0, 1,1, 1 };
		public static readonly int[] QuadTriangles = { 0,1,2, 2,1,3 };
		public static readonly float[] Tri = { 10,0,0, 0,0, 0,  12,0,0, 1,0, 0,  10,2,0, 0,1, 0 };
		public static readonly int[] TriTriangles = { 0,1,2 };

		public static ScreenManager Screen()
		{
			Form form = new Form();
			form.ClientSize = new Size(320, 240);
			return new ScreenManager(form);
		}

		public static void Near(Microsoft.DirectX.Vector3 expected, Microsoft.DirectX.Vector3 actual)
		{
			Assert.Equal(0, (expected - actual).Length(), 4);
		}

		// With backslashes, under MONO_IOMAP=all, the loaders find the texture beside the mesh.
		public static string PathOf(string name) { return Dir + "\\" + name; }

		public static string Texture()
		{
			using(Bitmap bitmap = new Bitmap(4, 2))
				bitmap.Save(Path.Combine(Dir, "tex.png"), ImageFormat.Png);
			return PathOf("tex.png");
		}

		// Three meshes, the second empty: a 2 x 2 quad at the origin and a triangle from x 10 to 12.
		public static string S3D(uint id = 0x31443353)
		{
			return Write("mesh" + id + ".s3d", id, false, new[] { Quad, new float[0], Tri }, new[] { QuadTriangles, new int[0], TriTriangles });
		}

		// The quad on bone 1 and an empty mesh; bones root, child (1 along x) and grandchild (1 further).
		public static string S4D(uint id = 0x31443453)
		{
			return Write("mesh" + id + ".s4d", id, true, new[] { Quad, new float[0] }, new[] { QuadTriangles, new int[0] });
		}

		static string Write(string name, uint id, bool skinned, float[][] meshes, int[][] triangles)
		{
			Texture();
			using(BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(Dir, name))))
			{
				w.Write(id); w.Write(meshes.Length); w.Write(1); w.Write(3);
				for(int m=0; m<meshes.Length; m++)
				{
					w.Write(meshes[m].Length / 6); w.Write(1); w.Write(triangles[m].Length / 3); w.Write(0);
					for(int i=0; i<meshes[m].Length; i++)
						if(i % 6 < 5)
							w.Write(meshes[m][i]);
						else if(skinned)
							w.Write((int)meshes[m][i]);
					Floats(w, 0, 0, -1);
					for(int t=0; t<triangles[m].Length; t+=3)
						foreach(int i in new[] { triangles[m][t], triangles[m][t + 1], triangles[m][t + 2], 0, 0, 0 })
							w.Write(i);
				}
				// ambient red, diffuse green, specular blue, emissive black, shininess, transparency
				Floats(w, 1,0,0,1, 0,1,0,1, 0,0,1,1, 0,0,0,1, 10, 0);
				w.Write(Name("tex.png")); w.Write(Name(""));
				if(skinned)
				{
					Bone(w, "root", "", 0, 0,0,0, 0,5,0);
					Bone(w, "child", "root", 1, 0,0,0);
					Bone(w, "grandchild", "child", 1, 0,0,0, 0,0,2);
				}
			}
			return PathOf(name);
		}

		// A bone at x along the X axis, each key a translation.
		static void Bone(BinaryWriter w, string name, string parent, float x, params float[] keys)
		{
			Floats(w, x, 0, 0, 0, 0, 0);
			w.Write(keys.Length / 3);
			w.Write(Name(name)); w.Write(Name(parent));
			for(int k=0; k<keys.Length; k+=3)
				Floats(w, keys[k], keys[k + 1], keys[k + 2], 0, 0, 0, k / 3);
		}

		static void Floats(BinaryWriter w, params float[] values)
		{
			foreach(float f in values)
				w.Write(f);
		}

		static byte[] Name(string s)
		{
			byte[] field = new byte[256];
			Encoding.ASCII.GetBytes(s).CopyTo(field, 0);
			return field;
		}
	}
}
