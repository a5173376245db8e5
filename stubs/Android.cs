// Stand-in for Mono.Android (Android.*, Java.*) and AndroidX.Core: only the members the app calls,
// played by the stand-in phone (Stubs.Phone) instead of an Android device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Annotation
{
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Runtime
{
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // the app's resource ids are final here: nothing to update
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
        private readonly string _text;

        public Object()
        {
        }

        internal Object(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text ?? base.ToString();
        }

        public static implicit operator Object(Object[] values)
        {
            return new Object(string.Join(" ", values.Select(v => v.ToString())));
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        internal readonly string Path;

        internal File(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Java throws for a prefix shorter than three characters and uses .tmp for a null suffix.
        /// This stub takes any prefix, adds nothing for a null suffix, and creates the directory
        /// when it is missing.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            Directory.CreateDirectory(directory.Path);
            var file = new File(System.IO.Path.Combine(directory.Path, prefix + Guid.NewGuid().ToString("N") + suffix));
            System.IO.File.Create(file.Path).Dispose();
            return file;
        }
    }
}

namespace Java.Net
{
    public class HttpCookie : Java.Lang.Object
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        // one Set-Cookie header: a single cookie whose name=value stands before the first ';' (the rest are its
        // attributes); a null header throws, an empty one or one without '=' is refused
        public static IList<HttpCookie> Parse(string header)
        {
            string[] pair = header.Split(';')[0].Split('=', 2);
            if (pair.Length < 2 || pair[0].Trim().Length == 0)
            {
                throw new ArgumentException("Invalid cookie name-value pair");
            }
            return new List<HttpCookie> { new HttpCookie { Name = pair[0].Trim(), Value = pair[1].Trim() } };
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        internal Uri(string text) : base(text)
        {
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.Path).AbsoluteUri);
        }
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        Q = 29
    }

    public static class Build
    {
        /// <summary>
        /// Fingerprint is one fixed string and SdkInt is fixed at Q (29), so every version check in
        /// the app sees the same device on every run.
        /// </summary>
        public static string Fingerprint => "google/sunfish/sunfish:10/QD4A.200805.003/6754925:user/release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => Phone.Density;
    }

    public static class Log
    {
        /// <summary>
        /// Debug writes to the console and always returns 0, while Android's Log.d returns the
        /// number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine("D/{0}: {1}", tag, msg);
            return 0;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        private const int StatusBarHeight = 0x01050000;

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeight : 0;
        }

        /// <summary>
        /// Ids other than the status bar height give 0 here, while Android throws
        /// Resources.NotFoundException for an unknown id.
        /// </summary>
        public int GetDimensionPixelSize(int id)
        {
            return id == StatusBarHeight ? (int)(Phone.StatusBarDp * Phone.Density) : 0;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Res.Resources Resources { get; } = new Res.Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            return name == NotificationService ? new Android.App.NotificationManager() : null;
        }

        public Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Path.Combine(Phone.DataDir, type));
        }

        /// <summary>
        /// StartActivity only prints the intent's action and data. Nothing is launched, so
        /// Android's ActivityNotFoundException for an intent no app handles never occurs.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Phone.Print(("[activity] " + intent.Action + " " + intent.Data).TrimEnd());
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void Put(string key, string value)
        {
            Values[key] = value;
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// MimeType and RelativePath are ignored: whatever the URL, this makes an empty file in the
        /// phone's Pictures folder and returns the URL plus the new id. A ContentValues without
        /// DisplayName throws KeyNotFoundException.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            return new Android.Net.Uri(url + "/" + Android.Provider.MediaStore.Images.Media.NewEntry(values.Values[Android.Provider.MediaStore.IMediaColumns.DisplayName]).Id);
        }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        private const string ActionChooser = "android.intent.action.CHOOSER";
        private const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private readonly List<string> _categories = new List<string>();
        private string _type;

        public Intent(string action)
        {
            Action = action;
        }

        internal string Action { get; }
        public Android.Net.Uri Data { get; internal set; }
        internal string Title => _extras.TryGetValue(ExtraTitle, out object title) ? (string)title : null;

        /// <summary>
        /// The chooser keeps only the title and drops the target intent, unlike Android, which
        /// carries the target in the chooser's extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent SetType(string type)
        {
            _type = type;
            return this;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap { Width = width, Height = height };
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }
    }
}

