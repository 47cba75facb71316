/*
 * Draws a mesh as a textured quad turned toward the camera instead of drawing its geometry. On
 * construction each Imposter renders its mesh from evenly spaced yaw angles into square textures,
 * then packs those views into one atlas texture. At draw time the angle between camera and object
 * picks one view. Draw and DrawOptimized each issue one quad at once, while WriteVertices queues
 * world-space quads that DrawCached flushes in a single call. ImposterManager keeps one Imposter
 * per mesh, and its DrawAll sets blend state and flushes every queue.
 */
using System;
using MathLib;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Collections;

namespace ScreenLib
{
	/// <summary>
	/// Thrown by GenerateTextures when 360 is not a whole multiple of the angle increment, since
	/// the views would then not close the circle evenly.
	/// </summary>
	internal class ImposterAngleException:Exception
	{
		public ImposterAngleException(){}
	}
	/// <summary>
	/// Vertex layout for imposter quads: a position plus one pair of texture coordinates, matching
	/// the flags in Format.
	/// </summary>
	public struct ImposterVertex
	{
		public Vector3 v;
		public float tu,tv;
		public static readonly Microsoft.DirectX.Direct3D.VertexFormats Format = 
			VertexFormats.Position | VertexFormats.Texture1;
	}
	public class Imposter
	{
		/// <summary>
		/// Tiles per row and per column of the atlas; optSize is the atlas edge in pixels.
		/// </summary>
		private int							optDim;
		private int							optSize;
		/// <summary>
		/// One texSize square texture per view; index i shows the mesh turned by i times
		/// angleIncrement degrees.
		/// </summary>
		private ScreenTexture[]				textureList = null;
		private ScreenTexture				optimizedTexture = null;
		private ScreenVertexBuffer			VB = null;
		/// <summary>
		/// Count of queued vertices in vertexBuffer. It grows by 6 per WriteVertices call and
		/// returns to 0 in DrawCached.
		/// </summary>
		private int							nVertices = 0;
		/// <summary>
		/// Queue capacity, 3000 vertices, which is 500 quads.
		/// </summary>
		private int							maxVertices = 3000;
		private ImposterVertex[]			vertexBuffer = null;
		private ScreenManager				screenRef;
		private float						worldHeight;

		private int							texSize;
		private float						angleIncrement;
		/// <summary>
		/// Centre Y of the mesh's box. It is added to the draw location because every view is
		/// rendered centred on that height.
		/// </summary>
		private float						offsetY = 0;
		private S3DMesh						sourceMesh;

		public float						Height { get { return worldHeight; } }

