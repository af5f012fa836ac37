/* A stand-in for the printer maker's native PrinterLibs.dll, which this repository does not have: each call
 * becomes ESC/POS bytes, written to the open port (a device, a file or a TCP listener); ../shared/stub-spec.md. */
#include <fcntl.h>
#include <glob.h>
#include <iconv.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>
#include <stb/stb_image.h>

typedef int BOOL;
typedef unsigned short wchar16; /* .NET passes CharSet.Unicode strings as UTF-16 */

enum { COM = 0x01, ETH = 0x02, USB = 0x04, LPT = 0x08, PRN = 0x10 };

static int ports[PRN + 1] = { [0 ... PRN] = -1 }; /* a handle for each KCPORTYPE, -1 when closed */
static int current;

#define SEND(...) send_bytes((const unsigned char[]) { __VA_ARGS__ }, sizeof((const unsigned char[]) { __VA_ARGS__ }))

/* The UTF-8 form of a NUL-terminated UTF-16 string, in memory the caller frees. */
static char *utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    size_t in = 2 * n, out = 3 * n; /* a UTF-16 unit takes at most 3 bytes in UTF-8 */
    char *from = (char *) s, *result = calloc(out + 1, 1), *to = result;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &from, &in, &to, &out);
    iconv_close(cd);
    return result;
}

static int current_handle(void)
{
    return current >= 0 && current <= PRN ? ports[current] : -1;
}

static BOOL send_bytes(const void *data, size_t length)
{
    int fd = current_handle();
    for (ssize_t n; fd >= 0 && length > 0; data = (const char *) data + n, length -= n)
        if ((n = write(fd, data, length)) <= 0)
            return 0;
    return fd >= 0;
}

static void close_port(int kind)
{
    if (ports[kind] >= 0)
        close(ports[kind]);
    ports[kind] = -1;
}

static BOOL open_port(int kind, int fd)
{
    close_port(kind);
    ports[kind] = fd;
    current = kind;
    return fd >= 0;
}

static int open_path(const wchar16 *name)
{
    char *path = utf8(name);
    int fd = open(path, O_RDWR | O_CREAT | O_NOCTTY, 0666);
    free(path);
    return fd;
}

/* Writes the paths that match pattern into buf as UTF-16, each NUL-terminated, one more NUL at the end. */
static void enum_ports(const char *pattern, wchar16 *buf, int size, int *needed_out, int *count_out)
{
    glob_t found = { 0 };
    size_t needed = 2;
    glob(pattern, GLOB_BRACE, NULL, &found);
    for (size_t i = 0; i < found.gl_pathc; i++)
        needed += 2 * (strlen(found.gl_pathv[i]) + 1);
    needed_out[0] = needed;
    count_out[0] = 0;
    if (needed <= (size_t) size)
    {
        for (size_t i = 0; i < found.gl_pathc; i++)
            for (const char *c = found.gl_pathv[i]; (*buf++ = (unsigned char) *c); c++)
                ;
        *buf = 0;
        count_out[0] = found.gl_pathc;
    }
    globfree(&found);
}

/* Sends the UTF-8 string u after a head whose sending returned ok, then frees u. */
static BOOL send_freeing(char *u, BOOL ok)
{
    ok = ok && send_bytes(u, strlen(u));
    free(u);
    return ok;
}

static BOOL text(const wchar16 *s, int w, int h, int font, int style)
{
    return send_freeing(utf8(s), SEND(0x1B, 0x21, style, 0x1B, 0x4D, font, 0x1D, 0x21, w << 4 | h));
}

/* A w x h raster of the sw x sh grey image, scaled nearest-neighbour; grey below 128 prints black. */
static BOOL raster(const unsigned char *grey, int sw, int sh, int w, int h)
{
    int x = (w + 7) / 8;
    unsigned char *rows = calloc((size_t) x * h, 1);
    for (int r = 0; r < h; r++)
        for (int c = 0; c < w; c++)
            if (grey[r * sh / h * sw + c * sw / w] < 128)
                rows[r * x + c / 8] |= 0x80 >> (c % 8);
    BOOL ok = SEND(0x1D, 0x76, 0x30, 0x00, x, x >> 8, h, h >> 8) && send_bytes(rows, (size_t) x * h);
    free(rows);
    return ok;
}

