using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using ScreenLib;

namespace Viewer
{
	/// <summary>
	/// Shows a static mesh beside a few of its imposters and, when given, a skinned mesh, as a game
	/// drives ScreenLib. Arguments: mesh.s3d [skinned.s4d] [frame count]; without a count it runs
	/// until the window is closed.
	/// </summary>
	class Viewer
	{
		[STAThread]
		static int Main(string[] args)
		{
			int frames = 0;
			int paths = args.Length;
			// The last argument counts as a frame count only if a path comes before it and it
			// parses. "a.s3d 100" gives one path and 100 frames, while a lone "100" is taken as a
			// mesh path.
			if(paths > 1 && int.TryParse(args[paths - 1], out frames))
				paths--;
			if(paths < 1)
			{
				Console.Error.WriteLine("usage: Viewer mesh.s3d [skinned.s4d] [frame count]");
				return 2;
			}

			Form form = new Form();
			form.Text = "ScreenLib viewer";
			form.ClientSize = new Size(640, 480);
			ScreenManager screen = new ScreenManager(form);
			screen.RestorePerspective();
			Camera3D camera = new Camera3D();
			camera.Position = new Vector3(0, 2, -10);

			S3DMesh mesh;
			S4DMesh skinned = null;
			try
			{
				mesh = screen.MM.FromS3DMeshFile(args[0]);
				if(paths > 1)
					skinned = new S4DMesh(screen, args[1]);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			Imposter imposter = screen.IM.GetImposter(mesh);
			int keys = 1;
			if(skinned != null)
				foreach(Bone b in skinned.BoneList)
					keys = Math.Max(keys, b.PositionKeys.Count);

			form.Show();
			HPTimer timer = new HPTimer();
			// Starting at 1 makes the first frame report. After that, a line is printed about once
			// per second of measured frame time.
			double sinceReport = 1;
			for(int frame = 0; (frames == 0 || frame < frames) && !form.IsDisposed; frame++)
			{
				timer.Start();
				Application.DoEvents();
				// While the device is unusable, the frame is skipped but still counted, so a frame
				// limit can run out with nothing drawn.
				if(screen.BadDevice())
					continue;
				screen.BeginScene();
				screen.Clear(Color.CornflowerBlue, 1.0f);
				screen.LoadViewMatrix(camera.GetCameraMatrix());
				screen.UpdateFrustrum(camera.Position);
				mesh.Draw();
				for(int i=1; i<=3; i++)
					imposter.WriteVertices(camera, new Vector3(3 * i, 0, 8), 0);
				screen.IM.DrawAll(screen);
				if(skinned != null)
				{
					// Each key is held for 30 frames and the animation loops: frame 65 with 4 keys
					// shows key 2. keys is at least 1, so the modulo never divides by zero.
					skinned.animFrame = frame / 30 % keys;
					skinned.Draw(screen);
					foreach(S4DMeshGroup group in skinned.meshGroup)
						if(group.VB.VB != null)
						{
							group.UpdateAnimation(skinned);
							skinned.materialList[group.materialIndex].SetRenderStates(screen);
							group.DrawSkinned(screen);
						}
				}
				screen.EndScene();
				int polygons = screen.polygonsDrawn;
				screen.Present();
				timer.Stop();
				sinceReport += timer.TimeElapsed;
				if(sinceReport >= 1)
				{
					Console.WriteLine("frame {0}: {1} polygons, {2:F5} s", frame, polygons, timer.LastFrameTime);
					sinceReport = 0;
				}
			}
			return 0;
		}
	}
}
