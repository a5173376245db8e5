/*
 * Holds menu-level remote settings parsed from JSON: the raw text, an update stamp and the menu
 * items that SymbolsMenuItem.FromJson builds from the menu property.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Symbols.Models
{
    public class MenuConfig : RemoteConfig
    {
        public MenuConfig()
        {
            Key = "lastGoodMobileConfig";
        }

        public string Key { get; }
        public long LastUpdated { get; set; }
        public string Json { get; set; }
        public IList<SymbolsMenuItem> Menu { get; set; }

        public void FromJson(JToken jObject)
        {
            Json = jObject.ToString();
            // An absent lastUpdated becomes 0, the value MenuFetched compares against to decide
            // whether a fetched menu is newer.
            LastUpdated = jObject["lastUpdated"] == null ? 0 : (long) jObject["lastUpdated"];
            Menu = SymbolsMenuItem.FromJson(jObject["menu"]);
        }
    }
}
