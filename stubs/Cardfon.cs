// Replacement of CGeers.Cardfon, the CCV (Verifone Omni 3750) terminal library, which no registry serves:
// the members Talrovo.cs calls. Open(n) opens the terminal's device file COM<n> in the working folder; a line
// protocol of its own: the request is "<amount> <currency>", the answer "<card type>;<result>;<status>".
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace CGeers.Cardfon
{
    public class TerminalPort
    {
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int WriteTimeout { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }

        internal FileStream Stream;

        public void Open(int port)
        {
            Stream = new FileStream("COM" + port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }
    }

    public class VerifoneOmni3750 : IDisposable
    {
        public int TerminalId { get; set; }

        public TerminalPort SerialPort { get; } = new TerminalPort();

        public void SendTransactionRequest(double amount, int transactionType, string currency)
        {
            byte[] request = Encoding.ASCII.GetBytes(amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency + "\n");
            SerialPort.Stream.Write(request, 0, request.Length);
            SerialPort.Stream.Flush();
        }

        // the answer's fields: card type, result, status
        public string[] WaitForResponseTerminal()
        {
            var line = new StringBuilder();
            int b;
            while ((b = SerialPort.Stream.ReadByte()) != -1 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString().Split(';');
        }

        public void Dispose()
        {
            if (SerialPort.Stream != null)
            {
                SerialPort.Stream.Close();
            }
        }
    }
}
