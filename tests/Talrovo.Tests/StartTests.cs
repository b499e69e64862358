/*
 * Starts the program once per test and checks what it does at start: the config.txt written on a
 * first start, the pages it opens, the online state, the id kept by finishInstall and the caller
 * id replies. Each test reaches the program only through TalrovoProcess, by WebSocket messages and
 * by reading files in its own folder.
 */
using System.IO;
using WebSocketSharp;
using Xunit;

namespace Talrovo.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartWritesTheDefaultsAndOpensTheFirstPage()
        {
            using (var talrovo = new TalrovoProcess())
            {
                string config = talrovo.ReadFile("C:/Talrovo/System Folder/config.txt");
                // No config.txt is written before this start, so every setting here comes from the
                // program itself. The text equals TalrovoProcess.Config() with nothing added, each
                // setting ending in a comma.
                Assert.Equal("serverUrl=http://salon.example/,OPTIOSID=128,nrOfTimesPrintTicket=1,customerDetailsOnTicket=true,newInstallation=true,", config);
                Assert.Contains("admin/first_open.php", talrovo.ReadFile("opened-pages.txt"));

                // another address than this machine's loopback is not answered
                var elsewhere = new WebSocket("ws://127.0.0.2:2012/");
                // An empty Log.Output keeps the refused connection from writing log lines, and the
                // outcome is read from ReadyState.
                elsewhere.Log.Output = (data, file) => { };
                elsewhere.Connect();
                Assert.NotEqual(WebSocketState.Open, elsewhere.ReadyState);
            }
        }

        [Fact]
        public void OnlineModeFollowsPutOffline()
        {
            // a config.txt with a line break after its last comma
            using (var talrovo = new TalrovoProcess(TalrovoProcess.Config() + "\r\n"))
            {
                // The second argument is a prefix: Ask skips replies that do not start with set,
                // so this is the first such reply after the message.
                Assert.Equal("setOnline", talrovo.Ask("isoffline:", "set"));
                talrovo.Send("putOffline:");
                Assert.Equal("setOffline", talrovo.Ask("isoffline:", "set"));
            }
        }

        [Fact]
        public void FinishInstallKeepsTheIdAndOpensTheAdminPanelUnderServerUrl()
        {
            using (var talrovo = new TalrovoProcess(TalrovoProcess.Config().Replace("http://salon.example/", "http://localhost:8765/")))
            {
                talrovo.Send("finishInstall:451");
                // A second finishInstall with another id must change nothing: the checks below
                // still find 451 and just one admin panel page.
                talrovo.Send("finishInstall:452 b");
                Assert.Equal("setOnline", talrovo.Ask("isoffline:", "set"));
                string config = talrovo.ReadFile("C:/Talrovo/System Folder/config.txt");
                Assert.Contains("OPTIOSID=451,", config);
                Assert.Contains("newInstallation=false,", config);
                // The serverUrl from config.txt is the base of both pages, each on its own line:
                // first the first-open page from the start, then the admin panel with the id as
                // talrovo_id.
                Assert.Equal("http://localhost:8765/admin/first_open.php\nhttp://localhost:8765/admin/adminpanel.php?talrovo_id=451\n", talrovo.ReadFile("opened-pages.txt"));
            }
        }

        [Fact]
        public void CallerIdIsEmptyUntilTheModemGivesOne()
        {
            using (var talrovo = new TalrovoProcess())
            {
                // With no caller id from a modem, the reply is the prefix with nothing after it.
                Assert.Equal("setCallerId:", talrovo.Ask("getCallerId:", "setCallerId:"));
                Assert.Equal("resetCallerId:", talrovo.Ask("resetCallerId:", "resetCallerId:"));
            }
        }
    }
}
