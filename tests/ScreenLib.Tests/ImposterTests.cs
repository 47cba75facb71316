/*
 * Exercises imposters of the fixture's S3D mesh, whose quad and triangle span y 0 to 2 and make
 * three triangles. Each test gets a fresh ScreenManager and default Camera3D from the instance
 * fields. Quads go in through WriteVertices and reach the device through DrawAll or DrawCached.
 * Drawn then reads them back from stream 0, six vertices per quad.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace ScreenLib.Tests
{
	public class ImposterTests
	{
		ScreenManager screen = Fixture.Screen();
		Camera3D camera = new Camera3D();

		S3DMesh Mesh() { return screen.MM.FromS3DMeshFile(Fixture.S3D()); }

		ImposterVertex[] Drawn()
		{
			int offset;
			VertexBuffer vb = screen.device.GetStreamSource(0, out offset);
			// Offset 0 and no flags lock the whole buffer as its vertex array; it is unlocked
			// before any assert runs.
			ImposterVertex[] vertices = (ImposterVertex[])vb.Lock(0, 0);
			vb.Unlock();
			return vertices;
		}

		[Fact]
		public void OneImposterAMesh()
		{
			Imposter imposter = screen.IM.GetImposter(Mesh());
			Assert.Same(imposter, screen.IM.GetImposter(Mesh()));
			Assert.Equal(2, imposter.Height);
		}

		[Fact]
		public void BatchedQuadsFaceTheCameraWithTheViewForTheirBearing()
		{
			Imposter imposter = screen.IM.GetImposter(Mesh());
			imposter.WriteVertices(camera, new Vector3(0, 0, 10), 0);
			screen.IM.DrawAll(screen);
			ImposterVertex[] v = Drawn();
			// the mesh spans y 0 to 2, and so does its quad
			Fixture.Near(new Vector3(-1, 2, 10), v[0].v);
			Fixture.Near(new Vector3(1, 0, 10), v[5].v);
			Assert.Equal(new[] { 0f, 0f, 0.25f, 0.25f }, new[] { v[0].tu, v[0].tv, v[5].tu, v[5].tv });

			// the batch was emptied: the next quad takes its place; view 12 of 16 sits in column 0, row 3
			imposter.WriteVertices(camera, new Vector3(10, 0, 0), 0);
			screen.IM.DrawAll(screen);
			v = Drawn();
			// Seen from x 10, the quad turns to face along x, so its width runs along z from 1 to
			// -1.
			Fixture.Near(new Vector3(10, 2, 1), v[0].v);
			Fixture.Near(new Vector3(10, 0, -1), v[5].v);
			Assert.Equal(new[] { 0f, 0.75f, 0.25f, 1f }, new[] { v[0].tu, v[0].tv, v[5].tu, v[5].tv });
		}

		[Fact]
		public void EightViewsStayInsideTheirAtlas()
		{
			// A 45 degree step gives 360 / 45 = 8 views, which need a 3 by 3 atlas.
			Imposter imposter = new Imposter(screen, Mesh(), 45, 32);
			for(int i=0; i<8; i++)
				imposter.WriteVertices(camera, new Vector3(10 * (float)Math.Sin(i * Math.PI / 4), 0, 10 * (float)Math.Cos(i * Math.PI / 4)), 0);
			imposter.DrawCached();
			ImposterVertex[] v = Drawn();
			for(int i=0; i<48; i++)
				Assert.True(v[i].tu <= 1 && v[i].tv <= 1, "vertex " + i);
			// view 7 of 8 sits in column 1, row 2 of 3 by 3
			Assert.Equal(new[] { 1f / 3, 2f / 3 }, new[] { v[6 * 1].tu, v[6 * 1].tv });
		}

		[Fact]
		public void AnAngleStepMustDivide360()
		{
			Exception e = Record.Exception(() => new Imposter(screen, Mesh(), 25, 64));
			Assert.Equal("ImposterAngleException", e.GetType().Name);
		}

		[Fact]
		public void ResetRendersTheViewsAgain()
		{
			screen.IM.GetImposter(Mesh());
			screen.polygonsDrawn = 0;
			screen.device.Reset(screen.currentParams);
			// 16 views of the 3-triangle mesh, rendered again by the reset.
			Assert.Equal(16 * 3, screen.polygonsDrawn);
		}

		[Fact]
		public void SingleDrawsSetTheirViewTexture()
		{
			Imposter imposter = screen.IM.GetImposter(Mesh());
			imposter.DrawOptimized(camera, new Vector3(0, 0, 10), 0);
			// DrawOptimized binds the atlas, four views wide; Draw binds a single 128-pixel view.
			Assert.Equal(4 * 128, screen.device.GetTexture(0).GetLevelDescription(0).Width);
			imposter.Draw(camera, new Vector3(0, 0, 10), 0);
			Assert.Equal(128, screen.device.GetTexture(0).GetLevelDescription(0).Width);
		}
	}
}
