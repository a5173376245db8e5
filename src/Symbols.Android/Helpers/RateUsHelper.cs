/*
 * Counts logins in the app's property store and, once the count reaches ten, offers a rating
 * prompt on each call until the user picks Rate Us or No Thanks. RateUs increments and saves
 * loginCount, reads the showRateUs flag (true when absent) and then calls AskRateUs. A volatile
 * flag drops calls that arrive while a previous one is still running.
 */
using System;
using Xamarin.Forms;

namespace Symbols.Helpers
{
    public static class RateUsHelper
    {
        private static volatile bool showingRateUs = false; 
        
        public static async void RateUs()
        {
            if (showingRateUs)
            {
                // ignore
                return;
            }

            showingRateUs = true;
            // from the 10th login on, show Rate Us dialog
            int loginCount = 0;
            if (Application.Current.Properties.ContainsKey("loginCount"))
            {
                // The stored value is unboxed as int, so it must have been saved as an int.
                loginCount = (int) Application.Current.Properties["loginCount"];
            }
            // Pre-increment stores the new count: a stored 9 becomes 10, which makes the prompt
            // eligible on this very call.
            Application.Current.Properties["loginCount"] = ++loginCount;
            await Application.Current.SavePropertiesAsync();
            bool rateUsFlag = true;
            if (Application.Current.Properties.ContainsKey("showRateUs"))
            {
                rateUsFlag = (bool) Application.Current.Properties["showRateUs"];
            }

            if (loginCount >= 10)
            {
                if (rateUsFlag)
                {
                    AskRateUs();
                }
            }
            showingRateUs = false;
        }

        private static async void AskRateUs()
        {
            string result = await Application.Current.MainPage.DisplayActionSheet("Enjoying the app?  Please take a moment to rate it.  Thanks!", null, null,
                "Rate Us", "Remind Me Later", "No Thanks");
            // Null means the sheet was dismissed without a choice, and nothing is saved.
            if (result == null)
            {
                return;
            }
            // Rate Us and No Thanks both stop future prompts. Remind Me Later leaves the flag set,
            // so the sheet appears again on the next login.
            if (result.Equals("Rate Us") || result.Equals("No Thanks"))
            {
                // don't ask again
                Application.Current.Properties["showRateUs"] = false;
                await Application.Current.SavePropertiesAsync();
            }

            if (result.Equals("Rate Us"))
            {
                // go to app page in store
                string marketUrl = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";

                Device.OpenUri(new Uri(marketUrl));
            }
        }
    }
}
