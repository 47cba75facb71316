/*
 * Wraps one Direct3D 9 device created on a Windows Forms control and layers rendering helpers over
 * it. The constructor builds a hardware device with windowed present parameters, hooks its lost
 * and reset events, creates the texture, mesh and imposter managers, sets all matrix stacks to
 * identity and captures the starting render state. World, view and projection are each kept in a
 * MatrixStack, and every push, pop or load copies the new top onto the device transform.
 * BeginScene pushes all three stacks and EndScene pops them, so calls must be paired. A lost
 * device is flagged from Present or the DeviceLost event, and BadDevice tries to recover it before
 * each use.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
    /// <summary>
    /// ScreenManager deals with the higher level concepts of rendering.
    /// 
    /// </summary>
    public class ScreenManager
    {
        #region member variables

        //these settings facilitate the creation of Projection Matrices used by the renderer
        float nearClip=1.0f;
        /// <summary>
        /// nearClip, farClip and FOV are only turned into a projection by RestorePerspective, so
        /// changing them takes effect through SetFov or SetViewDistance.
        /// </summary>
        float farClip=1000.0f;
        float FOV=(float)(Math.PI/3);//60 degree FOV

        //the actual Direct3D device
        protected Microsoft.DirectX.Direct3D.Device d3ddevice;
	
        //value for renderTarget
        private Surface renderTarget = null;
        /// <summary>
        /// Filled only by SaveRenderTarget; until it runs, both surfaces are null and
        /// RestoreRenderTarget would set null targets.
        /// </summary>
        private Surface depthTargetSurface = null;

        //needed to determine fulscreen collision
        private System.Windows.Forms.Control form;
        
        //device presentation parameters
        public PresentParameters currentParams = null;
        /// <summary>
        /// currentParams is what AttemptRecovery passes to Reset; the constructor points it at
        /// windowedParams.
        /// </summary>
        public PresentParameters fullscreenParams = new PresentParameters();
        public PresentParameters windowedParams = new PresentParameters();
	
        //booleans to control vsync and full screen
        public bool fullscreen = false;  

        //object to hold effects
        protected EffectPool     effectPool;        

        //variables for collecting data and debuging polygon output
        public int polygonsDrawn = 0;
        
        //debugging font
        public Microsoft.DirectX.Direct3D.Font debugFont;
        public System.Drawing.Font winFont;

        //bool for determining whether the device is in a valid state
        public bool deviceLost;

        //created by the ScreenManager class
        public TextureManager TM=null;
        /// <summary>
        /// These managers receive this ScreenManager, so they are built only after the device
        /// exists.
        /// </summary>
        public MeshManager MM=null;
        public ImposterManager IM=null;

        public RenderToSurface rs;

        //geometry control structures

        //stack to keep track of render states
        //(text, materials, backface culling, etc)
        private Stack renderStateStack=new Stack();
        
        //several stacks for easy matrix manipulation
        private MatrixStack worldStack=new MatrixStack();
        /// <summary>
        /// Each stack's Top is what the Update*Transform methods copy to the device; changing a
        /// stack directly, or swapping one in through its property, leaves the device transform
        /// unchanged until the matching Update call.
        /// </summary>
        private MatrixStack viewStack=new MatrixStack();
        private MatrixStack projectionStack=new MatrixStack();

        //math-lib frustrum to facilitate culling
        public MathLib.Frustrum frustrum;

        /// <summary>
        /// Most members reach the device through this property rather than the d3ddevice field.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device device
        {
            get{return d3ddevice;}
        }
        public float FieldOfVision
        {
            get{return FOV;}
        }
        public float NearClip
        {
            get{return nearClip;}
        }
        public float FarClip
        {
            get{return farClip;}
        }   
        /// <summary>
        /// Width and Height come from the device's current viewport, not from the control's client
        /// size.
        /// </summary>
        public int Width
        {
            get{return device.Viewport.Width;}
        }
        public int Height
        {
            get{return device.Viewport.Height;}
        }
       
        //poorly implemented (shady @ best)
        public Microsoft.DirectX.Direct3D.EffectPool FXPool
        {
            get{return effectPool;}
        }

        //stack properties
        public MatrixStack WorldStack
        {
            // Replacing a stack does not write its Top to the device; call UpdateWorldTransform
            // (or the view or projection one) afterward.
            set{worldStack=value;}
            get{return worldStack;}
        }
        public MatrixStack ViewStack
        {
            set{viewStack=value;}
            get{return viewStack;}
        }
        public MatrixStack ProjectionStack
        {
            set{projectionStack=value;}
            get{return projectionStack;}
        }
        #endregion
        public ScreenManager(System.Windows.Forms.Control win)
        {
            form=win;//needed for fullscreen mode (not currently done)

            //this is the set of device parameters that allows for the
            //more robust (and strict) termination process used for debug
            try{
                // Immediate presentation lets Present run without waiting for vertical retrace;
                // D24S8 gives a 24-bit depth buffer plus the 8-bit stencil that the three-argument
                // Clear writes to.
                windowedParams.Windowed = true;
                windowedParams.DeviceWindow=win;
                windowedParams.PresentationInterval=Microsoft.DirectX.Direct3D.PresentInterval.Immediate;
                windowedParams.SwapEffect=Microsoft.DirectX.Direct3D.SwapEffect.Discard;
                windowedParams.EnableAutoDepthStencil=true;
                windowedParams.BackBufferFormat=Format.X8R8G8B8;
                windowedParams.AutoDepthStencilFormat=Microsoft.DirectX.Direct3D.DepthFormat.D24S8;

                // Setup device
                d3ddevice=new Device(0,
                    Microsoft.DirectX.Direct3D.DeviceType.Hardware,
                    win,
                    CreateFlags.HardwareVertexProcessing,
                    windowedParams	//passed by reference?
                    );

                // Recording the parameters used at creation lets AttemptRecovery reset the device
                // to the same configuration.
                currentParams = windowedParams;
           }
            catch (Microsoft.DirectX.DirectXException exc)
            {System.Diagnostics.Debug.WriteLine("OH SHIT, DEVICE INIT FAILED");
                    throw exc;
            }       

            // The lost handler only sets a flag; the actual recovery happens later in BadDevice,
            // on the caller's thread of rendering.
            device.DeviceLost+=new EventHandler(InvalidateDeviceObjects);
            device.DeviceReset+=new EventHandler(RestoreDeviceObjects);

            //control objects
            TM=new TextureManager(this);
			// Each manager gets this instance so it can reach the device through the device
			// property.
			MM=new MeshManager(this);
            IM=new ImposterManager(this);

            // One effect pool is shared for the lifetime of this manager and handed out through
            // FXPool.
            effectPool=new EffectPool();

            //set initial matrices to identity
            worldStack.LoadIdentity();
            // All three stacks start at identity, but the device transforms are not written here,
            // only on the next push, pop, load or Update call.
            viewStack.LoadIdentity();
            projectionStack.LoadIdentity();

            //set the state to standard
            PushState();

            // The frustum is built from the client area size at construction; later size changes
            // are not passed to it here.
            frustrum=new MathLib.Frustrum(d3ddevice,
                new Vector3(0,0,0),
                0.0f,
                0.0f,
                win.ClientRectangle.Width,
                win.ClientRectangle.Height);
        }

        /// <summary>
        /// Only flags the loss; drawing code is expected to check BadDevice, which then drives
        /// recovery.
        /// </summary>
        public void InvalidateDeviceObjects(object sender,EventArgs e)
        {
            deviceLost=true;
            System.Diagnostics.Debug.WriteLine("Device lost");

        }
        /// <summary>
        /// Clears the flag and forces a full garbage collection after each reset.
        /// </summary>
        public void RestoreDeviceObjects(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Device restored");
            deviceLost=false;
            GC.Collect();
        }

        #region pipline maniuplation
        //change perspective functions
        public void SetFov(float fov)
        {
            // The angle is in radians, as PerspectiveFovLH expects, and the projection is rebuilt
            // at once.
            FOV=fov;
            RestorePerspective();
        }
        public void SetFov(float fov, float nearclip, float farclip)
        {
            nearClip=nearclip;
            farClip=farclip;
            FOV=fov;
            RestorePerspective();
        }

        /// <summary>
        /// Changes only the far plane; the near plane and field of view keep their values.
        /// </summary>
        public void SetViewDistance(float distance)
        {
            farClip=distance;
            RestorePerspective();
        }

        public void RestorePerspective()
        {
            // Aspect is viewport width over height as a float, so an 800x600 viewport gives 1.333;
            // the matrix replaces the top of the projection stack, so any projection loaded at
            // that level is overwritten.
            Matrix m=Matrix.PerspectiveFovLH(FOV, (float)device.Viewport.Width/device.Viewport.Height , 
													nearClip, farClip);
            LoadProjectionMatrix(m);
        }

        public void UpdateFrustrum(Vector3 position)
        {
            frustrum.UpdateFrustrum(device);
        }

        //graphics pipeline functions
        public void UpdateWorldTransform()
        {device.Transform.World=worldStack.Top;}
        /// <summary>
        /// The three Update methods copy a stack's top to the device; every push, pop and load
        /// below calls the matching one so the device never lags the stack.
        /// </summary>
        public void UpdateViewTransform()
        {device.Transform.View=viewStack.Top;}
        public void UpdateProjectionTransform()
        {device.Transform.Projection=projectionStack.Top;}

        /// <summary>
        /// A MatrixStack push duplicates the current top, so later loads or multiplies can be
        /// undone by the matching pop.
        /// </summary>
        public void PushView()
        {viewStack.Push(); UpdateViewTransform();}
        public void PopView()
        {viewStack.Pop(); UpdateViewTransform();}
        public void LoadViewMatrix(Matrix m)
        {viewStack.LoadMatrix(m); UpdateViewTransform();}

        public void PushProjection()
        {projectionStack.Push();UpdateProjectionTransform();}
        public void PopProjection()
        {projectionStack.Pop();UpdateProjectionTransform();}
        public void LoadProjectionMatrix(Matrix m)
        {projectionStack.LoadMatrix(m);UpdateProjectionTransform();}
        
        /// <summary>
        /// Bone.Draw wraps each bone in Push, LoadMatrix and Pop, so every Push here must be
        /// matched by a Pop or the world stack keeps growing.
        /// </summary>
        public void Push()
	    {worldStack.Push();UpdateWorldTransform();}
	
	    public void Pop()
        {worldStack.Pop();UpdateWorldTransform();}

        public void MultiplyMatrix(Matrix m)
        {worldStack.MultiplyMatrix(m);UpdateWorldTransform();}

        public void LoadMatrix(Matrix m)
	    {worldStack.LoadMatrix(m);UpdateWorldTransform();}

	    public void LoadIdentity()
	    {worldStack.LoadIdentity();UpdateWorldTransform();}

	    //poorly designed right now, 'decompression' of state-blocks might take unecessary time
        public void PushState()
        {
            // StateBlockType.All captures every device state; each PushState must be matched by a
            // PopState, and popping an empty stack throws InvalidOperationException from
            // Stack.Pop.
            StateBlock block;         
            block=new StateBlock(device,StateBlockType.All);
            block.Capture();
            renderStateStack.Push(block);
        }
        /// <summary>
        /// Applying the block restores the device to the captured state, and disposing it frees the
        /// block, so each one can be popped only once.
        /// </summary>
        public void PopState()
        {
            //decompress render state
            StateBlock block=(StateBlock)renderStateStack.Pop();
            block.Apply();
            block.Dispose();
        }


        /// <summary>
        /// A null texture unbinds the stage, so later draws on that stage sample no texture.
        /// </summary>
        public void SetTexture(int stage, ScreenTexture t)
        {
            if (t==null)//when does this happen, when t is not initialized
                device.SetTexture(stage,null);
            else
                device.SetTexture(stage,t.DXT);
        }

        /// <summary>
        /// Pushing all three stacks first means transforms changed during the frame are discarded
        /// by EndScene; the primitive counter starts again at zero for the frame.
        /// </summary>
        public void BeginScene()
        {
            Push();
            PushView();
            PushProjection();

            device.BeginScene();
            polygonsDrawn=0;
        }

        /// <summary>
        /// Pops the stacks after the device scene ends, and each pop writes the restored top back
        /// to the device.
        /// </summary>
        public void EndScene()
        {
            device.EndScene();
            Pop();
            PopView();
            PopProjection();
        }
        #endregion
        /// <summary>
        /// Returns true when there is no device, or when it is flagged lost and one recovery
        /// attempt did not clear the flag; for example after Present catches DeviceLostException,
        /// the next call tries TestCooperativeLevel and reports false only if that or a Reset
        /// succeeds.
        /// </summary>
        public bool BadDevice()
        {
            if (device==null)
                return true;
            else
            {
                if (deviceLost)
                    AttemptRecovery();
                if (deviceLost)
                    return true;
                else
                    return false;
            }
        }

        protected void AttemptRecovery()
        {
		    // TestCooperativeLevel throws DeviceLostException while the device cannot be used yet
		    // and DeviceNotResetException once it can be reset; no exception means it is usable
		    // again.
		    try{
			    // Test the cooperative mode to see if we're lost
			    device.TestCooperativeLevel();
                deviceLost=false;
		    }catch(Microsoft.DirectX.Direct3D.DeviceLostException)
            {
			    // Device is lost and cannot be reset yet
		    }catch(Microsoft.DirectX.Direct3D.DeviceNotResetException)
            {
			    // Device is lost, not restored yet. Attempt to reset
			    try{
				    //attempt to reset
				    device.Reset(new PresentParameters[] {currentParams} );
				    //we're rich!
				    deviceLost=false;
				    System.Diagnostics.Debug.WriteLine("Device successfully reset");
			    }catch(Microsoft.DirectX.Direct3D.DeviceLostException){
				    // still lost, try again later
			    }
		    }
	    }
        
        //not used, since render target saving is not state data
        public void SaveRenderTarget()
        {
            // Stores render target 0 and the depth-stencil surface so RestoreRenderTarget can put
            // them back after LoadRenderTarget redirects drawing.
            renderTarget = device.GetRenderTarget(0);
            depthTargetSurface = device.DepthStencilSurface;
        }
        public void RestoreRenderTarget()
        {
            device.SetRenderTarget(0,renderTarget);
            device.DepthStencilSurface = depthTargetSurface;
        }
        public void LoadRenderTarget(ScreenTexture t)
        {LoadRenderTarget(t,null);}
        public void LoadRenderTarget(ScreenTexture t, ScreenTexture depthstencil)
        {
            // Draws go to level 0 of the texture, which must have been created as a render target;
            // the depth-stencil is replaced only when one is given, and Direct3D 9 needs it to be
            // at least as large as the target.
            device.SetRenderTarget(0,t.DXT.GetSurfaceLevel(0));
            if (depthstencil!=null)
                device.DepthStencilSurface=depthstencil.DXT.GetSurfaceLevel(0);
            
        }

        //these could all be state block calls
        public void SetDefaultTextureState()
        {
            // Stage 0 multiplies texture colour and alpha by the vertex diffuse value, and
            // disabling stage 1 stops the texture cascade after one stage.
            device.TextureState[0].ColorOperation=TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1=TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2=TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation=TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1=TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2=TextureArgument.Diffuse;
            device.TextureState[1].ColorOperation=TextureOperation.Disable;
            device.TextureState[1].AlphaOperation=TextureOperation.Disable;
        }

        #region draw calls

        //debug for software
        public void Clear(Color color)//Clear frame buffer to section color
        {device.Clear(ClearFlags.Target, color.ToArgb(), 1.0f, 0);}

        /// <summary>
        /// Clears colour and depth; z is the depth written, with 1.0 being the far end of the depth
        /// range.
        /// </summary>
        public void Clear(Color color, float z)
        {device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, color.ToArgb(), z, 0);}

        /// <summary>
        /// The stencil value is written into the D24S8 depth-stencil created with the device.
        /// </summary>
        public void Clear(Color color, float z, int stencil)
        {device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, color.ToArgb(), z, stencil);}

        public void DrawSprite(int x, int y, ScreenTexture t)
        {DrawSprite(x,y,t.DXT);}
        public void DrawSprite(int x, int y, Microsoft.DirectX.Direct3D.Texture DXT)
        {
            // SelectArg1 takes colour and alpha from the texture alone, so the white vertex colour
            // has no effect; these texture states stay set after the call.
            device.SetTexture(0,DXT);
            device.TextureState[0].ColorOperation=TextureOperation.SelectArg1;
            device.TextureState[0].ColorArgument1=TextureArgument.TextureColor;
            device.TextureState[0].AlphaOperation=TextureOperation.SelectArg1;
            device.TextureState[0].AlphaArgument1=TextureArgument.TextureColor;
            device.TextureState[1].ColorOperation=TextureOperation.Disable;
            device.TextureState[1].AlphaOperation=TextureOperation.Disable;

            // Rhw of 1 marks the vertices as already transformed, so the world, view and
            // projection matrices are bypassed and X and Y are pixel positions.
            CustomVertex.TransformedColoredTextured[] v = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[4];
            // The quad takes the size of texture level 0: a 64x32 texture drawn at (10,20) covers
            // x 10 to 74 and y 20 to 52.
            SurfaceDescription surfacedesc=DXT.GetLevelDescription(0);
            v[0].X = x;
            v[0].Y = y;
            v[0].Z = 0.5f;
            v[0].Rhw = 1.0f;
            v[0].Tu=0.0f;
            v[0].Tv=0.0f;
            v[0].Color=System.Drawing.Color.FromArgb(255,255,255,255).ToArgb();
            
            v[1].X = x+surfacedesc.Width;
            v[1].Y = y; 

            v[1].Z = 0.5f;
            v[1].Rhw = 1.0f;
            v[1].Tu=1.0f;
            v[1].Tv=0.0f;
            v[1].Color=System.Drawing.Color.FromArgb(255,255,255,255).ToArgb();

            v[2].X = x; 
            v[2].Y = y+surfacedesc.Height; 
            v[2].Z = 0.5f;
            v[2].Rhw = 1.0f;
            v[2].Tu=0.0f;
            v[2].Tv=1.0f;
            v[2].Color=System.Drawing.Color.FromArgb(255,255,255,255).ToArgb();

            v[3].X = x+surfacedesc.Width; 
            v[3].Y = y+surfacedesc.Height; 
            v[3].Z = 0.5f;
            v[3].Rhw = 1.0f;
            v[3].Tu=1.0f;
            v[3].Tv=1.0f;
            v[3].Color=System.Drawing.Color.FromArgb(255,255,255,255).ToArgb();
            
            device.VertexFormat=CustomVertex.TransformedColoredTextured.Format;

            // The vertex order top-left, top-right, bottom-left, bottom-right forms a strip of two
            // triangles; these quad helpers do not add to polygonsDrawn, only DrawPrimitives and
            // DrawIndexedPrimitives do.
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip,2,v);
            
        }
        /// <summary>
        /// Stretches the texture over the rectangle, and Modulate multiplies it by c, so c tints
        /// the texture and its alpha scales the texture's alpha.
        /// </summary>
        public void DrawTexture(Rectangle r, Texture DXT, Color c)
        {
            int x,y,w,h;
            x=r.X; y=r.Y;w=r.Width;h=r.Height;
            device.SetTexture(0,DXT);
            device.TextureState[0].ColorOperation=TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1=TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2=TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation=TextureOperation.Modulate;
            device.TextureState[0].AlphaArgument1=TextureArgument.TextureColor;
            device.TextureState[0].AlphaArgument2=TextureArgument.Diffuse;
            device.TextureState[1].ColorOperation=TextureOperation.Disable;
            device.TextureState[1].AlphaOperation=TextureOperation.Disable;

            CustomVertex.TransformedColoredTextured[] v = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[4];
            SurfaceDescription surfacedesc=DXT.GetLevelDescription(0);
            v[0].X = x;
            v[0].Y = y;
            v[0].Z = 0.5f;
            v[0].Rhw = 1.0f;
            v[0].Tu=0.0f;
            v[0].Tv=0.0f;
            v[0].Color=c.ToArgb();
            
            v[1].X = x+w;
            v[1].Y = y; 

            v[1].Z = 0.5f;
            v[1].Rhw = 1.0f;
            v[1].Tu=1.0f;
            v[1].Tv=0.0f;
            v[1].Color=c.ToArgb();

            v[2].X = x; 
            v[2].Y = y+h; 
            v[2].Z = 0.5f;
            v[2].Rhw = 1.0f;
            v[2].Tu=0.0f;
            v[2].Tv=1.0f;
            v[2].Color=c.ToArgb();

            v[3].X = x+w; 
            v[3].Y = y+h; 
            v[3].Z = 0.5f;
            v[3].Rhw = 1.0f;
            v[3].Tu=1.0f;
            v[3].Tv=1.0f;
            v[3].Color=c.ToArgb();
            
            device.VertexFormat=CustomVertex.TransformedColoredTextured.Format;

            device.DrawUserPrimitives(PrimitiveType.TriangleStrip,2,v);
            
        }

        public void DrawRect(Rectangle r, Color c)
        {DrawRect(r.X,r.Y,r.Right,r.Bottom,c);}
        /// <summary>
        /// x2 and y2 are the right and bottom edges, not a width and height, which is why the
        /// Rectangle overload passes Right and Bottom.
        /// </summary>
        public void DrawRect(int x, int y, int x2, int y2, Color c)
        {
            device.SetTexture(0,null);
            device.RenderState.AlphaTestEnable=false;
            device.RenderState.AlphaFunction=Compare.GreaterEqual;
            device.RenderState.ReferenceAlpha=0x20;
            device.RenderState.CullMode=Cull.None;
            // Blending with SourceAlpha and InvSourceAlpha makes c's alpha the opacity, so alpha
            // 128 mixes about half the colour over what is already drawn; culling is off so the
            // strip's winding does not matter, and all these states remain set afterward.
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaBlendOperation = BlendOperation.Add;
            device.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
            device.RenderState.AlphaDestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.BlendOperation = BlendOperation.Add;
            CustomVertex.TransformedColored[] v = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColored[4];
            v[0].X = x;
            v[0].Y = y;
            v[0].Z = 0.5f;
            v[0].Rhw = 1.0f;
            v[0].Color=c.ToArgb();
            
            v[1].X = x2;
            v[1].Y = y; 

            v[1].Z = 0.5f;
            v[1].Rhw = 1.0f;
            v[1].Color=c.ToArgb();

            v[2].X = x; 
            v[2].Y = y2; 
            v[2].Z = 0.5f;
            v[2].Rhw = 1.0f;
            v[2].Color=c.ToArgb();

            v[3].X = x2; 
            v[3].Y = y2; 
            v[3].Z = 0.5f;
            v[3].Rhw = 1.0f;
            v[3].Color=c.ToArgb();
            device.VertexFormat=CustomVertex.TransformedColored.Format;
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip,2,v);
        }

        /// <summary>
        /// Adds the primitive count, not the vertex count, to polygonsDrawn; a triangle list of 30
        /// vertices drawn as 10 primitives adds 10.
        /// </summary>
        public void DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType type, int startVertex, int primitiveCount)
        {
            device.DrawPrimitives(type,startVertex,primitiveCount);
            polygonsDrawn+=primitiveCount;
        }
        public void DrawIndexedPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType type,
            int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
            device.DrawIndexedPrimitives(type,baseVertex,minVertexIndex,numVertices,startIndex,primCount);
            polygonsDrawn+=primCount;
        }

        /// <summary>
        /// On a lost device only the flag is set and polygonsDrawn is not cleared; the next
        /// BadDevice call begins recovery.
        /// </summary>
        public void Present()
        {
		    try{
			    device.Present();
                polygonsDrawn=0;

		    }catch(DeviceLostException)
            {
                deviceLost=true;
            System.Diagnostics.Debug.WriteLine(" DEVICE LOST"  ,"AW HELL NAH");
            }
        }

        #endregion
    }
}
