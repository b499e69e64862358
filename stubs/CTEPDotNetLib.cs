// Replacement of CTEPDotNetLib, the Yomani (CTEP) terminal library, which no registry serves: the members
// Talrovo.cs calls. A terminal connects over TCP (or the serial port) and speaks a line protocol of its own:
// "SALE 12.50" is answered by "OK <card brand>" or "ERROR <code>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CTEPDotNetLib
{
    public enum ErrorCode
    {
        NONE,
        NOT_CONNECTED,
        DECLINED
    }

    public class Error
    {
        private readonly ErrorCode errorCode;

        public Error(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }

        public ErrorCode code()
        {
            return errorCode;
        }
    }

    public interface IServiceListener
    {
        void OnServiceError();
        void OnServiceStart();
        void OnServiceStop();
        void OnTerminalConnect(Terminal terminal);
        void OnTerminalDisconnect(Terminal terminal);
    }

    public interface IServiceNotificationsListener
    {
        void OnTerminalEvent(Transactions.Terminal.TerminalEvent terminalEvent);
    }

    public class Terminal
    {
        private readonly Stream stream;
        private readonly IServiceListener listener;
        private Action<string> pendingAnswer;
        private bool isConnected = true;

        internal Terminal(Stream stream, IServiceListener listener)
        {
            this.stream = stream;
            this.listener = listener;
            new Thread(Read) { IsBackground = true }.Start();
        }

        public bool connected()
        {
            return isConnected;
        }

        internal void Request(string line, Action<string> onAnswer)
        {
            pendingAnswer = onAnswer;
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        internal void Close()
        {
            stream.Close();
        }

        // reads the terminal's answers until it goes
        private void Read()
        {
            try
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Answer(line.Trim());
                }
            }
            catch (Exception)
            {
            }
            isConnected = false;
            Answer("ERROR disconnected");
            listener.OnTerminalDisconnect(this);
        }

        private void Answer(string line)
        {
            Action<string> onAnswer = Interlocked.Exchange(ref pendingAnswer, null);
            if (onAnswer != null)
            {
                onAnswer(line);
            }
        }
    }

    public class Service
    {
        private readonly int port;
        private readonly string comPort;
        private readonly int baudRate;
        private readonly IServiceListener listener;
        private readonly List<Terminal> terminals = new List<Terminal>();
        private TcpListener tcpListener;
        private SerialPort serialPort;

        public Service(int port, IServiceListener listener)
        {
            this.port = port;
            this.listener = listener;
        }

        public Service(string comPort, int baudRate, IServiceListener listener, IServiceNotificationsListener notificationsListener)
        {
            this.comPort = comPort;
            this.baudRate = baudRate;
            this.listener = listener;
        }

        public void startService()
        {
            try
            {
                if (comPort != null)
                {
                    serialPort = new SerialPort(comPort, baudRate);
                    serialPort.Open();
                    Connect(serialPort.BaseStream);
                }
                else
                {
                    tcpListener = new TcpListener(IPAddress.Any, port);
                    tcpListener.Start();
                    new Thread(Accept) { IsBackground = true }.Start();
                }
                listener.OnServiceStart();
            }
            catch (Exception)
            {
                listener.OnServiceError();
            }
        }

        public void stopService()
        {
            if (tcpListener != null)
            {
                tcpListener.Stop();
            }
            if (serialPort != null)
            {
                serialPort.Close();
            }
            foreach (Terminal terminal in terminals.ToArray())
            {
                terminal.Close();
            }
            listener.OnServiceStop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Connect(tcpListener.AcceptTcpClient().GetStream());
                }
            }
            catch (Exception)
            {
                // the service was stopped
            }
        }

        private void Connect(Stream stream)
        {
            var terminal = new Terminal(stream, listener);
            terminals.Add(terminal);
            listener.OnTerminalConnect(terminal);
        }
    }
}

namespace CTEPDotNetLib.Transactions.Administrative
{
}

namespace CTEPDotNetLib.Transactions.Reprint
{
}

namespace CTEPDotNetLib.Transactions.Terminal
{
    public class TerminalEvent
    {
    }
}

namespace CTEPDotNetLib.Transactions.Retail
{
    public enum SaleAction
    {
        BILLING
    }

    public class SaleResult
    {
        private readonly Error saleError;
        private readonly string brand;

        public SaleResult(Error saleError, string brand)
        {
            this.saleError = saleError;
            this.brand = brand;
        }

        public Error error()
        {
            return saleError;
        }

        public string cardBrandName()
        {
            return brand;
        }
    }

    public static class SaleTransaction
    {
        // sends the sale to the terminal; its answer, or an error where there is none, goes to onResult
        public static void send(global::CTEPDotNetLib.Terminal terminal, SaleAction action, double amount, Action<SaleResult> onResult)
        {
            if (terminal == null || !terminal.connected())
            {
                onResult(new SaleResult(new Error(ErrorCode.NOT_CONNECTED), ""));
                return;
            }
            terminal.Request("SALE " + amount.ToString("0.00", CultureInfo.InvariantCulture), answer =>
            {
                if (answer.StartsWith("OK "))
                {
                    onResult(new SaleResult(new Error(ErrorCode.NONE), answer.Substring(3)));
                }
                else
                {
                    onResult(new SaleResult(new Error(ErrorCode.DECLINED), ""));
                }
            });
        }
    }
}
