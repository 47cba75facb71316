/*
 * Loads each mesh file once and returns the same S3DMesh for repeat requests. The key is the exact
 * filename string.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using MathLib;

namespace ScreenLib
{
	/// <summary>
	/// Summary description for MeshManager.
	/// </summary>
	public class MeshManager
	{
		public			Hashtable	 meshTable = new Hashtable();
		protected		ScreenManager SM;
		public MeshManager(ScreenManager sm)
		{
			this.SM = sm;
		}

		/// <summary>
		/// On a miss the file is loaded through the S3DMesh constructor, which can throw. The table
		/// is only updated once the load succeeds.
		/// </summary>
		private S3DMesh ReserveSpace(String filename)
		{
			S3DMesh	mesh = (S3DMesh)this.meshTable[filename];

			if(mesh == null)
			{
				S3DMesh	newMesh = new S3DMesh(this.SM, filename);
				this.meshTable[filename] = newMesh;
				return newMesh;
			}
			else
				return mesh;
		}
		public   S3DMesh	 FromS3DMeshFile(String filename)
		{
			return ReserveSpace(filename);
			
		} 
	}
}
