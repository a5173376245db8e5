/*
 * Hosts the app's drawer menu and a single web view that shows the app's pages, and bridges those
 * pages to native features. Navigation goes through NavigateTo, which marks a load as
 * app-initiated so WebViewA_Navigating skips its interception until WebViewA_Navigated clears the
 * flag. After each load the page's menu and badges are pulled from the web view, plus scanner
 * settings for #scanner URLs, and a newer menu rebuilds the logged-in and logged-out menu trees.
 * Two timers run on pool threads: one briefly blocks GotoWelcomePage after a navigation, the other
 * times out a barcode scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using MWBarcodeScanner;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Symbols.Controls;
using Symbols.Helpers;
using Symbols.Models;
using Symbols.Views;
using Xamarin.Forms;

namespace Symbols.Views
{

    public class SymbolsMainPage : MasterDetailPage, MWBarcodeScanner.IScanSuccessCallback
    {

        public static Color BACKGROUND_COLOR = Color.FromHex("fc1921");
        public static Color BACKGROUND_COLOR_DARKER = Color.FromHex("#d82126");
        /// <summary>
        /// Holds every menu cell ever built, keyed by its element Id. Entries accumulate each time
        /// CreateTableRoot runs.
        /// </summary>
        private Dictionary<Guid, ViewCell> itemsById = new Dictionary<Guid, ViewCell>();

        private IPlatformSpecific _platformSpecific;
        private IScanner _scanner;
        private CustomWebView _webViewA;
        private ConfigProperties _configProperties;
        private Image _header;

        /// <summary>
        /// Set once, to the first item of the first menu built. Later menus never replace it.
        /// </summary>
        private SymbolsMenuItem WelcomePage { get; set; }
        private SymbolsMenuItem HomePage { get; set; }
        private CustomImageCell CouponPage { get; set; }

        private TableRoot LoggedInRoot { get; set; }
        private TableRoot LoggedOutRoot { get; set; }
        private TableView TableView { get; set; }
        private NavigationPage ScanPage { get; }

        /// <summary>
        /// These flags are read and written from UI, timer and task threads, so they are volatile.
        /// That does not make the multi-step updates atomic.
        /// </summary>
        private volatile MenuConfig menuConfig;
        private volatile bool _LoggedIn = false;
        private volatile bool _isSelfNavigating = false;
        private volatile bool _LoggingIn = false;
        private volatile bool _navigateOnResume = true;

        public SymbolsMainPage()
        {
            // Seeds a one-item menu so the first CreateTableRoot sets WelcomePage to the index
            // page. The initial navigation then has a target before any remote menu arrives.
            menuConfig = new MenuConfig();
            menuConfig.Menu = new List<SymbolsMenuItem>();
            menuConfig.Menu.Add(new SymbolsMenuItem
            {
                Icon = "",
                SectionName = "",
                Secure = false,
                Title = "Welcome",
                Url = HttpHelper.AppBaseUrl + "index.html"
            });

            _platformSpecific = DependencyService.Get<IPlatformSpecific>();
            _scanner = DependencyService.Get<IPlatformSpecific>().GetScanner();

            _webViewA = new CustomWebView { HeightRequest = 1000, WidthRequest = 1000 };
            _webViewA.Navigated += WebViewA_Navigated;
            _webViewA.Navigating += WebViewA_Navigating;

            Detail = new ContentPage
            {
                Title = "Collect 'N Win",
                Content = _webViewA
            };

            // The default scan timeout is 30 s, and PropertiesFetched overrides it with any
            // positive SCANNER_TIMEOUT. AutoReset is true, but each handler disables its timer on
            // the first elapse, so each timer fires once per enable.
            _scannerTimer = new Timer
            {
                Interval = 30000,
                AutoReset = true
            };
            _scannerTimer.Elapsed += ScannerTimerElapsed;

            // Re-allows GotoWelcomePage 5 s after NavigateTo enables this timer.
            _onResumeTimer = new Timer()
            {
                Interval = 5000,
                AutoReset = true
            };
            _onResumeTimer.Elapsed += OnResumeTimerElapsed;

            LoadDynamicContent(menuConfig);

            System.Console.WriteLine("Finished creating SymbolsMainPage");
        }

        /// <summary>
        /// Builds the drawer from the given menu in logged-out form and puts the header image above
        /// it. It pads the drawer below the status bar and then loads the welcome page.
        /// </summary>
        private void LoadDynamicContent(MenuConfig config)
        {
            TableView = new CustomTableView
            {
                Intent = TableIntent.Menu,
                BackgroundColor = Color.White,
                Root = CreateTableRoot(config.Menu, false),
                HasUnevenRows = true,
                RowHeight = 50
            };

            _header = new Image
            {
                Source = HttpHelper.GetMobileImageUrl("navicons/menuHead-1.png"),
                BackgroundColor = BACKGROUND_COLOR,
                Aspect = Aspect.Fill,
                HeightRequest = 50
            };

            Master = new ContentPage
            {
                BackgroundColor = BACKGROUND_COLOR_DARKER,
                Padding = new Thickness(0, _platformSpecific.GetStatusBarHeight(), 0, 0),
                Icon = "slideout.png",
                Title = "Menu",
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { _header, TableView }
                }
            };

            GotoWelcomePage();
        }

        public void GotoWelcomePage()
        {
            // Calls are ignored during the window after a navigation, which lasts until
            // _onResumeTimer elapses, at most 5 s later.
            if (!_navigateOnResume)
            {
                return;
            }
            // A logged-in user goes to scan.jsp unless an app-initiated load is still in flight.
            // In both branches the stored login token is appended raw as the query extra.
            if ((_LoggedIn) && (!_isSelfNavigating))
            {
                NavigateTo("scan.jsp", LoginHelper.RetrieveLoginToken());
            }
            else
            {
                NavigateTo(WelcomePage, LoginHelper.RetrieveLoginToken());
            }
        }

        private void NavigateTo(SymbolsMenuItem item, string extra = "")
        {
            NavigateTo(item.Url, extra);
        }

        /// <summary>
        /// Absolute http(s) URLs are kept and only get a '?' if they have no query. Relative URLs
        /// are prefixed with AppBaseUrl and tagged with webview=true and the simulator flag.
        /// Example: 'scan.jsp' with extra '' gives AppBaseUrl +
        /// 'scan.jsp?webview=true&amp;simulator=' plus the flag. An absolute URL without a query
        /// and extra '&amp;barcode=1' ends as '...?barcode=1'.
        /// </summary>
        private string BuildUrl(string targetUrl, string extra = "")
        {
            string url = "";
            if (targetUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                url = targetUrl;
                if (!url.Contains("?"))
                {
                    url = url + "?";
                }
            } else
            {
                url = HttpHelper.AppBaseUrl + targetUrl;
                if (url.Contains("?"))
                {
                    url = url + "&";
                }
                else
                {
                    url = url + "?";
                }
                url = url + "webview=true";
                url = url + "&simulator=" + _platformSpecific.CheckIfSimulator();
            }

            // Drops a leading '&' from the extra when the URL ends in a bare '?', so the query
            // never starts with '?&'.
            if (url.EndsWith("?") && extra.StartsWith("&")) {
                extra = extra.Substring(1);
            }

            url = url + extra;
            return url;
        }

        private void NavigateTo(string targetUrl, string extra = "")
        {
            // Blocks GotoWelcomePage until the resume timer elapses.
            _navigateOnResume = false;
            _onResumeTimer.Enabled = true;
            string url = BuildUrl(targetUrl, extra);
            Console.WriteLine("NavigateTo {0}", url);
            // Set before Source is assigned, so the Navigating event raised by this load bypasses
            // interception. WebViewA_Navigated clears it.
            _isSelfNavigating = true;
            _webViewA.Source = url;
        }

        /// <summary>
        /// Synchronized locks on the page instance, so concurrent callers run this method one at a
        /// time. The wait and the navigation happen on a separate task after the method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OnUserLogin()
        {
            if (_LoggingIn)
            {
                return;
            }
            _LoggingIn = true;
            _LoggedIn = true;
            Task.Run(() =>
            {
                int counter = 0;
                // Waits up to 10 × 100 ms = 1 s for the load that delivered the login to finish
                // before switching menus, then continues either way.
                while (_isSelfNavigating && counter++ < 10)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Device.BeginInvokeOnMainThread(() =>
                {

                    // LoggedInRoot stays null until a remote menu has been fetched, and in that
                    // case the current menu is kept.
                    if (LoggedInRoot != null)
                    {
                        TableView.Root = LoggedInRoot;
                    }

                    NavigateTo("scan.jsp", "");
                });
            });
            _LoggingIn = false;
        }

        /// <summary>
        /// Builds a menu tree in which secure items appear only when loggedIn. A new section starts
        /// whenever an item's SectionName differs from the current section's title, with an
        /// untitled section counting as '', so a run of items with the same name shares one
        /// section. It also records the welcome, home and coupon items and subscribes each cell to
        /// MenuItem_Tapped.
        /// </summary>
        private TableRoot CreateTableRoot(IList<SymbolsMenuItem> items, bool loggedIn)
        {
            TableRoot root = new TableRoot();
            var section = new TableSection();
            root.Add(section);
            foreach (SymbolsMenuItem item in items)
            {
                if (WelcomePage == null) {
                    WelcomePage = item;
                }
                if (item.Url.Equals("scan.jsp"))
                {
                    HomePage = item;
                }

                if ((loggedIn) || (! (item.Secure)))
                {
                    // This is a substring test against 'Login|Register', so items titled Login or
                    // Register are hidden once the user is logged in.
                    if ((loggedIn) && ("Login|Register".Contains(item.Title)))
                    {
                        continue;
                    }

                    if (!item.SectionName.Equals(((section.Title) ?? "")))
                    {
                        section = new TableSection(item.SectionName);
                        root.Add(section);
                    }

                    var cell = new CustomImageCell(item);
                    section.Add(cell);
                    itemsById.Add(cell.Id, cell);

                    if (item.Title.Contains("Coupons"))
                    {
                        CouponPage = cell;
                    }

                    cell.Tapped += MenuItem_Tapped;
                }
            }
            return root;
        }

        private TapGestureRecognizer TestScannerGesture()
        {
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) =>
            {
                ConfigHelper.ClearProperties();
                _scanner = _platformSpecific.GetScanner();
                _configProperties = new ConfigProperties
                {
                    SCANNER_IOS_KEY = "YOUR_SCANNER_LICENSE_KEY",
                    BARCODE_FORMATS = new string[] { "MWB_CODE_MASK_25" },
                    BARCODE_LENGTH = 19
                };
            };
            return tapGesture;
        }

        private async void MenuItem_Tapped(object sender, EventArgs args)
        {
            Console.WriteLine("Tapped");
            IsPresented = false;
            ViewCell cell = (ViewCell)sender;
            SymbolsMenuItem menuItem = (SymbolsMenuItem)cell.BindingContext;
            if (menuItem.Url != null)
            {
                // Logout asks for confirmation. On No nothing happens; on Yes the stored token is
                // removed before the logout page loads.
                if (menuItem.Url.Contains("logout.jsp"))
                {
                    Console.WriteLine("LoggedIn {0}", _LoggedIn);
                    bool answer = await DisplayAlert("Logout", "Are you sure?", "Yes", "No");
                    if (!answer) { return; }
                    LoginHelper.RemoveToken();
                }
                NavigateTo(menuItem, "");
            }
            return;
        }

        /// <summary>
        /// Intercepts loads started by the page itself. The checks run in order and the first match
        /// wins; null URLs and app-initiated loads return early.
        /// </summary>
        private void WebViewA_Navigating(object sender, WebNavigatingEventArgs args)
        {
            if (args.Url == null)
            {
                return;
            }

            Console.WriteLine("Navigating {0}", args.Url);
            if (_isSelfNavigating)
            {
                return;
            }

            // A '#webview' suffix is stripped and the rest is reloaded through NavigateTo, which
            // marks the load as app-initiated.
            if (args.Url.EndsWith("#webview"))
            {
                args.Cancel = true;
                NavigateTo(args.Url.Substring(0, args.Url.Length - "#webview".Length));
                return;
            }

            if (HttpHelper.IsExternalUrl(args.Url))
            {
                Console.WriteLine("Open external url in mobile browser {0}", args.Url);
                Device.OpenUri(new Uri(args.Url));
                args.Cancel = true;
                return;
            }

            if (args.Url.Contains("#capture"))
            {
                args.Cancel = true;
                CaptureAndSave();
                return;
            }

            if (args.Url.Contains("#browser"))
            {
                args.Cancel = true;
                Device.OpenUri(new Uri(args.Url));
                return;
            }

            // Only a login.jsp URL that carries #logout switches to the logged-out menu and the
            // default header (-1). That load is cancelled, and the welcome page is shown only if a
            // token is still stored.
            if ((args.Url.Contains("login.jsp")) && (args.Url.Contains("#logout")))
            {
                _LoggedIn = false;
                TableView.Root = LoggedOutRoot;
                ChangeHeader(-1);
                args.Cancel = true;
                if (!string.IsNullOrEmpty(LoginHelper.RetrieveLoginToken()))
                {
                    GotoWelcomePage();
                }
                return;
            }

            if (HttpHelper.IsAppUrl(args.Url) && (!args.Url.ToLower().Contains("webview=true")))
            {
                foreach (var id in itemsById.Keys)
                {
                    ViewCell cell = itemsById[id];
                    SymbolsMenuItem menuItem = (SymbolsMenuItem)cell.BindingContext;
                    Console.WriteLine("Compare {0} {1}", args.Url, menuItem.Url);
                    if ((args.Url.Contains(menuItem.Url)))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after each load. It flags the page as running in the web view, then asks the page
        /// for its menu and badge counts. The menu continuation runs on the captured UI context,
        /// while the badge continuation has none and marshals to the UI thread itself.
        /// </summary>
        private void WebViewA_Navigated(object source, WebNavigatedEventArgs args)
        {
            if (args.Url == null)
            {
                return;
            }

            Console.WriteLine("Navigated {0} {1}", args.Url, args.Result);

            _webViewA.EvaluateJavaScriptAsync("window.isWebView = true");

            _webViewA.FetchMenu().ContinueWith(MenuFetched, TaskScheduler.FromCurrentSynchronizationContext());
            _webViewA.EvaluateJavaScriptAsync("window.badges").ContinueWith(ProcessBadges);

            // A #scanner load pulls the latest scanner settings and then opens the scanner.
            if (args.Url.Contains("#scanner"))
            {
                FetchConfigAndShowScanner();
            }

            if (args.Url.Contains("#capture"))
            {
                CaptureAndSave();
                return;
            }

            if (args.Url.Contains("#browser"))
            {
                Device.OpenUri(new Uri(args.Url));
                return;
            }

            // Any promotion parameter resets the header to the default image. PropertiesFetched
            // sets a promotion-specific image when scanner settings arrive.
            if (args.Url.Contains("promotion="))
            {
                ChangeHeader(-1);
            }

            // A userToken in an app URL is the login response. The token is processed, the menu
            // and page switch to the logged-in state, and RateUsHelper.RateUs is called.
            if (HttpHelper.IsAppUrl(args.Url) && args.Url.Contains("userToken="))
            {
                LoginHelper.ProcessLoginResponse(args.Url);
                OnUserLogin();
                RateUsHelper.RateUs();
            }

            // Ends the app-initiated window opened by NavigateTo. After this, loads started by the
            // page are intercepted again.
            _isSelfNavigating = false;
        }

        private void FetchConfigAndShowScanner()
        {
            // LoadScanner is queued even when no newer properties arrived. It then uses any
            // earlier settings, or returns if none exist.
            _webViewA.FetchProperties()
                .ContinueWith(PropertiesFetched)
                .ContinueWith(t => Device.BeginInvokeOnMainThread(LoadScanner));
        }

        /// <summary>
        /// Reads window.badges as JSON and shows the coupons count on the coupon menu cell. Nothing
        /// happens when there is no coupon cell or no coupons key.
        /// </summary>
        private void ProcessBadges(Task<string> t)
        {
            string badgeJson = t.Result;
            if (CouponPage == null)
            {
                return;
            }
            JObject badges = JObject.Parse(badgeJson);
            if (!badges.ContainsKey("coupons"))
            {
                return;
            }
            var couponCount = (int)badges["coupons"];

            Device.BeginInvokeOnMainThread(() =>
            {
                if (couponCount > 0)
                {
                    Master.Icon = "slideout.png";
                }
                else
                {
                    Master.Icon = "slideout.png";
                }
                CouponPage.SetBadge(couponCount);
            });
        }

        /// <summary>
        /// Accepts a fetched menu only if it is non-null and its LastUpdated is strictly greater
        /// than the current one; for example, stamps 5 then 5 keep the first menu. Both trees are
        /// rebuilt, and the one matching _LoggedIn is shown.
        /// </summary>
        private void MenuFetched(Task<MenuConfig> t)
        {
            MenuConfig newMenuConfig = t.Result;
            if (newMenuConfig == null)
            {
                return;
            }

            if ((menuConfig != null) && (newMenuConfig.LastUpdated <= menuConfig.LastUpdated))
            {
                return;
            }

            menuConfig = newMenuConfig;

            LoggedInRoot = CreateTableRoot(menuConfig.Menu, true);
            LoggedOutRoot = CreateTableRoot(menuConfig.Menu, false);

            Device.BeginInvokeOnMainThread(() => TableView.Root = _LoggedIn ? LoggedInRoot : LoggedOutRoot);
        }

        /// <summary>
        /// Applies newer scanner settings by the same rule: equal or older stamps are ignored. The
        /// timeout and header change on the UI thread, and scanner configuration errors are logged
        /// without stopping the flow.
        /// </summary>
        private void PropertiesFetched(Task<ConfigProperties> t)
        {
            ConfigProperties props = t.Result;
            if (props == null)
            {
                return;
            }

            if ((_configProperties != null) && (props.LastUpdated <= _configProperties.LastUpdated))
            {
                return;
            }

            _configProperties = props;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (_configProperties.SCANNER_TIMEOUT > 0)
                {
                    _scannerTimer.Interval = _configProperties.SCANNER_TIMEOUT;
                }

                ChangeHeader(_configProperties.PROMOTION_ID);
            });

            try
            {
                _platformSpecific.ConfigureScanner(_scanner, _configProperties);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void CaptureAndSave()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    _platformSpecific.CaptureAndSaveScreen();
                }
            );
        }

        /// <summary>
        /// A value of -1 gives 'navicons/menuHead-1.png', the same image LoadDynamicContent starts
        /// with.
        /// </summary>
        private void ChangeHeader(int promotionId)
        {
            _header.Source = HttpHelper.GetMobileImageUrl("navicons/menuHead" + promotionId + ".png");
        }

        private readonly System.Timers.Timer _scannerTimer;

        /// <summary>
        /// Runs on a timer thread. It re-allows GotoWelcomePage and stops itself, so it fires once
        /// per NavigateTo window.
        /// </summary>
        private void OnResumeTimerElapsed(Object src, ElapsedEventArgs args)
        {
            _onResumeTimer.Enabled = false;
            _navigateOnResume = true;
        }
 
        /// <summary>
        /// On scan timeout the timer is stopped and the scanner closed. The user then chooses
        /// between scanning again and the manual entry page.
        /// </summary>
        private void ScannerTimerElapsed(Object src, ElapsedEventArgs args)
        {
            _scannerTimer.Enabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                _scanner.closeScanner();

                bool answer = await DisplayAlert("Timeout", "The scan was not recognized in a reasonable amount of time. Either the barcode cannot be recognized or you took too much time to view the ticket. If you did focus on the barcode and it didn't recognize within the allowable time, the barcode is not readable. ", "Scan Again", "Manual Entry");
                if (answer)
                {
                    LoadScanner();
                }
                else
                {
                    NavigateTo("manual.jsp", "");
                }
            });
        }

        readonly Timer _onResumeTimer;
        private void LoadScanner()
        {
            // The scanner is not opened without settings from FetchConfigAndShowScanner or without
            // camera permission.
            if ((_configProperties == null) || !_platformSpecific.RequestCameraPermission())
            {
                return;
            }

            // The timeout is armed only for a positive SCANNER_TIMEOUT; otherwise a scan can run
            // with no time limit.
            if (_configProperties.SCANNER_TIMEOUT > 0)
            {
                _scannerTimer.Enabled = true;
            }

                _scanner.ScanWithCallback(this);
        }

        void IScanSuccessCallback.barcodeDetected(MWBarcodeScanner.MWResult result)
        {
            // A null result only stops the timeout and leaves the scanner as it is.
            if (result == null)
            {
                System.Console.WriteLine("Scanner result is null");
                _scannerTimer.Enabled = false;
                return;
            }
            string barcode = result.text;

            Console.WriteLine("Scanner result: {0}", barcode);

            int codeLength = barcode.Length;
            // Accepts codes up to two characters shorter than BARCODE_LENGTH. With 19, any code of
            // 17 or more characters is taken, and a 16-character code resumes scanning.
            int expectedLength = _configProperties.BARCODE_LENGTH - 2;

            if (codeLength >= expectedLength)
            {
                _scannerTimer.Enabled = false;

                _scanner.closeScanner();

                // The barcode is URL-encoded and sent with the device id to cards-only.jsp, and
                // the built URL is passed to NavigateTo.
                string url = BuildUrl("cards-only.jsp", "&barcode=" + WebUtility.UrlEncode(barcode) + "&did=" + CrossDeviceInfo.Current.Id);

                NavigateTo(url, "");

            } else
            {
                Console.WriteLine("Barcode length {0} not the expected length {1}", codeLength, expectedLength);

                _scanner.resumeScanning();
            }
        }

    }
}
