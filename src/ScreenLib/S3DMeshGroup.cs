/*
 * Holds one drawable part of a static mesh: its Direct3D vertex and index buffers, a material
 * index and a CPU-side copy of its triangles for culling and ray tests. Both visibility checks
 * first move the bounding-sphere center by the caller's transform, and the accurate check tests
 * triangles only after the sphere passes. Draw binds the buffers and issues one indexed
 * triangle-list call. DrawBoundingSphere wraps a wireframe draw in a push and pop of the screen's
 * matrix stack.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using FileLib;
using S3DFileTypes;

namespace ScreenLib
{
	public partial class S3DMeshGroup
	{
		public ScreenVertexBuffer VB;
		public ScreenIndexBuffer IB;
		public int materialIndex;
		/// <summary>
		/// Kept in model space; every test applies the caller's transform to copies of the
		/// vertices.
		/// </summary>
		public S3DTriangle[] collisionTriangles;
		Mesh boundMesh;
        
		public Vector3 center;
		public float radius;
		public BoundingBox box;

		/// <summary>
		/// Only the center is transformed; radius is used unchanged, even if the transform scales.
		/// </summary>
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
				// Returns on the first triangle found inside, so a group whose sphere passes but
				// whose triangles all fall outside still returns false.
				foreach(S3DTriangle t in collisionTriangles)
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
		/// Works in the group's own space: origin and direction are not transformed, and any hit
		/// returns true without its distance.
		/// </summary>
		public bool PhotonCollision(Vector3 origin, Vector3 direction)
		{
			IntersectInformation iInfo = new IntersectInformation();
			foreach(S3DTriangle t in collisionTriangles)
				if(Geometry.IntersectTri(t.v0, t.v1, t.v2, origin, direction, out iInfo))
					return true;
            
			return false;
		}
        
		//get raw vertex/index data
		public Vector3[] GetRawVertexData()
		{
			// Lock(0, 0) locks the whole buffer, and it must be unlocked before the device draws
			// from it again.
			S3DMeshVertex[] smv = (S3DMeshVertex[])VB.VB.Lock(0, 0);
			Vector3[] ret = new Vector3[smv.Length];
            
			for(int i=0; i<smv.Length; i++)
				ret[i] = smv[i].v;
            
			VB.VB.Unlock();
            
			return ret;
		}
        
		public short[] GetRawIndexData()
		{
			// The index buffer is read as 32-bit ints and each index is narrowed to short, so an
			// index above 32767 wraps negative.
			int[] raw = (int[])IB.IB.Lock(0, 0);
			short[] ret = new short[raw.Length];
            
			for(int i=0; i<raw.Length; i++) 
				ret[i] = (short)raw[i];
            
			IB.IB.Unlock();
            
			return ret;
		}
        
		//drawing
		public void Draw(ScreenManager screen)
		{
			if(VB==null)
				return;
			screen.device.SetStreamSource(0, VB.VB, 0);
			screen.device.Indices = IB.IB;
			screen.device.VertexFormat = S3DMeshVertex.Format;
			// Triangle count is index count divided by 3, so 36 indices draw 12 triangles.
			screen.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VB.Size, 0, IB.Size / 3);
		}

		public void DrawBoundingSphere(ScreenManager screen)
		{
			screen.Push();
			screen.MultiplyMatrix(Matrix.Translation(center));
			//set textureless rendering
			screen.device.SetTexture(0, null);
			screen.device.RenderState.FillMode = FillMode.WireFrame;
			//do the silly draw
			boundMesh.DrawSubset(0);
			//reset back to solid
			screen.device.RenderState.FillMode = FillMode.Solid;
			screen.Pop();
		}
	}
}
