/*
 * Supplies the About page title and a command that opens a fixed web page in the device's browser.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Symbols.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";

            OpenWebCommand = new Command(() => Device.OpenUri(new System.Uri("https://xamarin.com/platform")));
        }

        public ICommand OpenWebCommand { get; }
    }
}
