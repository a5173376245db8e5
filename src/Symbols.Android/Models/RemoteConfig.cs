/*
 * Describes a configuration object, found by its Key, that fills itself from a JSON token.
 */
using Newtonsoft.Json.Linq;

namespace Symbols.Models
{
    public interface RemoteConfig
    {
        void FromJson(JToken jObject);
        string Key { get; }
        string Json { get; }
    }
}
