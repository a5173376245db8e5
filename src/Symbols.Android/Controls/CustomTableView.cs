/*
 * A TableView subclass that adds no members, so it behaves exactly like TableView.
 */
using Xamarin.Forms;

namespace Symbols.Controls
{
    public class CustomTableView : TableView
    {
        public CustomTableView() : base()
        {
        }
    }
}
