/*
 * Drives the static PrinterLibs API from xunit tests and checks the exact ESC/POS bytes it sends.
 * Most tests go through Printed, which points the library at a loopback socket the test accepts
 * itself, runs the calls, closes the library's side and reads back all bytes sent. Port state is
 * global to the library: the last port opened becomes current, Port_SetPort switches among open
 * ports, and sends fail after a close.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;
using static PrinterLibs.PrinterLibs;

// The stub keeps its ports between calls, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterLibs.Tests
{
    public class PrinterLibsTests
    {
        // Opens TCP to a printer listening on 127.0.0.1, runs print, closes, and returns in hex what arrived.
        private static string Printed(Action<Socket> print)
        {
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint for
            // Port_OpenTcp.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Assert.True(Port_OpenTcp("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port));
            using var printer = listener.AcceptSocket();
            listener.Stop();
            print(printer);
            // Closing the library's end first ends the stream, so CopyTo returns once every sent
            // byte is read; the failing FeedLine shows no port remains open and adds nothing.
            Port_CloseTcp();
            Assert.False(POS_FeedLine());
            var bytes = new MemoryStream();
            new NetworkStream(printer).CopyTo(bytes);
            return Convert.ToHexString(bytes.ToArray());
        }

        // A picture file of 3 x 2 grey dots: black, white, black / white, black, white.
        private static string Picture()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, [.. "P5 3 2 255\n"u8, 0, 255, 0, 255, 0, 255]);
            return file;
        }

        [Fact]
        public void PortsOpenSendChooseAndClose()
        {
            var files = Enumerable.Range(0, 4).Select(_ => Path.GetTempFileName()).ToArray();
            int[] kinds = { KCPORTYPE_COM, KCPORTYPE_USB, KCPORTYPE_LPT, KCPORTYPE_PRN };
            // PRN is opened last and so becomes current, which is why the next feed lands in
            // files[3] as 1B 64 03.
            Assert.True(Port_OpenCom(files[0], 9600, 0) && Port_OpenUsb(files[1]) && Port_OpenLpt(files[2]) && Port_OpenPrn(files[3]));
            Assert.True(POS_FeedNLine(3));
            // Switching to COM, USB and LPT in turn sends ESC d i to each, so every file ends up
            // holding exactly 1B 64 i.
            for (int i = 0; i < 3; i++)
            {
                Port_SetPort(kinds[i]);
                Assert.True(POS_FeedNLine(i));
            }
            Port_CloseCom();
            Port_CloseUsb();
            Port_CloseLpt();
            Port_ClosePrn();
            for (int i = 0; i < 4; i++)
            {
                Port_SetPort(kinds[i]);
                Assert.False(POS_FeedLine());
                Assert.Equal([0x1B, 0x64, (byte)i], File.ReadAllBytes(files[i]));
                File.Delete(files[i]);
            }
            Assert.False(Port_OpenTcp("127.0.0.1", 1));
        }

        [Fact]
        public void EnumListsTheDevicesOfEachKind()
        {
            var kinds = new (Action<char[], int, int[], int[]> enumerate, string pattern)[]
            {
                (Port_EnumCom, "^/dev/tty(S|USB|ACM)"), (Port_EnumLpt, "^/dev/lp"),
                (Port_EnumUSB, "^/dev/usb/lp"), (Port_EnumPrn, "^/dev/(usb/)?lp"),
            };
            foreach (var (enumerate, pattern) in kinds)
            {
                var buffer = new char[4096];
                int[] needed = { 0 }, returned = { 0 };
                // Size is in bytes (4096 chars × 2); needed receives the byte count of
                // NUL-terminated names followed by one more NUL.
                enumerate(buffer, 8192, needed, returned);
                // For "/dev/lp0\0\0" needed is 20, giving 10 chars; Split yields the name plus two
                // empty strings, which [..^2] drops.
                var names = new string(buffer, 0, needed[0] / 2).Split('\0')[..^2];
                Assert.Equal(names.Length, returned[0]);
                Assert.All(names, name => Assert.True(File.Exists(name) && Regex.IsMatch(name, pattern)));

                int size = needed[0];
                // One byte short, the call still reports the full size but returns no names.
                enumerate(buffer, size - 1, needed, returned);
                Assert.Equal((size, 0), (needed[0], returned[0]));
            }
        }

        [Fact]
        public void FeedAndCut() => Assert.Equal("0A1B64021B4A1E1D56011D564228", Printed(_ => Assert.All(new[]
        {
            POS_FeedLine(), POS_FeedNLine(2), POS_FeedNDot(30), POS_CutPaper(1), POS_FeedAndCut(40),
        }, Assert.True)));

        [Fact]
        public void SelfTestDrawerAndBeep() => Assert.Equal("1D2841020000021B700019FA1B420302", Printed(_ => Assert.All(new[]
        {
            POS_SelfTest(), POS_KickOutDrawer(0, 25, 250), POS_Beep(3, 200),
        }, Assert.True)));

        [Fact]
        public void TextAfterTheLineSettings() => Assert.Equal(
            "1B401B61021B331E1B20021D50B45A" + "1B242C011B21081B4D001D2112546F74616C" + "1B61011B21001B4D011D2100436166C3A9",
            Printed(_ => Assert.All(new[]
            {
                POS_Reset(), POS_SetAlign(2), POS_SetLineHeight(30), POS_SetRightSpacing(2), POS_SetMotionUnit(180, 90),
                POS_TextOut("Total", 300, 1, 2, 0, 0x08), POS_TextOut("Café", HORIZONTALALIGNMENT_CENTER, 0, 0, 1, 0),
            }, Assert.True)));

        [Fact]
        public void Barcode() => Assert.Equal("1D77021D683C1D66001D48021D6B49053132333435",
            Printed(_ => Assert.True(POS_SetBarcode("12345", 2, 60, 0, 2, BARCODE_TYPE_CODE128))));

        /// <summary>
        /// ESC Z carries version 0, error level 1, size 4, then length 2 low byte first.
        /// </summary>
        [Fact]
        public void QRCode() => Assert.Equal("1B5A00010402006869", Printed(_ => Assert.True(POS_SetQRCode("hi", 4, 0, 1))));

        [Fact]
        public void PictureIsScaledIntoARaster()
        {
            string file = Picture();
            // The 3×2 picture scales to 9×4, rounding up to 2 bytes per row: black-white-black
            // becomes 111000111 → E3 80, the other row 000111000 → 1C 00. The missing file returns
            // false and adds no bytes.
            Assert.Equal("1D76300002000400E380E3801C001C00", Printed(_ =>
            {
                Assert.True(POS_PrintPicture(file, 9, 4));
                Assert.False(POS_PrintPicture(file + ".missing", 9, 4));
            }));
            File.Delete(file);
        }

        [Fact]
        public void PageIsComposedAndPrinted()
        {
            string file = Picture();
            // Corners 10,20 and 210,120 become ESC W with width 200 (C8) and height 100 (64). Each
            // draw first sends x by ESC $ and y by GS $. DrawRect becomes a 3-dot, 2-row black
            // raster (E0 E0), and DrawBitmap scales the picture to 6×2 (CC, 30).
            Assert.Equal("1B4C1B570A001400C80064001B5401" + "1B2405001D2406001B21001B4D001D210041" + "1B2401001D2402001D76300001000200E0E0"
                + "1B2407001D2408001D77021D68321D66001D48001D6B490131" + "1B2409001D240A001B5A0001030100" + "71"
                + "1B240B001D240C001D76300001000200CC30" + "1B0C1B53", Printed(_ => Assert.All(new[]
            {
                PAGE_PageEnter(), PAGE_SetPrintArea(10, 20, 210, 120, 1), PAGE_DrawString("A", 5, 6, 0, 0, 0, 0),
                PAGE_DrawRect(1, 2, 3, 2, 1), PAGE_DrawBarcode("1", 7, 8, 2, 50, 0, 0, BARCODE_TYPE_CODE128),
                PAGE_DrawQRCode("q", 9, 10, 3, 0, 1), PAGE_DrawBitmap(file, 11, 12, 6, 2), PAGE_PagePrint(), PAGE_PageExit(),
            }, Assert.True)));
            File.Delete(file);
        }

        [Fact]
        public void StatusAndTicketAreReadFromThePrinter()
        {
            byte[] status = { 0 }, realtime = { 0 };
            Assert.Equal("1D7201100401" + "1D28480600303030303432" + "1D28480600303030303433", Printed(printer =>
            {
                // Replies are queued before the calls: 12 for Query, 16 for RTQuery, then two
                // ticket replies both carrying ASCII "0042".
                printer.Send(Convert.FromHexString("1216" + "37223030343200" + "37223030343200"));
                // Ticket 10042 is sent as "0042" and matches its reply; 43 goes out as "0043",
                // which the second reply does not match.
                Assert.True(POS_Query(status) && POS_RTQuery(realtime) && POS_TicketSucceed(10042));
                Assert.False(POS_TicketSucceed(43));
            }));
            Assert.Equal([0x12, 0x16], new[] { status[0], realtime[0] });

            string file = Path.GetTempFileName();
            Assert.True(Port_OpenLpt(file));
            // With LPT opened on a plain file, all three queries return false.
            Assert.All(new[] { POS_Query(status), POS_RTQuery(status), POS_TicketSucceed(1) }, Assert.False);
            Port_CloseLpt();
            File.Delete(file);
        }
    }
}
