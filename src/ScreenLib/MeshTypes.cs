using System;
using System.Collections;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FileLib;

namespace ScreenLib
{
    
    /// <summary>
    ///structure to hold skinned data
    ///only used with vertex shaders, pre-shader animation too
    ///difficult
    /// </summary>
	public struct SkinnedVertex
    {
        public Vector3 v;//position
        public Vector3 n;//normal
        public float tu,tv;//surface ccords
        /// <summary>
        /// Each vertex takes one bone index, so it follows a single bone matrix with no weight
        /// blending.
        /// </summary>
        public int boneIndex;//index of which matrix to apply

        public static implicit operator S4DMeshVertex(SkinnedVertex sv)
        {
            return new S4DMeshVertex(sv);
        }
    }

    //Animated Bone and Mesh Structures for S4D animations

    /// <summary>
    /// cf_bone_position_key, read in from S4D file, represents a bone keyframe
    /// </summary>

    public struct PositionKey
    {
        public float X, Y, Z;
        public float Yaw, Pitch, Roll;
        public float Time;

        public PositionKey(S4DFileTypes.cf_bone_position_key pk)
        {   X=pk.x;Y=pk.y;Z=pk.z;
            Yaw=pk.Yaw;Pitch=pk.Pitch;Roll=pk.Roll;Time=pk.Time;}
    }
	
    /// <summary>
    ///bone for animation, S4D files, very easy to use (no CIKBones)
    /// </summary>
    public class Bone
    {
        public Vector3 Location;//local location for translation
        public float Yaw, Pitch, Roll;//local yaw/pitch/roll euler rotations
        public Matrix cachedMatrix;//cached world-to-local matrix (for optimization)
        public String Name;//name of the bone in a list of name of bones
        public String ParentName;//name of our parent, to lookup in a list of bones
        public Bone Parent;//local pointer to our parent
        public ArrayList BoneList;//pointer to our children
        public ArrayList PositionKeys;//we can optimize this by chopping the structure how we do with the Mesh structure
        /// <summary>
        /// Reads one bone as the .s4d file holds it: a cf_bone (location, yaw, pitch, roll and the
        /// key count), then the bone's name and its parent's name, each a 256-byte field that ends
        /// at the first zero byte (a root bone's parent name is empty), then cf_bone.PositionKeys
        /// cf_bone_position_key records.
        /// </summary>
        public Bone(Stream str)
        {
            BoneList=new ArrayList();
            PositionKeys=new ArrayList();
            S4DFileTypes.cf_bone bone=(S4DFileTypes.cf_bone)FileSerializer.ReadStruct(str,typeof(S4DFileTypes.cf_bone));
            Location=new Vector3(bone.x,bone.y,bone.z);
            Yaw=bone.Yaw;Pitch=bone.Pitch;Roll=bone.Roll;
            Name=ReadName(str);
            ParentName=ReadName(str);
            foreach(S4DFileTypes.cf_bone_position_key pk in FileSerializer.ReadStruct(str,typeof(S4DFileTypes.cf_bone_position_key),bone.PositionKeys))
                AddKeyframe(pk);
        }
        static String ReadName(Stream str)
        {
            byte[] buf=new byte[256];
            str.Read(buf,0,256);
            String name="";
            for(int i=0;i<256 && buf[i]!=0;i++)
                name+=(char)buf[i];
            return name;
        }
        /// <summary>
        /// Call this only after every bone is in boneList; BoneList must already be non-null. A
        /// missing parent name leaves Parent null.
        /// </summary>
        public void SetupHiearchyData(ArrayList boneList)
        {
            //look for our parent
            foreach(Bone b in boneList)
                if (b.Name==ParentName)
                {Parent=b;break;}//found it so break

            //all bones have been added before initialization
            //look for bones who are our children
            foreach(Bone b in boneList)
                if (b.ParentName==Name)
                    BoneList.Add(b);
        }
        public void AddKeyframe(S4DFileTypes.cf_bone_position_key pk)
        {
            //inefficient floating point conversion
            PositionKeys.Add(new PositionKey(pk));
        }
        public void UpdateMatrixCache(Matrix currentTransform, int frame)
        {
            //If this frame exceeds how many keys, find the 'default' location
            int key=frame;
            if (key>=PositionKeys.Count)
                key=PositionKeys.Count-1;

            Matrix keyframeTransform=Matrix.Identity;

            if (key>=0)
            {
                PositionKey pk=(PositionKey)PositionKeys[key];
                keyframeTransform = Matrix.RotationYawPitchRoll(pk.Yaw,pk.Pitch,pk.Roll) *
                                Matrix.Translation(pk.X,pk.Y,pk.Z); 
            }

            Matrix i = Matrix.RotationYawPitchRoll(Yaw, Pitch, Roll) *
                            Matrix.Translation(Location);
            // Row-vector order: keyframe motion, then the bone's rest pose, then the parent
            // transform. Example: a key that only translates by (1,0,0) is applied before the rest
            // rotation.
            cachedMatrix = keyframeTransform * i * currentTransform;

            //update our kids
            foreach(Bone b in BoneList)
                b.UpdateMatrixCache(cachedMatrix,frame);
        }

        public void Draw(ScreenManager screen,
            Mesh mesh)
        {
            // cachedMatrix already includes the parent chain, so LoadMatrix replaces the world
            // matrix instead of multiplying.
            screen.Push();
            screen.LoadMatrix(cachedMatrix);
            // Every bone draws subset 0 of the same mesh.
            mesh.DrawSubset(0);
            foreach(Bone b in BoneList)
                b.Draw(screen,mesh);
            screen.Pop();
        }
    }
}
