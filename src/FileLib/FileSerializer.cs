using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FileLib
{
	/// <summary>
	/// Reads the file structs straight from their bytes; they are packed to match the file.
	/// </summary>
	public class FileSerializer
	{
		public static object ReadStruct(Stream str, Type type)
		{
			byte[] buffer = new byte[Marshal.SizeOf(type)];
			for(int read = 0; read < buffer.Length; )
			{
				int n = str.Read(buffer, read, buffer.Length - read);
				if(n == 0)
					throw new EndOfStreamException();
				read += n;
			}
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
			}
			finally
			{
				handle.Free();
			}
		}

		public static object[] ReadStruct(Stream str, Type type, int count)
		{
			object[] list = new object[count];
			for(int i=0; i<count; i++)
				list[i] = ReadStruct(str, type);
			return list;
		}
	}
}
