/*
 * Keeps a login token in the app's property store. ProcessLoginResponse takes userToken from the
 * query string of a login redirect URL and saves it. RetrieveLoginToken turns a stored token into
 * a query fragment to append to other URLs, and RemoveToken deletes it.
 */
using System;
using System.Net.Http;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using Symbols.Controls;
using Xamarin.Forms;

namespace Symbols.Helpers
{
    public class LoginHelper
    {
        private static readonly string USER_TOKEN = "userToken";
        
        public static void ProcessLoginResponse(string url)
        {
            Uri uri= new Uri(url);
            var query = uri.ParseQueryString();
            string rememberMe = "true";
            if ("true".Equals(rememberMe, StringComparison.OrdinalIgnoreCase))
            {
                // userToken is embedded into the login redirect URL
                // we need to store it locally
                string userToken = query[USER_TOKEN];
                // If the URL has no userToken parameter, any stored token is left as it was and
                // only the URL is logged.
                if (userToken != null)
                {
                    Application.Current.Properties[USER_TOKEN] = userToken;
                    // The save is started without being awaited, so the method returns before the
                    // store is written.
                    Application.Current.SavePropertiesAsync();
                }
                else
                {
                    Console.WriteLine("rememberMe found userToken not found {0}", url);
                }
            }
            else
            {
                RemoveToken();
            }
        }

        public static String RetrieveLoginToken()
        {
            if (Application.Current.Properties.ContainsKey(USER_TOKEN))
            {
                object userToken = Application.Current.Properties[USER_TOKEN];
                // Produces a fragment such as &userToken=abc, meant for a URL that already has a
                // query. An empty string comes back when no token is stored, so callers can append
                // the result either way.
                return "&" + USER_TOKEN + "=" + userToken;
            }

            return "";
        }

        public static void RemoveToken()
        {
            Application.Current.Properties.Remove(USER_TOKEN);
            Application.Current.SavePropertiesAsync();
        }

    }
}