		/// <summary>
		/// The int angle is stored as a float. If 360 does not divide evenly by it, the constructor
		/// throws through Init.
		/// </summary>
		public Imposter(ScreenManager _screen, S3DMesh _sourceMesh, int _angleIncrement, int _texSize)
		{
			this.sourceMesh = _sourceMesh;
			this.texSize = _texSize;
			this.angleIncrement = _angleIncrement;
			screenRef = _screen;
			Init();
		}
		/// <summary>
		/// Defaults are 128-pixel views every 22.5 degrees, which gives 16 views.
		/// </summary>
		public Imposter(ScreenManager _screen, S3DMesh _sourceMesh)
		{
			this.sourceMesh = _sourceMesh;
			this.texSize = 128;
			this.angleIncrement = 22.5f;
			screenRef = _screen;
			Init();
		}
		/// <summary>
		/// Needs screenRef set before it runs. It hooks device reset so the views are rebuilt,
		/// allocates the CPU queue and a dynamic, write-only vertex buffer of the same capacity,
		/// then renders all views.
		/// </summary>
		protected void Init()
		{
			screenRef.device.DeviceReset += new EventHandler(RestoreDeviceObjects);
			vertexBuffer = new ImposterVertex[maxVertices];
			vertexBuffer.Initialize();

			VB = new ScreenVertexBuffer(typeof(ImposterVertex),maxVertices,screenRef,Usage.Dynamic | Usage.WriteOnly,ImposterVertex.Format,Pool.Default);
			GenerateTextures();
		}
		protected void	GenerateTextures()
		{
			this.screenRef.IM.SetLighting();
			if(360 % angleIncrement != 0)
				throw new ImposterAngleException();
			
			// For example, 22.5 gives 16 views and 45 gives 8.
			int  texCount = (int)(360/angleIncrement);
			textureList = new ScreenTexture[texCount];
			for (int i=0; i<texCount; i++)
			{
				textureList[i] = new ScreenTexture(screenRef, texSize, texSize, Format.A8R8G8B8, true);
			}
			float FullHeight = this.sourceMesh.Box.max.Y - this.sourceMesh.Box.min.Y;
			worldHeight = FullHeight;
			offsetY		= this.sourceMesh.Box.GetCenter().Y;
			// The orthographic volume is FullHeight wide and high, so the mesh's full height fills
			// each square view. Depth runs from 1 to 1000.
			Matrix screenMatrix		= Matrix.OrthoLH(FullHeight,FullHeight,1,1000);
			// The caller's projection is saved here and restored by PopProjection after the loop.
			screenRef.PushProjection();
			screenRef.LoadProjectionMatrix(screenMatrix);
			float ang = 0;

			for (int renderingStep = 0; renderingStep < texCount; renderingStep++)
			{
				screenRef.SaveRenderTarget();
				screenRef.LoadRenderTarget(textureList[renderingStep], null);
				// Clearing to transparent black leaves alpha 0 wherever the mesh does not cover,
				// and the alpha tests used when drawing reject those pixels.
				screenRef.device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(0,0,0,0), 1.0f, 0);
				screenRef.SetDefaultTextureState();
				screenRef.device.BeginScene();

				screenRef.device.RenderState.AlphaBlendEnable = false;
				screenRef.device.RenderState.AlphaTestEnable  = true;

				// Moves the box centre to Y 0 and 500 units ahead, midway between the near and far
				// planes. The yaw is applied first, about the mesh's own origin.
				Matrix translation	= Matrix.Translation(0, -this.sourceMesh.Box.GetCenter().Y, 500);
				Matrix rotation		= Matrix.RotationYawPitchRoll(Etc.DegreeToRadian(ang), 0, 0);
				screenRef.Push();
				screenRef.LoadMatrix(rotation * translation);
				sourceMesh.Draw();
				screenRef.Pop();
				screenRef.device.EndScene();
				screenRef.RestoreRenderTarget();
				// View i is therefore rendered at i times angleIncrement degrees.
				ang+=angleIncrement;
			
			}
			screenRef.PopProjection();

