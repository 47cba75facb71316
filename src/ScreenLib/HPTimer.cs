/*
 * Times intervals with the Windows high-resolution counter. Start records one count and Stop
 * records another; the difference is turned into seconds by dividing by the counter frequency,
 * which the constructor reads once. The frame-time properties all derive from the last Start/Stop
 * pair.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

namespace ScreenLib
{
	public class HPTimer
	{	
		long	startTime;
		long	stopTime;
		long	frequency;
		double	lastFrameTime;
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(
			out long lpPerformanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(
			out long lpFrequency);
		long	avStartTime;
		double	averageFrameTime;
		public HPTimer()
		{
			startTime			= 0;
			stopTime			= 0;
			lastFrameTime		= 0.0;
			avStartTime			= 0;
			averageFrameTime	= 0;
			if(QueryPerformanceFrequency(out frequency) == false)
			{
				// high-performance counter not supported
				throw new Win32Exception();
			}
		}
		
		public void	Start()
		{
			// Sleep(0) gives up the rest of the thread's time slice before the start count is
			// read.
			Thread.Sleep(0);
			QueryPerformanceCounter(out startTime);
		}
		
		public void	Stop()
		{
			QueryPerformanceCounter(out stopTime);
			lastFrameTime	= this.TimeElapsed;
			// AverageFrameTime takes the latest frame time at most once per 0.25 s rather than
			// every frame. Because avStartTime starts at 0, the first Stop always sets it.
			if(((double)(stopTime - avStartTime) / frequency) >= .25)
			{
				this.averageFrameTime	= lastFrameTime;
				this.avStartTime		= stopTime;
			}
		}
		public double AverageFrameTime
		{
			get
			{
				return averageFrameTime;
			}
		}
		public double LastFrameTime
		{
			get
			{
				return lastFrameTime;
			}
		}
		// lastFrameTime is clamped to be at most 0.10 seconds in this property
		public double SafeFrameTime
		{
			get
			{
				if(this.lastFrameTime > 0.10f)
					return 0.10f;
				else
					return this.lastFrameTime;
			}
		}
		public double TimeElapsed
		{
			get
			{
				return ((double)(this.stopTime - this.startTime) / this.frequency);
			}
		}
		// returns time since QPC started
		public double CurrentTime
		{
			get
			{
				long count;
				QueryPerformanceCounter(out count);
				// Seconds since the counter's own origin, so only differences between two readings
				// are meaningful.
				return ((double)count / this.frequency);
			}
		}
	} // end class HPTimer
} // end namespace ScreenLib
