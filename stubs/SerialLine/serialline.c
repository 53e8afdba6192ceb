/*
 * Stands in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a real serial port when the
 * port is a pseudo-terminal. Linux ptys refuse TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with ENOTTY,
 * which makes Mono's SerialPort.Open, DtrEnable and RtsEnable throw "Inappropriate ioctl for
 * device". Loaded with LD_PRELOAD, this ioctl() tries the real call first; when one of those four
 * requests fails with ENOTTY or EINVAL, it keeps the line bits itself (per descriptor) and
 * succeeds. Every other request passes through unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o libserialline.so serialline.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define MAX_FDS 4096

typedef int (*ioctl_fn)(int, unsigned long, ...);

/* Line bits per descriptor; bit 31 marks "set", so untouched descriptors read as the default. */
static int lines[MAX_FDS];

/* The far end of the line reports itself ready: CTS, DSR and carrier present. */
#define DEFAULT_LINES (TIOCM_CTS | TIOCM_DSR | TIOCM_CD)
#define LINES_SET (1 << 31)

static ioctl_fn real_ioctl(void)
{
    static ioctl_fn fn;
    if (fn == 0)
    {
        fn = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    }
    return fn;
}

static int get_lines(int fd)
{
    if (fd < 0 || fd >= MAX_FDS || !(lines[fd] & LINES_SET))
    {
        return DEFAULT_LINES;
    }
    return lines[fd] & ~LINES_SET;
}

static void set_lines(int fd, int value)
{
    if (fd >= 0 && fd < MAX_FDS)
    {
        lines[fd] = value | LINES_SET;
    }
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    void *arg;
    int result;
    int before;
    int saved;
    int *bits;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    before = errno;
    result = real_ioctl()(fd, request, arg);
    if (result == 0 || (errno != ENOTTY && errno != EINVAL))
    {
        return result;
    }
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
    {
        return result;
    }

    saved = errno;
    bits = (int *)arg;
    if (bits == 0)
    {
        errno = saved;
        return result;
    }
    switch (request)
    {
        case TIOCMGET:
            *bits = get_lines(fd);
            break;
        case TIOCMSET:
            set_lines(fd, *bits);
            break;
        case TIOCMBIS:
            set_lines(fd, get_lines(fd) | *bits);
            break;
        case TIOCMBIC:
            set_lines(fd, get_lines(fd) & ~*bits);
            break;
    }
    errno = before;
    return 0;
}
