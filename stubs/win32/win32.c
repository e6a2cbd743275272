/* Stand-in for the Windows API entry points that the jobs reach (user32, uxtheme, kernel32's
 * performance counter, shell32). None of them exists on Linux; each does the plain work here:
 * a message id, a no-op answer, the monotonic clock. Mapped in with Mono dllmaps. */
#include <stdint.h>
#include <string.h>
#include <time.h>

/* user32: RegisterWindowMessage gives the same id in 0xC000..0xFFFF for the same string. */
static char names[256][128];
static int count;

int RegisterWindowMessage(const char *name)
{
    int i;
    for (i = 0; i < count; i++)
        if (strncmp(names[i], name, 127) == 0)
            return 0xC000 + i;
    if (count == 256)
        return 0;
    strncpy(names[count], name, 127);
    return 0xC000 + count++;
}

/* user32: there are no native windows to send to, so every message answers 0. */
intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return 0;
}

/* uxtheme: S_OK, the theme is left as it is. */
int SetWindowTheme(void *hwnd, const void *app, const void *idlist)
{
    return 0;
}

/* kernel32: the performance counter is the monotonic clock in nanoseconds. */
int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *freq)
{
    *freq = 1000000000LL;
    return 1;
}

/* shell32: S_OK, there is no taskbar to group windows on. */
int SetCurrentProcessExplicitAppUserModelID(const void *id)
{
    return 0;
}
