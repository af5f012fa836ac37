using Xunit;

namespace PrinterLibs.Tests
{
    public class CommandTests
    {
        [Fact]
        public void FeedAndCutSendTheirBytes()
        {
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_FeedLine());
            Assert.True(PrinterLibs.POS_FeedNLine(2));
            Assert.True(PrinterLibs.POS_FeedNDot(30));
            Assert.True(PrinterLibs.POS_CutPaper(1));
            Assert.True(PrinterLibs.POS_FeedAndCut(40));
            Assert.Equal("0A" + "1B6402" + "1B4A1E" + "1D5601" + "1D564228", printer.Received());
        }

        [Fact]
        public void SelfTestDrawerAndBeepSendTheirBytes()
        {
            using var printer = new TcpPrinter();
            Assert.True(PrinterLibs.POS_SelfTest());
            Assert.True(PrinterLibs.POS_KickOutDrawer(0, 25, 250));
            Assert.True(PrinterLibs.POS_Beep(3, 200));
            Assert.Equal("1D284102000002" + "1B700019FA" + "1B420302", printer.Received());
        }
    }
}
