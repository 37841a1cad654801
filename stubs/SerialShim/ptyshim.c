/* Part of the serial controller stand-in (stubs/): an LD_PRELOAD shim for the PC side of a pty pair.
 * Mono's SerialPort sets and reads the modem lines (DTR/RTS) when it opens a port; a pty refuses those
 * ioctls, so the port can't open. This lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed on a pty and
 * hands every other call on unchanged. Built by netns.sh with gcc. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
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
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result != 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR;
        return 0;
    }
    return result;
}
