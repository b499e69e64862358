/*
 * Sends a string to a named printer as a single page. printString builds a PrintDocument, attaches
 * a PrintPage handler that draws the text in 12-point black Times New Roman, then prints and
 * always disposes the document.
 */
using System;
using System.Drawing.Printing;
using System.Drawing;


namespace ConsoleClientApplication
{
    class ReceiptPrinter
    {

        private string printerName;

        public ReceiptPrinter(string printerName)
        {
            this.printerName = printerName;
        }
     
        public void printString(string str)
        {
            
            PrintDocument p = new PrintDocument();
            p.PrinterSettings.PrinterName = printerName;
      
            // The handler runs during Print and captures str and p. Text wraps inside a rectangle
            // as large as the printable area, starting at the page origin.
            p.PrintPage += (sender1, e1) =>

            {
                Font font = new Font("Times New Roman", 12);
                SolidBrush brush = new SolidBrush(Color.Black);
                e1.Graphics.DrawString(str, font,
            brush, new RectangleF(0, 0, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                font.Dispose();
                brush.Dispose();
            
        };
             
              try       //start printing
             {
                    p.Print();
            }
               catch (Exception ex)
               {
                    // Any printing failure is rethrown wrapped, with the original kept as
                    // InnerException.
                    throw new Exception("Exception Occured While Printing", ex);
               }
               finally
               {
                    p.Dispose();
               }
        }

        private void PrintReceiptPage(object sender, PrintPageEventArgs e)
           {
                string Lines = "test" + "\r\n" + "sven";
                Font printFont = new Font("Times New Roman", 15, FontStyle.Bold);
               int linesPerPage = e.MarginBounds.Y;

               e.Graphics.DrawString(Lines, printFont, Brushes.DarkRed,

               e.MarginBounds.X, linesPerPage);
           } 
    
    }
}
