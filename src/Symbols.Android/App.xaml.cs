/*
 * Chooses the first page at startup and, on later launches, races a background config fetch
 * against a 1.5 second timer. A launch without the ONE_TIME property stores that marker and shows
 * onboarding; otherwise a blank page is shown and LoadApp runs. LoadApp needs a cached config: it
 * hands it to HttpHelper, starts the timer and fetches a fresh config on a pool thread. If the
 * fetch returns first, the main page opens with the new config; if the timer fires first, the main
 * page opens right away, and a newer config later prompts the user before reloading.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Symbols.Helpers;
using Symbols.Models;
using Symbols.ViewModels;
using System.Diagnostics;
using System.Timers;

namespace Symbols
{
    public partial class App : Application
    {
        private static readonly string ONE_TIME = "ONE_TIME";
        /// <summary>
        /// Written by the timer's Elapsed handler and read by the fetch task on another thread,
        /// hence volatile; nothing here sets it back to false.
        /// </summary>
        private static volatile bool _timerElapsed = false;
        public App()
        {
            InitializeComponent();

            // Only the key's presence counts as an earlier launch; the stored default DateTime is
            // never read here.
            if (!App.Current.Properties.ContainsKey(ONE_TIME)) {
                Application.Current.Properties[ONE_TIME] = new DateTime();
                Application.Current.SavePropertiesAsync();
                Application.Current.MainPage = new Symbols.Views.OnboardingPage();
            } else {
                // Placeholder until the fetch result or the timer replaces it.
                Application.Current.MainPage = new ContentPage();
                LoadApp();
            }
        }

        public static void LoadApp()
        {
            var cachedConfig = ConfigHelper.LoadConfigFromProperties();
            if (cachedConfig != null) {
                HttpHelper.SetConfig(cachedConfig);
                var sw = new Stopwatch();
                sw.Start();
                var _timer = CreateTimer();
                Task.Run(async () => {
                    var vm = new ConnectingViewModel();
                    var newConfig = await vm.FetchConfigAsync();
                    sw.Stop();
                    Console.WriteLine("Config loaded in {0} millis", sw.ElapsedMilliseconds);
                    if (newConfig != null) {
                        // The timer is disabled before the flag is read, so an unfired timer no
                        // longer swaps the page and the fresh config is shown directly.
                        _timer.Enabled = false;
                        if (_timerElapsed) {
                            // The timer already opened the main page, so reload only for a
                            // strictly newer config, and only after the user taps OK.
                            if (newConfig.LastUpdated > cachedConfig.LastUpdated) {
                                // Notify user
                                try {
                                    Console.WriteLine("Using newConfig {0}", newConfig.LastUpdated);
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await Application.Current.MainPage.DisplayAlert("Info", "New content is available.  Click OK to reload.", "OK");
                                        vm.ShowMainPage(newConfig);
                                    });
                                } catch (Exception e) {
                                    Console.WriteLine(e);
                                }
                            }
                        } else {
                            vm.ShowMainPage(newConfig);
                        }
                    }
                });
            } else {
                // With no cached config, the connecting page must fetch one first.
                Application.Current.MainPage = new Views.ConnectingPage();
            }
        }

        protected override void OnStart()
        {
            Console.WriteLine("OnStart");
        }

        protected override void OnSleep()
        {
            Console.WriteLine("OnSleep");
        }

        protected override void OnResume()
        {
            Console.WriteLine("OnResume");
        }

        private static Timer CreateTimer()
        {
            var timer = new Timer();
            timer.Elapsed += (src, args) => {
                _timerElapsed = true;
                Device.BeginInvokeOnMainThread(() => {
                    Application.Current.MainPage = new Views.SymbolsMainPage();
                });
            };
            // One-shot, 1500 ms: a fetch slower than this leaves the main page showing without the
            // new config.
            timer.Interval = 1500;
            timer.AutoReset = false;
            timer.Enabled = true;
            return timer;
        }
    }
}
