// Prints a short receipt to its one argument: HOST:PORT over TCP, or a path opened as a COM port.
using System;
using static PrinterLibs.PrinterLibs;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: example HOST:PORT | PATH");
    // Exit code 2 marks bad usage and 1 marks a port that failed to open.
    return 2;
}
string[] hostPort = args[0].Split(':');
ushort port = 0;
bool tcp = hostPort.Length == 2 && ushort.TryParse(hostPort[1], out port);
// The COM port opens at 9600 baud.
if (!(tcp ? Port_OpenTcp(hostPort[0], port) : Port_OpenCom(args[0], 9600, 0)))
{
    Console.Error.WriteLine($"cannot open {args[0]}");
    return 1;
}

POS_Reset();
POS_TextOut("RECEIPT\n", HORIZONTALALIGNMENT_CENTER, 1, 1, 0, 0);
POS_TextOut("Coffee    2.50\n", HORIZONTALALIGNMENT_LEFT, 0, 0, 0, 0);
POS_TextOut("Bagel     3.00\n", HORIZONTALALIGNMENT_LEFT, 0, 0, 0, 0);
POS_SetBarcode("0001234", 2, 60, 0, 2, BARCODE_TYPE_CODE128);
POS_SetQRCode("receipt 0001234", 4, 0, 1);
POS_FeedAndCut(60);

var status = new byte[1];
// On a successful query the single status byte prints in hex, such as 0x12.
Console.WriteLine(POS_RTQuery(status) ? $"status: 0x{status[0]:X2}" : "no status reply");
// This closes the same kind of port that was opened above.
if (tcp)
{
    Port_CloseTcp();
}
else
{
    Port_CloseCom();
}
return 0;
