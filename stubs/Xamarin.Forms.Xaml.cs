// Stand-in for Xamarin.Forms.Xaml: LoadFromXaml builds the tree of a page's embedded .xaml by reflection
// (elements, attributes with simple conversion, property elements, events, {Binding Path} one-way from the
// BindingContext, {StaticResource}, x:Key resources; attached layout constraints are skipped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return XamlLoader.Names.TryGetValue(element, out var names) && names.TryGetValue(name, out object found) ? (T)found : default;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            Assembly assembly = callingType.Assembly;
            XElement xaml = assembly.GetManifestResourceNames()
                .Where(n => n.EndsWith(".xaml", StringComparison.Ordinal))
                .Select(n => XDocument.Load(assembly.GetManifestResourceStream(n)).Root)
                .Single(r => (string)r.Attribute(XamlLoader.X + "Class") == callingType.FullName);
            new XamlLoader(view).Load(xaml);
            return view;
        }
    }

    internal class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";
        internal static readonly ConditionalWeakTable<object, Dictionary<string, object>> Names = new ConditionalWeakTable<object, Dictionary<string, object>>();

        private readonly object _root;
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private readonly List<Action> _bindings = new List<Action>();

        public XamlLoader(object root)
        {
            _root = root;
            Names.AddOrUpdate(root, _names);
        }

        public void Load(XElement xaml)
        {
            Fill(_root, xaml, new List<object>());
            _bindings.ForEach(b => b());
        }

        private object Build(XElement element, List<object> ancestors)
        {
            Type type = Resolve(element.Name);
            if (!element.HasElements && element.Value.Trim() != "")
            {
                return Convert(element.Value.Trim(), type);
            }
            object target = Activator.CreateInstance(type);
            Fill(target, element, ancestors);
            return target;
        }

        private void Fill(object target, XElement element, List<object> ancestors)
        {
            string name = (string)element.Attribute(X + "Name");
            if (name != null)
            {
                _names[name] = target;
            }
            var inner = ancestors.Append(target).ToList();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains('.')))
            {
                SetAttribute(target, attribute.Name.LocalName, attribute.Value, inner);
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    target.GetType().GetProperty(local.Substring(local.IndexOf('.') + 1)).SetValue(target, Build(child.Elements().Single(), inner));
                }
                else
                {
                    AddContent(target, Build(child, inner), child);
                }
            }
        }

        private static void AddContent(object target, object content, XElement element)
        {
            if (target is IDictionary dictionary)
            {
                dictionary[(string)element.Attribute(X + "Key") ?? ((Style)content).TargetType.FullName] = content;
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(target.GetType().GetCustomAttribute<ContentPropertyAttribute>().Name);
            if (property.GetValue(target) is IList list)
            {
                list.Add(content);
            }
            else
            {
                property.SetValue(target, content);
            }
        }

        private void SetAttribute(object target, string name, string value, List<object> ancestors)
        {
            EventInfo handler = target.GetType().GetEvent(name);
            if (handler != null)
            {
                MethodInfo method = _root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, _root, method));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (value.StartsWith("{Binding ", StringComparison.Ordinal))
            {
                // The rest of the markup is taken as the property name, so {Binding Path=Name} or
                // a dotted path such as {Binding A.B} finds no property here, though Xamarin.Forms
                // accepts both; Mode, Converter and the other binding options are not read either.
                string path = value.Substring(9).TrimEnd('}').Trim();
                _bindings.Add(() => Bind(target, property, path, ancestors));
            }
            else if (value.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                string key = value.Substring(16).TrimEnd('}').Trim();
                property.SetValue(target, ancestors.OfType<ResourceDictionary>().Append(Application.Current?.Resources)
                    .First(r => r != null && r.ContainsKey(key))[key]);
            }
            else
            {
                property.SetValue(target, Convert(value, property.PropertyType));
            }
        }

        // one-way from the nearest BindingContext, following the source's PropertyChanged
        private static void Bind(object target, PropertyInfo property, string path, List<object> ancestors)
        {
            // The source is taken once, after the whole page is loaded; a BindingContext set later
            // is not followed, unlike Xamarin.Forms bindings, which re-apply when it changes.
            object source = ancestors.AsEnumerable().Reverse().OfType<BindableObject>().Select(b => b.BindingContext).FirstOrDefault(c => c != null);
            PropertyInfo sourceProperty = source?.GetType().GetProperty(path);
            if (sourceProperty == null)
            {
                Console.WriteLine("Binding: '{0}' property not found on '{1}'", path, source);
                return;
            }
            property.SetValue(target, sourceProperty.GetValue(source));
            if (source is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == path)
                    {
                        property.SetValue(target, sourceProperty.GetValue(source));
                    }
                };
            }
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return value;
            }
            if (type == typeof(Type))
            {
                return Resolve(Forms + value);
            }
            if (type == typeof(Color) && value.StartsWith("#", StringComparison.Ordinal))
            {
                return Color.FromHex(value);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            FieldInfo named = type.GetField(value, BindingFlags.Public | BindingFlags.Static);
            // Anything else goes through ChangeType, so values that Xamarin.Forms type converters
            // parse, such as a Thickness written "10,5", throw here.
            return named != null ? named.GetValue(null) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static Type Resolve(XName name)
        {
            if (name.Namespace == Forms)
            {
                return typeof(Page).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            }
            string clrNamespace = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0];
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clrNamespace + "." + name.LocalName)).First(t => t != null);
        }
    }
}
