/*
 * Stand-in for the Windows API on Linux (see README): exactly the kernel32.dll and winspool.drv
 * calls that the component's Win32.cs declares, in its shapes (handles are int, the event handle
 * sits at offset 16 of OVERLAPPED), doing the real work.
 * - "\\.\NAME" and "\\?\NAME" (COM and USB devices) open NAME in the folder $WIN32_STUB_DEVICE_DIR,
 *   for a run a pty that socat links to the printer stand-in (ptylink.sh); other names are files.
 * - Comm calls keep the mask, DCB and timeouts given; the modem lines of an open device are on;
 *   overlapped operations complete at once. Events are plain handles.
 * - A printer opens when the folder $WIN32_STUB_SPOOL_DIR/<name> exists; each document becomes one
 *   new file there holding every byte written, removed when aborted.
 * Mono gives Marshal.GetLastWin32Error from errno, so failures set errno to the Windows code.
 * install.sh builds it as libwinspool.drv.so.
 */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_PRINTER_NAME 1801
#define EV_TXEMPTY 0x4
#define PURGE_TXCLEAR 0x4
#define PURGE_RXCLEAR 0x8

typedef struct { DWORD Internal, InternalHigh, Offset, OffsetHigh; intptr_t hEvent; } OVERLAPPED;
typedef struct {
	DWORD DCBlength, BaudRate, flags;
	uint16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits, XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	uint16_t wReserved1;
} DCB;
typedef struct { DWORD flags, cbInQue, cbOutQue; } COMSTAT;
typedef struct {
	DWORD ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
		WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;
typedef struct { char *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1;

enum { FILE_H = 1, DEVICE_H = 2, EVENT_H = 4, PRINTER_H = 8 };
#define HANDLES 64

/* Handle n is table[n - 1]. A printer's fd is its open document (-1 when none), dir its folder. */
static struct handle {
	int kind, fd;
	DWORD mask;
	DCB dcb;
	COMMTIMEOUTS ct;
	char dir[PATH_MAX], doc[PATH_MAX];
} table[HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

static int fail(int code)
{
	errno = code;
	return 0;
}

/* A new handle, or 0 when the table is full. */
static int alloc(int kind, int fd)
{
	int h = 0;
	pthread_mutex_lock(&table_lock);
	for (int i = 0; i < HANDLES && !h; i++)
		if (!table[i].kind) {
			memset(&table[i], 0, sizeof table[i]);
			table[i].kind = kind;
			table[i].fd = fd;
			h = i + 1;
		}
	pthread_mutex_unlock(&table_lock);
	return h ? h : fail(ERROR_TOO_MANY_OPEN_FILES);
}

static struct handle *get(int h, int kinds)
{
	return (h > 0 && h <= HANDLES && (table[h - 1].kind & kinds)) ? &table[h - 1] : NULL;
}

static BOOL release(int h, int kinds)
{
	struct handle *p = get(h, kinds);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	if (p->fd >= 0)
		close(p->fd);
	p->kind = 0;
	return 1;
}

/* What Windows leaves in OVERLAPPED for a finished operation; GetOverlappedResult reads it back. */
static void complete(OVERLAPPED *ov, DWORD n)
{
	if (ov) {
		ov->Internal = 0;
		ov->InternalHigh = n;
	}
}

/* <folder named by env var>/name; 0 when the variable is not set. */
static int envpath(char *out, const char *var, const char *name)
{
	const char *dir = getenv(var);
	if (!dir)
		return 0;
	snprintf(out, PATH_MAX, "%s/%s", dir, name);
	return 1;
}

#define DEVICE(h) struct handle *p = get(h, DEVICE_H); if (!p) return fail(ERROR_INVALID_HANDLE)

/* kernel32 */

/* lpSecurityAttributes and hTemplateFile arrive as the int 0 that Win32.cs passes. */
int CreateFileA(const char *name, DWORD access, DWORD share, int sa, DWORD disposition, DWORD flags, int tmpl)
{
	static const int create[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
	int device = !strncmp(name, "\\\\.\\", 4) || !strncmp(name, "\\\\?\\", 4);
	int mode = (access & 0x80000000) ? ((access & 0x40000000) ? O_RDWR : O_RDONLY) : O_WRONLY;
	char dev[PATH_MAX];
	int fd, h;

	if (device && !envpath(dev, "WIN32_STUB_DEVICE_DIR", name + 4)) {
		errno = ERROR_FILE_NOT_FOUND;
		return -1;
	}
	if ((fd = open(device ? dev : name, mode | create[disposition] | (device ? O_NOCTTY : 0), 0666)) < 0) {
		errno = (errno == ENOENT) ? ERROR_FILE_NOT_FOUND : ERROR_ACCESS_DENIED;
		return -1;
	}
	if (!(h = alloc(device ? DEVICE_H : FILE_H, fd))) {
		close(fd);
		return -1;
	}
	table[h - 1].dcb = (DCB){ .DCBlength = sizeof(DCB), .BaudRate = 9600, .flags = 1, .ByteSize = 8 };
	return h;
}

/* A device read returns at once with what is there when it is overlapped or when the timeouts are
   MAXDWORD interval and zero totals; otherwise it is a plain read. */
BOOL ReadFile(int h, void *buf, DWORD n, DWORD *done, OVERLAPPED *ov)
{
	struct handle *p = get(h, FILE_H | DEVICE_H);
	int avail = (int)n;
	ssize_t r;

	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	if (p->kind == DEVICE_H && (ov || (p->ct.ReadIntervalTimeout == 0xFFFFFFFF
			&& !p->ct.ReadTotalTimeoutMultiplier && !p->ct.ReadTotalTimeoutConstant)))
		ioctl(p->fd, FIONREAD, &avail);
	if ((r = (avail > 0) ? read(p->fd, buf, (DWORD)avail < n ? (DWORD)avail : n) : 0) < 0)
		return fail(ERROR_GEN_FAILURE);
	*done = (DWORD)r;
	complete(ov, *done);
	return 1;
}

BOOL WriteFile(int h, const void *buf, DWORD n, DWORD *done, OVERLAPPED *ov)
{
	struct handle *p = get(h, FILE_H | DEVICE_H);
	ssize_t r;

	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	if ((r = write(p->fd, buf, n)) < 0)
		return fail(ERROR_GEN_FAILURE);
	*done = (DWORD)r;
	complete(ov, *done);
	return 1;
}

BOOL CloseHandle(int h)
{
	return release(h, FILE_H | DEVICE_H | EVENT_H);
}

/* lpDistanceToMoveHigh arrives as the int 0 (no pointer) that Win32.cs passes. */
DWORD SetFilePointer(int h, int dist, int high, DWORD method)
{
	struct handle *p = get(h, FILE_H);
	off_t pos = p ? lseek(p->fd, dist, (int)method) : -1;
	if (pos < 0) {
		errno = p ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
		return 0xFFFFFFFF;
	}
	return (DWORD)pos;
}

BOOL SetCommMask(int h, DWORD mask)
{
	DEVICE(h);
	p->mask = mask;
	return 1;
}

BOOL GetCommMask(int h, DWORD *mask)
{
	DEVICE(h);
	*mask = p->mask;
	return 1;
}

/* Completes at once with the waited-for events that hold: the output is always empty. */
BOOL WaitCommEvent(int h, DWORD *events, OVERLAPPED *ov)
{
	DEVICE(h);
	*events = p->mask & EV_TXEMPTY;
	complete(ov, 0);
	return 1;
}

BOOL GetOverlappedResult(int h, OVERLAPPED *ov, DWORD *n, BOOL wait)
{
	if (!get(h, FILE_H | DEVICE_H))
		return fail(ERROR_INVALID_HANDLE);
	*n = ov->InternalHigh;
	return 1;
}

int CreateEventA(int sa, BOOL manual, BOOL initial, const char *name)
{
	return alloc(EVENT_H, -1);
}

BOOL ResetEvent(int h)
{
	return get(h, EVENT_H) ? 1 : fail(ERROR_INVALID_HANDLE);
}

BOOL PurgeComm(int h, DWORD flags)
{
	DEVICE(h);
	if (flags & PURGE_RXCLEAR)
		tcflush(p->fd, TCIFLUSH);
	if (flags & PURGE_TXCLEAR)
		tcflush(p->fd, TCOFLUSH);
	return 1;
}

/* lpErrors arrives as the value Win32.cs passes (0, no pointer), so no errors are stored. */
BOOL ClearCommError(int h, DWORD errors, COMSTAT *stat)
{
	int in = 0, out = 0;
	DEVICE(h);
	ioctl(p->fd, FIONREAD, &in);
	ioctl(p->fd, TIOCOUTQ, &out);
	*stat = (COMSTAT){ 0, (DWORD)in, (DWORD)out };
	return 1;
}

BOOL GetCommModemStatus(int h, DWORD *status)
{
	DEVICE(h);
	*status = 0x10 | 0x20;		/* MS_CTS_ON | MS_DSR_ON */
	return 1;
}

BOOL SetupComm(int h, DWORD in, DWORD out)
{
	DEVICE(h);
	return 1;
}

BOOL SetCommTimeouts(int h, const COMMTIMEOUTS *ct)
{
	DEVICE(h);
	p->ct = *ct;
	return 1;
}

BOOL GetCommState(int h, DCB *dcb)
{
	DEVICE(h);
	*dcb = p->dcb;
	return 1;
}

BOOL SetCommState(int h, const DCB *dcb)
{
	DEVICE(h);
	p->dcb = *dcb;
	return 1;
}

/* "baud,parity,data,stop", e.g. "9600,n,8,1" */
BOOL BuildCommDCBA(const char *def, DCB *dcb)
{
	static const char parities[] = "noems";
	unsigned baud, data;
	char parity, stop[4];
	const char *pp;

	if (sscanf(def, "%u,%c,%u,%3s", &baud, &parity, &data, stop) != 4 || !parity
			|| !(pp = strchr(parities, tolower((unsigned char)parity))))
		return fail(ERROR_INVALID_PARAMETER);
	dcb->BaudRate = baud;
	dcb->Parity = (uint8_t)(pp - parities);
	dcb->ByteSize = (uint8_t)data;
	dcb->StopBits = !strcmp(stop, "1.5") ? 1 : !strcmp(stop, "2") ? 2 : 0;
	dcb->flags |= 1;				/* fBinary */
	return 1;
}

/* winspool */

BOOL OpenPrinterA(const char *name, int *printer, void *defaults)
{
	char dir[PATH_MAX];
	struct stat st;
	int h;

	if (!envpath(dir, "WIN32_STUB_SPOOL_DIR", name) || stat(dir, &st) || !S_ISDIR(st.st_mode))
		return fail(ERROR_INVALID_PRINTER_NAME);
	if (!(h = alloc(PRINTER_H, -1)))
		return 0;
	strcpy(table[h - 1].dir, dir);
	*printer = h;
	return 1;
}

/* Returns the job id. */
DWORD StartDocPrinterA(int h, DWORD level, DOC_INFO_1 *info)
{
	struct handle *p = get(h, PRINTER_H);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	snprintf(p->doc, PATH_MAX, "%s/docXXXXXX", p->dir);
	if ((p->fd = mkstemp(p->doc)) < 0)
		return fail(ERROR_ACCESS_DENIED);
	return (DWORD)h;
}

BOOL StartPagePrinter(int h)
{
	struct handle *p = get(h, PRINTER_H);
	return (p && p->fd >= 0) ? 1 : fail(ERROR_INVALID_HANDLE);
}

BOOL WritePrinter(int h, const void *buf, DWORD n, DWORD *written)
{
	struct handle *p = get(h, PRINTER_H);
	ssize_t r;

	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	if ((r = write(p->fd, buf, n)) < 0)
		return fail(ERROR_GEN_FAILURE);
	*written = (DWORD)r;
	return 1;
}

/* Ends the open document; an aborted one is removed. */
static BOOL end_doc(int h, int aborted)
{
	struct handle *p = get(h, PRINTER_H);
	if (!p || p->fd < 0)
		return fail(ERROR_INVALID_HANDLE);
	close(p->fd);
	p->fd = -1;
	if (aborted)
		unlink(p->doc);
	return 1;
}

BOOL EndDocPrinter(int h)
{
	return end_doc(h, 0);
}

BOOL AbortPrinter(int h)
{
	return end_doc(h, 1);
}

BOOL ClosePrinter(int h)
{
	return release(h, PRINTER_H);
}
