/*
 * Runs the built program in its own temporary folder, with an optional config.txt, and connects a
 * WebSocket client to it on port 2012. It gives the tests Send, Ask and file reads against that
 * folder. Replies come in on the WebSocket's thread and are queued in replies; Reply takes them in
 * order and drops those without the wanted prefix. Dispose kills the helper scripts from
 * StartStub, then the program, then deletes the folder. Tests are not run in parallel in this
 * assembly, since each instance uses the same port.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrovo.Tests
{
    // The built Talrovo.exe under Mono in a fresh folder, and a WebSocket client that talks to it as the web page does.
    public sealed class TalrovoProcess : IDisposable
    {
        /// <summary>
        /// Found once, by going up one folder at a time from the test assembly to the folder
        /// holding Talrovo.sln.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so files from one test do not
        /// reach another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "talrovo-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly WebSocket socket;
        /// <summary>
        /// Filled by the OnMessage handler and emptied by Reply. A reply dropped for its prefix is
        /// gone for later calls as well.
        /// </summary>
        private readonly BlockingCollection<string> replies = new BlockingCollection<string>();
        private readonly List<Process> stubs = new List<Process>();
        /// <summary>
        /// Collects the program's standard output and error, which go into the exception text when
        /// it never answers.
        /// </summary>
        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        // config: the settings in config.txt before the start, or null for a first start
        public TalrovoProcess(string config = null)
        {
            // On Unix the C:/ part is an ordinary folder name, so this makes
            // Folder/C:/Talrovo/System Folder, where the tests expect config.txt.
            Directory.CreateDirectory(Path.Combine(Folder, "C:/Talrovo/System Folder"));
            if (config != null)
            {
                File.WriteAllText(Path.Combine(Folder, "C:/Talrovo/System Folder/config.txt"), config);
            }
            // The test assembly sits in bin/<configuration>/<framework>, so the parent folder's
            // name, for example Debug, picks the build of Talrovo.exe with the same configuration.
            string configuration = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(TalrovoProcess).Assembly.CodeBase).LocalPath)).Parent.Name;
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "src/Talrovo/bin", configuration, "net48/Talrovo.exe") + "\"")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // A fixed locale, so output that depends on culture is the same on every host.
            start.EnvironmentVariables["LANG"] = "nl_BE.UTF-8";
            // stubs/ comes first in PATH, so commands the program starts by name are found there
            // before the system's own.
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => output.AppendLine(e.Data);
            process.ErrorDataReceived += (sender, e) => output.AppendLine(e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Retries every 500 ms with a new WebSocket each time. It gives up after 121 tries,
            // about a minute, or as soon as the program has exited. Before throwing it calls
            // Dispose so the folder is removed, and the exception carries the collected output.
            for (int i = 0; ; i++)
            {
                socket = new WebSocket("ws://127.0.0.1:2012/");
                socket.Log.Output = (data, file) => { };
                socket.OnMessage += (sender, e) => replies.Add(e.Data);
                socket.Connect();
                if (socket.ReadyState == WebSocketState.Open)
                {
                    break;
                }
                if (i == 120 || process.HasExited)
                {
                    Dispose();
                    throw new Exception("Talrovo did not answer on port 2012: " + output);
                }
                Thread.Sleep(500);
            }
        }

        // the settings of a start that has been installed, with the given ones after them
        public static string Config(string more = "")
        {
            // Each setting ends with a comma, so more must end with one too, as COMPORT=5, does.
            return "serverUrl=http://salon.example/,OPTIOSID=128,nrOfTimesPrintTicket=1,customerDetailsOnTicket=true,newInstallation=true," + more;
        }

        public void Send(string message)
        {
            socket.Send(message);
        }

        // sends a message and waits for the answer that starts with prefix
        public string Ask(string message, string prefix)
        {
            Send(message);
            return Reply(prefix);
        }

        public string Reply(string prefix)
        {
            string reply;
            // Each take waits up to 60 seconds. Replies without the prefix are dropped, and a
            // minute with no reply at all ends in a TimeoutException.
            while (replies.TryTake(out reply, 60000))
            {
                if (reply.StartsWith(prefix))
                {
                    return reply;
                }
            }
            throw new TimeoutException("no answer " + prefix);
        }

        public string ReadFile(string path)
        {
            return File.ReadAllText(Path.Combine(Folder, path));
        }

        // starts a stand-in of stubs/ in the program's folder; it ends with the program
        public Process StartStub(string name, string arguments)
        {
            // Runs the script by its path in stubs/ with Folder as working folder, so files it
            // writes there, such as COM5 or server/, can be read by the tests. Only standard error
            // is redirected, and the tests read it line by line.
            var stub = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs", name), arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardError = true
            });
            stubs.Add(stub);
            return stub;
        }

        public void Dispose()
        {
            // The helpers go first. Then the socket closes and the program is killed and waited
            // for, so no process is still running when Folder is deleted.
            foreach (Process stub in stubs)
            {
                if (!stub.HasExited)
                {
                    stub.Kill();
                }
            }
            socket.Close();
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }

        private static string FindRoot()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(TalrovoProcess).Assembly.CodeBase).LocalPath);
            while (!File.Exists(Path.Combine(folder, "Talrovo.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }
}