			// The atlas is optDim by optDim tiles, e.g. 16 views at 128 px give 4 by 4 tiles in
			// 512 px; 8 views give 3 by 3 tiles, the last one left empty.
			optDim = (int)Math.Ceiling(Math.Sqrt(textureList.Length));
			optSize = optDim * texSize;
			optimizedTexture = new ScreenTexture(screenRef, optSize,optSize, Format.A8R8G8B8 ,true);
			screenRef.SaveRenderTarget();
			screenRef.LoadRenderTarget(optimizedTexture,null);
			// Depth testing is off while the tiles are copied, so every sprite is written whatever
			// the depth contents are.
			screenRef.device.RenderState.ZBufferEnable = false;
			screenRef.device.Clear(ClearFlags.Target, 0, 1, 0);
			// Tiles are filled row by row. The bound on x+y*optDim stops after the last view,
			// which leaves any extra tiles cleared.
			for(int y=0;y<optDim;y++)
				for(int x=0;x<optDim && x+y*optDim<textureList.Length;x++)
					screenRef.DrawSprite(x*texSize,y*texSize,textureList[x+y*optDim]);
			screenRef.device.RenderState.ZBufferEnable = true;
			screenRef.RestoreRenderTarget();
		}
		public void WriteVertices()
		{

		}
		/// <summary>
		/// Hooked to DeviceReset in Init. It renders every view and the atlas again from
		/// sourceMesh.
		/// </summary>
		public void RestoreDeviceObjects(object sender, EventArgs e)
		{
			GenerateTextures();

		}
		/// <summary>
		/// Flushes the queue. The quads are already in world space, so the world matrix is set to
		/// identity, the whole CPU array is copied into the dynamic buffer, and nVertices/3
		/// triangles are drawn from the atlas. Culling is off during the draw and is then set back
		/// to counter-clockwise. Resetting nVertices makes the next WriteVertices start at slot 0.
		/// </summary>
		public void	DrawCached()
		{
			screenRef.Push();
			screenRef.LoadIdentity();
			screenRef.device.SetTexture(0, optimizedTexture.DXT);
			VB.Fill(vertexBuffer);
			screenRef.device.RenderState.CullMode = Cull.None;
			screenRef.device.SetStreamSource(0, VB.VB, 0);
			screenRef.device.RenderState.AlphaBlendEnable  = false;
			// Only pixels with alpha of 32 or more pass, so the cleared background of each view is
			// dropped.
			screenRef.device.RenderState.ReferenceAlpha    = 32;
			screenRef.device.RenderState.AlphaFunction = Compare.GreaterEqual;
			screenRef.device.RenderState.AlphaTestEnable = true;
			screenRef.device.VertexFormat = ImposterVertex.Format;
			
			screenRef.device.DrawPrimitives(PrimitiveType.TriangleList, 0, nVertices/3);
			screenRef.device.RenderState.CullMode = Cull.CounterClockwise;
			nVertices = 0;
			
			screenRef.device.SetTexture(0, null);

			screenRef.Pop();
		}
		/// <summary>
		/// Queues one quad for an object at location with its own yaw given in radians. If fewer
		/// than 6 slots remain, the queue is flushed first so the six writes below stay within the
		/// array.
		/// </summary>
		public void	WriteVertices(Camera3D camera, Vector3 location, float yaw)
		{
			if(maxVertices - nVertices<6)
				DrawCached();
			Vector3 d = location - camera.Position;
			d.Normalize();
			// targetang, in degrees, turns the quad toward the camera. relang is that angle
			// measured against the object's yaw, then folded into the range 0 up to, but not
			// including, 360.
			float targetang = -Etc.CheckAngle(d.X, d.Z) + 90;
			float relang = targetang-Etc.RadianToDegree(yaw);
			while	(relang>=360)
				relang -= 360;
			while	(relang<0)
				relang += 360;
			// Picks the nearest view, counting views in the opposite direction to relang. With 16
			// views of 22.5 degrees, relang 0 gives 371.25/360*16 = 16.5, which truncates to 16
			// and wraps to 0. relang 90 gives 281.25/360*16 = 12.5, so view 12. The value never
			// exceeds the view count, so a single wrap is enough.
			int angleIndex = (int)((360 - (relang-angleIncrement*0.5f))/360*textureList.Length);
			while(angleIndex >= textureList.Length)
				angleIndex -= textureList.Length;
			screenRef.device.SetTexture(0, optimizedTexture.DXT);
			// The unit quad is scaled to worldHeight on both axes to match the square views,
			// turned toward the camera and moved to location, raised by the centre Y of the mesh's box,
			// on which every view is centred.
			Matrix scale = Matrix.Scaling(worldHeight, worldHeight, 1);
			Matrix rot = Matrix.RotationYawPitchRoll(Etc.DegreeToRadian(targetang), 0, 0);
			Matrix rTrans = Matrix.Translation(location.X,location.Y+offsetY,location.Z);
			// Applied to the unit quad in order: scale, then yaw, then translation.
			Matrix imposterTransform = scale * rot * rTrans;
			// Corners in strip order: top left, top right, bottom left, bottom right. The v
			// coordinate grows downward, so the top edge samples the top of the tile.
			ImposterVertex[] imposterVertices = new ImposterVertex[4];
			imposterVertices[0].v.X = -.5f;
			imposterVertices[0].v.Y = .5f;
			imposterVertices[0].v.Z = 0;
			imposterVertices[1].v.X = .5f;
			imposterVertices[1].v.Y = .5f;
			imposterVertices[1].v.Z = 0;
			imposterVertices[2].v.X = -.5f;
			imposterVertices[2].v.Y = -.5f;
			imposterVertices[2].v.Z = 0;
			imposterVertices[3].v.X = .5f;
			imposterVertices[3].v.Y = -.5f;
			imposterVertices[3].v.Z = 0;
			// Atlas column and row of the view, optDim tiles to a row; index 6 gives column 2, row 1,
			// so u 0.5 and v 0.25 with optDim 4.
			float textCoordX = (float)(angleIndex%optDim)/optDim;
			float textCoordY = (float)(angleIndex/optDim)/optDim;
			imposterVertices[0].tu = textCoordX;
			imposterVertices[0].tv = textCoordY;
			// Each tile spans 1/optDim of the atlas on both axes.
			imposterVertices[1].tu = textCoordX+1f/optDim;
			imposterVertices[1].tv = textCoordY;
			imposterVertices[2].tu = textCoordX;
			imposterVertices[2].tv = textCoordY+1f/optDim;
			imposterVertices[3].tu = textCoordX+1f/optDim;
			imposterVertices[3].tv = textCoordY+1f/optDim;
			ImposterVertex[] transformedVertices = new ImposterVertex[4];
			// The corners are moved to world space on the CPU because DrawCached draws the whole
			// batch with the identity matrix.
			for(int a=0;a<4;a++)
			{
				transformedVertices[a] = imposterVertices[a];
				transformedVertices[a].v = Vector3.TransformCoordinate(imposterVertices[a].v,imposterTransform);
			}

			vertexBuffer[nVertices+0] = transformedVertices[0];
			vertexBuffer[nVertices+1] = transformedVertices[1];
			vertexBuffer[nVertices+2] = transformedVertices[2];

			// The second triangle uses corners 2, 1, 3, which are the same two triangles a strip
			// over corners 0 to 3 would produce.
			vertexBuffer[nVertices+3] = transformedVertices[2];
			vertexBuffer[nVertices+4] = transformedVertices[1];
			vertexBuffer[nVertices+5] = transformedVertices[3];
			nVertices += 6;
		}
		/// <summary>
		/// Draws a single quad at once from the atlas. It chooses the view and tile coordinates
		/// exactly as WriteVertices does, but keeps the corners in model space and loads
		/// imposterTransform as the world matrix. Blending is on and lighting is off.
		/// </summary>
		public void	DrawOptimized(Camera3D camera, Vector3 location, float yaw)
		{
			Vector3 d = location - camera.Position;
			d.Normalize();
			float targetang = -Etc.CheckAngle(d.X, d.Z) + 90;
			float relang = targetang-Etc.RadianToDegree(yaw);
			while	(relang>=360)
				relang -= 360;
			while	(relang<0)
				relang += 360;
			int angleIndex = (int)((360 - (relang-angleIncrement*0.5f))/360*textureList.Length);
			while(angleIndex >= textureList.Length)
				angleIndex -= textureList.Length;
			screenRef.device.SetTexture(0, optimizedTexture.DXT);
			Matrix scale = Matrix.Scaling(worldHeight, worldHeight, 1);
			Matrix rot = Matrix.RotationYawPitchRoll(Etc.DegreeToRadian(targetang), 0, 0);
			Matrix rTrans = Matrix.Translation(location.X,location.Y+offsetY,location.Z);
			Matrix imposterTransform = scale * rot * rTrans;
			ImposterVertex[] imposterVertices = new ImposterVertex[4];
			imposterVertices[0].v.X = -.5f;
			imposterVertices[0].v.Y = .5f;
			imposterVertices[0].v.Z = 0;
			imposterVertices[1].v.X = .5f;
			imposterVertices[1].v.Y = .5f;
			imposterVertices[1].v.Z = 0;
			imposterVertices[2].v.X = -.5f;
			imposterVertices[2].v.Y = -.5f;
			imposterVertices[2].v.Z = 0;
			imposterVertices[3].v.X = .5f;
			imposterVertices[3].v.Y = -.5f;
			imposterVertices[3].v.Z = 0;
			float textCoordX = (float)(angleIndex%optDim)/optDim;
			float textCoordY = (float)(angleIndex/optDim)/optDim;
			imposterVertices[0].tu = textCoordX;
			imposterVertices[0].tv = textCoordY;
			imposterVertices[1].tu = textCoordX+1f/optDim;
			imposterVertices[1].tv = textCoordY;
			imposterVertices[2].tu = textCoordX;
			imposterVertices[2].tv = textCoordY+1f/optDim;
			imposterVertices[3].tu = textCoordX+1f/optDim;
			imposterVertices[3].tv = textCoordY+1f/optDim;
			screenRef.Push();
			screenRef.LoadMatrix(imposterTransform);
			screenRef.device.RenderState.CullMode = Cull.None;

			screenRef.device.RenderState.Lighting = false;
			screenRef.device.RenderState.AlphaBlendEnable  = true;
			screenRef.device.RenderState.AlphaTestEnable = true;
			screenRef.device.VertexFormat = ImposterVertex.Format;
			screenRef.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, imposterVertices);
			screenRef.Pop();
		}
		/// <summary>
		/// Chooses the view the same way, but binds that view's own texture and uses the full 0 to
		/// 1 texture range instead of an atlas tile.
		/// </summary>
		public void	Draw(Camera3D camera, Vector3 location, float yaw)
		{
			Vector3 d = location - camera.Position;
			d.Normalize();
			float targetang = -Etc.CheckAngle(d.X, d.Z) + 90;
			float relang = targetang-Etc.RadianToDegree(yaw);
			while	(relang>=360)
				relang -= 360;
			while	(relang<0)
				relang += 360;
			int angleIndex = (int)((360 - (relang-angleIncrement*0.5f))/360*textureList.Length);
			while(angleIndex >= textureList.Length)
				angleIndex -= textureList.Length;
			screenRef.device.SetTexture(0, textureList[angleIndex].DXT);
			Matrix scale = Matrix.Scaling(worldHeight, worldHeight, 1);
			Matrix rot = Matrix.RotationYawPitchRoll(Etc.DegreeToRadian(targetang), 0, 0);
			Matrix rTrans = Matrix.Translation(location.X,location.Y+offsetY,location.Z);
			Matrix imposterTransform = scale * rot * rTrans;
			ImposterVertex[] imposterVertices = new ImposterVertex[4];
			imposterVertices[0].v.X = -.5f;
			imposterVertices[0].v.Y = .5f;
			imposterVertices[0].v.Z = 0;
			imposterVertices[0].tu = 0;
			imposterVertices[0].tv = 0;
			imposterVertices[1].v.X = .5f;
			imposterVertices[1].v.Y = .5f;
			imposterVertices[1].v.Z = 0;
			imposterVertices[1].tu = 1;
			imposterVertices[1].tv = 0;
			imposterVertices[2].v.X = -.5f;
			imposterVertices[2].v.Y = -.5f;
			imposterVertices[2].v.Z = 0;
			imposterVertices[2].tu = 0;
			imposterVertices[2].tv = 1;
			imposterVertices[3].v.X = .5f;
			imposterVertices[3].v.Y = -.5f;
			imposterVertices[3].v.Z = 0;
			imposterVertices[3].tu = 1;
			imposterVertices[3].tv = 1;
			screenRef.Push();
			screenRef.LoadMatrix(imposterTransform);
			screenRef.device.RenderState.CullMode = Cull.None;
			screenRef.device.RenderState.Lighting = false;
			screenRef.device.RenderState.AlphaBlendEnable  = true;
			screenRef.device.RenderState.AlphaTestEnable   = true;
			screenRef.device.RenderState.ReferenceAlpha    = 32;
			screenRef.device.VertexFormat = ImposterVertex.Format;
			screenRef.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, imposterVertices);
			screenRef.Pop();
		}
		/// <summary>
		/// Draws the whole atlas as a sprite at the screen's top left, which shows all views side
		/// by side.
		/// </summary>
		public void DrawSample(ScreenManager screenRef)
		{
			screenRef.DrawSprite(0,0,this.optimizedTexture);
		}
	}
	/// <summary>
	/// Caches one Imposter per mesh, keyed by the S3DMesh reference, and flushes all their queues
	/// in DrawAll.
	/// </summary>
	public class ImposterManager
	{
		public	Hashtable	hash;
		private ScreenManager screen;
		private Color lightColor;
		private Vector3 lightDirection;

		public ImposterManager(ScreenManager screen)
		{
			this.screen = screen;
			hash = new Hashtable();
		}

		public Imposter	GetImposter(S3DMesh m)
		{
			// Hashtable returns null for a missing key, and that null marks a mesh that has no
			// Imposter yet.
			Imposter Impost = (Imposter)hash[m];

			if(Impost==null)
			{
				// Lighting is set before the new Imposter renders its views.
				this.SetLighting();
				Imposter nImpost = new Imposter(this.screen, m);

				hash.Add(m,nImpost);
				return nImpost;
			}
			else
				return Impost;
		}

		/// <summary>
		/// Sets one white directional light pointing straight down, full white ambient and a white
		/// material, with lighting on. This state is left on the device afterwards.
		/// </summary>
		public void	SetLighting()
		{
			screen.device.Lights[0].Enabled = true;
			screen.device.Lights[0].Diffuse = Color.White;
			screen.device.Lights[0].Type = LightType.Directional;
			screen.device.Lights[0].Direction = new Vector3(0,-1,0);
			screen.device.Lights[0].Update();
			screen.device.RenderState.Ambient	= Color.FromArgb(255,255,255);
			Microsoft.DirectX.Direct3D.Material	mat = new Microsoft.DirectX.Direct3D.Material();
			mat.Ambient				= Color.FromArgb(255,255,255);
			mat.Diffuse				= Color.White;
			screen.device.Material	= mat;
			screen.device.RenderState.Lighting = true;
		}
		/// <summary>
		/// Sets source-alpha blending and the alpha-32 test, and turns lighting off because the
		/// captured views already hold lit colours. It then flushes every Imposter's queue and
		/// turns lighting back on.
		/// </summary>
		public void	DrawAll(ScreenManager screen)
		{
			screen.device.RenderState.AlphaBlendEnable		= true;
			screen.device.RenderState.AlphaBlendOperation	= BlendOperation.Add;
			screen.device.RenderState.AlphaSourceBlend		= Blend.SourceAlpha;
			screen.device.RenderState.AlphaDestinationBlend	= Blend.InvSourceAlpha;

			screen.device.RenderState.SourceBlend			= Blend.SourceAlpha;
			screen.device.RenderState.DestinationBlend		= Blend.InvSourceAlpha;
			screen.device.RenderState.BlendOperation		= BlendOperation.Add;

			screen.device.RenderState.AlphaBlendEnable  = true;
			screen.device.RenderState.AlphaTestEnable   = true;
			screen.device.RenderState.ReferenceAlpha    = 32;
			screen.device.RenderState.AlphaBlendOperation   = BlendOperation.Add;
			screen.device.RenderState.AlphaSourceBlend      = Blend.SourceAlpha;
			screen.device.RenderState.AlphaDestinationBlend = Blend.InvSourceAlpha;
			screen.device.RenderState.SourceBlend			= Blend.SourceAlpha;
			screen.device.RenderState.DestinationBlend		= Blend.InvSourceAlpha;
			screen.device.RenderState.BlendOperation		= BlendOperation.Add;
			screen.device.RenderState.Lighting				= false;

			foreach(Imposter im in hash.Values)
			{
				im.DrawCached();
			}
			screen.device.RenderState.Lighting				= true;
		}
	}
}
