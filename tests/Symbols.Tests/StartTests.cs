/*
 * Checks how the app starts: onboarding and the welcome page on a first run, an error with a retry
 * when the config cannot be fetched, and the main page built from the cached config when a later
 * fetch hangs.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Symbols.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsOnboardingThenTheWelcomePage()
        {
            using var phone = new PhoneProcess();
            phone.Expect("[screen] OnboardingPage");
            phone.Send("tap x");
            phone.Expect("[screen] ConnectingPage");
            phone.Expect("[screen] SymbolsMainPage \"Collect 'N Win\"");
            phone.Expect("[webview] " + PhoneProcess.App + "index.html? \"Welcome\"");
        }

        [Fact]
        public void UnreachableConfigShowsAnErrorAndTriesAgainOnOk()
        {
            // The config URL points at a local port from FreePort, so the fetch is expected to
            // fail.
            using var phone = new PhoneProcess("http://127.0.0.1:" + PhoneProcess.FreePort() + "/app-config-v7.json");
            phone.Send("tap x");
            phone.Expect("[alert] Error: There was an error connecting to 127.0.0.1.");
            // Pressing OK retries the fetch, so the same error is expected again.
            phone.Send("press OK");
            phone.Expect("[alert] Error: There was an error connecting to 127.0.0.1.");
        }

        [Fact]
        public void LaterStartOpensTheMainPageFromTheCachedConfigWhenTheFetchIsSlow()
        {
            string data;
            // The first run finishes startup so that its data directory holds a saved config, and
            // the second process reuses that directory.
            using (var first = new PhoneProcess())
            {
                first.Send("tap x");
                first.Expect("[webview] " + PhoneProcess.App + "index.html?");
                data = first.Data;
            }
            // The listener accepts connections but never replies, so the config fetch stalls.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using var phone = new PhoneProcess("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/app-config-v7.json", data);
            phone.Expect("[screen] ContentPage");
            var clock = Stopwatch.StartNew();
            phone.Expect("[screen] SymbolsMainPage");
            // The main page should appear 1.3 to 5 seconds after ContentPage, which shows the app
            // falls back to the cache after a wait instead of hanging.
            Assert.InRange(clock.ElapsedMilliseconds, 1300, 5000);
            phone.Expect("[webview] " + PhoneProcess.App + "index.html?");
            silent.Stop();
        }
    }
}
