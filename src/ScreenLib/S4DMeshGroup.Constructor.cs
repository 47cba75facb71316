using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using S4DFileTypes;

namespace ScreenLib
{
	public partial class S4DMeshGroup
	{
		/// <summary>
		/// One skinned vertex for each triangle corner, as in the static mesh, with the bone of the
		/// corner's vertex. A mesh with no vertices leaves the buffers' VB and IB null.
		/// </summary>
		public S4DMeshGroup(ScreenManager screen, object[] vertexList, object[] normalList, object[] triangleList)
		{
			Vector3[] positions = new Vector3[vertexList.Length];
			for(int i=0; i<positions.Length; i++)
			{
				cf_vertex cv = (cf_vertex)vertexList[i];
				positions[i] = new Vector3(cv.x, cv.y, cv.z);
			}
			baseVertices = new SkinnedVertex[triangleList.Length * 3];
			workBuffer = new S4DMeshVertex[baseVertices.Length];
			int[] indices = new int[baseVertices.Length];
			collisionTriangles = new S4DTriangle[triangleList.Length];
			for(int i=0; i<triangleList.Length; i++)
			{
				cf_triangle t = (cf_triangle)triangleList[i];
				int[] corners = { t.v1, t.v2, t.v3 };
				int[] normals = { t.n1, t.n2, t.n3 };
				for(int c=0; c<3; c++)
				{
					int k = i * 3 + c;
					cf_vertex cv = (cf_vertex)vertexList[corners[c]];
					cf_normal cn = (cf_normal)normalList[normals[c]];
					baseVertices[k].v = positions[corners[c]];
					baseVertices[k].n = new Vector3(cn.x, cn.y, cn.z);
					baseVertices[k].tu = cv.u;
					baseVertices[k].tv = cv.v;
					baseVertices[k].boneIndex = cv.BoneIndex;
					workBuffer[k] = baseVertices[k];
					indices[k] = k;
				}
				collisionTriangles[i] = new S4DTriangle(baseVertices[i * 3].v, baseVertices[i * 3 + 1].v, baseVertices[i * 3 + 2].v);
			}
			VB = new ScreenVertexBuffer(typeof(S4DMeshVertex), workBuffer.Length, screen, 0, S4DMeshVertex.Format, Pool.Managed);
			VB.Fill(workBuffer);
			// UpdateAnimation writes the moved vertices here each frame.
			DynamicVB = new ScreenVertexBuffer(typeof(S4DMeshVertex), workBuffer.Length, screen, Usage.Dynamic | Usage.WriteOnly, S4DMeshVertex.Format, Pool.Default);
			IB = new ScreenIndexBuffer(screen, indices.Length, true);
			IB.Fill(indices);

			boundMesh = S3DMeshGroup.BoundingSphere(screen, positions, new BoundingBox(), out center, out radius);
		}
	}
}
