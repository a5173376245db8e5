/*
 * Persists remote configuration objects as JSON strings in the Forms application property store,
 * keyed by each object's Key. Loading parses the stored string and lets the object fill itself
 * through FromJson. Saving stores the object's Json and starts an asynchronous flush of the store.
 */
using System;
using Newtonsoft.Json.Linq;
using Symbols.Models;
using Xamarin.Forms;

namespace Symbols.Helpers
{
    public class ConfigHelper
    {
        /// <summary>
        /// Returns null when nothing is stored or the stored value can't be parsed, so callers need
        /// another source to fall back on.
        /// </summary>
        public static AppConfig LoadConfigFromProperties()
        {
            AppConfig ac = new AppConfig();
            if (LoadConfigFromProperties(ac))
            {
                return ac;
            }
            else
            {
                return null;
            }
        }
        
        public static bool LoadConfigFromProperties(RemoteConfig config)
        {
            if (Application.Current.Properties.ContainsKey(config.Key))
            {
                // A stored value that is not a string or not valid JSON is logged and reported as
                // false instead of being thrown.
                try
                {
                    JObject jObject =
                        JObject.Parse((string) Application.Current.Properties[config.Key]);
                    
                    config.FromJson(jObject);
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            return false;
        }

        public static System.Threading.Tasks.Task SaveConfigToProperties(RemoteConfig config)
        {
            Application.Current.Properties[config.Key] = config.Json;
            return Application.Current.SavePropertiesAsync();
        }

        public static void ClearProperties()
        {
            // Fresh instances are built only to read their Key, so both the app and the menu
            // entries are removed.
            Application.Current.Properties.Remove((new AppConfig()).Key);
            Application.Current.Properties.Remove((new MenuConfig()).Key);
            Application.Current.SavePropertiesAsync();
        }
    }
}
