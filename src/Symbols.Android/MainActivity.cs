/*
 * Runs the app's launcher activity: on creation it prepares the Xamarin.Forms host, registers a
 * barcode scanner with the platform service, loads the shared App and records the status bar
 * height. It also closes the web upload loop started in CustomWebViewRenderer: a camera permission
 * answer under request code 1 reopens the chooser, and the chooser's activity result is delivered
 * to the stored upload callback. The screen is locked to portrait, configuration changes are
 * handled in place and forwarded to the scanner, and the back button does nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;

using Symbols;
using Symbols.Droid;
using Symbols.Helpers;

using MWBarcodeScanner;

using Xamarin.Facebook.AppLinks;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Symbols.Droid
{
    /// <summary>
    /// ConfigurationChanges keeps the activity alive on orientation and screen-size changes, so
    /// OnConfigurationChanged runs instead of a restart.
    /// </summary>
    [Activity(
        Name = "symbols.droid.mainactivity",
        Label = "Collect N Win",
        ScreenOrientation = ScreenOrientation.Portrait,
        Theme = "@style/MyTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity, AppLinkData.ICompletionHandler
    {
        static readonly string TAG = "MainActivity";

        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        private Scanner _scanner;

        protected override void OnCreate(Bundle bundle)
        {
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var statusBarHeightField = typeof(FormsAppCompatActivity).GetField("statusBarHeight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (statusBarHeightField == null)
                {
                    //Xamarin.Forms.Platform.Android Version 4.6
                    statusBarHeightField = typeof(FormsAppCompatActivity).GetField("_statusBarHeight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                }
            }

            // These must be set before base.OnCreate, which inflates the tab bar and toolbar from
            // them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            // Initialized after base.OnCreate so other code can reach this activity through
            // CrossCurrentActivity, as AndroidPlatformSpecific does.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);



            // Setting the status bar color needs API 21 or later.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.SetStatusBarColor(Symbols.Views.SymbolsMainPage.BACKGROUND_COLOR_DARKER.ToAndroid());
            }

            Forms.Init(this, bundle);

            _scanner = new Scanner(this);
            // The scanner is handed to the platform service before LoadApplication, so pages
            // created by App can get it through GetScanner.
            DependencyService.Get<IPlatformSpecific>().SetScanner(_scanner);

            LoadApplication(new App());

            SaveStatusBarHeight();

            // This activity is its own completion handler, so the fetched data arrives in
            // OnDeferredAppLinkDataFetched, which ignores it.
            AppLinkData.FetchDeferredAppLinkData(this, this);
        }

        void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID,
                                "FCM Notifications",
                                NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        private void SaveStatusBarHeight()
        {
            double result = 0;
            // Reads the system status_bar_height dimension; when the resource is missing, 0 is
            // stored.
            int resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                result = Resources.GetDimensionPixelSize(resourceId);
                // Converts pixels to density-independent units, e.g. 63 px at density 2.625 gives
                // 24.
                result /= Resources.DisplayMetrics.Density;
            }

            DependencyService.Get<IPlatformSpecific>().SaveStatusBarHeight(result);
        }

        /// <summary>
        /// Returning without calling the base method makes the hardware back button a no-op.
        /// </summary>
        public override void OnBackPressed()
        {
            return;
        }

        void AskExit()
        {
            AlertDialog.Builder alert_builder = new AlertDialog.Builder(this);
            alert_builder.SetCancelable(true);
            alert_builder.SetMessage("Do you really want to exit?");
            alert_builder.SetPositiveButton(
                "Yes",
                (senderAlert, args) =>
                {
                    Finish();
                });
            alert_builder.SetNegativeButton(
                "No",
                (senderAlert, args) =>
                {
                });
            AlertDialog alert = alert_builder.Create();
            alert.Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Console.WriteLine(requestCode.ToString() + "  ******* " + permissions.Length.ToString() + " ****** " + grantResults.Length.ToString());

            // The first CAMERA entry under code 1 reopens the image chooser without looking at
            // grantResults; every other request code is ignored.
            for (int i = 0; i < permissions.Length; i++) {
                var permission = permissions[i];
                if (permission.Contains("CAMERA") && requestCode == CustomWebViewRenderer.FilechooserResultcode)
                {
                    CustomWebViewRenderer.ShowChooser(this);
                    return;
                }
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Null only before OnCreate has created the scanner.
            if (_scanner != null)
            {
                _scanner.onConfigChanged();
            }
        }

        public void OnDeferredAppLinkDataFetched(AppLinkData appLinkData)
        {
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {

            // Only the web file chooser's result is handled; other request codes fall through
            // untouched.
            if (requestCode == CustomWebViewRenderer.FilechooserResultcode)
            {
                // Without a pending upload callback there is nobody to answer.
                if (null == CustomWebViewRenderer.UploadMessage)
                {
                    return;
                }

                Android.Net.Uri result = null;

                try {
                    if (resultCode == Result.Ok) {
                        // 데이터로 이미지의 URI를 얻어냅니다.
                        var imageUri = intent?.Data;
                        // A gallery pick carries its content URI in intent.Data, while a camera
                        // capture usually carries none, so the URI prepared in ShowChooser is used
                        // instead.
                        if (imageUri == null)
                        {
                            imageUri = CustomWebViewRenderer.CapturedImageURI;
                        }
                        result = imageUri;
                    }
                }catch(Exception ex) {
                    Toast.MakeText(this, "activity :" + ex, ToastLength.Long).Show();
                }

                // A cancel, an empty result and an exception all end here: the page receives null,
                // and the callback is cleared so a later chooser can register a new one.
                if (result == null) {
                    CustomWebViewRenderer.UploadMessage.OnReceiveValue(null);
                    CustomWebViewRenderer.UploadMessage = null;
                    return;
                }

                // The WebView callback takes an array of URIs, even for a single file.
                Android.Net.Uri[] uris = { result };
                CustomWebViewRenderer.UploadMessage.OnReceiveValue(uris);
                // Cleared after answering so the same callback is never invoked twice.
                CustomWebViewRenderer.UploadMessage = null;
                return;
            }

        }
    }
}