/* Reads an n-byte reply from the current port, waiting about a second for it. */
static BOOL reply(unsigned char *buf, size_t n)
{
    struct pollfd port = { current_handle(), POLLIN, 0 };
    for (ssize_t got; n > 0; buf += got, n -= got)
        if (poll(&port, 1, 1000) <= 0 || (got = read(port.fd, buf, n)) <= 0)
            return 0;
    return 1;
}

static BOOL at(int x, int y) { return SEND(0x1B, 0x24, x, x >> 8, 0x1D, 0x24, y, y >> 8); }

BOOL Port_OpenCom(const wchar16 *name, int baudrate, int parity)
{
    int fd = open_path(name);
    struct termios tio;
    if (fd >= 0 && tcgetattr(fd, &tio) == 0)
    {
        cfmakeraw(&tio);
        cfsetspeed(&tio, baudrate); /* glibc takes the plain rate as well as its B constant */
        tio.c_cflag &= ~(PARENB | PARODD);
        tio.c_cflag |= parity == 1 ? PARENB | PARODD : parity == 2 ? PARENB : 0;
        tcsetattr(fd, TCSANOW, &tio);
    }
    return open_port(COM, fd);
}

BOOL Port_OpenTcp(const wchar16 *ip, unsigned short port)
{
    char *host = utf8(ip), service[8];
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *list;
    int fd = -1;
    snprintf(service, sizeof service, "%u", port);
    if (getaddrinfo(host, service, &hints, &list) == 0)
    {
        for (struct addrinfo *a = list; a && fd < 0; a = a->ai_next)
            if ((fd = socket(a->ai_family, a->ai_socktype, 0)) >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0)
            {
                close(fd);
                fd = -1;
            }
        freeaddrinfo(list);
    }
    free(host);
    return open_port(ETH, fd);
}

BOOL Port_OpenUsb(const wchar16 *name) { return open_port(USB, open_path(name)); }
BOOL Port_OpenLpt(const wchar16 *name) { return open_port(LPT, open_path(name)); }
BOOL Port_OpenPrn(const wchar16 *name) { return open_port(PRN, open_path(name)); }
void Port_CloseCom(void) { close_port(COM); }
void Port_CloseTcp(void) { close_port(ETH); }
void Port_CloseUsb(void) { close_port(USB); }
void Port_CloseLpt(void) { close_port(LPT); }
void Port_ClosePrn(void) { close_port(PRN); }
void Port_SetPort(int kind) { current = kind; }

#define ENUM(name, pattern) \
    void name(wchar16 *buf, int size, int *needed, int *count) { enum_ports(pattern, buf, size, needed, count); }
ENUM(Port_EnumCom, "/dev/{ttyS,ttyUSB,ttyACM}*")
ENUM(Port_EnumLpt, "/dev/lp*")
ENUM(Port_EnumUSB, "/dev/usb/lp*")
ENUM(Port_EnumPrn, "/dev/{usb/lp,lp}*")

BOOL POS_Reset(void) { return SEND(0x1B, 0x40); }
BOOL POS_SelfTest(void) { return SEND(0x1D, 0x28, 0x41, 0x02, 0x00, 0x00, 0x02); }
BOOL POS_FeedLine(void) { return SEND(0x0A); }
BOOL POS_FeedNLine(int n) { return SEND(0x1B, 0x64, n); }
BOOL POS_FeedNDot(int n) { return SEND(0x1B, 0x4A, n); }
BOOL POS_SetMotionUnit(int h, int v) { return SEND(0x1D, 0x50, h, v); }
BOOL POS_SetLineHeight(int n) { return SEND(0x1B, 0x33, n); }
BOOL POS_SetRightSpacing(int n) { return SEND(0x1B, 0x20, n); }
BOOL POS_SetAlign(int n) { return SEND(0x1B, 0x61, n); }
BOOL POS_KickOutDrawer(int id, int on, int off) { return SEND(0x1B, 0x70, id, on, off); }
BOOL POS_CutPaper(int mode) { return SEND(0x1D, 0x56, mode); }
BOOL POS_FeedAndCut(int n) { return SEND(0x1D, 0x56, 0x42, n); }
BOOL POS_Beep(int count, int millis) { return SEND(0x1B, 0x42, count, millis / 100); }

