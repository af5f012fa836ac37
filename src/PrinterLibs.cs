/*
 * Binds, through P/Invoke, a set of functions exported by the native PrinterLibs.dll and holds
 * integer codes for port types, horizontal alignment and barcode types. The bindings fall into
 * three groups by prefix: Port_ for opening, closing, selecting and enumerating ports, PAGE_ for
 * page drawing calls, and POS_ for direct commands. Every binding uses Unicode string marshaling
 * and the cdecl calling convention, and each is a bare extern with no managed logic in between.
 * Any call order, shared state or failure behavior therefore lives in the native library, and the
 * class itself keeps no state apart from the public code fields.
 */
using System.Runtime.InteropServices;

namespace PrinterLibs
{
    /// <summary>
    /// Every member is static, so the class is used through its name and never needs an instance.
    /// The DLL is loaded on the first call to any binding, so a missing library surfaces then as
    /// DllNotFoundException, and a missing export as EntryPointNotFoundException.
    /// </summary>
    public class PrinterLibs
    {

        /// <summary>
        /// The bool return is marshaled by default as a four-byte Win32 BOOL, so any non-zero
        /// native result reads as true. Cdecl means the caller pops the arguments, which must match
        /// how the DLL exports these functions.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Port_OpenCom(string pName, int dwBaudrate, int dwParity);
        /// <summary>
        /// The port is a ushort, so it spans 0 to 65535. A cast from a larger int wraps silently:
        /// (ushort)70000 gives 70000 - 65536 = 4464.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Port_OpenTcp(string szIp, ushort nPort);
        /// <summary>
        /// With CharSet.Unicode, the name is passed as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Port_OpenUsb(string pName);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Port_OpenLpt(string pName);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Port_OpenPrn(string pName);
        /// <summary>
        /// The close calls return void, so the managed side cannot observe whether a close
        /// succeeded.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_CloseCom();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_CloseTcp();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_CloseUsb();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_CloseLpt();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_ClosePrn();
        /// <summary>
        /// Takes a plain int, so nothing here ties the argument to the KCPORTYPE_ fields below.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_SetPort(int dwPortType);
        /// <summary>
        /// The buffer length travels in cbBuf, separately from pBuf, so the callee gets only a
        /// pointer and the count the caller supplies. Keep the two consistent. The int arrays give
        /// the callee pointers, and a one-element array such as new int[1] provides a single slot
        /// at index 0. Enumeration is bound for COM, LPT, USB and PRN, but not for TCP.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_EnumCom(char[] pBuf, int cbBuf, int[] pcbNeeded, int[] pcnReturned);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_EnumLpt(char[] pBuf, int cbBuf, int[] pcbNeeded, int[] pcnReturned);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_EnumUSB(char[] pBuf, int cbBuf, int[] pcbNeeded, int[] pcnReturned);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Port_EnumPrn(char[] pBuf, int cbBuf, int[] pcbNeeded, int[] pcnReturned);

        /// <summary>
        /// The PAGE_ group: enter, print and exit, plus the drawing calls in between, each
        /// returning a BOOL-marshaled success flag.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_PageEnter();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_PagePrint();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_PageExit();
        /// <summary>
        /// The area is given as four edge coordinates plus a direction, all plain ints with no
        /// range check on the managed side.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_SetPrintArea(int left, int top, int right, int bottom, int direction);
        /// <summary>
        /// Position, scales, font type and style are all plain ints passed through unchanged. Any
        /// valid range is decided by the DLL.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_DrawString(string pszString, int x, int y, int nWidthScale, int nHeightScale, int nFontType, int nFontStyle);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_DrawRect(int x, int y, int nWidth, int nHeight, int nColor);
        /// <summary>
        /// nBarcodeType is an int. The BARCODE_TYPE_ fields at the end of the class are ints of the
        /// same kind, though this signature does not enforce them.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_DrawBarcode(string pszBarcodeContent, int x, int y, int nBarcodeUnitWidth, int nBarcodeHeight, int nHriFontType, int nHriFontPosition, int nBarcodeType);
        /// <summary>
        /// Content goes across as a UTF-16 string, and the unit width, version and error-correction
        /// level are ints passed unchanged.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_DrawQRCode(string pszContent, int x, int y, int nQRCodeUnitWidth, int nVersion, int nEcLevel);
        /// <summary>
        /// Takes a file name rather than image bytes, so the path must be one the native process
        /// can open.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PAGE_DrawBitmap(string FileName, int x, int y, int dwWidth, int dwHeight);

