/*
 * Checks that the S3D loader throws EndOfStreamException on a cut file, and that the frustum keeps
 * spheres and triangles reaching into it.
 */
using System.IO;
using Microsoft.DirectX;
using MathLib;
using Xunit;

namespace ScreenLib.Tests
{
	public class MathLibTests
	{
		[Fact]
		public void ATruncatedFileEndsTheStream()
		{
			ScreenManager screen = Fixture.Screen();
			string full = Path.Combine(Fixture.Dir, "mesh" + 0x31443353 + ".s3d");
			Fixture.S3D();
			byte[] bytes = File.ReadAllBytes(full);
			// The file header is 16 bytes, the first mesh header 16 and the quad's vertices 80, so
			// cutting at 100 ends the file inside the vertices.
			File.WriteAllBytes(Path.Combine(Fixture.Dir, "short.s3d"), new MemoryStream(bytes, 0, 100).ToArray());
			Assert.Throws<EndOfStreamException>(() => screen.MM.FromS3DMeshFile(Fixture.PathOf("short.s3d")));
		}

		[Fact]
		public void FrustumKeepsWhatReachesIntoIt()
		{
			ScreenManager screen = Fixture.Screen();
			screen.RestorePerspective();
			screen.UpdateFrustrum(new Vector3());
			Frustrum f = screen.frustrum;
			// the near plane is at z 1
			Assert.True(f.SphereInFrustrum(new Vector3(0, 0, 0.5f), 1));
			Assert.False(f.SphereInFrustrum(new Vector3(0, 0, -5), 1));
			// Two corners at z 5 lie inside, so the triangle is kept though one corner is behind.
			Assert.True(f.TriangleInFrustrum(new[] { new Vector3(0, 0, -5), new Vector3(0, 1, 5), new Vector3(1, 0, 5) }));
			Assert.False(f.TriangleInFrustrum(new[] { new Vector3(0, 0, -5), new Vector3(0, 1, -5), new Vector3(1, 0, -5) }));
		}
	}
}
