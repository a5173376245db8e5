/*
 * Implements the app's platform-service interface for Android and registers it with the
 * Xamarin.Forms DependencyService through the assembly attribute, so shared code reaches it with
 * DependencyService.Get. It holds two pieces of state, the scanner and the status bar height,
 * which MainActivity fills in during startup and shared code reads back later. The other members
 * act on the current activity: detecting an emulator, asking for camera and storage permissions,
 * reading WebView cookies and saving a screenshot. Permission requests are answered
 * asynchronously, so the permission methods report only the state at the moment of the call.
 */
using System;
using System.Linq;

using Android;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.App;
using Android.Content.PM;
using Android.Runtime;

using AndroidX.Core.Content;
using AndroidX.Core.App;

using Java.Net;

using MWBarcodeScanner;

using Newtonsoft.Json;

using Plugin.CurrentActivity;

using Symbols.Droid;
using Symbols.Helpers;
using Symbols.Models;

using Xamarin.Forms;
using Environment = Android.OS.Environment;

[assembly: Dependency(typeof(AndroidPlatformSpecific))]
namespace Symbols.Droid
{
    public class AndroidPlatformSpecific : IPlatformSpecific
    {
        /// <summary>
        /// Set by MainActivity.OnCreate through SetScanner and null until then, so GetScanner
        /// returns null if it is called earlier.
        /// </summary>
        private IScanner _scanner;
        /// <summary>
        /// Height in density-independent units as computed by MainActivity.SaveStatusBarHeight; it
        /// stays 0 until that runs or when the system resource is absent.
        /// </summary>
        private double _statusBarHeight = 0;

        public bool CheckIfSimulator()
        {
            // A null fingerprint counts as a real device instead of making Contains throw.
            if (Build.Fingerprint == null)
            {
                return false;
            }

            // Case-sensitive substring search, so a fingerprint with either marker anywhere in it
            // is treated as an emulator.
            return Build.Fingerprint.Contains("vbox") || Build.Fingerprint.Contains("generic");
        }

        public void ConfigureScanner(IScanner scanner, ConfigProperties configProperties) {
            var key = configProperties.SCANNER_ANDROID_KEY;
            // SDK registration is wrapped in a callback handed to ScannerHelper.Configure rather
            // than run here, and it uses the application context rather than an activity.
            ScannerHelper.Configure(scanner, configProperties, () => BarcodeConfig.MWB_registerSDK(key, Android.App.Application.Context));
            ScannerActivity.setParserMask(0);
        }

        public void SetScanner(IScanner scanner)
        {
            _scanner = scanner;
        }

        public IScanner GetScanner()
        {
            return _scanner;
        }

        public string GetAsset(string name)
        {
            // Maps an asset name to a lowercase PNG file name, e.g. "Logo" becomes "logo.png"; a
            // null name throws.
            return name.ToLower() + ".png";
        }

        public void SaveStatusBarHeight(double height)
        {
            _statusBarHeight = height;
        }

        public double GetStatusBarHeight() {
            return _statusBarHeight;
        }

        public bool RequestCameraPermission()
        {
            var androidContext = (Android.App.Activity)Xamarin.Forms.Forms.Context;

            // Before Android 6.0 (API 23) permissions are granted at install time, so there is
            // nothing to ask.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                Console.Out.WriteLine("RequestCameraPermission not supported in SDK version {0}", Build.VERSION.SdkInt);
                return true;
            }

            if (ContextCompat.CheckSelfPermission(androidContext, Manifest.Permission.Camera) == Permission.Granted)
            {
                Console.Out.WriteLine("CheckSelfPermission returned Granted, skipping AlertDialog.");
                return true;
            }

            string[] permissions = new string[] { Manifest.Permission.Camera };

