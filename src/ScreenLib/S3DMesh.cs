/*
 * Loads a mesh file into drawable groups and materials, then draws, culls and ray-tests it as one
 * object. The constructor reads a header, then for each mesh a descriptor followed by its vertex,
 * normal and triangle records, then for each material a record and two 256-byte name fields. While
 * reading, it grows a bounding box and averages the group centres, and afterwards it derives a
 * bounding radius. The visibility and ray tests succeed as soon as any group passes. Draw sets
 * shared sampler and stage states, then each group's material, then draws that group.
 */
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using FileLib;
using S3DFileTypes;

namespace ScreenLib
{
    public class S3DMesh
    {
        public ArrayList meshGroup;
        public S3DMaterial[] materialList;
        public string fileName;
        public ScreenManager screen = null;
		protected Vector3 center;
		protected float radius;
		protected BoundingBox box = new BoundingBox();
		public BoundingBox Box { get { return box; } }
		public Vector3 Center { get { return center; } }
		public float BoundingRadius { get { return radius; } }
        
		public S3DMesh(ScreenManager screenRef, string filename)
		{
			screen = screenRef;
            FileStream str = File.OpenRead(filename);
            
			//read order from file - should be mesh header, mesh, normals, triangles, first mesh, second mesh, mesh header etc.... material list last with all texture indices pointing correctly

			//mesh header
			cf_header_t header = (cf_header_t)FileSerializer.ReadStruct(str, typeof(cf_header_t));

			//correct header?
			if(header.ID != 0x31443353)
			{
				str.Close();
				throw new FileLoadException("Bad file type ID", filename);
			}
            
			//creating the meshlist
			meshGroup = new ArrayList();
			// Sized from the header. The materials themselves are read only after all meshes.
			materialList = new S3DMaterial[header.MaterialCount];
                    
			for(int meshIndex = 0; meshIndex < header.MeshCount; meshIndex++)
			{
				cf_mesh meshDesc = (cf_mesh)FileSerializer.ReadStruct(str, typeof(cf_mesh));
				// All three record lists are read even for a mesh with no vertices, which keeps
				// the stream lined up with the next mesh.
				object[] vertexList = FileSerializer.ReadStruct(str, typeof(cf_vertex), meshDesc.nVertices);
				object[] normalList = FileSerializer.ReadStruct(str, typeof(cf_normal), meshDesc.nNormals);
				object[] triangleList = FileSerializer.ReadStruct(str, typeof(cf_triangle), meshDesc.nTriangles);
                
				if(vertexList.Length>0)
				{
					S3DMeshGroup mg = new S3DMeshGroup(screen, vertexList, normalList, triangleList);
					mg.materialIndex = meshDesc.material;
					// The mesh's box is the union of the kept groups' boxes. center sums their
					// centres until it is divided below.
					box.AddBox(mg.box);
					center += mg.center;
					meshGroup.Add(mg);
				}
			}

			// The divisor is the number of groups kept, so skipped empty meshes do not pull the
			// center toward the origin. With no groups kept the center stays at the origin.
			if(meshGroup.Count>0)
				center *= 1.0f/meshGroup.Count;
            
			for(int materialIndex = 0; materialIndex < header.MaterialCount; materialIndex++)
			{
				cf_material material = (cf_material)FileSerializer.ReadStruct(str, typeof(cf_material));

				// Each name field is 256 bytes, read up to its first zero byte with each byte
				// taken as one char. A field with no zero byte yields all 256 characters.
				byte[] materialTextureBuf = new byte[256];
                
				str.Read(materialTextureBuf, 0, 256);
				string materialTexture = "";
                
                
				for(int i = 0; i < 256; i++)
				{
					if(materialTextureBuf[i]==0)
					{
						break;
					}
					materialTexture += (char)(materialTextureBuf[i]);
				}
                
				// The second field holds the alpha texture name.
				str.Read(materialTextureBuf, 0, 256);
				string materialAlphaTexture = "";
				for(int i = 0; i < 256; i++)
				{
					if(materialTextureBuf[i]==0)
					{
						break;
					}
					materialAlphaTexture += (char)(materialTextureBuf[i]);
				}
                       
				materialList[materialIndex] = new S3DMaterial(screen, filename, materialTexture, materialAlphaTexture, material);
			}

			// The radius is the largest value of the distance from the mesh centre to a group's
			// centre plus that group's radius, so the sphere encloses every group's sphere. Groups
			// centred at 0 and 4 on X, each with radius 1, give centre 2 and radius 3.
			Vector3 diff = new Vector3();
			radius = 0;
			for(int i=0; i<meshGroup.Count; i++)
			{
				diff = ((S3DMeshGroup)meshGroup[i]).center - center;
				float rad = diff.Length() + ((S3DMeshGroup)meshGroup[i]).radius;
				if(rad>radius)
					radius = rad;
			}
            
			str.Close();
		}

