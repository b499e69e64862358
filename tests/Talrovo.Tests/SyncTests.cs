/*
 * Runs a sync against a local HTTP server script from stubs/ and checks the register workbook
 * before and after. A good upload leaves one backup, puts a copy named by the id in the server
 * folder and empties the cash sheet; a refused upload leaves the register as it was. ServerUrl
 * picks a free port and StartServer starts the script on it and waits for it. Only then is the
 * program told to finish installing and to record a sale.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OfficeOpenXml;
using Xunit;

namespace Talrovo.Tests
{
    public class SyncTests
    {
        private static string ServerUrl(out int port)
        {
            // Port 0 lets the system pick a free loopback port. It is read back and released so
            // the server script can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://localhost:" + port + "/";
        }

        // starts the salon server stand-in on port and waits until it answers
        private static void StartServer(TalrovoProcess talrovo, int port)
        {
            talrovo.StartStub("salon-server.py", port + " server");
            // Tries a TCP connect every 100 ms. A SocketException means nothing listens yet, and
            // after 100 tries, about ten seconds, the test fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("localhost", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Assert.True(i < 100, "the salon server stand-in did not start");
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void SyncUploadsTheRegisterThenEmptiesIt()
        {
            int port;
            string url = ServerUrl(out port);
            using (var talrovo = new TalrovoProcess(TalrovoProcess.Config().Replace("http://salon.example/", url)))
            {
                StartServer(talrovo, port);
                // the installation is finished in the same run: the sync takes the new id
                talrovo.Send("finishInstall:347");
                // Records one cash sale under the id 347 set just before.
                talrovo.Send(RegisterTests.CashSale);
                talrovo.Send("putOffline:");
                // syncOnline: answers done once the sync is over. The isoffline: reply after it
                // shows that the sync also puts the program back online after putOffline:.
                Assert.Equal("done", talrovo.Ask("syncOnline:", "done"));
                Assert.Equal("setOnline", talrovo.Ask("isoffline:", "set"));

                // On Unix Path.Combine treats C:/Talrovo as a relative folder name, so the
                // program's own paths end up inside Folder.
                Assert.Single(Directory.GetFiles(Path.Combine(talrovo.Folder, "C:/Talrovo/Backups"), "*.xlsx"));
                // The server script works in Folder and keeps the upload as server/ plus the id
                // and .xlsx. B1 of the cash sheet holds the text from the recorded sale.
                using (var uploaded = new ExcelPackage(new FileInfo(Path.Combine(talrovo.Folder, "server/347.xlsx"))))
                {
                    Assert.Equal("Jan Peeters", uploaded.Workbook.Worksheets["cash"].Cells["B1"].Text);
                }
                using (var register = new ExcelPackage(new FileInfo(Path.Combine(talrovo.Folder, "C:/Talrovo/347.xlsx"))))
                {
                    // EPPlus gives a null Dimension for a sheet with no cells, so the cash sheet
                    // is still there but empty.
                    Assert.Null(register.Workbook.Worksheets["cash"].Dimension);
                }
            }
        }

        [Fact]
        public void FailedUploadKeepsTheRegister()
        {
            int port;
            string url = ServerUrl(out port);
            using (var talrovo = new TalrovoProcess(TalrovoProcess.Config().Replace("http://salon.example/", url)))
            {
                StartServer(talrovo, port);
                // the salon server stand-in refuses the upload of an id that is not a number
                talrovo.Send("finishInstall:x347");
                talrovo.Send(RegisterTests.CashSale);
                talrovo.Send("syncOnline:");
                // A failed upload sends no reply, so crashLog.txt is read every 500 ms, up to 120
                // times, about a minute, until cl_UploadFileCompleted shows up in it.
                for (int i = 0; !talrovo.ReadFile("C:\\Talrovo\\System Folder\\crashLog.txt").Contains("cl_UploadFileCompleted"); i++)
                {
                    Assert.True(i < 120, "the failed upload was not noted");
                    Thread.Sleep(500);
                }
                // The register file is named by the id exactly as given, x347 included, and still
                // holds the sale.
                using (var register = new ExcelPackage(new FileInfo(Path.Combine(talrovo.Folder, "C:/Talrovo/x347.xlsx"))))
                {
                    Assert.Equal("Jan Peeters", register.Workbook.Worksheets["cash"].Cells["B1"].Text);
                }
            }
        }
    }
}
