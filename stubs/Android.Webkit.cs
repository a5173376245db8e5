// Stand-in for Android.Webkit (Mono.Android): the Android web view on the stand-in phone.
// Loads run one after another off the main thread; pages come over HTTP (or from the app's Assets folder for
// file:///android_asset/) and their inline scripts run in Jint, where window is the global object. No layout, no drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Jint;
using Stubs;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        bool IsForMainFrame { get; }
    }

    internal class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public bool IsForMainFrame { get; init; }
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        UnsupportedScheme = -10,
        FileNotFound = -14
    }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError errorCode)
        {
            ErrorCode = errorCode;
        }

        public ClientError ErrorCode { get; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        /// <summary>
        /// Cancel does nothing in this stub, while on Android it cancels the load that met the SSL
        /// error.
        /// </summary>
        public void Cancel()
        {
        }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        private readonly string[] _resources;

        internal PermissionRequest(string origin, string[] resources)
        {
            Origin = new Android.Net.Uri(origin);
            _resources = resources;
        }

        public Android.Net.Uri Origin { get; }

        public string[] GetResources()
        {
            return _resources;
        }

        /// <summary>
        /// Grant and Deny only print a line to the phone's output, while on Android they answer the
        /// page's request for those resources.
        /// </summary>
        public void Grant(string[] resources)
        {
            Phone.Print("[phone] granted " + string.Join(" ", resources));
        }

        public void Deny()
        {
            Phone.Print("[phone] denied " + string.Join(" ", _resources));
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, Dictionary<string, string>> _cookies = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Cookies are kept per host, and only the name=value before the first ';' is stored. Path,
        /// Domain, Expires and other attributes are ignored, so a cookie never expires, unlike in
        /// Android's CookieManager.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            string[] cookie = value.Split(';')[0].Split('=', 2);
            lock (_cookies)
            {
                string host = new System.Uri(url).Host;
                if (!_cookies.ContainsKey(host))
                {
                    _cookies[host] = new Dictionary<string, string>();
                }
                _cookies[host][cookie[0].Trim()] = cookie.Length > 1 ? cookie[1] : "";
            }
        }

        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                return _cookies.TryGetValue(new System.Uri(url).Host, out var cookies) && cookies.Count > 0
                    ? string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value))
                    : null;
            }
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        [Obsolete]
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            handler.Cancel();
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public class FileChooserParams : Java.Lang.Object
        {
            internal FileChooserParams()
            {
            }
        }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            return false;
        }

        public virtual void OnPermissionRequest(PermissionRequest request)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { UseCookies = false });

        private WebViewClient _client = new WebViewClient();
        private Engine _page = new Engine();
        private Task _loads = Task.CompletedTask;
        private volatile bool _stopped;

        public WebView(Context context)
        {
        }

        internal WebChromeClient ChromeClient { get; private set; } = new WebChromeClient();
        internal string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            ChromeClient = client;
        }

        public void LoadUrl(string url)
        {
            lock (this)
            {
                _loads = _loads.ContinueWith(t => Load(url));
            }
        }

        /// <summary>
        /// Android stops the current load. Here StopLoading only sets a flag that Load checks once,
        /// right after OnPageStarted, so a fetch already under way runs to its end.
        /// </summary>
        public void StopLoading()
        {
            _stopped = true;
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            string json;
            lock (this)
            {
                try
                {
                    json = new Jint.Native.Json.JsonSerializer(_page).Serialize(_page.Evaluate(script)).ToString();
                    json = json == "undefined" ? "null" : json;
                }
                catch (Exception)
                {
                    json = "null";
                }
            }
            Phone.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.Object(json)));
        }

        private void Load(string url)
        {
            _stopped = false;
            Phone.Invoke(() => _client.OnPageStarted(this, url, null));
            if (!_stopped)
            {
                try
                {
                    string html = Fetch(url);
                    var page = new Engine();
                    page.Execute("var window = this; var document = { getElementById: function (id) { return this[id] || (this[id] = {}); } };");
                    // Only script tags written exactly as <script>, with no attributes, run here.
                    // A script with src or type is skipped, and scripts see a bare window and
                    // document object rather than a browser DOM.
                    foreach (Match script in Regex.Matches(html, "<script>(.*?)</script>", RegexOptions.Singleline))
                    {
                        try
                        {
                            page.Execute(script.Groups[1].Value);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Uncaught {0} in {1}", e.Message, url);
                        }
                    }
                    // the page's images: a failed one is reported as a load that is not the main frame's
                    foreach (Match image in Regex.Matches(html, "<img src=\"(.*?)\""))
                    {
                        try
                        {
                            Fetch(new System.Uri(new System.Uri(url), image.Groups[1].Value).AbsoluteUri);
                        }
                        catch (WebException e)
                        {
                            Phone.Print("[webview-error] " + image.Groups[1].Value + " " + e.Error);
                            Phone.Invoke(() => _client.OnReceivedError(this, new WebResourceRequest { IsForMainFrame = false }, new WebResourceError(e.Error)));
                        }
                    }
                    lock (this)
                    {
                        _page = page;
                        Url = url;
                    }
                    Phone.Print("[webview] " + url + " \"" + Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value + "\"");
                }
                catch (WebException e)
                {
                    lock (this)
                    {
                        _page = new Engine();
                        Url = url;
                    }
                    Phone.Print("[webview-error] " + url + " " + e.Error);
                    Phone.Invoke(() => _client.OnReceivedError(this, new WebResourceRequest { IsForMainFrame = true }, new WebResourceError(e.Error)));
                }
            }
            Phone.Invoke(() => _client.OnPageFinished(this, url));
        }

        private static string Fetch(string url)
        {
            var uri = new System.Uri(url);
            if (url.StartsWith("file:///android_asset/", StringComparison.Ordinal))
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Assets", uri.AbsolutePath.Substring("/android_asset/".Length));
                return File.Exists(path) ? File.ReadAllText(path) : throw new WebException(ClientError.FileNotFound);
            }
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new WebException(ClientError.UnsupportedScheme);
            }
            // Only cookies already held by CookieManager are sent. Set-Cookie headers in the
            // response are not stored there, whereas Android's WebView keeps them.
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            string cookie = CookieManager.Instance.GetCookie(url);
            if (cookie != null)
            {
                request.Headers.Add("Cookie", cookie);
            }
            try
            {
                return Http.Send(request).Content.ReadAsStringAsync().Result;
            }
            catch (HttpRequestException e)
            {
                throw new WebException(e.HttpRequestError == HttpRequestError.NameResolutionError ? ClientError.HostLookup
                    : e.HttpRequestError == HttpRequestError.ConnectionError ? ClientError.Connect : ClientError.Unknown);
            }
            catch (TaskCanceledException)
            {
                throw new WebException(ClientError.Timeout);
            }
        }

        private class WebException : Exception
        {
            public WebException(ClientError error)
            {
                Error = error;
            }

            public ClientError Error { get; }
        }
    }
}
