/*
 * Model for one menu entry, with helpers that turn a JSON array into a list of items. FromJson
 * reads each element's fields by camelCase keys built through Lower, so SectionName is read from
 * sectionName.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace Symbols.Models
{
    public class SymbolsMenuItem
    {
        public string SectionName { get; set; }
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Secure { get; set; }

        public static string GetMemberName<T, TValue>(Expression<Func<T, TValue>> memberAccess)
        {
            // Member name with its first letter lowered; for example c => c.SectionName gives
            // sectionName.
            string name = ((MemberExpression) memberAccess.Body).Member.Name;
            name = name.Substring(0, 1).ToLower() + name.Substring(1);
            return name;
        }

        public static string Lower(string name)
        {
            // An empty name throws from Substring.
            return name.Substring(0, 1).ToLower() + name.Substring(1);
        }

        public static IList<SymbolsMenuItem> FromJson(JToken jObject)
        {
            IList<SymbolsMenuItem> items = new List<SymbolsMenuItem>();
            // The token must be a JSON array, or this cast throws.
            JArray array = (JArray) jObject;
            foreach (JToken c in array.Children())
            {
                SymbolsMenuItem item = new SymbolsMenuItem();
                item.SectionName = (string) c[Lower("SectionName")];
                item.Title = (string) c[Lower("Title")];
                item.Url = (string) c[Lower("Url")];
                item.Icon = (string) c[Lower("Icon")];
                // secure must be present as a boolean, or the cast throws, whereas missing string
                // keys become null.
                item.Secure = (bool) c[Lower("Secure")];
                items.Add(item);
            }

            return items;
        }
    }
}
