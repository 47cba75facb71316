/*
 * Wraps a Direct3D index buffer and reports creation and fill failures only through Debug output.
 * After a failed creation, Size is 0 and IB stays unassigned.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Diagnostics;


namespace ScreenLib
{
	public class ScreenIndexBuffer
	{
		public IndexBuffer	IB;
		public int Size { get { return size; } }
		protected int size = 0;
		public ScreenIndexBuffer(ScreenManager SM, int numIndices, bool bit32)
		{
			try
			{
				IB = new IndexBuffer(typeof(int), numIndices, SM.device, 0, Pool.Managed);
				size = numIndices;
			}
			catch
			{
				Debug.WriteLine("Could not create index buffer");
				this.size = 0;
				return;
			}
		}
		
		public ScreenIndexBuffer(ScreenManager SM, int numIndices, bool bit32, Usage usage, Pool pool)
		{
			try
			{
				IB = new IndexBuffer(typeof(int), numIndices, SM.device, usage, pool);
				size = numIndices;
			}
			catch
			{
				Debug.WriteLine("Could not create index buffer");
				size = 0;
				return;
			}
		}

		/// <summary>
		/// Locks the whole buffer, writes the array and unlocks in finally, so the lock is released
		/// even if the write throws.
		/// </summary>
		public void	Fill(Array array)
		{
			try
			{
				GraphicsStream BufferStream = IB.Lock(0, 0, 0);
				try
				{
					BufferStream.Write(array);
				}
				finally
				{
					IB.Unlock();
				}
			}
			catch
			{
				Debug.WriteLine("Could not fill index buffer");
			}
		}
	}
}
