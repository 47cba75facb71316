/*
 * Checks ScreenManager against a live Direct3D device. The tests cover matrix stacks and their
 * restore at EndScene, state save and restore, the states left by sprite, rectangle and texture
 * draws, and polygon counting. They also cover recovery after a reset, render targets and their
 * readback, and the texture and buffer helpers, along with HPTimer, Camera3D and XMesh loading.
 * Most tests open a fresh ScreenManager on the fixture's 320 by 240 form, so device state starts
 * anew each time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace ScreenLib.Tests
{
	public class ScreenTests
	{
		[Fact]
		public void OpensOnTheControl()
		{
			System.Windows.Forms.Form form = new System.Windows.Forms.Form();
			form.ClientSize = new Size(200, 150);
			ScreenManager screen = new ScreenManager(form);
			// The screen size follows the form's client area.
			Assert.Equal(form.ClientSize, new Size(screen.Width, screen.Height));
			Assert.NotNull(screen.TM);
			Assert.NotNull(screen.MM);
			Assert.NotNull(screen.IM);
		}

		[Fact]
		public void MatrixStacksReachTheDeviceAndSceneRestoresThem()
		{
			ScreenManager screen = Fixture.Screen();
			Matrix move = Matrix.Translation(1, 2, 3);
			screen.Push();
			screen.MultiplyMatrix(move);
			screen.MultiplyMatrix(Matrix.Scaling(2, 2, 2));
			// Each MultiplyMatrix goes on the right of the world matrix, so vertices are moved
			// before they are scaled.
			Assert.Equal(move * Matrix.Scaling(2, 2, 2), screen.device.Transform.World);
			screen.Pop();
			// Pop brings back the identity that Push saved.
			Assert.Equal(Matrix.Identity, screen.device.Transform.World);
			screen.LoadViewMatrix(move);
			Assert.Equal(move, screen.device.Transform.View);
			screen.SetFov(1.0f);
			// The aspect comes from the 320 by 240 form; near and far start at 1 and 1000.
			Assert.Equal(Matrix.PerspectiveFovLH(1.0f, 320f / 240f, 1, 1000), screen.device.Transform.Projection);
			screen.SetViewDistance(50);
			// The view distance changes only the far plane.
			Assert.Equal(Matrix.PerspectiveFovLH(1.0f, 320f / 240f, 1, 50), screen.device.Transform.Projection);

			Matrix projection = screen.device.Transform.Projection;
			screen.BeginScene();
			screen.LoadMatrix(move);
			screen.LoadViewMatrix(Matrix.Identity);
			screen.SetFov(0.5f);
			screen.EndScene();
			// EndScene puts back the world, view and projection from before BeginScene, undoing
			// the changes made inside the scene.
			Assert.Equal(Matrix.Identity, screen.device.Transform.World);
			Assert.Equal(move, screen.device.Transform.View);
			Assert.Equal(projection, screen.device.Transform.Projection);
		}

		[Fact]
		public void PopStateRestoresWhatPushStateFound()
		{
			ScreenManager screen = Fixture.Screen();
			screen.device.RenderState.CullMode = Cull.CounterClockwise;
			screen.PushState();
			screen.device.RenderState.CullMode = Cull.None;
			screen.DrawSprite(0, 0, new ScreenTexture(screen, 8, 8, Format.A8R8G8B8, false));
			screen.PopState();
			Assert.Equal(Cull.CounterClockwise, screen.device.RenderState.CullMode);
			// PopState also undoes the SelectArg1 colour operation that DrawSprite sets.
			Assert.NotEqual(TextureOperation.SelectArg1, screen.device.TextureState[0].ColorOperation);
		}

		[Fact]
		public void DrawsCountPolygonsAndLeaveTheirStates()
		{
			ScreenManager screen = Fixture.Screen();
			screen.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 9, 0, 3);
			screen.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
			// Three indexed triangles plus a two-triangle strip; Present sets the count back to 0.
			Assert.Equal(5, screen.polygonsDrawn);
			screen.Present();
			Assert.Equal(0, screen.polygonsDrawn);

			ScreenTexture sprite = new ScreenTexture(screen, 16, 8, Format.A8R8G8B8, false);
			screen.DrawSprite(0, 0, sprite);
			Assert.Same(sprite.DXT, screen.device.GetTexture(0));
			// Sprites take their colour from the texture alone and use pretransformed vertices.
			Assert.Equal(TextureOperation.SelectArg1, screen.device.TextureState[0].ColorOperation);
			Assert.Equal(CustomVertex.TransformedColoredTextured.Format, screen.device.VertexFormat);

			screen.DrawRect(new Rectangle(0, 0, 10, 10), Color.Red);
			// DrawRect unbinds the texture, blends alpha and turns culling off.
			Assert.Null(screen.device.GetTexture(0));
			Assert.True(screen.device.RenderState.AlphaBlendEnable);
			Assert.Equal(Cull.None, screen.device.RenderState.CullMode);
			Assert.Equal(CustomVertex.TransformedColored.Format, screen.device.VertexFormat);

			screen.DrawTexture(new Rectangle(0, 0, 4, 4), sprite.DXT, Color.White);
			Assert.Same(sprite.DXT, screen.device.GetTexture(0));
			// DrawTexture multiplies the texture by the given colour.
			Assert.Equal(TextureOperation.Modulate, screen.device.TextureState[0].ColorOperation);
		}

		[Fact]
		public void RecoversFromALostDevice()
		{
			ScreenManager screen = Fixture.Screen();
			screen.deviceLost = true;
			// BadDevice reports false here and clears the flag.
			Assert.False(screen.BadDevice());
			Assert.False(screen.deviceLost);

			ScreenTexture target = new ScreenTexture(screen, 32, 16, Format.A8R8G8B8, true);
			Texture before = target.DXT;
			// The reset replaces the texture object but keeps its size.
			screen.device.Reset(screen.currentParams);
			Assert.NotNull(target.DXT);
			Assert.NotSame(before, target.DXT);
			Assert.Equal(32, target.Width);
			Assert.False(screen.deviceLost);
		}

		[Fact]
		public void RenderTargetsHoldWhatWasDrawnIntoThem()
		{
			ScreenManager screen = Fixture.Screen();
			RenderTarget target = new RenderTarget(screen, 8, 4, Format.A8R8G8B8);
			Surface backBuffer = screen.device.GetRenderTarget(0);
			screen.device.SetRenderTarget(0, target.RenderSurface);
			screen.Clear(Color.Red);
			uint[,] pixels = (uint[,])target.MakeManagedTexture().DXT.LockRectangle(typeof(uint), 0, 0, new int[] { 4, 8 });
			// [3, 7] is the last row and column of the 8 by 4 target, read through a managed copy.
			Assert.Equal((uint)Color.Red.ToArgb(), pixels[3, 7]);

			// rows, then columns
			uint[,] source = (uint[,])target.RenderSurface.LockRectangle(typeof(uint), 0, new int[] { 4, 8 });
			source[0, 6] = 7;
			target.RenderSurface.UnlockRectangle();
			ScreenTexture mirrored = new ScreenTexture(screen, 8, 4, Format.A8R8G8B8, false);
			// With true the copy is flipped upside down: row 0 lands in row 3 of 4, and row 3's
			// red lands in row 0.
			target.WriteManagedTexture(mirrored, true);
			pixels = (uint[,])mirrored.DXT.LockRectangle(typeof(uint), 0, 0, new int[] { 4, 8 });
			Assert.Equal(7u, pixels[3, 6]);
			Assert.Equal((uint)Color.Red.ToArgb(), pixels[0, 6]);

			screen.device.SetRenderTarget(0, backBuffer);
			Surface depth = screen.device.DepthStencilSurface;
			ScreenTexture depthTexture = new ScreenTexture(screen, 8, 4, Format.A8R8G8B8, false);
			screen.SaveRenderTarget();
			screen.LoadRenderTarget(mirrored, depthTexture);
			// While a target is loaded, the screen takes its width, 8, and uses the depth
			// texture's level 0 surface as its depth buffer.
			Assert.Equal(8, screen.Width);
			Assert.Same(depthTexture.DXT.GetSurfaceLevel(0), screen.device.DepthStencilSurface);
			// RestoreRenderTarget brings back the back buffer and depth surface that
			// SaveRenderTarget found.
			screen.RestoreRenderTarget();
			Assert.Same(depth, screen.device.DepthStencilSurface);
			Assert.Same(backBuffer, screen.device.GetRenderTarget(0));
		}

		[Fact]
		public void TextureManagerLoadsEachFileOnce()
		{
			ScreenManager screen = Fixture.Screen();
			string path = Fixture.Texture();
			ScreenTexture texture = screen.TM.ReserveSpace(path);
			// Textures are cached by path; a missing file gives null, not an exception.
			Assert.Same(texture, screen.TM.ReserveSpace(path));
			Assert.Equal(4, texture.Width);
			Assert.Equal(2, texture.Height);
			Assert.Equal(4, texture.MakeManagedTexture().Width);
			Assert.Null(screen.TM.ReserveSpace(Fixture.PathOf("missing.png")));
		}

		[Fact]
		public void BuffersKeepWhatTheyAreFilledWith()
		{
			ScreenManager screen = Fixture.Screen();
			ScreenVertexBuffer vertices = new ScreenVertexBuffer(typeof(S3DMeshVertex), 2, screen, 0, S3DMeshVertex.Format, Pool.Managed);
			S3DMeshVertex[] data = new S3DMeshVertex[2];
			data[1].v = new Vector3(1, 2, 3);
			data[1].tv = 0.5f;
			vertices.Fill(data);
			S3DMeshVertex[] read = (S3DMeshVertex[])vertices.VB.Lock(0, 0);
			// The round trip keeps every field, including the default zeros of element 0.
			Assert.Equal(data, read);
			vertices.VB.Unlock();

			ScreenIndexBuffer indices = new ScreenIndexBuffer(screen, 3, true);
			indices.Fill(new int[] { 4, 5, 6 });
			Assert.Equal(new int[] { 4, 5, 6 }, indices.IB.Lock(0, 0));
			// A zero-vertex buffer makes no Direct3D buffer.
			Assert.Null(new ScreenVertexBuffer(typeof(S3DMeshVertex), 0, screen, 0, S3DMeshVertex.Format, Pool.Managed).VB);
		}

		[Fact]
		public void TimerMeasuresAFrame()
		{
			HPTimer timer = new HPTimer();
			timer.Start();
			Thread.Sleep(20);
			timer.Stop();
			// 0.015 s leaves room under the 20 ms slept; SafeFrameTime must lie above 0 and at
			// most 0.1.
			Assert.True(timer.TimeElapsed >= 0.015, timer.TimeElapsed.ToString());
			Assert.True(timer.SafeFrameTime > 0 && timer.SafeFrameTime <= 0.1);
		}

		[Fact]
		public void CameraMatrixMovesTheCameraToTheOriginAndTurnsByItsYaw()
		{
			Camera3D camera = new Camera3D();
			camera.Position = new Vector3(1, 2, 3);
			camera.Yaw = (float)Math.PI / 2;
			Matrix view = camera.GetCameraMatrix();
			Fixture.Near(new Vector3(0, 0, 0), Vector3.TransformCoordinate(camera.Position, view));
			// With a yaw of a quarter turn, a step along +x from the camera ends up straight ahead
			// on +z.
			Fixture.Near(new Vector3(0, 0, 1), Vector3.TransformCoordinate(camera.Position + new Vector3(1, 0, 0), view));
			Matrix rotation = camera.GetCameraRotationMatrix();
			Fixture.Near(new Vector3(0, 0, 1), Vector3.TransformCoordinate(new Vector3(1, 0, 0), rotation));
			// The rotation matrix carries no translation: the origin stays put.
			Fixture.Near(new Vector3(0, 0, 0), Vector3.TransformCoordinate(new Vector3(0, 0, 0), rotation));
		}

		[Fact]
		public void XMeshLoadsAnExistingFile()
		{
			ScreenManager screen = Fixture.Screen();
			new XMesh(screen, Fixture.Texture());
			// A missing path raises FileNotFoundException.
			Assert.Throws<FileNotFoundException>(() => new XMesh(screen, Fixture.PathOf("missing.x")));
		}
	}
}
