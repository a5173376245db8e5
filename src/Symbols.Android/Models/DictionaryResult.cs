/*
 * Response whose data object is filled as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace Symbols.Models
{
    public class DictionaryResult : BaseResult
    {
        public Dictionary<string, string> Data { get; set; }
    }
}
