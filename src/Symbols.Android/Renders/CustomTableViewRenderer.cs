/*
 * Registers an Android renderer for CustomTableView that builds its own model renderer subclass,
 * which passes context, list view and table view straight to the base.
 */
using Android.Widget;
using Symbols.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Symbols.Controls.CustomTableView), typeof(CustomTableViewRenderer))]
namespace Symbols.Droid.Renders
{
    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        public CustomTableViewModelRenderer(Android.Content.Context Context, Android.Widget.ListView ListView, TableView View) : base(Context, ListView, View)
        {
        }
    }

    public class CustomTableViewRenderer : TableViewRenderer
    {
        /// <summary>
        /// The base table renderer calls this to get its model renderer; returning the subclass
        /// here is what links the two types.
        /// </summary>
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new CustomTableViewModelRenderer(Context, listView, view);
        }
    }
}
