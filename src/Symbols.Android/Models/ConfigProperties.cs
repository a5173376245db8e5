/*
 * Typed copy of the page's configuration object, built by FromJson from upper-case JSON keys that
 * match the property names exactly. LastUpdated is not read from JSON; the caller passes in a
 * counter, which CustomWebView raises whenever the raw text changes.
 */
using Newtonsoft.Json.Linq;

namespace Symbols.Models
{
    public class ConfigProperties
    {
        public int PROMOTION_ID { get; set; }
        public string[] BARCODE_FORMATS { get; set; }
        public int BARCODE_LENGTH { get; set; }
        public string SCANNER_ANDROID_KEY { get; set; }
        public string SCANNER_IOS_KEY { get; set; }
        public int SCANNER_TIMEOUT { get; set; }
        public long LastUpdated { get; set; }

        public static ConfigProperties FromJson(JToken jToken, long lastUpdated)
        {
            ConfigProperties cp = new ConfigProperties();
            // The numeric keys are required: the int casts throw when a key is missing or null.
            // Missing string keys simply give null.
            cp.PROMOTION_ID = (int) jToken["PROMOTION_ID"];
            cp.BARCODE_FORMATS = ToStringArray(jToken, "BARCODE_FORMATS");
            cp.BARCODE_LENGTH = (int) jToken["BARCODE_LENGTH"];
            cp.SCANNER_ANDROID_KEY = (string) jToken["SCANNER_ANDROID_KEY"];
            cp.SCANNER_IOS_KEY = (string) jToken["SCANNER_IOS_KEY"];
            cp.SCANNER_TIMEOUT = (int) jToken["SCANNER_TIMEOUT"];
            cp.LastUpdated = lastUpdated;
            
            return cp;
        }

        public static string[] ToStringArray(JToken jToken, string key)
        {
            // A missing key or a non-array value makes this cast or the Count read throw.
            JArray jArray = (JArray) jToken[key];
            string[] values = new string[jArray.Count];
            int i = 0;
            foreach (JToken token in jArray.Children())
            {
                // Each element is converted to text; for example ["MWB_CODE_MASK_QR"] yields one
                // name for ScannerHelper's field lookup.
                values[i++] = (string) token;
            }

            return values;
        }
    }
}
