// The stand-in phone: plays Android for the app. It runs the main thread, launches the app's MainLauncher activity,
// keeps the phone's data folder ($PHONE_DATA), prints what is on screen as text lines and takes the user's touches
// as typed commands (tap, click, press, scan, upload, media, pick, back, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Webkit;
using Firebase.Iid;
using MWBarcodeScanner;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Stubs
{
    public static class Phone
    {
        // device profile
        internal const int Width = 720;
        internal const int Height = 1280;
        internal const float Density = 2;
        internal const int StatusBarDp = 24;

        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly List<(string[] Buttons, Action<string> Answer)> Prompts = new List<(string[], Action<string>)>();
        private static Thread _main;
        private static Activity _activity;

        public static string DataDir { get; private set; }

        internal static Page Screen;
        internal static Android.Webkit.WebView WebView;
        internal static readonly List<TableViewModelRenderer> Tables = new List<TableViewModelRenderer>();
        internal static Action<MWResult> Scanner;
        internal static int? Chooser;
        private static bool _fileChooserOpen;

        private static string PermissionsFile => Path.Combine(DataDir, "permissions");

        // launches the app and then runs the commands read from input, one a line
        public static void Run(Assembly app, TextReader input)
        {
            // Without PHONE_DATA, every run shares one folder under the temp path, so permission
            // answers and the device id carry over between runs.
            DataDir = Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Path.GetTempPath(), "symbols-phone");
            Directory.CreateDirectory(DataDir);
            _main = new Thread(Loop) { IsBackground = true };
            _main.Start();
            Post(() => Launch(app));
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                string command = line.Trim();
                Post(() => Command(command));
            }
        }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
        }

        internal static void Post(Action action)
        {
            Queue.Add(action);
        }

        // runs the action on the main thread and waits for it
        internal static void Invoke(Action action)
        {
            if (Thread.CurrentThread == _main)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        internal static void Quit()
        {
            Environment.Exit(0);
        }

        internal static IEnumerable<Element> Descendants(Element element)
        {
            return element == null ? Enumerable.Empty<Element>() : element.LogicalChildren.SelectMany(Descendants).Prepend(element);
        }

        // an element on screen changed: print its line, or list the menu again when it sits in a shown table
        internal static void Changed(Element element, string line)
        {
            // Updates made off the main thread, or to elements not under Screen, print nothing.
            if (Thread.CurrentThread != _main || !Descendants(Screen).Contains(element))
            {
                return;
            }
            if (line != null)
            {
                Print(line);
                return;
            }
            foreach (TableViewModelRenderer table in Tables.Where(t => Descendants(t.View).Contains(element)))
            {
                table.Show();
            }
        }

        // a dialog or prompt that waits for `press BUTTON`
        internal static void Prompt(string text, IEnumerable<string> buttons, Action<string> answer)
        {
            string[] shown = buttons.Where(b => b != null).ToArray();
            lock (Prompts)
            {
                Prompts.Add((shown, answer));
            }
            Print(text + string.Concat(shown.Select(b => " [" + b + "]")));
        }

        // Allow, Deny or null: what the user answered for a runtime permission
        internal static string Answer(string permission)
        {
            return File.Exists(PermissionsFile)
                ? File.ReadLines(PermissionsFile).Select(l => l.Split(' ')).LastOrDefault(l => l[0] == permission)?[1]
                : null;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            string[] asked = permissions.Where(p => Answer(p) != "Allow").ToArray();
            Action<string> answer = button =>
            {
                File.AppendAllLines(PermissionsFile, asked.Select(p => p + " " + button));
                activity.OnRequestPermissionsResult(requestCode, permissions,
                    permissions.Select(p => Answer(p) == "Allow" ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray());
            };
            if (asked.Length == 0)
            {
                Post(() => answer(null));
                return;
            }
            Prompt("[permission] " + string.Join(" ", asked), new[] { "Allow", "Deny" }, answer);
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (Action action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Any exception escaping a posted action ends the process with exit code 1
                    // after a [crash] line, which PhoneProcess.Expect stops at.
                    Print("[crash] " + e);
                    Environment.Exit(1);
                }
            }
        }

        private static void Launch(Assembly app)
        {
            Type launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            _activity = (Activity)Activator.CreateInstance(launcher);
            _activity.Create();
            // as the Firebase SDK does once it has a token
            foreach (Type service in app.GetTypes().Where(t => t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.INSTANCE_ID_EVENT"))))
            {
                ((FirebaseInstanceIdService)Activator.CreateInstance(service)).OnTokenRefresh();
            }
        }

        private static void Command(string line)
        {
            string verb = line.Split(' ')[0];
            string argument = line.Substring(verb.Length).Trim();
            if (verb == "tap")
            {
                Tap(argument);
            }
            else if (verb == "click" && WebView?.Url != null)
            {
                WebView.LoadUrl(new Uri(new Uri(WebView.Url), argument).AbsoluteUri);
            }
            else if (verb == "press")
            {
                Press(argument);
            }
            else if (verb == "scan" && Scanner != null)
            {
                Scanner(new MWResult { text = argument });
            }
            else if (verb == "upload" && WebView != null && !_fileChooserOpen)
            {
                // as the web view does, the page's file input opens no other chooser until this one's callback is answered
                _fileChooserOpen = WebView.ChromeClient.OnShowFileChooser(WebView, new ValueCallback(uris =>
                {
                    _fileChooserOpen = false;
                    if (uris != null)
                    {
                        Print("[upload] " + uris);
                    }
                }), new WebChromeClient.FileChooserParams());
            }
            else if (verb == "media" && WebView?.Url != null)
            {
                WebView.ChromeClient.OnPermissionRequest(new PermissionRequest(new Uri(new Uri(WebView.Url), "/").AbsoluteUri, new[] { "android.webkit.resource.VIDEO_CAPTURE" }));
            }
            else if (verb == "pick" && Chooser != null)
            {
                Pick(argument);
            }
            else if (verb == "back")
            {
                _activity.OnBackPressed();
            }
            else
            {
                Print("[phone] nothing to do: " + line);
            }
        }

        private static void Tap(string text)
        {
            if (Tables.Any(t => t.Click(text)))
            {
                return;
            }
            View view = Descendants(Screen).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.Count > 0
                && ((v as Label)?.Text == text || ((v as Image)?.Source as FileImageSource)?.File == text));
            if (view == null)
            {
                Print("[phone] nothing to tap: " + text);
                return;
            }
            foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                recognizer.SendTapped(view);
            }
        }

        private static void Press(string button)
        {
            Action<string> answer;
            lock (Prompts)
            {
                // The newest prompt that offers the button is answered, so with two open alerts
                // that both show Yes, `press Yes` answers the later one.
                int index = Prompts.FindLastIndex(p => p.Buttons.Contains(button));
                if (index < 0)
                {
                    Print("[phone] nothing to press: " + button);
                    return;
                }
                answer = Prompts[index].Answer;
                Prompts.RemoveAt(index);
            }
            answer(button);
        }

        // answers the chooser: a file, the camera's photo (stored where the app asked) or nothing
        private static void Pick(string choice)
        {
            int requestCode = Chooser.Value;
            Chooser = null;
            // `pick cancel` gives Canceled with no intent; `pick camera` gives Ok with an intent
            // that carries no Data.
            Intent data = choice == "cancel" ? null : new Intent(null);
            if (choice != "cancel" && choice != "camera")
            {
                // Any other argument is a local path, made absolute against the phone process's
                // working directory and sent as a file URI.
                data.Data = Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(choice)));
            }
            _activity.ActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data);
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Phone.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }
        }
    }
}
