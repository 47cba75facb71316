using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using S3DFileTypes;

namespace ScreenLib
{
	public partial class S3DMeshGroup
	{
		/// <summary>
		/// One vertex for each triangle corner: position and u, v from the corner's vertex, the normal
		/// from its normal index, both into this mesh's own lists from 0.
		/// </summary>
		public S3DMeshGroup(ScreenManager screen, object[] vertexList, object[] normalList, object[] triangleList)
		{
			Vector3[] positions = new Vector3[vertexList.Length];
			for(int i=0; i<positions.Length; i++)
			{
				cf_vertex cv = (cf_vertex)vertexList[i];
				positions[i] = new Vector3(cv.x, cv.y, cv.z);
			}
			S3DMeshVertex[] vertices = new S3DMeshVertex[triangleList.Length * 3];
			int[] indices = new int[vertices.Length];
			collisionTriangles = new S3DTriangle[triangleList.Length];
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
					vertices[k].v = positions[corners[c]];
					vertices[k].normal = new Vector3(cn.x, cn.y, cn.z);
					vertices[k].tu = cv.u;
					vertices[k].tv = cv.v;
					indices[k] = k;
				}
				collisionTriangles[i] = new S3DTriangle(vertices[i * 3].v, vertices[i * 3 + 1].v, vertices[i * 3 + 2].v);
			}
			VB = new ScreenVertexBuffer(typeof(S3DMeshVertex), vertices.Length, screen, 0, S3DMeshVertex.Format, Pool.Managed);
			VB.Fill(vertices);
			IB = new ScreenIndexBuffer(screen, indices.Length, true);
			IB.Fill(indices);

			box = new BoundingBox();
			boundMesh = BoundingSphere(screen, positions, box, out center, out radius);
		}

		/// <summary>
		/// Grows box to hold the points; the sphere is centred on the box and reaches the farthest
		/// point. The skinned mesh groups share it.
		/// </summary>
		internal static Mesh BoundingSphere(ScreenManager screen, Vector3[] points, BoundingBox box, out Vector3 center, out float radius)
		{
			foreach(Vector3 p in points)
				box.AddPoint(p);
			center = box.GetCenter();
			radius = 0;
			foreach(Vector3 p in points)
			{
				float distance = (p - center).Length();
				if(distance > radius)
					radius = distance;
			}
			GraphicsStream gs;
			return Mesh.Sphere(screen.device, radius, 12, 12, out gs);
		}
	}
}
