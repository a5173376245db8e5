/*
 * Drives the app through login, logout, restart and the rate prompt by typing commands to a phone
 * child process and waiting for its printed lines. Each test starts at the welcome page through
 * PhoneProcess.AtWelcomePage. The restart cases hand the first phone's data folder to a new
 * PhoneProcess, so what the app saved carries over. Expect consumes lines in order, so each call
 * must match a line printed after the previous match.
 */
using System.Threading;
using Xunit;

namespace Symbols.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Expect matches by prefix, so these full lines also pin every item and its order; logged
        /// in, Login and Register give way to the My Tickets items.
        /// </summary>
        private const string LoggedInMenu = "[menu] Welcome|Coupons|My Tickets/Scan|My Tickets/Logout|Help/Rules";
        private const string LoggedOutMenu = "[menu] Welcome|Login|Register|Coupons|Help/Rules";

        /// <summary>
        /// The click is resolved against the web view's current page, so it loads index.html with
        /// the token; a login counts as finished once the scan page follows.
        /// </summary>
        private static void LogIn(PhoneProcess phone)
        {
            phone.Send("click index.html?userToken=token-1");
            phone.Expect("[webview] " + PhoneProcess.App + "index.html?userToken=token-1");
            phone.Expect("[webview] " + PhoneProcess.App + "scan.jsp?webview=true&simulator=False");
        }

        [Fact]
        public void LoginShowsTheLoggedInMenuAndIsRememberedAtTheNextStart()
        {
            string data;
            using (var phone = PhoneProcess.AtWelcomePage())
            {
                phone.Send("click login.jsp");
                phone.Expect("[webview] " + PhoneProcess.App + "login.jsp");
                phone.Send("click index.html?userToken=token-1");
                phone.Expect(LoggedInMenu);
                phone.Expect("[webview] " + PhoneProcess.App + "scan.jsp?webview=true&simulator=False");
                data = phone.Data;
            }
            // A second phone on the same data folder is a restart: it opens index.html with the
            // kept token and shows the logged-in menu without any login.
            using var next = new PhoneProcess(data: data);
            next.Expect("[webview] " + PhoneProcess.App + "index.html?userToken=token-1");
            next.Expect(LoggedInMenu);
        }

        [Fact]
        public void LogoutAsksFirstAndForgetsTheToken()
        {
            string data;
            using (var phone = PhoneProcess.AtWelcomePage())
            {
                LogIn(phone);
                phone.Send("tap Logout");
                phone.Expect("[alert] Logout: Are you sure? [Yes] [No]");
                // Nothing is awaited after No; the next Expect needs a second alert line, which
                // only the repeated tap can produce.
                phone.Send("press No");
                phone.Send("tap Logout");
                phone.Expect("[alert] Logout: Are you sure? [Yes] [No]");
                phone.Send("press Yes");
                phone.Expect("[webview] " + PhoneProcess.App + "logout.jsp?webview=true&simulator=False \"Logout\"");
                phone.Send("click login.jsp#logout");
                phone.Expect(LoggedOutMenu);
                // Exactly one logout.jsp load is allowed, the one after Yes.
                Assert.Single(phone.Lines, l => l.StartsWith("[webview] ") && l.Contains("logout.jsp"));
                data = phone.Data;
            }
            using var next = new PhoneProcess(data: data);
            // The restart opens index.html with an empty query, so the token is gone.
            next.Expect("[webview] " + PhoneProcess.App + "index.html? \"Welcome\"");
        }

        [Fact]
        public void LogoutLinkWithAKeptTokenOpensTheWelcomePageOnceTheAppsNavigationIsOver()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            LogIn(phone);
            // The 5.5 second wait lets what the login started run out before the logout link is
            // clicked.
            Thread.Sleep(5500);
            phone.Send("click login.jsp#logout");
            phone.Expect(LoggedOutMenu);
            Assert.Contains("menuHead-1.png", phone.Expect("[image] "));
            phone.Expect("[webview] " + PhoneProcess.App + "index.html?userToken=token-1");
        }

        [Fact]
        public void RateUsIsAskedFromTheTenthLoginUntilDeclined()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            // Nine logins bring no prompt; the tenth click of the token link brings it.
            for (int login = 1; login <= 9; login++)
            {
                LogIn(phone);
            }
            Assert.DoesNotContain(phone.Lines, l => l.StartsWith("[alert] Enjoying"));
            phone.Send("click index.html?userToken=token-1");
            phone.Expect("[alert] Enjoying the app?  Please take a moment to rate it.  Thanks!: [Rate Us] [Remind Me Later] [No Thanks]");
            phone.Send("press No Thanks");
            phone.Expect("[webview] " + PhoneProcess.App + "scan.jsp?webview=true&simulator=False");
            // After No Thanks, an eleventh login must not ask again, so exactly one such alert is
            // in the output.
            LogIn(phone);
            Assert.Single(phone.Lines, l => l.StartsWith("[alert] Enjoying"));
        }
    }
}