namespace Android.Views
{
    // the phone draws nothing: a view's drawing leaves the canvas blank
    public class View : Java.Lang.Object
    {
        public int Width => Phone.Width;
        public int Height => Phone.Height;
        /// <summary>
        /// RootView is the view itself, since no view has a parent here.
        /// </summary>
        public View RootView => this;

        public void Draw(Canvas canvas)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
        internal Color StatusBarColor;

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Finish calls Phone.Quit rather than closing just this activity as on Android.
        /// </summary>
        public void Finish()
        {
            Phone.Quit();
        }

        public void RunOnUiThread(Action action)
        {
            Phone.Post(action);
        }

        /// <summary>
        /// Nothing is started here. The request code goes to Phone.Chooser and the intent's title
        /// is printed, which is empty unless the intent came from CreateChooser.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Chooser = requestCode;
            Phone.Print("[chooser] " + intent.Title);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void Create()
        {
            OnCreate(null);
        }

        internal void ActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private string _title;
        private string _message;
        private readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public void Show()
        {
            Phone.Prompt("[alert] " + _title + ": " + _message, _buttons.Select(b => b.Text), text =>
            {
                // Positive and negative buttons share one list and are found by their text. With
                // two buttons of the same text, the first one added handles the click, whereas
                // Android keeps the two apart.
                var button = _buttons.First(b => b.Text == text);
                button.Handler?.Invoke(this, new DialogClickEventArgs());
            });
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetCancelable(bool cancelable)
            {
                return this;
            }

            public Builder SetTitle(string title)
            {
                _dialog._title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog._message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._buttons.Add((text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._buttons.Add((text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                return _dialog;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public interface IMediaColumns
        {
            const string DisplayName = "_display_name";
            const string MimeType = "mime_type";
            const string RelativePath = "relative_path";
        }

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = new Android.Net.Uri("content://media/external/images/media");

                // an entry is a file in the phone's Pictures folder, numbered
                internal static (int Id, string Path) NewEntry(string name)
                {
                    string folder = Path.Combine(Phone.DataDir, Android.OS.Environment.DirectoryPictures);
                    Directory.CreateDirectory(folder);
                    int id = Directory.GetFiles(folder).Length + 1;
                    string path = Path.Combine(folder, id + "-" + name);
                    System.IO.File.Create(path).Dispose();
                    return (id, path);
                }

                // stores the bitmap as an image file (a BMP: the phone has no image encoder)
                public static string InsertImage(ContentResolver cr, Bitmap source, string title, string description)
                {
                    var (id, path) = NewEntry(title + ".bmp");
                    // Rows are padded to a multiple of four bytes: width 5 gives (5*3+3)/4*4 = 16.
                    // The pixel bytes stay zero, so the file is black whatever the bitmap held.
                    int row = (source.Width * 3 + 3) / 4 * 4;
                    var bmp = new byte[54 + row * source.Height];
                    "BM"u8.CopyTo(bmp);
                    BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
                    BitConverter.GetBytes(54).CopyTo(bmp, 10);
                    BitConverter.GetBytes(40).CopyTo(bmp, 14);
                    BitConverter.GetBytes(source.Width).CopyTo(bmp, 18);
                    BitConverter.GetBytes(source.Height).CopyTo(bmp, 22);
                    BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
                    BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
                    System.IO.File.WriteAllBytes(path, bmp);
                    Phone.Print("[saved] " + path + " " + source.Width + "x" + source.Height);
                    return ExternalContentUri + "/" + id;
                }
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private string _text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { _text = text };
        }

        public void Show()
        {
            Phone.Print("[toast] " + _text);
        }
    }

    public class ListView : Android.Views.View
    {
        public ListView(Context context)
        {
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// No permission state is stored. The result is Granted only when Phone.Answer gives
        /// "Allow" for the permission, and Denied otherwise.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Phone.Answer(permission) == "Allow" ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Phone.RequestPermissions(activity, permissions, requestCode);
        }

        // Android explains a permission again once the user has denied it
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
        {
            return Phone.Answer(permission) == "Deny";
        }
    }
}
