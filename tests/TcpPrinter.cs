using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The stub keeps one open port of each kind between calls, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterLibs.Tests
{
    /// <summary>
    /// A printer at the other end of a TCP port: a listener on 127.0.0.1 that PrinterLibs connects to.
    /// </summary>
    internal sealed class TcpPrinter : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public TcpPrinter()
        {
            listener.Start();
            Assert.True(PrinterLibs.Port_OpenTcp("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port));
            Socket = listener.AcceptSocket();
        }

        public Socket Socket { get; }

        /// <summary>
        /// Closes the port and returns, as hex, every byte that reached the printer.
        /// </summary>
        public string Received()
        {
            PrinterLibs.Port_CloseTcp();
            var bytes = new MemoryStream();
            using (var stream = new NetworkStream(Socket))
            {
                stream.CopyTo(bytes);
            }
            return Convert.ToHexString(bytes.ToArray());
        }

        public void Dispose()
        {
            PrinterLibs.Port_CloseTcp();
            Socket.Dispose();
            listener.Stop();
        }
    }
}
