/*
 * Holds the app-level remote settings. FromJson copies a JSON object into the update stamp, base
 * URL and internal URL list, and keeps the raw text in Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Symbols.Models
{
    public class AppConfig : RemoteConfig
    {
        public AppConfig()
        {
            Key = "lastGoodAppConfig";
            InternalUrls = new List<string>();
        }

        public string Key { get; }
        public long LastUpdated { get; set; }
        public string Json { get; set; }
        public string BaseUrl { get; set; }
        public List<string> InternalUrls { get; set; }

        public void FromJson(JToken jObject)
        {
            Json = jObject.ToString();
            // A missing lastUpdated counts as 0, so any stamped config compares as newer. A
            // non-numeric value makes the cast throw.
            LastUpdated = jObject["lastUpdated"] == null ? 0 : (long) jObject["lastUpdated"];
            BaseUrl = (string) jObject["baseUrl"];
            // The list is replaced rather than appended to, so calling FromJson twice does not
            // accumulate entries.
            InternalUrls = new List<string>();
            JArray jarr = (JArray) jObject["internalUrls"];
            if (jarr != null)
            {
                foreach (JToken child in jarr.Children())
                {
                    InternalUrls.Add((string) child);
                }
            }
        }
    }
}
