/*
 * Holds one part of a skinned mesh: a static vertex buffer, a dynamic buffer refilled for each
 * pose, an index buffer and model-space collision triangles. UpdateAnimation moves each base
 * vertex by the cachedMatrix of the bone it names, so the owning mesh's bone matrices must be
 * updated first. DrawSkinned then draws the dynamic buffer, while Draw draws the unposed one.
 * Culling works as for static groups: a bounding-sphere test, refined by per-triangle tests.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using FileLib;
using S4DFileTypes;

namespace ScreenLib
{
	public partial class S4DMeshGroup
	{
		public ScreenVertexBuffer VB;
		public ScreenVertexBuffer DynamicVB;
		public ScreenIndexBuffer IB;
		public int materialIndex;
		public string Name;
        
		/// <summary>
		/// Unposed vertices; workBuffer must be at least as long, and DynamicVB must hold that many
		/// vertices.
		/// </summary>
		public SkinnedVertex[] baseVertices;
		public S4DMeshVertex[] workBuffer;
		public S4DTriangle[] collisionTriangles;
		Mesh boundMesh;
        
		public Vector3 center;
		public float radius;
		public bool Visible(Matrix transform, Frustrum f)
		{
			Vector3 centerPoint = center;
			centerPoint.TransformCoordinate(transform);

			//object entirely within frustrum
			if(f.SphereInFrustrum(centerPoint, radius))
				return true;

			return false;
		}

		public bool AccurateVisibleCheck(Matrix transform, Frustrum f)
		{
			Vector3 centerPoint = center;
			centerPoint.TransformCoordinate(transform);

			//object entirely within frustrum
			if(f.SphereInFrustrum(centerPoint, radius))
			{
				foreach(S4DTriangle t in collisionTriangles)
				{
					Vector3[] points = { t.v0, t.v1, t.v2 };
					points[0].TransformCoordinate(transform);
					points[1].TransformCoordinate(transform);
					points[2].TransformCoordinate(transform);
					if(f.TriangleInFrustrum(points))
						return true;
				}
			}

			return false;
		}
        
		/// <summary>
		/// Moves each base vertex by its bone's cachedMatrix into the work buffer and uploads them to
		/// DynamicVB.
		/// </summary>
		public void UpdateAnimation(S4DMesh mesh)
		{
			//goto the work buffer
			for(int i=0; i<baseVertices.Length; i++)
			{
                workBuffer[i] = baseVertices[i];
				// boneIndex is a position in the mesh's BoneList, which keeps file order.
				Bone b = (Bone)mesh.BoneList[baseVertices[i].boneIndex];
				// TransformCoordinate applies translation and divides by w; TransformNormal drops
				// translation, and the result is not renormalized.
				workBuffer[i].v = Vector3.TransformCoordinate(baseVertices[i].v, b.cachedMatrix);
				workBuffer[i].normal = Vector3.TransformNormal(baseVertices[i].n, b.cachedMatrix);
			}
            
			//update the vertex buffer from the work buffer
			Array a = DynamicVB.VB.Lock(0, 0);
			// The locked array's element type must match workBuffer's for the copy to succeed.
			workBuffer.CopyTo(a,0);
			DynamicVB.VB.Unlock();
		}
        
		public void DrawSkinned(ScreenManager screen)
		{
			//render the updated buffer
			screen.device.SetStreamSource(0, DynamicVB.VB, 0);
			screen.device.Indices = IB.IB;
			screen.device.VertexFormat = S4DMeshVertex.Format;
			// Uses the static buffer's vertex count, so the dynamic buffer is drawn as if it has
			// the same size.
			screen.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VB.Size, 0, IB.Size / 3);
		}
        
		public void Draw(ScreenManager screen)
		{
			screen.device.SetStreamSource(0, VB.VB, 0);
			screen.device.Indices = IB.IB;
			screen.device.VertexFormat = S4DMeshVertex.Format;
			screen.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VB.Size, 0, IB.Size / 3);
		}

		public void DrawBoundingSphere(ScreenManager screen)
		{
			screen.Push();
			screen.MultiplyMatrix(Matrix.Translation(center));
			//set textureless rendering
			screen.device.SetTexture(0, null);
			// Wireframe with no texture shows the sphere as an outline; Solid is restored
			// afterwards.
			screen.device.RenderState.FillMode = FillMode.WireFrame;
			//do the silly draw
			boundMesh.DrawSubset(0);
			//reset back to solid
			screen.device.RenderState.FillMode = FillMode.Solid;
			screen.Pop();
		}
	}
}
