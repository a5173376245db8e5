/*
 * Drives the connecting screen. TryAgain fetches the app config on a background task, falls back
 * to settings stored by an earlier run, and on success swaps the application's main page. Progress
 * and failure are exposed through the bindable Message, IsDownloading and HasErrored properties,
 * and failures are also broadcast through MessagingCenter under ERROR.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Symbols.Helpers;
using Symbols.Models;
using Symbols.Views;
using Xamarin.Forms;

namespace Symbols.ViewModels
{
    public class ConnectingViewModel : ObservableObject
    {
        public ConnectingViewModel()
        {
            TryAgainCommand = new Command(TryAgain);
        }

        private bool _hasErrored;

        public bool HasErrored
        {
            get => _hasErrored;
            set => SetProperty(ref _hasErrored, value);
        }

        private bool _isDownloading;

        public bool IsDownloading
        {
            get => _isDownloading;
            set => SetProperty(ref _isDownloading, value);
        }

        private string _message;

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public ICommand TryAgainCommand { get; }

        public void TryAgain()
        {
            Message = "Connecting to server...";
            HasErrored = false;
            // The fetch runs off the UI thread, and ShowMainPage marshals back to it before
            // touching the page. A null config means the error state is already shown, so nothing
            // more happens until the user retries.
            Task.Run(async () =>
            {
                AppConfig appConfig = await FetchConfigAsync();

                if (appConfig != null)
                {
                    ShowMainPage(appConfig);
                }
            });
        }

        public async Task<AppConfig> FetchConfigAsync()
        {
            AppConfig appConfig = new AppConfig();
            bool configResult = await FetchConfigAsync(HttpHelper.AppConfigUrl, appConfig);

            if (configResult)
            {
                HttpHelper.SetConfig(appConfig);

                return appConfig;
            }

            return null;
        }

        public async Task<bool> FetchConfigAsync<T>(string url, T config) where T : RemoteConfig
        {
            IsDownloading = true;
            try
            {
                System.Console.WriteLine("FetchConfigAsync URL: {0}", url);

                string result = await HttpHelper.FetchJsonFromFullUrlAsync("GET", url);
                System.Console.WriteLine("FetchConfigAsync Result: {0}", result);

                if (result != null)
                {
                    JObject jObject = JObject.Parse(result);

                    config.FromJson(jObject);

                    return true;
                }
                else
                {
                    // Throwing sends a null body into the same fallback path as a network failure.
                    throw new ApplicationException("No mobile config available");
                }
            }
            catch (Exception ex)
            {
                // If settings saved by an earlier ShowMainPage can fill the config, the fetch
                // still counts as a success and no error is shown.
                bool loadedFromProperty = ConfigHelper.LoadConfigFromProperties(config);
                if (loadedFromProperty)
                {
                    return true;
                }

                Message = "There was an error connecting to " + new Uri(url).Host +
                          ".  Check your internet connection and click OK to try again.";
                HasErrored = true;
                MessagingCenter.Send(this, "ERROR", Message);
                System.Console.WriteLine(ex);
            }
            finally
            {
                // Cleared on every exit path, including the fallback return.
                IsDownloading = false;
            }
            return false;
        }

        public void ShowMainPage(AppConfig appConfig)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SymbolsMainPage mainPage = new SymbolsMainPage();
                Application.Current.MainPage = mainPage;
                // Saving after the page swap means only a config that reached the main page is
                // stored for the failure fallback.
                ConfigHelper.SaveConfigToProperties(appConfig);
            });
        }
    }
}
