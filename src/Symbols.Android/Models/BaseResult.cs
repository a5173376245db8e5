/*
 * Base model for server responses carrying Code, Status and Message, plus reflection helpers that
 * fill any object from a Json.NET token. FromJson handles a List<T> target by building one element
 * per child token with T's parameterless constructor; any other target goes straight to
 * CreateObject. CreateObject matches each public property to a JSON key by lowercasing the first
 * letter of its name and converts the value by token type, turning nested objects into string
 * dictionaries through CreateDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Symbols.Helpers;

namespace Symbols.Models
{
    public class BaseResult : ObservableObject
    {
        public string Code { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }

        public static Object FromJson(JToken jToken, Object target)
        {
            Type type = target.GetType();
            Type typeDef = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            // Only a List<> target takes this path; any other collection goes to CreateObject. The
            // element type needs a public parameterless constructor, because otherwise
            // GetConstructor returns null and Invoke throws.
            if (typeDef == typeof(List<>))
            {
                Type targetType = type.GenericTypeArguments[0];
                System.Collections.IList list = (System.Collections.IList) target;

                foreach (JToken c in jToken.Children())
                {
                    Object d = targetType.GetConstructor(Type.EmptyTypes).Invoke(new object[]{});
                    Convert.ChangeType(d, targetType);
                    // Each child must be a JSON object, since CreateObject casts every member to
                    // JProperty.
                    list.Add(CreateObject(c, d));
                }
                return list;
            }
            else
            {
                return CreateObject(jToken, target);
            }

        }
        
        public static Object CreateObject(JToken jToken, Object target)
        {
            Type type = target.GetType();
            // Enumerating a JObject yields its JProperty members; any other kind of token makes
            // this cast throw.
            string[] keys = jToken.Select(c => ((JProperty) c).Name).ToArray();
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo p in properties)
            {
                // Only the first letter is lowered: PromotionId reads promotionId, and URLPath
                // reads uRLPath.
                string key = p.Name.Substring(0, 1).ToLower() + p.Name.Substring(1);
                JToken jValue = jToken[key];

                // A property with no matching key keeps its current value.
                if (jValue != null)
                {
                    Type pType = p.PropertyType;
                    JTokenType jType = jValue.Type;
                    if (keys.Contains(key))
                    {
                        if (jType == JTokenType.Object)
                        {
                            // Any object value is stored as Dictionary<string, string>, so the
                            // property must accept that type or SetValue throws.
                            p.SetValue(target, CreateDictionary(jValue));
                        }
                        else if (jType == JTokenType.String)
                        {
                            p.SetValue(target, (string) jValue);
                        }
                        else if (jType == JTokenType.Integer)
                        {
                            // An integer beyond the int range throws OverflowException here.
                            p.SetValue(target, (int) jValue);
                        }
                        else if (jType == JTokenType.Boolean)
                        {
                            p.SetValue(target, (bool) jValue);
                        }
                        else if (jType == JTokenType.Float || jType == JTokenType.Array)
                        {
                            // Floats and arrays go through ToObject, so they are converted to the
                            // property's declared type, such as a string[] property.
                            p.SetValue(target, jValue.ToObject(pType));
                        }
                        else if (jType != JTokenType.Null)
                        {
                            throw new ApplicationException("JTokenType not support: " + jType.ToString());
                        }
                    }
                }
            }

            return target;
        }

        public static Dictionary<string, string> CreateDictionary(JToken jToken)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string[] keys = jToken.Select(c => ((JProperty) c).Name).ToArray();
            foreach (var k in keys)
            {
                // Each value is read as text, so numbers become strings, while a nested object or
                // array value throws. Keys can't repeat because JObject names are unique.
                map.Add(k, (string)jToken[k]);
            }

            return map;
        }

        public static T FromJson<T>(JToken jObject) where T : new()
        {
            T t = new T();
            string key = GetMemberName<SymbolsMenuItem, string>(c => c.Icon);
            return t;
        }
        
        public static string GetMemberName<T,TValue>(Expression<Func<T, TValue>> memberAccess)
        {
            // The lambda body must be a direct member access such as c => c.Icon; anything else
            // fails the cast.
            return ((MemberExpression)memberAccess.Body).Member.Name;
        }
    }
}
