/*
 * Checks the card payment path: startTerminal: with an amount gets a terminalResult: reply chosen
 * from the terminal's answer. It is tried with a terminal on port 9000, with one on COM port 5 set
 * in config.txt, and with none. Each terminal is a script from stubs/ that is given the answer to
 * send and writes what it received to standard error.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Talrovo.Tests
{
    public class TerminalTests
    {
        [Theory]
        [InlineData("OK Bancontact", "terminalResult:BANCONTACT")]
        [InlineData("OK VISA", "terminalResult:CREDITCARD")]
        [InlineData("ERROR 5", "terminalResult:A")]
        public void YomaniTerminalSellsAndAnswersByCardBrand(string answer, string result)
        {
            using (var talrovo = new TalrovoProcess())
            {
                // The script gets port 9000 and the answer text, quoted so that it stays one
                // argument.
                var terminal = talrovo.StartStub("yomani-terminal.sh", "9000 \"" + answer + "\"");
                // Asks every 500 ms for up to 60 tries. The prefix terminal matches both the
                // connected and the disconnected reply.
                for (int i = 0; talrovo.Ask("isTerminalConnected:", "terminal") != "terminalConnected:"; i++)
                {
                    Assert.True(i < 60, "the terminal did not connect");
                    Thread.Sleep(500);
                }
                Assert.Equal(result, talrovo.Ask("startTerminal:12.50", "terminalResult:"));
                // The script's first line on standard error is the sale it received, with the
                // amount as it was sent.
                Assert.Equal("SALE 12.50", terminal.StandardError.ReadLine());

                // the terminal goes away: the service starts again and this sale is answered as without a terminal
                terminal.Kill();
                terminal.WaitForExit();
                // Gives the program a second to notice the closed connection before the next sale.
                Thread.Sleep(1000);
                Assert.Equal("terminalResult:DISABLED", talrovo.Ask("startTerminal:12.50", "terminalResult:"));
            }
        }

        [Fact]
        public void WithoutTerminalOrComPortPaymentIsDisabled()
        {
            using (var talrovo = new TalrovoProcess())
            {
                Assert.Equal("terminalResult:DISABLED", talrovo.Ask("startTerminal:12.50", "terminalResult:"));
                Assert.Equal("terminalDisconnected:", talrovo.Ask("isTerminalConnected:", "terminal"));
            }
        }

        [Theory]
        [InlineData("BN;0;ok", "terminalResult:BANCONTACT")]
        [InlineData("VI;0;ok", "terminalResult:CREDITCARD")]
        [InlineData("BN;A;nok", "terminalResult:A")]
        public void CcvTerminalOnComPortAnswersByCardType(string answer, string result)
        {
            using (var talrovo = new TalrovoProcess(TalrovoProcess.Config("COMPORT=5,")))
            {
                var terminal = talrovo.StartStub("ccv-terminal.sh", "5 \"" + answer + "\"");
                // The script makes a file COM5 in Folder. The test waits for it, up to 60 tries
                // 100 ms apart, before asking whether the terminal is connected.
                for (int i = 0; !File.Exists(Path.Combine(talrovo.Folder, "COM5")); i++)
                {
                    Assert.True(i < 60, "the terminal stand-in made no COM5");
                    Thread.Sleep(100);
                }
                Assert.Equal("terminalConnected:", talrovo.Ask("isTerminalConnected:", "terminal"));
                Assert.Equal(result, talrovo.Ask("startTerminal:12.50", "terminalResult:"));
                // On the COM port the amount arrives with the currency after it.
                Assert.Equal("12.50 EUR", terminal.StandardError.ReadLine());
            }
        }
    }
}
