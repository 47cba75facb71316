/*
 * Loads a skinned model file into mesh groups, materials and a bone hierarchy, and draws it by
 * walking the bones. The constructor reads a header, then for each mesh its description, vertices,
 * normals and triangles, then each material with two fixed 256-byte name fields, and last the
 * bones, strictly in that order. Texture names are resolved against the model file's folder and
 * reserved through the texture manager. Drawing recomputes the bone matrix cache from the root for
 * the current animFrame before the root draws.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using FileLib;
using S4DFileTypes;

namespace ScreenLib
{
	//storage item for the final system
	public struct S4DMeshVertex
	{
		public Vector3 v;
		public Vector3 normal;
		public float tu;
		public float tv;
        
		public S4DMeshVertex(Vector3 _v, Vector3 _n, float _tu, float _tv)
		{
			v = _v;
			normal = _n;
			tu = _tu;
			tv = _tv;
		}
        
		/// <summary>
		/// Copies position, normal and texture coordinates only; the bone index stays on the
		/// skinned vertex and is not sent to the GPU.
		/// </summary>
		public S4DMeshVertex(SkinnedVertex sv)
		{
			v = sv.v;
			normal = sv.n;
			tu = sv.tu;
			tv = sv.tv;
		}
        
		/// <summary>
		/// The flags must describe the fields in declared order: position, normal, then one 2D
		/// texture coordinate.
		/// </summary>
		public static readonly VertexFormats Format = VertexFormats.PositionNormal | VertexFormats.Texture1;
	}
    
	//just a simple DX material
	public class S4DMaterial
	{
		public Material material;
		public ScreenTexture texture = null;
        
		public S4DMaterial(ScreenManager s, string meshpath, string texturename, string alphatexture, cf_material m)
		{
			//find FULL path + texturename
			int i = meshpath.LastIndexOf("\\");
			string t = meshpath.Substring(0, i+1);
			string tpath = t + texturename;
            
			//try to reserve the texture space
			try { texture = s.TM.ReserveSpace(tpath); }
			catch { texture = null; }
            
			material.Ambient = m.ambient_rgba.GetColor();
			material.Diffuse = m.diffuse_rgba.GetColor();
			material.Emissive = m.emissive_rgba.GetColor();
			material.Specular = m.specular_rgba.GetColor();
		}
        
		public void SetRenderStates(ScreenManager screen)
		{
			screen.device.Material = material;
			// Clearing stage 0 when there is no texture keeps the previous material's texture from
			// carrying over.
			if(texture!=null)
				screen.device.SetTexture(0, texture.DXT);
			else
				screen.device.SetTexture(0, null);
		}
	};
    
	public struct S4DTriangle { public Vector3 v0, v1, v2; public S4DTriangle(Vector3 x0, Vector3 x1, Vector3 x2) { v0 = x0; v1 = x1; v2 = x2; } };
    
	public class S4DMesh
	{
		public S4DMeshGroup[] meshGroup;
		public S4DMaterial[] materialList;
		public string fileName;
		public Mesh sphereMesh;

		//heirachy data
		public Bone RootBone;
		/// <summary>
		/// Bones stay in file order, because a vertex's boneIndex is a position in this list.
		/// </summary>
		public ArrayList BoneList = new ArrayList();
		public int animFrame = 0;
        
		public S4DMesh(ScreenManager screen, string filename)
		{
			FileStream str = File.OpenRead(filename);
            
			//read order from file - should be mesh header, mesh, normals, triangles, first mesh, second mesh, mesh header etc.... material list last with all texture indices pointing correctly

			//mesh header
			cf_header_t header = (cf_header_t)FileSerializer.ReadStruct(str, typeof(cf_header_t));

			//correct header?
			if(header.ID != 0x31443453)
			{
				str.Close();
				throw new FileLoadException("Bad file type ID", filename);
			}
            
			//creating the meshlist
			meshGroup = new S4DMeshGroup[header.MeshCount];
			materialList = new S4DMaterial[header.MaterialCount];
                    
			for(int meshIndex = 0; meshIndex < header.MeshCount; meshIndex++)
			{
				cf_mesh meshDesc = (cf_mesh)FileSerializer.ReadStruct(str, typeof(cf_mesh));
				object[] vertexList = FileSerializer.ReadStruct(str, typeof(cf_vertex), meshDesc.nVertices);
				object[] normalList = FileSerializer.ReadStruct(str, typeof(cf_normal), meshDesc.nNormals);
				object[] triangleList = FileSerializer.ReadStruct(str, typeof(cf_triangle), meshDesc.nTriangles);
				meshGroup[meshIndex] = new S4DMeshGroup(screen, vertexList, normalList, triangleList);
				// This is a position in materialList, which is filled only after all mesh groups
				// are read.
				meshGroup[meshIndex].materialIndex = meshDesc.material;
			}

			for(int materialIndex = 0; materialIndex < header.MaterialCount; materialIndex++)
			{
				cf_material material = (cf_material)FileSerializer.ReadStruct(str, typeof(cf_material));

				// One buffer is reused for both fixed-width name fields that follow each material.
				byte[] materialTextureBuf = new byte[256];
                
				str.Read(materialTextureBuf, 0, 256);
				string materialTexture = "";
                
                
				// Bytes are taken up to the first zero, each mapped straight to a char; a name
				// with no zero uses all 256 bytes.
				for(int i = 0; i < 256; i++)
				{
					if(materialTextureBuf[i]==0)
					{
						break;
					}
					materialTexture += (char)(materialTextureBuf[i]);
				}
                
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
                       
				materialList[materialIndex] = new S4DMaterial(screen, filename, materialTexture, materialAlphaTexture, material);
			}
            
			//load  heirachy data
			for(int b=0; b<header.BoneCount; b++)
				BoneList.Add(new Bone(str));

			// The root is the bone with an empty ParentName; if several match, the last one wins,
			// and if none do, RootBone stays null.
			foreach(Bone b in BoneList)
			{
				if(b.ParentName=="")
					RootBone = b;
				//get parent bone
				b.SetupHiearchyData(BoneList);
			}
			str.Close();

			//leftover: used in drawing bounding spheres
			GraphicsStream gs;
			// The sphere, of radius 5 with 12 slices and 12 stacks, is handed to the bones' draw
			// call.
			sphereMesh = Mesh.Sphere(screen.device, 5.0f, 12, 12, out gs);
		}

		/// <summary>
		/// True as soon as any group's sphere passes; an empty group array gives false.
		/// </summary>
		public bool Visible(Matrix transform, Frustrum f)
		{
			foreach(S4DMeshGroup m in meshGroup)
				if(m.Visible(transform, f))
					return true;

			return false;
		}
        
		public bool AccurateVisibleCheck(Matrix transform, Frustrum f)
		{
			foreach(S4DMeshGroup m in meshGroup)
				if(m.AccurateVisibleCheck(transform, f))
					return true;

			return false;

		}

		//drawing
		public void Draw(ScreenManager screen) { Draw(screen, false); }
		public void Draw(ScreenManager screen, bool showBoundingSphere)
		{
			// Starting from identity each draw makes changes to animFrame take effect; RootBone
			// must be set.
			RootBone.UpdateMatrixCache(Matrix.Identity, animFrame);
			RootBone.Draw(screen, sphereMesh);
		}

		
	}
}
