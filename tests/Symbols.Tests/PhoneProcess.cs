using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit.Sdk;

namespace Symbols.Tests
{
    // The example host (the app on the stand-in phone) as a child process with its own data folder; the web site
    // stand-in runs in this process.
    public sealed class PhoneProcess : IDisposable
    {
        /// <summary>
        /// The site starts once, on the first use of Origin, and serves every phone in the test
        /// run.
        /// </summary>
        private static readonly Lazy<string> SiteOrigin = new Lazy<string>(() => Site.Start(FreePort()));
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();
        /// <summary>
        /// This is the index of the first line Expect has not yet passed; lines before it are never
        /// matched again.
        /// </summary>
        private int _seen;

        public PhoneProcess(string configUrl = null, string data = null)
        {
            // A given folder is reused as it is, which lets a test restart the app on the data of
            // an earlier phone.
            Data = data ?? Directory.CreateTempSubdirectory("phone-").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            start.ArgumentList.Add(configUrl ?? Origin + "/app-config-v7.json");
            start.Environment["PHONE_DATA"] = Data;
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_lines)
                {
                    // Data is null once the output ends, so it is stored as [exited] and a waiting
                    // Expect still wakes and sees it.
                    _lines.Add(e.Data ?? "[exited]");
                    Monitor.PulseAll(_lines);
                }
            };
            _process.BeginOutputReadLine();
        }

        public static string Origin => SiteOrigin.Value;
        public static string App => Origin + "/symbols/app/";
        public string Data { get; }

        public string[] Lines
        {
            get
            {
                lock (_lines)
                {
                    return _lines.ToArray();
                }
            }
        }

        // a first start through the onboarding up to the welcome page and its menu
        public static PhoneProcess AtWelcomePage()
        {
            var phone = new PhoneProcess();
            phone.Send("tap x");
            phone.Expect("[webview] " + App + "index.html?");
            phone.Expect("[menu] Welcome|Login");
            return phone;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system choose a free port, which is read and released so that
            // Site.Start can bind it.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Send(string command)
        {
            _process.StandardInput.WriteLine(command);
        }

        // waits for the next output line that starts with the given text, and returns it
        public string Expect(string start, int seconds = 20)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_lines)
            {
                while (true)
                {
                    for (; _seen < _lines.Count; _seen++)
                    {
                        // A [crash] line ends the search at once with a failure, so the test does
                        // not wait out the timeout.
                        if (_lines[_seen].StartsWith(start, StringComparison.Ordinal) || _lines[_seen].StartsWith("[crash]", StringComparison.Ordinal))
                        {
                            Assert(_lines[_seen].StartsWith(start, StringComparison.Ordinal), start);
                            // With lines "[menu] A" and "[webview] x", Expect("[webview]") skips
                            // the menu line, returns the second one and leaves _seen at 2.
                            return _lines[_seen++];
                        }
                    }
                    // Wait gives false when the remaining time, floored at zero, runs out, and the
                    // test then fails with every line printed so far.
                    Assert(Monitor.Wait(_lines, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero), start);
                }
            }
        }

        public void Dispose()
        {
            // Only the process is ended; the data folder stays, so Data can be handed to a new
            // phone.
            if (!_process.HasExited)
            {
                _process.Kill();
            }
        }

        private void Assert(bool found, string start)
        {
            if (!found)
            {
                throw new XunitException("Expected a line starting with " + start + ", the phone printed:\n" + string.Join("\n", _lines));
            }
        }
    }
}
