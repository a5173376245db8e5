/*
 * Extends the Forms WebView so outside code can raise its navigation events and read two page
 * globals as JSON. Each fetch evaluates a script expression, treats an empty result or the text
 * null as absent, and parses the rest with Json.NET into a model. FetchProperties also keeps the
 * last raw JSON string it saw and bumps a counter whenever that string changes, so
 * ConfigProperties.LastUpdated lets callers tell when the page's settings are new.
 */
using System;
using Java.Lang;
using Java.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Symbols.Models;
using Exception = System.Exception;
using Uri = System.Uri;
using Xamarin.Forms;

namespace Symbols.Controls
{
    public class CustomWebView : WebView
    {
        public CustomWebView()
        {
            
        }

        /// <summary>
        /// Lets code outside the control, such as a platform renderer, fire the Navigating event
        /// through SendNavigating.
        /// </summary>
        public void RaiseNavigating(WebNavigatingEventArgs args)
        {
            SendNavigating(args);
        }

        public void RaiseNavigated(WebNavigatedEventArgs args)
        {
            SendNavigated(args);
        }
        
        /// <summary>
        /// Number of distinct configProperties strings seen so far; starts at 0 and grows only when
        /// the text changes.
        /// </summary>
        private long configPropertiesUpdated = 0;
        private string cachedConfigProperties = "";

        public async System.Threading.Tasks.Task<ConfigProperties> FetchProperties()
        {
            string cp = await EvaluateJavaScriptAsync("window.configProperties");
            Console.WriteLine("window.configProperties = {0}", cp);

            // An empty result and the text null both count as no configuration, so null is
            // returned and neither the cache nor the counter changes.
            if (string.IsNullOrEmpty(cp) || cp.Equals("null"))
            {
                return null;
            }

            JObject jObject = JObject.Parse(cp);
            // The comparison is on raw text, so the same data with different spacing or key order
            // counts as a change. The first non-null fetch always differs from the empty cache and
            // yields 1.
            if (!cp.Equals(cachedConfigProperties))
            {
                configPropertiesUpdated++;
                cachedConfigProperties = cp;
            }
            return ConfigProperties.FromJson(jObject, configPropertiesUpdated);
        }
        
        public async System.Threading.Tasks.Task<MenuConfig> FetchMenu()
        {
            string json = await EvaluateJavaScriptAsync("window.mobileConfig");
            Console.WriteLine("window.mobileConfig = {0}", json);

            if (string.IsNullOrEmpty(json) || json.Equals("null"))
            {
                return null;
            }

            JObject jObject = JObject.Parse(json);
            MenuConfig mc = new MenuConfig();
            mc.FromJson(jObject);
            return mc;
        }
    }
}