		public bool Visible(Matrix transform, Frustrum f)
		{
			foreach(S3DMeshGroup m in meshGroup)
				if(m.Visible(transform, f))
					return true;

			return false;
		}
        
		public bool AccurateVisibleCheck(Matrix transform, Frustrum f)
		{
			foreach(S3DMeshGroup m in meshGroup)
				if(m.AccurateVisibleCheck(transform, f))
					return true;

			return false;

		}

		/// <summary>
		/// m is a struct copy, so inverting it leaves the caller's matrix untouched. Both origin
		/// and origin+direction are moved into mesh space, and their difference becomes the new
		/// direction, so any scaling in m also changes its length.
		/// </summary>
		public bool PhotonCollision(Matrix m, Vector3 origin, Vector3 direction)
		{
			//load the inverse transform of the object in mesh space
			m.Invert();
			Vector3 endPoint = origin + direction;
			origin.TransformCoordinate(m);
			endPoint.TransformCoordinate(m);

			foreach(S3DMeshGroup mg in meshGroup)
				if(mg.PhotonCollision(origin, endPoint - origin))
					return true;

			return false;
		}
        
		public ArrayList GetRawVertices()
		{
			ArrayList ret = new ArrayList();

			foreach(S3DMeshGroup mg in meshGroup)
				ret.AddRange(mg.GetRawVertexData());
            
			return ret;
		}
        
		/// <summary>
		/// Each group's indices are offset by the summed VB.Size of the groups before it, matching
		/// the order used by GetRawVertices. The sum is cast to short, so offsets past 32767 wrap.
		/// </summary>
		public ArrayList GetRawIndices()
		{
			ArrayList ret = new ArrayList();
            
			int curbase = 0;
            
			foreach(S3DMeshGroup mg in meshGroup)
			{
				short[] indices = mg.GetRawIndexData();
				for(int i=0; i<indices.Length; i++)
					ret.Add((short)(indices[i] + curbase));
                
				curbase += mg.VB.Size;
			}
			return ret;
		}

		//drawing
		public void Draw() { Draw(false, true); }
		public void Draw(bool showBoundingSphere) { Draw(showBoundingSphere, true); }
		/// <summary>
		/// With allowStateChanges false, device state is left alone and only each group's texture
		/// is bound through SetTexture. With true, it sets linear filtering, texture-times-diffuse
		/// colour and alpha, stage 1 off, counter-clockwise culling and an alpha test at 0x40, then
		/// full material states for each group.
		/// </summary>
		public void Draw(bool showBoundingSphere, bool allowStateChanges)
		{
			if(allowStateChanges)
			{
				screen.device.SamplerState[0].MagFilter = TextureFilter.Linear;
				screen.device.SamplerState[0].MinFilter = TextureFilter.Linear;
				screen.device.SamplerState[0].MipFilter = TextureFilter.Linear;

				screen.device.TextureState[0].ColorOperation = TextureOperation.Modulate;
				screen.device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
				screen.device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
				screen.device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
				screen.device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
				screen.device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
				screen.device.TextureState[1].ColorOperation = TextureOperation.Disable;
				screen.device.TextureState[1].AlphaOperation = TextureOperation.Disable;

				//Render States
				screen.device.RenderState.CullMode = Cull.CounterClockwise;
				screen.device.RenderState.AlphaBlendEnable = false;
				screen.device.RenderState.AlphaTestEnable = true;
				screen.device.RenderState.ReferenceAlpha = 0x40;
			}
			for(int i=0; i<meshGroup.Count; i++)
			{
				// A group with material index -1 keeps whatever texture and material are already
				// bound.
				if(materialList.Length>0)
				{
					int mi = ((S3DMeshGroup)meshGroup[i]).materialIndex;
					if(mi != -1)
						if(allowStateChanges)
							materialList[mi].SetRenderStates(screen);
						else
							materialList[mi].SetTexture(screen);
				}

				// The blue material is set after the group's own material, so it replaces that
				// material for this group.
				if(showBoundingSphere)
				{
					Material blueColor = new Material();
					blueColor.Ambient = Color.FromArgb(0,0,255);
					blueColor.Diffuse = Color.Blue;
					screen.device.Material = blueColor;
				}
                
				((S3DMeshGroup)meshGroup[i]).Draw(screen);
			}
		}
	}
}
