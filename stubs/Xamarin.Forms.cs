// Stand-in for Xamarin.Forms (core): the members the app calls. Views and layouts are plain property bags with
// children; the phone (Stubs.Phone) shows pages as text lines, runs the main thread and answers dialogs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Stubs;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        public Type Implementor { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (Instances)
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor)
                    .FirstOrDefault(typeof(T).IsAssignableFrom);
                if (type == null)
                {
                    return null;
                }
                if (!Instances.TryGetValue(type, out object instance))
                {
                    Instances[type] = instance = Activator.CreateInstance(type);
                }
                return (T)instance;
            }
        }
    }

    public static class MessagingCenter
    {
        private static readonly List<(string Message, Delegate Callback)> Subscriptions = new List<(string, Delegate)>();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            lock (Subscriptions)
            {
                // Subscriber and source are not kept, so a callback gets every Send of this
                // message whose sender and argument types fit, whereas Xamarin.Forms, when source
                // is given, delivers only messages sent by that object.
                Subscriptions.Add((message, callback));
            }
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            List<Action<TSender, TArgs>> callbacks;
            lock (Subscriptions)
            {
                callbacks = Subscriptions.Where(s => s.Message == message).Select(s => s.Callback).OfType<Action<TSender, TArgs>>().ToList();
            }
            callbacks.ForEach(c => c(sender, args));
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// Fixed to Android here; Xamarin.Forms returns the platform the app is running on.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action)
        {
            Phone.Post(action);
        }

        public static void OpenUri(Uri uri)
        {
            // The URI is only printed; Xamarin.Forms hands it to the platform, which opens it in a
            // browser or other app.
            Phone.Print("[browser] " + uri.AbsoluteUri);
        }
    }

    public sealed class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public struct Color
    {
        public Color(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }

        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Blue = new Color(0, 0, 1);

        public static Color FromHex(string hex)
        {
            // The whole hex string is read as one number and only its low 24 bits are used, so
            // #RRGGBB works and the alpha of #AARRGGBB is dropped, but the short forms differ from
            // Xamarin.Forms: #FFF gives 0xFFF, that is R 0, G 15/255, B 1, not white.
            int rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
            return new Color((rgb >> 16 & 255) / 255.0, (rgb >> 8 & 255) / 255.0, (rgb & 255) / 255.0);
        }
    }

    public struct Thickness
    {
        /// <summary>
        /// The sides are discarded, unlike Xamarin.Forms, which keeps them as Left, Top, Right and
        /// Bottom.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom)
        {
        }
    }

    public struct Rectangle
    {
        /// <summary>
        /// The values are discarded; Xamarin.Forms keeps them as X, Y, Width and Height.
        /// </summary>
        public Rectangle(double x, double y, double width, double height)
        {
        }
    }

    public struct LayoutOptions
    {
        /// <summary>
        /// Every option here is the same default value, so they all compare equal, while in
        /// Xamarin.Forms each has its own alignment and expand flag.
        /// </summary>
        public static readonly LayoutOptions Start = new LayoutOptions();
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions();
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions();
        public static readonly LayoutOptions Fill = new LayoutOptions();
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions();
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions();
    }

    public enum Aspect
    {
        AspectFill,
        Fill
    }

    public enum TextAlignment
    {
        Center
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum TableIntent
    {
        Menu
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        PositionProportional = 12,
        All = -1
    }

    public class Constraint
    {
        /// <summary>
        /// Both factories ignore their argument and give an empty constraint, so no size or
        /// position is kept.
        /// </summary>
        public static Constraint Constant(double size)
        {
            return new Constraint();
        }

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure)
        {
            return new Constraint();
        }
    }

    public class ImageSource
    {
        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        /// <summary>
        /// Every string becomes a file source here, while Xamarin.Forms turns an absolute URI whose
        /// scheme is not file into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string source)
        {
            return FromFile(source);
        }
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString()
        {
            return File;
        }

        public static implicit operator FileImageSource(string file)
        {
            return new FileImageSource { File = file };
        }
    }

    public class BindableObject
    {
        public object BindingContext { get; set; }
    }

    public class Element : BindableObject
    {
        public Guid Id { get; } = Guid.NewGuid();

        internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    // Property names the property by its name here, not by a BindableProperty
    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class Application : Element
    {
        private Page _mainPage;
        private IDictionary<string, object> _properties;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; }

        internal event Action MainPageChanged;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                _mainPage = value;
                MainPageChanged?.Invoke();
            }
        }

        private static string PropertiesFile => Path.Combine(Phone.DataDir, "properties.json");

        // kept in the phone's data folder, each value with its type
        public IDictionary<string, object> Properties
        {
            get
            {
                lock (this)
                {
                    if (_properties == null)
                    {
                        var saved = File.Exists(PropertiesFile)
                            ? JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(PropertiesFile))
                            : new Dictionary<string, string[]>();
                        _properties = saved.ToDictionary(p => p.Key, p => Convert.ChangeType(p.Value[1], Type.GetType(p.Value[0]), CultureInfo.InvariantCulture));
                    }
                    return _properties;
                }
            }
        }

        public Task SavePropertiesAsync()
        {
            lock (this)
            {
                var saved = Properties.ToDictionary(p => p.Key, p => new[] { p.Value.GetType().FullName, Convert.ToString(p.Value, CultureInfo.InvariantCulture) });
                File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(saved));
            }
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void SendStart()
        {
            OnStart();
        }
    }

    public class VisualElement : Element
    {
        public Color BackgroundColor { get; set; }
        public double HeightRequest { get; set; }
        public double WidthRequest { get; set; }
        /// <summary>
        /// Never set, so it reads 0; in Xamarin.Forms it is -1 until the element is laid out and
        /// then its rendered height.
        /// </summary>
        public double Height { get; }
        public double Opacity { get; set; } = 1;
        public double Scale { get; set; } = 1;
    }

    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : IGestureRecognizer
    {
        private readonly Action<View, object> _tapCallback;

        public TapGestureRecognizer()
        {
        }

        public TapGestureRecognizer(Action<View, object> tapCallback)
        {
            _tapCallback = tapCallback;
        }

        public event EventHandler Tapped;

        internal void SendTapped(View sender)
        {
            _tapCallback?.Invoke(sender, null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public class Image : View
    {
        private ImageSource _source;

        public Aspect Aspect { get; set; }

        public ImageSource Source
        {
            get => _source;
            set
            {
                _source = value;
                Phone.Changed(this, "[image] " + value);
            }
        }
    }

    public class Label : View
    {
        private string _text;

        public string FontFamily { get; set; }
        public Color TextColor { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                Phone.Changed(this, null);
            }
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    [ContentProperty("Children")]
    public class Layout<TChildren> : View where TChildren : IList<View>, new()
    {
        public Thickness Padding { get; set; }
        public TChildren Children { get; } = new TChildren();

        internal override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackLayout : Layout<List<View>>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; }
    }

    public class RelativeLayout : Layout<RelativeLayout.ChildList>
    {
        public class ChildList : List<View>
        {
            /// <summary>
            /// The four constraints are dropped and the view is only appended; Xamarin.Forms keeps
            /// them for layout.
            /// </summary>
            public void Add(View view, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint, Constraint heightConstraint)
            {
                Add(view);
            }
        }
    }

    public class AbsoluteLayout : Layout<AbsoluteLayout.ChildList>
    {
        public const double AutoSize = -1;

        public class ChildList : List<View>
        {
            /// <summary>
            /// Bounds and flags are dropped and the view is only appended, where Xamarin.Forms
            /// records them as its layout bounds.
            /// </summary>
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags)
            {
                Add(view);
            }
        }
    }

    public class Cell : Element
    {
        public event EventHandler Tapped;

        internal void OnTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ViewCell : Cell
    {
        public View View { get; set; }

        internal override IEnumerable<Element> LogicalChildren => new[] { View };
    }

    public class TableSectionBase<T> : List<T>
    {
        public TableSectionBase()
        {
        }

        public TableSectionBase(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
    }

    public class TableSection : TableSectionBase<Cell>
    {
        public TableSection()
        {
        }

        public TableSection(string title) : base(title)
        {
        }
    }

    public class TableRoot : TableSectionBase<TableSection>
    {
    }

    public class TableView : View
    {
        private TableRoot _root;

        public TableIntent Intent { get; set; }
        public bool HasUnevenRows { get; set; }
        public int RowHeight { get; set; }

        internal event Action RootChanged;

        public TableRoot Root
        {
            get => _root;
            set
            {
                _root = value;
                RootChanged?.Invoke();
            }
        }

        internal override IEnumerable<Element> LogicalChildren => _root?.SelectMany(s => s) ?? Enumerable.Empty<Element>();
    }

    public enum WebNavigationEvent
    {
        NewPage = 3
    }

    public enum WebNavigationResult
    {
        Success = 1,
        Timeout = 3,
        Failure
    }

    public class WebViewSource
    {
        public static implicit operator WebViewSource(string url)
        {
            return new UrlWebViewSource { Url = url };
        }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        private WebViewSource _source;

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        internal event Action SourceChanged;
        internal Func<string, Task<string>> EvaluateJavaScriptRequested;

        public WebViewSource Source
        {
            get => _source;
            set
            {
                _source = value;
                SourceChanged?.Invoke();
            }
        }

        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            return EvaluateJavaScriptRequested?.Invoke(script) ?? Task.FromResult<string>(null);
        }

        public void SendNavigating(WebNavigatingEventArgs args)
        {
            Navigating?.Invoke(this, args);
        }

        public void SendNavigated(WebNavigatedEventArgs args)
        {
            Navigated?.Invoke(this, args);
        }
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public FileImageSource Icon { get; set; }

        public event EventHandler Appearing;

        internal void SendAppearing()
        {
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = new TaskCompletionSource<bool>();
            Phone.Prompt("[alert] " + title + ": " + message, new[] { accept, cancel }, button => answer.SetResult(button == accept));
            return answer.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var answer = new TaskCompletionSource<string>();
            Phone.Prompt("[alert] " + title + ":", new[] { cancel, destruction }.Concat(buttons), answer.SetResult);
            return answer.Task;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content { get; set; }

        internal override IEnumerable<Element> LogicalChildren => new[] { Content };
    }

    public class MasterDetailPage : Page
    {
        public Page Master { get; set; }
        public Page Detail { get; set; }
        public bool IsPresented { get; set; }

        internal override IEnumerable<Element> LogicalChildren => new[] { Master, Detail };
    }

    public class CarouselPage : Page
    {
        public IList<ContentPage> Children { get; } = new List<ContentPage>();

        // the first page is the one shown
        internal override IEnumerable<Element> LogicalChildren => Children.Take(1);
    }

    /// <summary>
    /// Neither the root-page constructor nor the navigation stack of Xamarin.Forms exists here.
    /// </summary>
    public class NavigationPage : Page
    {
    }
}