            // After an earlier denial the system asks for an explanation first: the dialog is
            // shown, the real request happens only on OK, and this call returns false at once.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(androidContext, Manifest.Permission.Camera))
            {
                var alert_builder = new Android.App.AlertDialog.Builder(androidContext);
                alert_builder.SetMessage("Camera permission is needed in order to start the scanner.");
                alert_builder.SetTitle("Camera permission");
                alert_builder.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    // MainActivity.OnRequestPermissionsResult acts only on request code 1, so the
                    // answer to this code-123 request produces no follow-up there and the caller
                    // has to ask again.
                    ActivityCompat.RequestPermissions(androidContext, permissions, 123);
                });
                alert_builder.Show();
                return false;
            }

            // RequestPermissions returns before the user answers, so the check below reflects the
            // state at this moment and is normally still not granted on a first request.
            ActivityCompat.RequestPermissions(androidContext, permissions, 123);

            return ContextCompat.CheckSelfPermission(androidContext, Manifest.Permission.Camera) == Permission.Granted;
        }

        public string GetCookieValue(string url, string name)
        {
            var cookieString = Android.Webkit.CookieManager.Instance.GetCookie(url);
            // A missing cookie header becomes an empty list; each trimmed "name=value" segment is
            // parsed with java.net.HttpCookie.Parse, which returns a list, hence SelectMany.
            var cookies = (cookieString ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).SelectMany(HttpCookie.Parse);
            // Exact, case-sensitive name match where the first match wins and null means none,
            // e.g. "a=1; b=2" with name "b" gives "2".
            return cookies.Where(cookie => cookie.Name.Equals(name)).Select(cookie => cookie.Value).FirstOrDefault();
        }

        public void CaptureAndSaveScreen()
        {   
            // When the permission is missing, the check starts a request and the capture is
            // skipped; the user has to trigger it again after granting.
            if (!CheckPermissionWRITE_EXTERNAL_STORAGE())
            {
                return;
            }
            Android.App.Activity activity = CrossCurrentActivity.Current.Activity;
            var view = activity.Window.DecorView.RootView;
            // The bitmap is sized to the window's root decor view, and the view draws itself into
            // it through the canvas.
            var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            view.Draw(new Canvas(bitmap));
            Android.Provider.MediaStore.Images.Media.InsertImage(activity.ContentResolver, bitmap, "CollectNWin", "Collect 'N Win screen");
            Android.Widget.Toast.MakeText(activity, "Saved to your pictures", Android.Widget.ToastLength.Short).Show();
        }

        public void RegisterNotifications()
        {
        }

        /// <summary>
        /// Shared helper for a cancelable one-button dialog on the current activity; the handler
        /// runs only when OK is tapped.
        /// </summary>
        static void ShowDialog(string title, string msg, EventHandler<DialogClickEventArgs> eventHandler)
        {
            AlertDialog.Builder alert_builder = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
            alert_builder.SetCancelable(true);
            alert_builder.SetTitle(title);
            alert_builder.SetMessage(msg);
            alert_builder.SetPositiveButton("OK", eventHandler);
            AlertDialog alert = alert_builder.Create();
            alert.Show();
        }

        /// <summary>
        /// True only on pre-6.0 devices or when writing is already allowed; otherwise it starts the
        /// request, with a rationale dialog first when the system asks for one, and returns false.
        /// </summary>
        bool CheckPermissionWRITE_EXTERNAL_STORAGE()
        {
            Android.App.Activity activity = CrossCurrentActivity.Current.Activity;

            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }

            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                return true;
            }

            if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.WriteExternalStorage))
            {
                ShowDialog("Permission necessary", "External storage permission is necessary to save your coupons", (senderAlert, args) =>
                {
                    // The current activity is looked up again at click time instead of reusing the
                    // one read above.
                    ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, new string[] { Manifest.Permission.WriteExternalStorage }, 123);
                });
            }
            else
            {
                ActivityCompat.RequestPermissions(activity, new string[] { Manifest.Permission.WriteExternalStorage }, 123);
            }

            return false;
        }
    }
}
