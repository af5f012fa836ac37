/*
 * A stand-in for the printer maker's native PrinterLibs.dll, which this repository does not have.
 * stubs.targets builds it with gcc into PrinterLibs.dll.so, which .NET loads for DllImport("PrinterLibs.dll").
 * It exports the entry points that src/PrinterLibs.cs declares and turns each call into ESC/POS bytes,
 * written to the open port: a device, a plain file or a TCP listener (see ../shared/stub-spec.md).
 */
#include <fcntl.h>
#include <glob.h>
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <termios.h>
#include <unistd.h>
#include <stb/stb_image.h>

typedef int BOOL;
typedef unsigned short wchar16; /* a UTF-16 code unit: .NET passes CharSet.Unicode strings so */

enum { COM = 0x01, ETH = 0x02, USB = 0x04, LPT = 0x08, PRN = 0x10 };

/* One handle for each port kind, indexed by its KCPORTYPE value, -1 when closed; and the current kind. */
static int ports[PRN + 1] = { [0 ... PRN] = -1 };
static int current;

/* Sends the bytes given as arguments to the current port. */
#define SEND(...) send_bytes((const unsigned char[]) { __VA_ARGS__ }, sizeof((const unsigned char[]) { __VA_ARGS__ }))

/* The UTF-8 form of a NUL-terminated UTF-16 string, in memory the caller frees. */
static char *utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    unsigned char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++)
    {
        unsigned int c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        int extra = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *p++ = extra ? (0xFF00 >> (extra + 1) | c >> (6 * extra)) & 0xFF : c;
        while (extra--)
            *p++ = 0x80 | ((c >> (6 * extra)) & 0x3F);
    }
    *p = 0;
    return (char *) out;
}

static int current_handle(void)
{
    return current >= 0 && current <= PRN ? ports[current] : -1;
}

static BOOL send_bytes(const void *data, size_t length)
{
    int fd = current_handle();
    const char *p = data;
    if (fd < 0)
        return 0;
    while (length > 0)
    {
        ssize_t n = write(fd, p, length);
        if (n <= 0)
            return 0;
        p += n;
        length -= n;
    }
    return 1;
}

