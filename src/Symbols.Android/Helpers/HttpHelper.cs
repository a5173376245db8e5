/*
 * Holds the app's URL settings as static state and performs raw HTTP calls. SetConfig must run
 * first: it fills BaseUrl, AppBaseUrl and InternalUrls from an AppConfig and sets a cookie
 * carrying the device details. The URL checks and the image URL builder read those fields
 * afterwards. IsExternalUrl decides whether a link stays in the web view or leaves it, and
 * FetchJsonFromFullUrlAsync sends a request and returns the body as text, giving up after ten
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Webkit;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Symbols.Models;

namespace Symbols.Helpers
{
    public class HttpHelper
    {
        public static string AppBaseUrl;
        public static string BaseUrl;

        public static string AppConfigUrl = "https://config.example/app-config-v7.json";
        public static List<string> InternalUrls = new List<string>();

        public static string DebugAppConfigJson = @"
{
    ""baseUrl"": ""https://www.maker-dev.example/symbols/"",
    ""internalUrls"": [
        ""customer.example"",
        ""customer-gov.example"",
        ""customer-services.example"",
        ""verify.customer-services.example"",
        ""prod2.iddataweb.com"",
        ""iddataweb.com"",
        ""doccapture.customer-services.example"",
        ""sso-stage.customer-services.example"",
        ""api-stage.customer-services.example"",
        ""sso.customer-services.example"",
        ""api.customer-services.example"",
        ""hotjar.com"",
        ""vimeo.com"",
        ""sharethis.com"",
        ""firebaseapp.com"",
        ""facebook.com"",
        ""staticxx.facebook.com"",
        ""google.com"",
        ""doubleclick.net"",
        ""maker-play.example"",
        ""maker-dev.example"",
        ""maker.example"",
        ""twitter.com"",
    ],
    ""lastUpdated"": 0
}";
        
        public static void SetConfig(AppConfig appConfig)
        {
            BaseUrl = appConfig.BaseUrl;
            AppBaseUrl = BaseUrl + "app/";
            InternalUrls = appConfig.InternalUrls;

            // Every property of the current device info is serialized to JSON and URL-encoded so
            // that the whole thing fits in one cookie value.
            string json = JsonConvert.SerializeObject(CrossDeviceInfo.Current);
            string encoded = WebUtility.UrlEncode(json);
            
            Console.WriteLine("DeviceInfo: {0}", json);
            // The cookie is tied to BaseUrl, so it goes with requests to that address.
            Android.Webkit.CookieManager.Instance.SetCookie(BaseUrl, "deviceInfo=" + encoded);
        }

        public static bool IsAppUrl(string url)
        {
            // Ordinal prefix match. It throws if BaseUrl is still null because SetConfig has not
            // run yet.
            return url.StartsWith(BaseUrl, StringComparison.Ordinal);
        }
        
        public static bool IsExternalUrl(string url)
        {
            // specific exception (if ends with #external)
            if (url.EndsWith("#external"))
            {
                return true;
            }
            // all of our app URLs
            if (url.StartsWith(BaseUrl, StringComparison.Ordinal))
            {
                return false; // open inline
            }
            // check our list of internal URLs
            Uri parsedUrl;
            if (Uri.TryCreate(url, UriKind.Absolute, out parsedUrl) && !string.IsNullOrEmpty(parsedUrl.Host))
            {
                foreach (string internalUrl in InternalUrls)
                {
                    if (IsHostOrSubdomain(parsedUrl.Host, internalUrl))
                    {
                        return false; // probably Google Sign In / FB Share dialog
                    }
                }
            }

            return url.StartsWith("http", StringComparison.Ordinal);
        }

        private static bool IsHostOrSubdomain(string host, string domain)
        {
            // An empty entry in the list never matches.
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }
            // Spaces around a list entry and a leading dot are ignored, so .a.example and
            // a.example behave the same.
            string name = domain.Trim().TrimStart('.');
            // Matching happens on a dot boundary: host app.a.example matches a.example, but host
            // xa.example does not.
            return host.Equals(name, StringComparison.OrdinalIgnoreCase)
                   || host.EndsWith("." + name, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetMobileImageUrl(string name)
        {
            // The current millisecond time goes in as a version query, so each call yields a new
            // URL that won't match an earlier cached one.
            string imgUrl = BaseUrl + "mobile/images/" + name + "?version=" + TimeHelper.CurrentTimeMillis();
            // Every occurrence of navicons in the whole URL is rewritten; for example,
            // navicons/home.png becomes navicons/60/home.png.
            imgUrl = imgUrl.Replace("navicons", "navicons/60");
            return imgUrl;
        }
        
        // This function should not be called from the main UI thread, otherwise the UI interface will be blocked
        public static async Task<string> FetchJsonFromFullUrlAsync(string method, string fullUrl, string postData = null)
        {
            Console.WriteLine("{0} {1}", method, fullUrl);

            Uri uri = new Uri(fullUrl);

            HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
            httpWebRequest.Timeout = 10000; // 10 seconds
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = method;

            // When a body is given, it is sent as UTF-8 form data, replacing the JSON content type
            // set above. Both headers must be set before the request stream is opened.
            if (postData != null)
            {
                // convert the string to a byte array
                byte[] postDataBytes = Encoding.UTF8.GetBytes( postData );
    
                // set the content-length header to the correct value
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = postDataBytes.Length;
                
                // write the post data bytes to the request
                using(var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write( postDataBytes, 0, postDataBytes.Length );
                }
            }

            // The response is raced against a ten-second delay. The token source lets whichever
            // path wins cancel the delay so that it does not stay pending.
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var task = httpWebRequest.GetResponseAsync();
                if (await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10), timeoutCancellationTokenSource.Token)) == task)
                {
                    timeoutCancellationTokenSource.Cancel();
    
                    // Awaiting the finished task rethrows any network error to the caller,
                    // including the WebException raised for a non-success status.
                    using (WebResponse webResponse = await task)
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                        string result = reader.ReadToEnd();
                        Console.WriteLine("Result {0}", result);
                        return result;
                    }
                }
                else
                {
                    timeoutCancellationTokenSource.Cancel();

                    // On timeout the caller gets an ApplicationException naming the URL instead of
                    // a result.
                    throw new ApplicationException("Connection to host has failed: " + uri);
                }
            }
        }
    }
}
