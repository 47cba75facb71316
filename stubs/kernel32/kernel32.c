/* Stand-in for Windows' Kernel32.dll: the performance counter that HPTimer calls, over
   clock_gettime(CLOCK_MONOTONIC), counting nanoseconds. */
#include <time.h>

int QueryPerformanceCounter(long long *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}
