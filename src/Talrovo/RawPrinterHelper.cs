using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Printing
{
    // sends text to a printer through the Windows spooler as a raw document, its bytes unchanged
    public class RawPrinterHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi)]
        private static extern bool StartDocPrinter(IntPtr printer, int level, [In] DOCINFOA docInfo);

        [DllImport("winspool.Drv")]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.Drv")]
        private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        [DllImport("winspool.Drv")]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.Drv")]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.Drv")]
        private static extern bool ClosePrinter(IntPtr printer);

        public static bool SendStringToPrinter(string printerName, string text)
        {
            IntPtr printer;
            if (!OpenPrinter(printerName, out printer, IntPtr.Zero))
            {
                return false;
            }

            bool sent = false;
            if (StartDocPrinter(printer, 1, new DOCINFOA { pDocName = "Talrovo", pDataType = "RAW" }))
            {
                if (StartPagePrinter(printer))
                {
                    byte[] bytes = Encoding.Default.GetBytes(text);
                    int written;
                    sent = WritePrinter(printer, bytes, bytes.Length, out written) && written == bytes.Length;
                    EndPagePrinter(printer);
                }
                sent = EndDocPrinter(printer) && sent;
            }
            ClosePrinter(printer);
            return sent;
        }
    }
}
