/*
 * Drives a simulated phone process through the barcode scanner by sending text commands and
 * waiting for its output lines, and also calls the scanner configuration helper directly. Most
 * tests start from WithScannerOpen, which reaches the welcome page, grants the camera permission
 * and opens the scanner. From there a test scans codes of different lengths, waits for the
 * timeout, or checks which barcode formats were turned on.
 */
using System.IO;
using MWBarcodeScanner;
using Newtonsoft.Json.Linq;
using Symbols.Helpers;
using Symbols.Models;
using Xunit;

namespace Symbols.Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// The first click is expected to show the registration message and the camera prompt
        /// rather than the scanner, so after Allow is pressed the click is sent again and the
        /// scanner is expected to open then.
        /// </summary>
        private static PhoneProcess WithScannerOpen()
        {
            var phone = PhoneProcess.AtWelcomePage();
            phone.Send("click scan.jsp#scanner");
            phone.Expect("Registration Invalid Key");
            phone.Expect("[permission] android.permission.CAMERA [Allow] [Deny]");
            phone.Send("press Allow");
            phone.Send("click scan.jsp#scanner");
            phone.Expect("[scanner] open");
            return phone;
        }

        [Fact]
        public void ScannedTicketOpensItsCardsAndAShortCodeResumesScanning()
        {
            using var phone = WithScannerOpen();
            // The nine-digit code is expected to leave the scanner running, while the ten-digit
            // code closes it and opens the cards page with that barcode.
            phone.Send("scan 123456789");
            phone.Expect("[scanner] resumed");
            phone.Send("scan 1234567890");
            phone.Expect("[scanner] closed");
            // The process writes the device id into its data directory, and the expected URL must
            // contain that exact value.
            string did = File.ReadAllText(Path.Combine(phone.Data, "device-id"));
            phone.Expect("[webview] " + PhoneProcess.App + "cards-only.jsp?webview=true&simulator=False&barcode=1234567890&did=" + did + " \"Your ticket\"");
            // These asserts check every line collected during the run: no chooser appeared, and
            // the menu header icon loaded exactly once.
            Assert.DoesNotContain(phone.Lines, l => l.StartsWith("[chooser]"));
            Assert.Single(phone.Lines, l => l.StartsWith("[image] ") && l.Contains("/navicons/60/menuHead7.png"));
        }

        [Fact]
        public void PageWithoutScannerSettingsOpensNoScanner()
        {
            // The camera permission is preset as allowed in a fresh data directory, so no
            // permission prompt should appear.
            string data = Directory.CreateTempSubdirectory("phone-").FullName;
            File.WriteAllText(Path.Combine(data, "permissions"), "android.permission.CAMERA Allow\n");
            using var phone = new PhoneProcess(data: data);
            phone.Send("tap x");
            phone.Expect("[menu] Welcome|Login");
            // Clicking index.html#scanner only loads that page in the webview; the scanner opens
            // for scan.jsp#scanner alone, and Assert.Single checks it opened once in the whole
            // run.
            phone.Send("click index.html#scanner");
            phone.Expect("[webview] " + PhoneProcess.App + "index.html#scanner");
            phone.Send("click scan.jsp#scanner");
            phone.Expect("[scanner] open");
            Assert.Single(phone.Lines, l => l == "[scanner] open");
        }

        [Fact]
        public void NoCodeWithinTheTimeoutOffersManualEntry()
        {
            // No code is sent, so the scanner should close by itself and show the timeout alert
            // that offers manual entry.
            using var phone = WithScannerOpen();
            phone.Expect("[scanner] closed");
            phone.Expect("[alert] Timeout: The scan was not recognized");
            phone.Send("press Manual Entry");
            phone.Expect("[webview] " + PhoneProcess.App + "manual.jsp?webview=true&simulator=False \"Manual entry\"");
        }

        [Fact]
        public void ConfigureActivatesTheNamedBarcodeFormats()
        {
            // Two format names go in, so ActiveCodes should equal their two masks OR-ed together,
            // and the callback, counted in registered, should run exactly once.
            var properties = ConfigProperties.FromJson(JObject.Parse("{\"PROMOTION_ID\": 7, \"BARCODE_FORMATS\": [\"MWB_CODE_MASK_128\", \"MWB_CODE_MASK_QR\"], \"BARCODE_LENGTH\": 12, \"SCANNER_TIMEOUT\": 0}"), 1);
            int registered = 0;

            ScannerHelper.Configure(new Scanner(null), properties, () => registered++);

            Assert.Equal(BarcodeConfig.MWB_CODE_MASK_128 | BarcodeConfig.MWB_CODE_MASK_QR, BarcodeConfig.ActiveCodes);
            Assert.Equal(1, registered);
        }
    }
}
