/* Stand-in for Windows' Kernel32.dll on Linux: only QueryPerformanceCounter, which the pages
 * GetAccountProfile and RemoveAccountShoppingCartItem call to time themselves. It gives the
 * monotonic clock in nanoseconds. ./start builds it into stubs/libkernel32.so and preloads it into
 * the host (LD_PRELOAD): Mono's own config maps kernel32.dll into its own process, where the
 * preloaded symbol is found. */
#include <stdint.h>
#include <time.h>

void QueryPerformanceCounter(int64_t *ticks)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *ticks = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
}
