using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PrinterLibs.Tests
{
    public class PortTests
    {
        [Fact]
        public void FilePortsReceiveBytesUntilClosed()
        {
            var kinds = new (Func<string, bool> open, Action close)[]
            {
                (name => PrinterLibs.Port_OpenCom(name, 9600, 0), PrinterLibs.Port_CloseCom),
                (PrinterLibs.Port_OpenUsb, PrinterLibs.Port_CloseUsb),
                (PrinterLibs.Port_OpenLpt, PrinterLibs.Port_CloseLpt),
                (PrinterLibs.Port_OpenPrn, PrinterLibs.Port_ClosePrn),
            };
            foreach (var (open, close) in kinds)
            {
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Assert.True(open(file));
                Assert.True(PrinterLibs.POS_FeedLine());
                close();
                Assert.False(PrinterLibs.POS_FeedLine());
                Assert.Equal(new byte[] { 0x0A }, File.ReadAllBytes(file));
                File.Delete(file);
            }
        }

        [Fact]
        public void SetPortSendsToTheChosenOfTwoOpenPorts()
        {
            string file = Path.GetTempFileName();
            using (var printer = new TcpPrinter())
            {
                Assert.True(PrinterLibs.Port_OpenUsb(file));
                Assert.True(PrinterLibs.POS_FeedNLine(1));
                PrinterLibs.Port_SetPort(PrinterLibs.KCPORTYPE_ETH);
                Assert.True(PrinterLibs.POS_FeedNLine(2));
                PrinterLibs.Port_SetPort(PrinterLibs.KCPORTYPE_USB);
                Assert.True(PrinterLibs.POS_FeedNLine(3));
                PrinterLibs.Port_CloseUsb();
                Assert.Equal("1B6402", printer.Received());
            }
            Assert.Equal("1B64011B6403", Convert.ToHexString(File.ReadAllBytes(file)));
            File.Delete(file);
        }

        [Fact]
        public void OpenTcpFailsWhereNothingListens()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.False(PrinterLibs.Port_OpenTcp("127.0.0.1", port));
            Assert.False(PrinterLibs.POS_FeedLine());
        }

        [Fact]
        public void EnumListsTheDevicesOfEachKind()
        {
            var kinds = new (Action<char[], int, int[], int[]> enumerate, string[] prefixes)[]
            {
                (PrinterLibs.Port_EnumCom, new[] { "/dev/ttyS", "/dev/ttyUSB", "/dev/ttyACM" }),
                (PrinterLibs.Port_EnumLpt, new[] { "/dev/lp" }),
                (PrinterLibs.Port_EnumUSB, new[] { "/dev/usb/lp" }),
                (PrinterLibs.Port_EnumPrn, new[] { "/dev/usb/lp", "/dev/lp" }),
            };
            foreach (var (enumerate, prefixes) in kinds)
            {
                var buffer = new char[4096];
                int[] needed = { 0 }, returned = { 0 };
                enumerate(buffer, buffer.Length * 2, needed, returned);
                var names = new string(buffer, 0, needed[0] / 2 - 1).Split('\0', StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal('\0', buffer[needed[0] / 2 - 1]);
                Assert.Equal(names.Length, returned[0]);
                Assert.Equal(2 * (names.Sum(name => name.Length + 1) + 1), needed[0]);
                Assert.All(names, name => Assert.Contains(prefixes, prefix => name.StartsWith(prefix) && File.Exists(name)));

                int size = needed[0];
                var small = new char[size / 2];
                Array.Fill(small, 'x');
                enumerate(small, size - 1, needed, returned);
                Assert.Equal(size, needed[0]);
                Assert.Equal(0, returned[0]);
                Assert.All(small, c => Assert.Equal('x', c));
            }
        }
    }
}
