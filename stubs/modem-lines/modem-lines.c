/* Stand-in for a serial port's modem control lines (RTS, DTR, ...). A pseudo-terminal has none,
 * so the TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC requests fail there with ENOTTY or EINVAL and
 * System.IO.Ports cannot raise RTS. Loaded with LD_PRELOAD, this library passes every ioctl to
 * the real one first; only when one of those four requests fails that way does it keep the line
 * state itself and report success. Build: gcc -shared -fPIC -o modem-lines.so modem-lines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL) || arg == NULL)
        return result;

    switch (request) {
    case TIOCMGET: *(int *)arg = lines; break;
    case TIOCMSET: lines = *(int *)arg; break;
    case TIOCMBIS: lines |= *(int *)arg; break;
    case TIOCMBIC: lines &= ~*(int *)arg; break;
    default: return result;
    }
    errno = 0;
    return 0;
}
