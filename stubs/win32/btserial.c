/*
 * Stand-in for the Bluetooth serial port's device on Linux (see README): loaded with LD_PRELOAD
 * into the program, it lets the modem-line requests that Mono's SerialPort makes when it opens a
 * port (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) succeed on a device that refuses them with ENOTTY,
 * such as the pty that ptylink.sh links to the printer stand-in; TIOCMGET then reports the lines
 * on. Every other call goes to the real ioctl. install.sh builds it as libbtserial.so.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int ret;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	ret = real_ioctl(fd, request, arg);
	if (ret != -1 || errno != ENOTTY)
		return ret;
	switch (request) {
	case TIOCMGET:
		*(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
		return 0;
	case TIOCMSET:
	case TIOCMBIS:
	case TIOCMBIC:
		return 0;
	}
	return ret;
}
