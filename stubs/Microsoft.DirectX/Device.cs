// Stand-in for Managed DirectX 9: a Direct3D device that keeps what ScreenLib sets on it and the pixels of its
// render targets. It is not a renderer: draw calls and Present draw nothing.
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }
	public enum CreateFlags { HardwareVertexProcessing }
	public enum PresentInterval { Immediate }
	public enum SwapEffect { Discard }
	public enum DepthFormat { D24S8 }
	public enum Format { A8R8G8B8, X8R8G8B8 }
	public enum MultiSampleType { None }
	public enum StateBlockType { All }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
	public enum PrimitiveType { TriangleList, TriangleStrip }
	public enum TextureOperation { Disable, SelectArg1, Modulate }
	public enum TextureArgument { Diffuse, TextureColor }
	public enum TextureFilter { Linear }
	public enum Compare { GreaterEqual }
	public enum Cull { CounterClockwise, None }
	public enum FillMode { Solid, WireFrame }
	public enum Blend { SourceAlpha, InvSourceAlpha }
	public enum BlendOperation { Add }
	public enum LightType { Directional }

	public class PresentParameters
	{
		public bool Windowed;
		public Control DeviceWindow;
		public PresentInterval PresentationInterval;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public Format BackBufferFormat;
		public DepthFormat AutoDepthStencilFormat;
	}

	public struct Viewport
	{
		public int Width, Height;
	}

	public struct Material
	{
		public Color Ambient, Diffuse, Emissive, Specular;
	}

	public class Light
	{
		public bool Enabled;
		public Color Diffuse;
		public LightType Type;
		public Vector3 Direction;
		public void Update() {}
	}

	public class Transforms
	{
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
	}

	/// <summary>
	/// States by name; one never set reads as its type's default. A StateBlock copies and restores them.
	/// </summary>
	public class StateSet
	{
		internal Hashtable values = new Hashtable();
		/// <summary>
		/// A state never set reads as its type's default, so Lighting reads false in this stub,
		/// while Direct3D starts with lighting on.
		/// </summary>
		protected T Get<T>([CallerMemberName] string name = null) { object v = values[name]; return v == null ? default(T) : (T)v; }
		protected void Set(object value, [CallerMemberName] string name = null) { values[name] = value; }
	}

	public class RenderStates : StateSet
	{
		public bool AlphaBlendEnable { get { return Get<bool>(); } set { Set(value); } }
		public bool AlphaTestEnable { get { return Get<bool>(); } set { Set(value); } }
		public bool Lighting { get { return Get<bool>(); } set { Set(value); } }
		public bool ZBufferEnable { get { return Get<bool>(); } set { Set(value); } }
		public int ReferenceAlpha { get { return Get<int>(); } set { Set(value); } }
		public Compare AlphaFunction { get { return Get<Compare>(); } set { Set(value); } }
		public Cull CullMode { get { return Get<Cull>(); } set { Set(value); } }
		public FillMode FillMode { get { return Get<FillMode>(); } set { Set(value); } }
		public Blend SourceBlend { get { return Get<Blend>(); } set { Set(value); } }
		public Blend DestinationBlend { get { return Get<Blend>(); } set { Set(value); } }
		public Blend AlphaSourceBlend { get { return Get<Blend>(); } set { Set(value); } }
		public Blend AlphaDestinationBlend { get { return Get<Blend>(); } set { Set(value); } }
		public BlendOperation BlendOperation { get { return Get<BlendOperation>(); } set { Set(value); } }
		public BlendOperation AlphaBlendOperation { get { return Get<BlendOperation>(); } set { Set(value); } }
		public Color Ambient { get { return Get<Color>(); } set { Set(value); } }
	}

	public class TextureStage : StateSet
	{
		public TextureOperation ColorOperation { get { return Get<TextureOperation>(); } set { Set(value); } }
		public TextureArgument ColorArgument1 { get { return Get<TextureArgument>(); } set { Set(value); } }
		public TextureArgument ColorArgument2 { get { return Get<TextureArgument>(); } set { Set(value); } }
		public TextureOperation AlphaOperation { get { return Get<TextureOperation>(); } set { Set(value); } }
		public TextureArgument AlphaArgument1 { get { return Get<TextureArgument>(); } set { Set(value); } }
		public TextureArgument AlphaArgument2 { get { return Get<TextureArgument>(); } set { Set(value); } }
	}

	public class SamplerStage : StateSet
	{
		public TextureFilter MagFilter { get { return Get<TextureFilter>(); } set { Set(value); } }
		public TextureFilter MinFilter { get { return Get<TextureFilter>(); } set { Set(value); } }
		public TextureFilter MipFilter { get { return Get<TextureFilter>(); } set { Set(value); } }
	}

	public class StateBlock
	{
		Device device;
		Hashtable[] saved;
		public StateBlock(Device device, StateBlockType type) { this.device = device; }
		public void Capture()
		{
			StateSet[] states = device.States();
			saved = new Hashtable[states.Length];
			for(int i=0; i<states.Length; i++)
				saved[i] = (Hashtable)states[i].values.Clone();
		}
		public void Apply()
		{
			StateSet[] states = device.States();
			for(int i=0; i<states.Length; i++)
				states[i].values = (Hashtable)saved[i].Clone();
		}
		public void Dispose() {}
	}

	public class Device : IDisposable
	{
		public event EventHandler DeviceLost;
		public event EventHandler DeviceReset;
		public event EventHandler Disposing;

		public Transforms Transform = new Transforms();
		public RenderStates RenderState = new RenderStates();
		public TextureStage[] TextureState = new TextureStage[8];
		public SamplerStage[] SamplerState = new SamplerStage[8];
		public Light[] Lights = new Light[8];
		public Material Material;
		public IndexBuffer Indices;
		public VertexFormats VertexFormat;
		public Surface DepthStencilSurface;

		Surface renderTarget;
		Texture[] textures = new Texture[8];
		VertexBuffer streamSource;
		int streamOffset;

		// The back buffer, render target 0 at first, is the size of the window's client area.
		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			Size size = renderWindow.ClientSize;
			renderTarget = new Surface(size.Width, size.Height, presentationParameters[0].BackBufferFormat);
			DepthStencilSurface = new Surface(size.Width, size.Height, Format.X8R8G8B8);
			for(int i=0; i<8; i++)
			{
				TextureState[i] = new TextureStage();
				SamplerState[i] = new SamplerStage();
				Lights[i] = new Light();
			}
		}

		internal StateSet[] States()
		{
			ArrayList states = new ArrayList();
			states.Add(RenderState);
			states.AddRange(TextureState);
			states.AddRange(SamplerState);
			return (StateSet[])states.ToArray(typeof(StateSet));
		}

		public Viewport Viewport
		{
			get
			{
				Viewport v;
				v.Width = renderTarget.Description.Width;
				v.Height = renderTarget.Description.Height;
				return v;
			}
		}

		public Surface CreateRenderTarget(int width, int height, Format format, MultiSampleType multiSample, int multiSampleQuality, bool lockable)
		{ return new Surface(width, height, format); }
		public Surface GetRenderTarget(int renderTargetIndex) { return renderTarget; }
		public void SetRenderTarget(int renderTargetIndex, Surface target) { renderTarget = target; }

		public void SetTexture(int stage, Texture texture) { textures[stage] = texture; }
		public Texture GetTexture(int stage) { return textures[stage]; }
		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			streamSource = streamData;
			streamOffset = offsetInBytes;
		}
		public VertexBuffer GetStreamSource(int streamNumber, out int offsetInBytes)
		{
			offsetInBytes = streamOffset;
			return streamSource;
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { Clear(flags, color.ToArgb(), zdepth, stencil); }
		public void Clear(ClearFlags flags, int color, float zdepth, int stencil)
		{
			// Only the target is filled. Depth and stencil are ignored, unlike Direct3D, which
			// clears them too when their flags are set.
			if((flags & ClearFlags.Target) != 0)
				renderTarget.Fill(color);
		}

		public void BeginScene() {}
		public void EndScene() {}
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) {}
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) {}
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) {}
		public void Present() {}
		/// <summary>
		/// Never reports a lost device, unlike Direct3D, which throws when the device is lost or
		/// needs a reset.
		/// </summary>
		public void TestCooperativeLevel() {}

		/// <summary>
		/// The new parameters are ignored and the back buffer keeps its size, unlike Direct3D,
		/// which rebuilds it from them.
		/// </summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
			if(DeviceLost != null)
				DeviceLost(this, EventArgs.Empty);
			if(DeviceReset != null)
				DeviceReset(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			if(Disposing != null)
				Disposing(this, EventArgs.Empty);
		}
	}
}