static BOOL open_port(int kind, int fd)
{
    if (ports[kind] >= 0)
        close(ports[kind]);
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

/* Sends the UTF-8 string u after a head whose sending returned ok, then frees u. */
static BOOL send_freeing(char *u, BOOL ok)
{
    ok = ok && send_bytes(u, strlen(u));
    free(u);
    return ok;
}

/* What standard and page mode share: text, barcode, QR code and raster. */
static BOOL text(const wchar16 *s, int nWidthScale, int nHeightScale, int nFontType, int nFontStyle)
{
    return send_freeing(utf8(s), SEND(0x1B, 0x21, nFontStyle, 0x1B, 0x4D, nFontType, 0x1D, 0x21, nWidthScale << 4 | nHeightScale));
}

static BOOL barcode(const wchar16 *s, int nUnitWidth, int nHeight, int nHriFontType, int nHriFontPosition, int nType)
{
    char *u = utf8(s);
    size_t n = strlen(u);
    return send_freeing(u, SEND(0x1D, 0x77, nUnitWidth, 0x1D, 0x68, nHeight, 0x1D, 0x66, nHriFontType,
                                0x1D, 0x48, nHriFontPosition, 0x1D, 0x6B, nType, n));
}

static BOOL qr(const wchar16 *s, int nUnitWidth, int nVersion, int nEcLevel)
{
    char *u = utf8(s);
    size_t n = strlen(u);
    return send_freeing(u, SEND(0x1B, 0x5A, nVersion, nEcLevel, nUnitWidth, n, n >> 8));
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

/* The image file as 8-bit grey, printed as a w x h raster; false when it won't load. */
static BOOL picture(const wchar16 *file, int w, int h)
{
    char *path = utf8(file);
    int sw, sh, channels;
    unsigned char *grey = stbi_load(path, &sw, &sh, &channels, 1);
    free(path);
    if (!grey)
        return 0;
    BOOL ok = raster(grey, sw, sh, w, h);
    stbi_image_free(grey);
    return ok;
}

static void close_port(int kind)
{
    if (ports[kind] >= 0)
        close(ports[kind]);
    ports[kind] = -1;
}

/* Writes the paths that match pattern into pBuf as UTF-16, each NUL-terminated, one more NUL at the end. */
static void enum_ports(const char *pattern, wchar16 *pBuf, int cbBuf, int *pcbNeeded, int *pcnReturned)
{
    glob_t found = { 0 };
    size_t needed = 2;
    glob(pattern, GLOB_BRACE, NULL, &found);
    for (size_t i = 0; i < found.gl_pathc; i++)
        needed += 2 * (strlen(found.gl_pathv[i]) + 1);
    pcbNeeded[0] = needed;
    pcnReturned[0] = 0;
    if (needed <= (size_t) cbBuf)
    {
        for (size_t i = 0; i < found.gl_pathc; i++)
            for (const char *c = found.gl_pathv[i]; (*pBuf++ = (unsigned char) *c); c++)
                ;
        *pBuf = 0;
        pcnReturned[0] = found.gl_pathc;
    }
    globfree(&found);
}

BOOL Port_OpenCom(const wchar16 *pName, int dwBaudrate, int dwParity)
{
    int fd = open_path(pName);
    struct termios tio;
    if (fd >= 0 && tcgetattr(fd, &tio) == 0)
    {
        cfmakeraw(&tio);
        cfsetspeed(&tio, dwBaudrate); /* glibc takes the plain rate as well as its B constant */
        tio.c_cflag &= ~(PARENB | PARODD);
        tio.c_cflag |= dwParity == 1 ? PARENB | PARODD : dwParity == 2 ? PARENB : 0;
        tcsetattr(fd, TCSANOW, &tio);
    }
    return open_port(COM, fd);
}

BOOL Port_OpenTcp(const wchar16 *szIp, unsigned short nPort)
{
    char *host = utf8(szIp), service[8];
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *list;
    int fd = -1;
    snprintf(service, sizeof service, "%u", nPort);
    if (getaddrinfo(host, service, &hints, &list) == 0)
    {
        for (struct addrinfo *a = list; a && fd < 0; a = a->ai_next)
        {
            fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
            if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0)
            {
                close(fd);
                fd = -1;
            }
        }
        freeaddrinfo(list);
    }
    free(host);
    return open_port(ETH, fd);
}

BOOL Port_OpenUsb(const wchar16 *pName) { return open_port(USB, open_path(pName)); }
BOOL Port_OpenLpt(const wchar16 *pName) { return open_port(LPT, open_path(pName)); }
BOOL Port_OpenPrn(const wchar16 *pName) { return open_port(PRN, open_path(pName)); }
void Port_CloseCom(void) { close_port(COM); }
void Port_CloseTcp(void) { close_port(ETH); }
void Port_CloseUsb(void) { close_port(USB); }
void Port_CloseLpt(void) { close_port(LPT); }
void Port_ClosePrn(void) { close_port(PRN); }
void Port_SetPort(int dwPortType) { current = dwPortType; }

void Port_EnumCom(wchar16 *pBuf, int cbBuf, int *pcbNeeded, int *pcnReturned)
{
    enum_ports("/dev/{ttyS,ttyUSB,ttyACM}*", pBuf, cbBuf, pcbNeeded, pcnReturned);
}

void Port_EnumLpt(wchar16 *pBuf, int cbBuf, int *pcbNeeded, int *pcnReturned)
{
    enum_ports("/dev/lp*", pBuf, cbBuf, pcbNeeded, pcnReturned);
}

void Port_EnumUSB(wchar16 *pBuf, int cbBuf, int *pcbNeeded, int *pcnReturned)
{
    enum_ports("/dev/usb/lp*", pBuf, cbBuf, pcbNeeded, pcnReturned);
}

void Port_EnumPrn(wchar16 *pBuf, int cbBuf, int *pcbNeeded, int *pcnReturned)
{
    enum_ports("/dev/{usb/lp,lp}*", pBuf, cbBuf, pcbNeeded, pcnReturned);
}

BOOL POS_SelfTest(void) { return SEND(0x1D, 0x28, 0x41, 0x02, 0x00, 0x00, 0x02); }
BOOL POS_FeedLine(void) { return SEND(0x0A); }
BOOL POS_FeedNLine(int nLine) { return SEND(0x1B, 0x64, nLine); }
BOOL POS_FeedNDot(int nDot) { return SEND(0x1B, 0x4A, nDot); }
BOOL POS_KickOutDrawer(int nID, int nOnTimes, int nOffTimes) { return SEND(0x1B, 0x70, nID, nOnTimes, nOffTimes); }
BOOL POS_CutPaper(int nMode) { return SEND(0x1D, 0x56, nMode); }
BOOL POS_FeedAndCut(int nDistance) { return SEND(0x1D, 0x56, 0x42, nDistance); }
BOOL POS_Beep(int nBeepCount, int nBeepMillis) { return SEND(0x1B, 0x42, nBeepCount, nBeepMillis / 100); }
BOOL POS_Reset(void) { return SEND(0x1B, 0x40); }
BOOL POS_SetMotionUnit(int nHorizontal, int nVertical) { return SEND(0x1D, 0x50, nHorizontal, nVertical); }
BOOL POS_SetLineHeight(int nDistance) { return SEND(0x1B, 0x33, nDistance); }
BOOL POS_SetRightSpacing(int nDistance) { return SEND(0x1B, 0x20, nDistance); }
BOOL POS_SetAlign(int nAlign) { return SEND(0x1B, 0x61, nAlign); }

/* x at 0 or more is an absolute position; HORIZONTALALIGNMENT_LEFT/CENTER/RIGHT (-1/-2/-3) align the line. */
BOOL POS_TextOut(const wchar16 *pszString, int x, int nWidthScale, int nHeightScale, int nFontType, int nFontStyle)
{
    return (x >= 0 ? SEND(0x1B, 0x24, x, x >> 8) : SEND(0x1B, 0x61, -1 - x))
        && text(pszString, nWidthScale, nHeightScale, nFontType, nFontStyle);
}

BOOL POS_SetBarcode(const wchar16 *pszBarcodeContent, int nBarcodeUnitWidth, int nBarcodeHeight, int nHriFontType,
                    int nHriFontPosition, int nBarcodeType)
{
    return barcode(pszBarcodeContent, nBarcodeUnitWidth, nBarcodeHeight, nHriFontType, nHriFontPosition, nBarcodeType);
}

BOOL POS_SetQRCode(const wchar16 *pszContent, int nQRCodeUnitWidth, int nVersion, int nEcLevel)
{
    return qr(pszContent, nQRCodeUnitWidth, nVersion, nEcLevel);
}

BOOL POS_PrintPicture(const wchar16 *FileName, int dwWidth, int dwHeight)
{
    return picture(FileName, dwWidth, dwHeight);
}
