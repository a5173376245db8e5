// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that shows the application's MainPage on the
// phone and follows its changes, and the renderers of WebView and TableView (the exported one, else the base one).
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Stubs;

namespace Xamarin.Forms
{
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
#pragma warning disable CS0618
            // Only the context is kept here; the real Forms.Init also initializes the Android
            // platform for Xamarin.Forms.
            Context = activity;
#pragma warning restore CS0618
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            // Alpha is always 255 because this Color has no alpha; Xamarin.Forms takes it from the
            // color's A.
            return new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), 255);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            application.MainPageChanged += () => Show(application.MainPage);
            Show(application.MainPage);
            application.SendStart();
        }

        private void Show(Page page)
        {
            Phone.Screen = page;
            Phone.Tables.Clear();
            foreach (View view in Phone.Descendants(page).OfType<View>().Where(v => v is WebView || v is TableView).ToList())
            {
                Type type = view.GetType();
                Type renderer = null;
                for (Type t = type; renderer == null && t != null; t = t.BaseType)
                {
                    renderer = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                        .FirstOrDefault(e => e.Handler == t)?.Target;
                }
                renderer ??= view is WebView ? typeof(WebViewRenderer) : typeof(TableViewRenderer);
                var withContext = renderer.GetConstructor(new[] { typeof(Context) });
                var created = (IRenderer)(withContext != null ? withContext.Invoke(new object[] { this }) : Activator.CreateInstance(renderer));
                created.SetElement(view, this);
            }
            page.SendAppearing();
            Phone.Print("[screen] " + page.GetType().Name + " \"" + ((page as MasterDetailPage)?.Detail.Title ?? page.Title) + "\"");
        }
    }

    internal interface IRenderer
    {
        void SetElement(View element, Context context);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IRenderer where TView : View
    {
        protected ViewRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; private set; }
        public TView Element { get; private set; }
        public TNativeView Control { get; protected set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        void IRenderer.SetElement(View element, Context context)
        {
            Context ??= context;
            Element = (TView)element;
            // OldElement is always null here, while Xamarin.Forms passes the previous element when
            // a renderer is given a new one.
            OnElementChanged(new ElementChangedEventArgs<TView>(null, Element));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            Control = new global::Android.Webkit.WebView(Context);
            Phone.WebView = Control;
            e.NewElement.EvaluateJavaScriptRequested = script =>
            {
                var result = new TaskCompletionSource<string>();
                Control.EvaluateJavascript(script, new ValueCallback(result.SetResult));
                return result.Task;
            };
            e.NewElement.SourceChanged += Load;
            Load();
        }

        private void Load()
        {
            if (Element.Source is UrlWebViewSource source)
            {
                Control.LoadUrl(source.Url);
            }
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        public TableViewRenderer(Context context) : base(context)
        {
        }

        public TableViewRenderer() : base(null)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            Control = new global::Android.Widget.ListView(Context);
            TableViewModelRenderer model = GetModelRenderer(Control, e.NewElement);
            Phone.Tables.Add(model);
            e.NewElement.RootChanged += model.Show;
            model.Show();
        }

        protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view)
        {
            return new TableViewModelRenderer(Context, listView, view);
        }
    }

    // lists the Root's cells as one [menu] line; a click on a row taps its cell
    public class TableViewModelRenderer
    {
        /// <summary>
        /// The context and list view are ignored; the real model renderer is the list's adapter,
        /// while this one only prints the rows and handles clicks.
        /// </summary>
        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view)
        {
            View = view;
        }

        internal TableView View { get; }

        private (string Section, Cell Cell, string[] Texts)[] Rows => (View.Root ?? new TableRoot())
            .SelectMany(s => s.Select(c => (s.Title, c, Phone.Descendants(c).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToArray())))
            .ToArray();

        internal void Show()
        {
            if (!Phone.Tables.Contains(this))
            {
                return;
            }
            Phone.Print("[menu] " + string.Join("|", Rows.Select(r => (string.IsNullOrEmpty(r.Section) ? "" : r.Section + "/")
                + string.Join(" ", r.Texts.Take(1).Concat(r.Texts.Skip(1).Select(t => "(" + t + ")"))))));
        }

        internal bool Click(string title)
        {
            var row = Rows.FirstOrDefault(r => r.Texts.FirstOrDefault() == title);
            row.Cell?.OnTapped();
            return row.Cell != null;
        }
    }

    internal class ValueCallback : Java.Lang.Object, global::Android.Webkit.IValueCallback
    {
        private readonly Action<string> _callback;

        public ValueCallback(Action<string> callback)
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback(value?.ToString());
        }
    }
}
