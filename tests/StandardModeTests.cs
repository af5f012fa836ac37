using System.IO;
using System.Text;
using Xunit;

namespace PrinterLibs.Tests
{
    public class StandardModeTests
    {
        [Fact]
        public void TextFollowsTheLineSettings()
        {
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_Reset());
            Assert.True(PrinterLibs.POS_SetAlign(2));
            Assert.True(PrinterLibs.POS_SetLineHeight(30));
            Assert.True(PrinterLibs.POS_SetRightSpacing(2));
            Assert.True(PrinterLibs.POS_SetMotionUnit(180, 90));
            Assert.True(PrinterLibs.POS_TextOut("Total", 300, 1, 2, 0, 0x08));
            Assert.True(PrinterLibs.POS_TextOut("Café", PrinterLibs.HORIZONTALALIGNMENT_CENTER, 0, 0, 1, 0));
            Assert.Equal("1B40" + "1B6102" + "1B331E" + "1B2002" + "1D50B45A"
                + "1B242C01" + "1B2108" + "1B4D00" + "1D2112" + "546F74616C"
                + "1B6101" + "1B2100" + "1B4D01" + "1D2100" + "436166C3A9", printer.Received());
        }

        [Fact]
        public void BarcodeCarriesItsType()
        {
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_SetBarcode("12345", 2, 60, 0, 2, PrinterLibs.BARCODE_TYPE_CODE128));
            Assert.Equal("1D7702" + "1D683C" + "1D6600" + "1D4802" + "1D6B4905" + "3132333435", printer.Received());
        }

        [Fact]
        public void QRCodeCarriesItsLength()
        {
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_SetQRCode("hi", 4, 0, 1));
            Assert.Equal("1B5A0001040200" + "6869", printer.Received());
        }

        [Fact]
        public void PictureIsScaledIntoARaster()
        {
            // 3 x 2 grey: black, white, black / white, black, white.
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, [.. Encoding.ASCII.GetBytes("P5\n3 2\n255\n"), 0, 255, 0, 255, 0, 255]);
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_PrintPicture(file, 9, 4));
            Assert.False(PrinterLibs.POS_PrintPicture(file + ".missing", 10, 4));
            File.Delete(file);
            Assert.Equal("1D76300002000400" + "E380E380" + "1C001C00", printer.Received());
        }
    }
}
