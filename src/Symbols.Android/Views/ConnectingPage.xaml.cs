/*
 * Shows a connecting screen over the platform's launch image and asks the view model to retry the
 * connection whenever the page appears and again after each error message from the view model is
 * acknowledged.
 */
using Symbols.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace Symbols.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectingPage : ContentPage
    {
        public ConnectingPage()
        {
            this.InitializeComponent();
            var backgroundImageSource = DependencyService.Get<Symbols.Helpers.IPlatformSpecific>().GetAsset("LaunchImage");
            ConnectingBackgroundImage.Source = backgroundImageSource;
            MessagingCenter.Subscribe<ConnectingViewModel, string>(this, "ERROR", (obj, message) => { 
                // The alert is shown on the main thread, and because it is awaited, TryAgain runs
                // only after the user dismisses it.
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert("Error", message, "OK");
                    ((ConnectingViewModel)BindingContext).TryAgain();
                });
            });
        }

        void ContentPage_Appearing(object sender, EventArgs e)
        {
            ((ConnectingViewModel)BindingContext).TryAgain();
        }
    }
}
