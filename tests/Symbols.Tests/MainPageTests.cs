/*
 * Checks what the phone shows from the app's main page: the menu built from page data, links sent
 * to the web view or the browser, the error page, screen capture and the coupon count. Each test
 * starts a phone process, most of them at the welcome page. It then sends commands and waits for
 * printed lines in order with Expect. The DoesNotContain and Single checks scan every line printed
 * so far.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Symbols.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void MenuComesFromThePageWithSectionsAndWithoutSecureItemsWhileLoggedOut()
        {
            using var phone = new PhoneProcess();
            // This is the same first tap as in PhoneProcess.AtWelcomePage, made here without
            // waiting for the welcome page.
            phone.Send("tap x");
            // Expect moves past the line it returns, so the assertion below is on a later menu
            // line than the first one printed.
            phone.Expect("[menu] Welcome");
            Assert.Equal("[menu] Welcome|Login|Register|Coupons|Help/Rules", phone.Expect("[menu] Welcome|"));
        }

        [Fact]
        public void MenuFromAnOlderPageIsIgnored()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("click news.html");
            phone.Expect("[webview] " + PhoneProcess.App + "news.html \"News\"");
            // The half second gives a menu from news.html time to arrive, if one would, before the
            // tap that would use it.
            Thread.Sleep(500);
            phone.Send("tap Old News");
            phone.Expect("[phone] nothing to tap: Old News");
            Assert.DoesNotContain(phone.Lines, l => l.StartsWith("[menu]") && l.Contains("Old News"));
        }

        [Fact]
        public void MenuTapOpensTheItemInTheWebView()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("tap Login");
            phone.Expect("[webview] " + PhoneProcess.App + "login.jsp?webview=true&simulator=False \"Login\"");
        }

        [Fact]
        public void LinksFollowTheAppsRules()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            string offer = PhoneProcess.Origin + "/partner/offer.html";
            // An outside page goes to the browser; with #webview the same page stays in the web
            // view and is loaded with a ? added.
            phone.Send("click " + offer);
            phone.Expect("[browser] " + offer);
            phone.Send("click " + offer + "#webview");
            phone.Expect("[webview] " + offer + "? \"Partner offer\"");
            // An app page marked #browser goes to the browser with its fragment kept.
            phone.Send("click " + PhoneProcess.App + "rules.html#browser");
            phone.Expect("[browser] " + PhoneProcess.App + "rules.html#browser");
            phone.Send("click " + PhoneProcess.App + "index.html?promotion=7");
            Assert.Contains("/navicons/60/menuHead-1.png?version=", phone.Expect("[image] "));
            phone.Send("click " + PhoneProcess.App + "login.jsp#logout");
            phone.Expect("[menu] Welcome|Login|Register|Coupons|Help/Rules");
            Assert.Contains("menuHead-1.png", phone.Expect("[image] "));
            phone.Send("tap Login");
            phone.Expect("[webview] " + PhoneProcess.App + "login.jsp?");
            // The offer's web view line carries the added ?, so the offer address followed by a
            // space could only come from loading it without #webview; rules.html and #logout must
            // never reach the web view.
            Assert.DoesNotContain(phone.Lines, l => l.StartsWith("[webview") && (l.StartsWith("[webview] " + offer + " ") || l.Contains("rules.html") || l.Contains("#logout")));
        }

        [Fact]
        public void PageThatFailsToLoadShowsTheErrorPageWithItsUrl()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            string promo = "http://www.maker.example/symbols/app/promo.html";
            phone.Send("click " + promo);
            // The maker.example host does not resolve, so the load fails with HostLookup, the
            // error page is shown and its JavascriptCallback line gets the failed address.
            phone.Expect("[webview-error] " + promo + " HostLookup");
            phone.Expect("[webview] file:///android_asset/error.html \"No connection\"");
            phone.Expect("JavascriptCallback \"" + promo + "\"");
            // #wifi is resolved against error.html and opens the system Wi-Fi settings.
            phone.Send("click #wifi");
            phone.Expect("[activity] android.settings.WIFI_SETTINGS");
        }

        [Fact]
        public void CaptureSavesTheScreenOnceStorageIsAllowed()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("click coupons.jsp#capture");
            // The first capture only asks for storage; after Allow, the capture link has to be
            // clicked again.
            phone.Expect("[permission] android.permission.WRITE_EXTERNAL_STORAGE [Allow] [Deny]");
            phone.Send("press Allow");
            phone.Send("click coupons.jsp#capture");
            // The saved line splits into [saved], the file path and width x height.
            string[] saved = phone.Expect("[saved] ").Split(' ');
            phone.Expect("[toast] ");
            Assert.Equal("720x1280", saved[2]);
            Assert.StartsWith(Path.Combine(phone.Data, "Pictures"), saved[1]);
            // The file must hold more than one byte for each of the 720 by 1280 pixels.
            Assert.True(new FileInfo(saved[1]).Length > 720 * 1280);
        }

        [Fact]
        public void CouponsMenuItemShowsTheCountThePageGivesEvenWithAnImageMissing()
        {
            using var phone = PhoneProcess.AtWelcomePage();
            phone.Send("tap Coupons");
            // The coupons image fails to load, yet the page still gives the menu its count, and no
            // error page is shown.
            phone.Expect("[webview-error] http://www.maker.example/symbols/mobile/images/coupons.png HostLookup");
            phone.Expect("[webview] " + PhoneProcess.App + "coupons.jsp?webview=true&simulator=False");
            phone.Expect("[menu] Welcome|Login|Register|Coupons (3)|Help/Rules");
            Assert.DoesNotContain(phone.Lines, l => l.Contains("error.html"));
        }
    }
}
