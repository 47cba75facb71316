/*
 * Loads the fixture's S3D file, three meshes with the second empty, through the mesh manager. It
 * checks the groups, bounds, material, drawing, visibility, ray hits and flattened geometry the
 * loader yields. Each test opens its own ScreenManager, so the manager's cache only matters within
 * one test.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace ScreenLib.Tests
{
	public class S3DMeshTests
	{
		[Fact]
		public void LoadsGroupsBoundsAndMaterialsOnce()
		{
			ScreenManager screen = Fixture.Screen();
			string path = Fixture.S3D();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(path);
			Assert.Same(mesh, screen.MM.FromS3DMeshFile(path));
			// The empty mesh makes no group, leaving the quad and the triangle.
			Assert.Equal(2, mesh.meshGroup.Count);
			Assert.Equal(new Vector3(0, 0, 0), mesh.Box.min);
			Assert.Equal(new Vector3(12, 2, 0), mesh.Box.max);
			Assert.Equal(new Vector3(1, 1, 0), ((S3DMeshGroup)mesh.meshGroup[0]).center);
			// Group 1 is the triangle: from its centre (11, 1, 0) to the corner (10, 0, 0) is root
			// 2.
			Assert.Equal((float)Math.Sqrt(2), ((S3DMeshGroup)mesh.meshGroup[1]).radius, 5);
			// the mean of the centres (1, 1, 0) and (11, 1, 0); each group reaches root 2 further
			Assert.Equal(new Vector3(6, 1, 0), mesh.Center);
			// 5 is the distance from (6, 1, 0) to either group centre.
			Assert.Equal(5 + (float)Math.Sqrt(2), mesh.BoundingRadius, 5);

			S3DMaterial material = mesh.materialList[0];
			Assert.Equal(Color.FromArgb(255, 255, 0, 0), material.material.Ambient);
			Assert.Equal(Color.FromArgb(255, 0, 255, 0), material.material.Diffuse);
			Assert.Equal(Color.FromArgb(255, 0, 0, 255), material.material.Specular);
			Assert.Equal(4, material.texture.Width);
		}

		[Fact]
		public void RefusesAWrongFileID()
		{
			ScreenManager screen = Fixture.Screen();
			Assert.Throws<FileLoadException>(() => screen.MM.FromS3DMeshFile(Fixture.S3D(0x31443453)));
		}

		[Fact]
		public void DrawCountsTrianglesAndSetsTheMaterial()
		{
			ScreenManager screen = Fixture.Screen();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(Fixture.S3D());
			screen.BeginScene();
			mesh.Draw();
			// The quad's two triangles plus the triangle's one.
			Assert.Equal(3, screen.polygonsDrawn);
			screen.EndScene();
			// Read after EndScene: the last material and texture stay bound.
			Assert.Equal(Color.FromArgb(255, 0, 255, 0), screen.device.Material.Diffuse);
			Assert.Same(mesh.materialList[0].texture.DXT, screen.device.GetTexture(0));
		}

		[Fact]
		public void VisibleOnlyAheadOfTheCamera()
		{
			ScreenManager screen = Fixture.Screen();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(Fixture.S3D());
			screen.RestorePerspective();
			screen.LoadViewMatrix(Matrix.Identity);
			screen.UpdateFrustrum(new Vector3());
			// Moving by (-6, 0, 30) puts the centre (6, 1, 0) at (0, 1, 30), straight ahead; at z
			// -30 it is behind.
			Assert.True(mesh.Visible(Matrix.Translation(-6, 0, 30), screen.frustrum));
			Assert.True(mesh.AccurateVisibleCheck(Matrix.Translation(-6, 0, 30), screen.frustrum));
			Assert.False(mesh.Visible(Matrix.Translation(-6, 0, -30), screen.frustrum));
			Assert.False(mesh.AccurateVisibleCheck(Matrix.Translation(-6, 0, -30), screen.frustrum));
		}

		[Fact]
		public void PhotonCollisionHitsTheMovedMesh()
		{
			ScreenManager screen = Fixture.Screen();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(Fixture.S3D());
			Matrix moved = Matrix.Translation(100, 0, 5);
			// Moved, the quad covers x 100 to 102 and y 0 to 2, so the ray along z at x 101 hits
			// it and the one at x 1 misses.
			Assert.True(mesh.PhotonCollision(moved, new Vector3(101, 1.5f, -10), new Vector3(0, 0, 1)));
			Assert.False(mesh.PhotonCollision(moved, new Vector3(1, 1.5f, -10), new Vector3(0, 0, 1)));
			Assert.Equal(Matrix.Translation(100, 0, 5), moved);
		}

		[Fact]
		public void RawIndicesFollowTheGroupsVertices()
		{
			ScreenManager screen = Fixture.Screen();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(Fixture.S3D());
			Assert.Equal(9, mesh.GetRawVertices().Count);
			// Vertices are laid out once per index: the quad's six first, then the triangle's
			// first vertex at index 6.
			Assert.Equal(new Vector3(10, 0, 0), mesh.GetRawVertices()[6]);
			Assert.Equal(new object[] { (short)0, (short)1, (short)2, (short)3, (short)4, (short)5, (short)6, (short)7, (short)8 },
				mesh.GetRawIndices().ToArray());
		}

		[Fact]
		public void BoundingSphereGivesBackTheWorldAndFillMode()
		{
			ScreenManager screen = Fixture.Screen();
			S3DMesh mesh = screen.MM.FromS3DMeshFile(Fixture.S3D());
			screen.LoadMatrix(Matrix.Translation(0, 3, 0));
			((S3DMeshGroup)mesh.meshGroup[0]).DrawBoundingSphere(screen);
			// Drawing the sphere gives back the world matrix and solid fill it found.
			Assert.Equal(Matrix.Translation(0, 3, 0), screen.device.Transform.World);
			Assert.Equal(FillMode.Solid, screen.device.RenderState.FillMode);
		}
	}
}
