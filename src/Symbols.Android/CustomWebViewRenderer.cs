/*
 * Connects the shared CustomWebView control to the native Android WebView, adding file upload,
 * permission and error-page handling. For uploads the chrome client stores the page's callback in
 * the static UploadMessage, opens a chooser offering gallery or camera, and records the camera's
 * target in CapturedImageURI; MainActivity reads both later, so these statics are shared across
 * classes and hold one pending upload at a time. The WebViewClient tracks whether the main page
 * load failed and, if so, shows a bundled error page instead of raising Navigated.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Android.Widget;
using Symbols.Controls;
using Symbols.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Android.Content.PM;
using Environment = Android.OS.Environment;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace Symbols.Droid
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Serves as both the permission request code and the activity request code, which is how
        /// MainActivity recognizes the chooser's results.
        /// </summary>
        public const int FilechooserResultcode = 1;
        /// <summary>
        /// Callback of the single pending file chooser: set in OnShowFileChooser, then answered and
        /// cleared in MainActivity.OnActivityResult.
        /// </summary>
        public static IValueCallback UploadMessage;
        /// <summary>
        /// Where the camera was told to write its photo; MainActivity falls back to it when the
        /// result intent carries no data URI.
        /// </summary>
        public static Android.Net.Uri CapturedImageURI;

        private readonly Activity _context;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            // Null when the renderer's context is not an Activity.
            _context = context as Activity;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            var element = e.NewElement;
            
            // Only a CustomWebView gets the custom clients; any other WebView keeps the renderer's
            // default clients and is just logged.
            if (element as CustomWebView != null)
            {
                Console.WriteLine("OnElementChanged CustomWebView");
                Control.SetWebViewClient(new CustomWebViewClient(_context, (CustomWebView)element));
                Control.SetWebChromeClient(new CustomWebChromeClient(_context));
            }
            else {
                Console.WriteLine("OnElementChanged {0}", element?.GetType());
            }
        }

        public static void ShowChooser(Activity activity)
        {
            CustomWebChromeClient.ShowChooser(activity);
        }

    }

    class CustomWebChromeClient : WebChromeClient
    {
        private readonly Activity _context;
        public CustomWebChromeClient(Activity context)
        {
            _context = context;
        }

        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            Console.WriteLine("OnShowFileChooser");
            // Stored before the permission check so the result can still reach the page when the
            // chooser is opened later from MainActivity.
            CustomWebViewRenderer.UploadMessage = filePathCallback;
            if (ContextCompat.CheckSelfPermission(_context, Manifest.Permission.Camera) != Permission.Granted)
            {
                // Asks for camera and both storage permissions under request code 1;
                // MainActivity.OnRequestPermissionsResult sees CAMERA under that code and opens
                // the chooser itself, so this path returns false.
                ActivityCompat.RequestPermissions(_context, new string[] { Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage }, CustomWebViewRenderer.FilechooserResultcode);
                Console.WriteLine("OnShowFileChooser returning false");
                return false;
            }

            return ShowChooser(_context);
        }

        /// <summary>
        /// Static so MainActivity can reopen the chooser after a permission answer; returns true
        /// once the chooser activity is started and false if anything throws.
        /// </summary>
        public static bool ShowChooser(Activity activity) {
            try
            {
                // Determine Uri of camera image to save. (When you want to use camera, you need the uri of a file that it is saved to)
                var fileName = "CollectionNWinImage";
                Android.Net.Uri imageUri;
                // Below Android 10 (API 29) the camera writes to a temp file in the app's own
                // external pictures directory, addressed by a file URI.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                {
                    var path = activity.GetExternalFilesDir(Environment.DirectoryPictures);
                    var file = Java.IO.File.CreateTempFile(fileName, "", path);
                    imageUri = Android.Net.Uri.FromFile(file);
                }
                else {
                    // From Android 10 on, a MediaStore row is inserted under Pictures as a JPEG
                    // with the fixed display name, and its content URI goes to the camera; a null
                    // resolver leaves the URI null.
                    var resolver = activity.ContentResolver;
                    var contentValues = new ContentValues();
                    contentValues.Put(MediaStore.IMediaColumns.DisplayName, fileName);
                    contentValues.Put(MediaStore.IMediaColumns.MimeType, "image/jpeg");
                    contentValues.Put(MediaStore.IMediaColumns.RelativePath, Environment.DirectoryPictures);
                    imageUri = resolver?.Insert(MediaStore.Images.Media.ExternalContentUri, contentValues);
                }

                Console.WriteLine("URI: {0}", imageUri);

                // Saved because a camera writing to EXTRA_OUTPUT generally returns no data URI, so
                // OnActivityResult needs this value to find the photo.
                CustomWebViewRenderer.CapturedImageURI = imageUri;

                Intent intentForCamera = new Intent(MediaStore.ActionImageCapture);
                intentForCamera.PutExtra(MediaStore.ExtraOutput, imageUri);

                Intent intentForImageBrowser = new Intent(Intent.ActionGetContent);
                intentForImageBrowser.AddCategory(Intent.CategoryOpenable);
                intentForImageBrowser.SetType("image/*");

                // The gallery picker is the chooser's main intent and the camera is added as an
                // extra initial option, so both appear in a single list.
                Intent chooserIntent = Intent.CreateChooser(intentForImageBrowser, "Image Chooser");

                // add image capturing to the chooser
                chooserIntent.PutExtra(Intent.ExtraInitialIntents, new IParcelable[] { intentForCamera });

                activity.StartActivityForResult(chooserIntent, CustomWebViewRenderer.FilechooserResultcode);

                return true;
            }catch(Exception ex)   {
                Console.WriteLine("ShowChooser failed {0}", ex);
                Toast.MakeText(activity, "Camera Exception:" + ex, ToastLength.Long).Show();
                return false;
            }
        }

        [TargetApi(Value = (int)BuildVersionCodes.Lollipop)]
        public override void OnPermissionRequest(PermissionRequest request)
        {
            Console.WriteLine("onPermissionRequest");
            // The decision is posted to the UI thread; only an origin whose scheme, host and port
            // equal those of HttpHelper.BaseUrl gets every requested resource, and any other
            // origin is denied.
            _context.RunOnUiThread(() =>
            {
                if (new System.Uri(request.Origin.ToString()).GetLeftPart(UriPartial.Authority) == new System.Uri(Symbols.Helpers.HttpHelper.BaseUrl).GetLeftPart(UriPartial.Authority))
                {
                    request.Grant(request.GetResources());
                }
                else
                {
                    request.Deny();
                }
            });

            // Runs for each permission request right after the decision is posted, whatever the
            // origin, and opens the image chooser.
            CustomWebChromeClient.ShowChooser(_context);
        }
    }

    class CustomWebViewClient : WebViewClient
    {
        private readonly CustomWebView _customWebView;
        private readonly Context _context;
        /// <summary>
        /// Set when a Navigating handler cancels a load, so that the next OnPageFinished is
        /// swallowed once.
        /// </summary>
        private volatile bool _cancel = false;

        private static readonly string errorPage = "file:///android_asset/error.html";
        /// <summary>
        /// Outcome of the current main-frame load: reset to Success in OnPageStarted and lowered by
        /// the error callbacks before OnPageFinished reads it.
        /// </summary>
        private volatile WebNavigationResult _navigationResult = WebNavigationResult.Success;

        public CustomWebViewClient(Context context, CustomWebView customWebView)
        {
            _customWebView = customWebView;
            _context = context;
        }

        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            Console.WriteLine("Error {0}", error.ErrorCode);
            // Errors from images, scripts and other subresources do not mark the page as failed.
            if (!request.IsForMainFrame)
            {
                return;
            }
            _navigationResult = WebNavigationResult.Failure;
            // A host lookup failure is reported as Timeout and every other main-frame error as
            // Failure.
            if (error.ErrorCode == ClientError.HostLookup)
            {
                _navigationResult = WebNavigationResult.Timeout;
            }
            base.OnReceivedError(view, request, error);
        }

        /// <summary>
        /// Older callback form with no request object, so every error it reports marks the page as
        /// failed.
        /// </summary>
        [Obsolete]
        public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            Console.WriteLine("Error {0}", errorCode);
            _navigationResult = WebNavigationResult.Failure;
            if (errorCode == ClientError.HostLookup)
            {
                _navigationResult = WebNavigationResult.Timeout;
            }
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            // Every certificate error cancels the request instead of proceeding.
            handler.Cancel();
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            Console.WriteLine("OnPageStarted {0}", url);
            // Resetting here makes each load start clean, including the load of the error page
            // itself.
            _navigationResult = WebNavigationResult.Success;
            var e = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, _customWebView.Source, url);
            _customWebView.RaiseNavigating(e);
            // A Navigating handler set Cancel: loading stops, and the flag makes OnPageFinished
            // skip the Navigated event.
            if (e.Cancel)
            {
                _cancel = true;
                view.StopLoading();
            }

            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            Console.WriteLine("OnPageFinished {0}", url);
            // A URL containing "#wifi" opens the system Wi-Fi settings instead, and no Navigated
            // event is raised.
            if (url.Contains("#wifi"))
            {
                _context.StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
                return;
            }

            //Check if the error page triggered OnPageFinished
            if (url.StartsWith(CustomWebViewClient.errorPage))
            {
                return;
            }
            // The cancel flag is consumed by exactly one page-finished call.
            if (_cancel)
            {
                _cancel = false;
                return;
            }


            if (_navigationResult != WebNavigationResult.Success)
            {
                // On failure the bundled error page replaces the content, and no Navigated event
                // is raised for the failed URL.
                view.LoadUrl(CustomWebViewClient.errorPage);

                // Backslashes are escaped before quotes so the added escapes are not doubled, e.g.
                // it's becomes it\'s, which fits inside the single-quoted JavaScript string.
                var escapedUrl = url.Replace("\\", "\\\\").Replace("'", "\\'");
                // Waits a fixed 500 ms off the UI thread, then calls the error page's
                // setOriginalLocation on the main thread, where WebView methods must run.
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        view.EvaluateJavascript("setOriginalLocation('" + escapedUrl + "')", new JavascriptCallback(s => Console.WriteLine("JavascriptCallback {0}", s)));
                    });
                });
            }
            else
            {

                // A successful load is forwarded to the shared control as a Navigated event with
                // Success.
                var eventArg = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, _customWebView.Source, url, _navigationResult);
                _customWebView.RaiseNavigated(eventArg);
            }
        }
    }

    /// <summary>
    /// Adapts Android's IValueCallback to a .NET Action&lt;string&gt;; the JavaScript result
    /// arrives as a Java object and goes through Convert.ToString, so null becomes an empty string.
    /// </summary>
    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        private Action<string> _callback;
        public JavascriptCallback(Action<string> callback) : base()
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback?.Invoke(Convert.ToString(value));
        }
    }
}
