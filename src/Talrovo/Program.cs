using System;
using System.Windows.Forms;

namespace Talrovo
{
    static class Program
    {
        // the start: runs the form that holds the WebSocket server
        [STAThread]
        static void Main()
        {
            Application.Run(new Talrovo());
        }
    }
}
