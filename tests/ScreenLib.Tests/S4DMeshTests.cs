/*
 * Loads the fixture's S4D file, a quad on bone 1 plus an empty mesh and three chained bones. It
 * checks the bone tree, the matrices Draw caches for each frame, the skinned vertices and
 * visibility.
 */
using System.IO;
using Microsoft.DirectX;
using Xunit;

namespace ScreenLib.Tests
{
	public class S4DMeshTests
	{
		[Fact]
		public void LoadsGroupsAndTheBoneChain()
		{
			ScreenManager screen = Fixture.Screen();
			S4DMesh mesh = new S4DMesh(screen, Fixture.S4D());
			Assert.Equal(2, mesh.meshGroup.Length);
			// The empty mesh keeps its group but gets no vertex buffer.
			Assert.Null(mesh.meshGroup[1].VB.VB);
			Bone root = mesh.RootBone, child = (Bone)mesh.BoneList[1], grandchild = (Bone)mesh.BoneList[2];
			Assert.Equal("root", root.Name);
			Assert.Null(root.Parent);
			Assert.Same(root, child.Parent);
			Assert.Same(child, grandchild.Parent);
			Assert.Equal(new object[] { child }, root.BoneList.ToArray());
			Assert.Equal(new object[] { grandchild }, child.BoneList.ToArray());
			Assert.Empty(grandchild.BoneList);
			Assert.Equal(new Vector3(1, 0, 0), child.Location);
			// Root and grandchild were written with two keys each, the child with one.
			Assert.Equal(new[] { 2, 1, 2 }, new[] { root.PositionKeys.Count, child.PositionKeys.Count, grandchild.PositionKeys.Count });
		}

		[Fact]
		public void RefusesAWrongFileID()
		{
			ScreenManager screen = Fixture.Screen();
			Assert.Throws<FileLoadException>(() => new S4DMesh(screen, Fixture.S4D(0x31443353)));
		}

		[Fact]
		public void DrawChainsTheBonesKeysAndRestPoses()
		{
			ScreenManager screen = Fixture.Screen();
			S4DMesh mesh = new S4DMesh(screen, Fixture.S4D());
			mesh.Draw(screen);
			// At frame 0 every key is zero, so the grandchild sits at its rest 1 plus the child's
			// 1.
			Assert.Equal(Matrix.Translation(2, 0, 0), ((Bone)mesh.BoneList[2]).cachedMatrix);
			mesh.animFrame = 1;
			mesh.Draw(screen);
			Assert.Equal(Matrix.Translation(0, 5, 0), mesh.RootBone.cachedMatrix);
			// the child has one key only, so frame 1 takes it
			Assert.Equal(Matrix.Translation(1, 5, 0), ((Bone)mesh.BoneList[1]).cachedMatrix);
			// Grandchild: its rest 1 along x on top of the child's (1, 5, 0), plus its own key (0,
			// 0, 2).
			Assert.Equal(Matrix.Translation(2, 5, 2), ((Bone)mesh.BoneList[2]).cachedMatrix);
		}

		[Fact]
		public void AnimationMovesVerticesByTheirBone()
		{
			ScreenManager screen = Fixture.Screen();
			S4DMesh mesh = new S4DMesh(screen, Fixture.S4D());
			mesh.animFrame = 1;
			mesh.Draw(screen);
			S4DMeshGroup group = mesh.meshGroup[0];
			group.UpdateAnimation(mesh);
			S4DMeshVertex[] moved = (S4DMeshVertex[])group.DynamicVB.VB.Lock(0, 0);
			// Quad vertex 1 at (2, 0, 0) follows the child's (1, 5, 0) to (3, 5, 0); a translation
			// leaves the normal as written in the file.
			Assert.Equal(new Vector3(3, 5, 0), moved[1].v);
			Assert.Equal(new Vector3(0, 0, -1), moved[1].normal);
			group.DrawSkinned(screen);
			// 2 is the quad's triangle count.
			Assert.Equal(2, screen.polygonsDrawn);
		}

		[Fact]
		public void VisibleOnlyAheadOfTheCamera()
		{
			ScreenManager screen = Fixture.Screen();
			S4DMesh mesh = new S4DMesh(screen, Fixture.S4D());
			screen.RestorePerspective();
			screen.LoadViewMatrix(Matrix.Identity);
			screen.UpdateFrustrum(new Vector3());
			// At z 20 the quad is ahead of the camera; at z -20 it is behind.
			Assert.True(mesh.Visible(Matrix.Translation(0, 0, 20), screen.frustrum));
			Assert.True(mesh.AccurateVisibleCheck(Matrix.Translation(0, 0, 20), screen.frustrum));
			Assert.False(mesh.Visible(Matrix.Translation(0, 0, -20), screen.frustrum));
			Assert.False(mesh.AccurateVisibleCheck(Matrix.Translation(0, 0, -20), screen.frustrum));
		}
	}
}
