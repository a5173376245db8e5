/*
 * Calls the app's helpers and models directly, without a phone process. It covers URL
 * classification and image URLs in HttpHelper, cookie lookup in AndroidPlatformSpecific, and
 * reading config and result JSON. UrlRuleTests sets HttpHelper's static base URL and internal
 * hosts in its constructor, and its expected values follow from those settings. ConfigRuleTests
 * builds each model from a parsed JObject and checks the fields it reads.
 */
using System.Collections.Generic;
using Android.Webkit;
using Newtonsoft.Json.Linq;
using Symbols.Droid;
using Symbols.Helpers;
using Symbols.Models;
using Xunit;

namespace Symbols.Tests
{
    public class UrlRuleTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so these static settings are set again before
        /// every case.
        /// </summary>
        public UrlRuleTests()
        {
            HttpHelper.BaseUrl = "https://www.maker.example/symbols/";
            HttpHelper.InternalUrls = new List<string> { "customer.example", ".hotjar.com" };
        }

        /// <summary>
        /// As the cases show, pages under the base URL are internal unless marked #external. An
        /// internal host matches itself and its subdomains, so sso.customer.example is internal
        /// while notcustomer.example is not. Another path on the base host is external, and file
        /// URLs are not.
        /// </summary>
        [Theory]
        [InlineData("https://www.maker.example/symbols/app/rules.html#external", true)]
        [InlineData("https://www.maker.example/symbols/app/scan.jsp", false)]
        [InlineData("https://customer.example/login", false)]
        [InlineData("https://sso.customer.example/login", false)]
        [InlineData("https://static.hotjar.com/c.js", false)]
        [InlineData("https://notcustomer.example/", true)]
        [InlineData("https://www.maker.example/other/page.html", true)]
        [InlineData("file:///android_asset/error.html#wifi", false)]
        public void ExternalUrlsAreThoseOutsideTheAppAndItsInternalHosts(string url, bool external)
        {
            Assert.Equal(external, HttpHelper.IsExternalUrl(url));
        }

        [Fact]
        public void MobileImagesComeFromTheSixtyPixelNavicons()
        {
            // The path is placed under mobile/images, with 60 inserted before the file name and a
            // version query added.
            string url = HttpHelper.GetMobileImageUrl("navicons/menuHead7.png");

            Assert.StartsWith("https://www.maker.example/symbols/mobile/images/navicons/60/menuHead7.png?version=", url);
        }

        [Fact]
        public void CookieValueIsFoundAmongTheUrlsCookiesAndIsNullWithoutAny()
        {
            var platform = new AndroidPlatformSpecific();
            // Both cookies sit on one host; the lookup on a deeper path of that host picks
            // userToken from among them, and a host with no cookies gives null.
            CookieManager.Instance.SetCookie("https://cookies.example/", "deviceInfo=phone");
            CookieManager.Instance.SetCookie("https://cookies.example/", "userToken=token-1");

            Assert.Equal("token-1", platform.GetCookieValue("https://cookies.example/app/", "userToken"));
            Assert.Null(platform.GetCookieValue("https://nocookies.example/", "userToken"));
        }
    }

    public class ConfigRuleTests
    {
        [Fact]
        public void AppConfigReadsBaseUrlInternalUrlsAndLastUpdated()
        {
            var config = new AppConfig();
            // lastUpdated 5 is read as it is, and Json holds the internal host names.
            config.FromJson(JObject.Parse("{\"baseUrl\": \"https://b.example/symbols/\", \"internalUrls\": [\"a.example\", \"c.example\"], \"lastUpdated\": 5}"));

            Assert.Equal("https://b.example/symbols/", config.BaseUrl);
            Assert.Equal(new[] { "a.example", "c.example" }, config.InternalUrls);
            Assert.Equal(5, config.LastUpdated);
            Assert.Contains("a.example", config.Json);
        }

        [Fact]
        public void ConfigsWithoutLastUpdatedOrInternalUrlsAreOlderThanAny()
        {
            var app = new AppConfig();
            app.FromJson(JObject.Parse("{\"baseUrl\": \"https://b.example/\"}"));
            var menu = new MenuConfig();
            menu.FromJson(JObject.Parse("{\"menu\": []}"));

            // Absent fields give 0 and empty lists, not null.
            Assert.Equal(0, app.LastUpdated);
            Assert.Empty(app.InternalUrls);
            Assert.Equal(0, menu.LastUpdated);
            Assert.Empty(menu.Menu);
        }

        [Fact]
        public void ResultReadsIntoAPlainModelSkippingNullsAndTakingNumbersWithAFraction()
        {
            // code stays the string "0", the null status stays null, and promotionId 7.0 becomes
            // the whole number 7.
            var result = (LoginResult)BaseResult.FromJson(JObject.Parse("{\"code\": \"0\", \"status\": null, \"username\": \"ann\", \"promotionId\": 7.0}"), new LoginResult());

            Assert.Equal(("0", null, "ann", 7), (result.Code, result.Status, result.Username, result.PromotionId));
        }

        [Fact]
        public void MenuConfigReadsItsItems()
        {
            var menu = new MenuConfig();
            menu.FromJson(JObject.Parse("{\"lastUpdated\": 3, \"menu\": [{\"sectionName\": \"Account\", \"title\": \"Logout\", \"url\": \"logout.jsp\", \"icon\": \"navicons/logout.png\", \"secure\": true}]}"));

            SymbolsMenuItem item = Assert.Single(menu.Menu);
            Assert.Equal(3, menu.LastUpdated);
            Assert.Equal(("Account", "Logout", "logout.jsp", "navicons/logout.png", true), (item.SectionName, item.Title, item.Url, item.Icon, item.Secure));
        }

        [Fact]
        public void ConfigPropertiesReadTheScannerSettings()
        {
            // The second argument, 4, becomes LastUpdated; the other fields are read by their
            // upper-case names, and empty scanner keys are accepted.
            ConfigProperties properties = ConfigProperties.FromJson(JObject.Parse("{\"PROMOTION_ID\": 7, \"BARCODE_FORMATS\": [\"MWB_CODE_MASK_128\", \"MWB_CODE_MASK_QR\"], \"BARCODE_LENGTH\": 12, \"SCANNER_ANDROID_KEY\": \"\", \"SCANNER_IOS_KEY\": \"\", \"SCANNER_TIMEOUT\": 2000}"), 4);

            Assert.Equal(7, properties.PROMOTION_ID);
            Assert.Equal(new[] { "MWB_CODE_MASK_128", "MWB_CODE_MASK_QR" }, properties.BARCODE_FORMATS);
            Assert.Equal(12, properties.BARCODE_LENGTH);
            Assert.Equal(2000, properties.SCANNER_TIMEOUT);
            Assert.Equal(4, properties.LastUpdated);
        }
    }
}