        /// <summary>
        /// The POS_ calls take no page coordinates for y, unlike PAGE_DrawString, and only a
        /// horizontal x is passed.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_TextOut(string pszString, int x, int nWidthScale, int nHeightScale, int nFontType, int nFontStyle);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetBarcode(string pszBarcodeContent, int nBarcodeUnitWidth, int nBarcodeHeight, int nHriFontType, int nHriFontPosition, int nBarcodeType);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetQRCode(string pszContent, int nQRCodeUnitWidth, int nVersion, int nEcLevel);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_PrintPicture(string FileName, int dwWidth, int dwHeight);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SelfTest();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_FeedLine();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_FeedNLine(int nLine);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_FeedNDot(int nDot);
        /// <summary>
        /// The caller allocates and sizes the status array. No length is passed, so the callee
        /// receives only a pointer to its first element.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_Query(byte[] status);
        /// <summary>
        /// Has the same shape as POS_Query: a caller-sized byte array with no length argument.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_RTQuery(byte[] status);
        /// <summary>
        /// Takes a single int index and returns a BOOL-marshaled flag.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_TicketSucceed(int dwSendIndex);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetMotionUnit(int nHorizontal, int nVertical);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetLineHeight(int nDistance);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetRightSpacing(int nDistance);
        /// <summary>
        /// nAlign is a plain int. The HORIZONTALALIGNMENT_ fields are ints as well, but the
        /// signature does not restrict callers to them.
        /// </summary>
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_SetAlign(int nAlign);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_Reset();
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_KickOutDrawer(int nID, int nOnTimes, int nOffTimes);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_CutPaper(int nMode);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_FeedAndCut(int nDistance);
        [DllImport("PrinterLibs.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool POS_Beep(int nBeepCount, int nBeepMillis);

        /*==================PORT_TYPE=====================*/
        public static int KCPORTYPE_COM = 0x01;
        /// <summary>
        /// These are mutable static fields, not const, so any code can reassign them, and they
        /// cannot serve as switch case labels. Each value is a distinct single bit: 0x01, 0x02,
        /// 0x04, 0x08 and 0x10 (which is 16).
        /// </summary>
        public static int KCPORTYPE_ETH = 0x02;
        public static int KCPORTYPE_USB = 0x04;
        public static int KCPORTYPE_LPT = 0x08;
        public static int KCPORTYPE_PRN = 0x10;

        /*==================HORIZONTAL_ALIGNMENT=====================*/
        public static int HORIZONTALALIGNMENT_LEFT = -1;
        /// <summary>
        /// The alignment codes are negative (-1, -2, -3), so they stay distinct from zero and from
        /// any positive number held in the same int.
        /// </summary>
        public static int HORIZONTALALIGNMENT_CENTER = -2;
        public static int HORIZONTALALIGNMENT_RIGHT = -3;

        /*==================BARCODE_TYPE=====================*/
        public static int BARCODE_TYPE_UPCA = 65;
        /// <summary>
        /// The barcode codes run consecutively in declaration order from 65 to 73, one value per
        /// name, and like the fields above they are mutable statics.
        /// </summary>
        public static int BARCODE_TYPE_UPCE = 66;
        public static int BARCODE_TYPE_EAN13 = 67;
        public static int BARCODE_TYPE_EAN8 = 68;
        public static int BARCODE_TYPE_CODE39 = 69;
        public static int BARCODE_TYPE_ITF = 70;
        public static int BARCODE_TYPE_CODABAR = 71;
        public static int BARCODE_TYPE_CODE93 = 72;
        public static int BARCODE_TYPE_CODE128 = 73;
    }
}
