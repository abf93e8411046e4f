/*
 * Stand-in for a serial line's modem signals (DTR/RTS), so that Mono's SerialPort can open the
 * pseudo-terminal on which stubs/device.py plays a device. Preloaded into Mono with LD_PRELOAD:
 * a pseudo-terminal refuses the TIOCMGET/TIOCMSET ioctls with ENOTTY, and this answers just
 * those two as done (no signal set) when the kernel says so; every other call is passed through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