/* x at 0 or more is an absolute position; HORIZONTALALIGNMENT_LEFT/CENTER/RIGHT (-1/-2/-3) align the line. */
BOOL POS_TextOut(const wchar16 *s, int x, int w, int h, int font, int style)
{
    return (x >= 0 ? SEND(0x1B, 0x24, x, x >> 8) : SEND(0x1B, 0x61, -1 - x)) && text(s, w, h, font, style);
}

/* POS_SetBarcode, POS_SetQRCode and POS_PrintPicture serve page mode too, after its position. */
BOOL POS_SetBarcode(const wchar16 *s, int unit, int height, int hriFont, int hriPos, int type)
{
    char *u = utf8(s);
    size_t n = strlen(u);
    return send_freeing(u, SEND(0x1D, 0x77, unit, 0x1D, 0x68, height, 0x1D, 0x66, hriFont, 0x1D, 0x48, hriPos, 0x1D, 0x6B, type, n));
}

BOOL POS_SetQRCode(const wchar16 *s, int unit, int version, int ec)
{
    char *u = utf8(s);
    size_t n = strlen(u);
    return send_freeing(u, SEND(0x1B, 0x5A, version, ec, unit, n, n >> 8));
}

/* The image file as 8-bit grey, printed as a raster; false when it won't load. */
BOOL POS_PrintPicture(const wchar16 *file, int w, int h)
{
    char *path = utf8(file);
    int sw, sh, channels;
    unsigned char *grey = stbi_load(path, &sw, &sh, &channels, 1);
    free(path);
    BOOL ok = grey && raster(grey, sw, sh, w, h);
    stbi_image_free(grey);
    return ok;
}

BOOL POS_Query(unsigned char *status) { return SEND(0x1D, 0x72, 0x01) && reply(status, 1); }
BOOL POS_RTQuery(unsigned char *status) { return SEND(0x10, 0x04, 0x01) && reply(status, 1); }

/* True only when the printer answers 37 22 d1 d2 d3 d4 00, d being i % 10000 as four ASCII digits. */
BOOL POS_TicketSucceed(int i)
{
    char d[6];
    unsigned char got[7];
    snprintf(d, sizeof d, "%04d", i % 10000);
    const unsigned char want[7] = { 0x37, 0x22, d[0], d[1], d[2], d[3], 0x00 };
    return SEND(0x1D, 0x28, 0x48, 0x06, 0x00, 0x30, 0x30, d[0], d[1], d[2], d[3]) && reply(got, 7) && !memcmp(got, want, 7);
}

BOOL PAGE_PageEnter(void) { return SEND(0x1B, 0x4C); }
BOOL PAGE_PagePrint(void) { return SEND(0x1B, 0x0C); }
BOOL PAGE_PageExit(void) { return SEND(0x1B, 0x53); }

BOOL PAGE_SetPrintArea(int left, int top, int right, int bottom, int direction)
{
    int w = right - left, h = bottom - top;
    return SEND(0x1B, 0x57, left, left >> 8, top, top >> 8, w, w >> 8, h, h >> 8, 0x1B, 0x54, direction);
}

BOOL PAGE_DrawString(const wchar16 *s, int x, int y, int w, int h, int font, int style)
{
    return at(x, y) && text(s, w, h, font, style);
}

BOOL PAGE_DrawRect(int x, int y, int w, int h, int color)
{
    unsigned char grey = color ? 0 : 255;
    return at(x, y) && raster(&grey, 1, 1, w, h);
}

BOOL PAGE_DrawBarcode(const wchar16 *s, int x, int y, int unit, int height, int hriFont, int hriPos, int type)
{
    return at(x, y) && POS_SetBarcode(s, unit, height, hriFont, hriPos, type);
}

BOOL PAGE_DrawQRCode(const wchar16 *s, int x, int y, int unit, int version, int ec)
{
    return at(x, y) && POS_SetQRCode(s, unit, version, ec);
}

BOOL PAGE_DrawBitmap(const wchar16 *file, int x, int y, int w, int h)
{
    return at(x, y) && POS_PrintPicture(file, w, h);
}
