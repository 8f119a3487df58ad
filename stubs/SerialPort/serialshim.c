/*
 * serialshim: an LD_PRELOAD stand-in that lets Mono's SerialPort open a pty.
 *
 * Mono's SerialPort sets and reads the modem lines (DTR/RTS, CTS/DSR/CD) with the ioctls
 * TIOCMBIS, TIOCMBIC, TIOCMGET and TIOCMSET while opening a port. A pty has no modem lines, so
 * those ioctls fail with ENOTTY and Open() throws. This library wraps ioctl(): for those four
 * requests a failure with ENOTTY is taken as success (TIOCMGET reports no lines set); every
 * other request goes to the real ioctl unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o stubs/SerialPort/libserialshim.so stubs/SerialPort/serialshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/libserialshim.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl = NULL;
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (real_ioctl == NULL)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && errno == ENOTTY)
    {
        switch (request)
        {
        case TIOCMGET:
            if (arg != NULL)
                *(int *)arg = 0;
            return 0;
        case TIOCMBIS:
        case TIOCMBIC:
        case TIOCMSET:
            return 0;
        }
    }
    return ret;
}
