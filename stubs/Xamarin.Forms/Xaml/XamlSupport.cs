// Part of the stand-in for Xamarin.Forms: XAML entry points, attributes, OnPlatform<T>, type resolution and markup parsing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Stands in for Xamarin.Forms XAML loading. LoadFromXaml finds the embedded .xaml whose root
    /// x:Class names the type, using a map of each assembly that is built once, and passes its text
    /// to XamlLoader. XamlTypeResolver turns a namespace URI and an element name into a CLR type,
    /// caching the non-generic lookup for each key. Markup parses brace markup-extension strings
    /// into a name plus positional and keyed arguments.
    /// </summary>
    internal interface IOnPlatformValue
    {
        bool TryGetValue(out object value);
    }

    // <OnPlatform x:TypeArguments="T"> with the legacy per-platform properties; the Android value wins, then Default.
    public class OnPlatform<T> : IOnPlatformValue
    {
        T _android, _default;
        bool _hasAndroid, _hasDefault;
        public T Android { get => _android; set { _android = value; _hasAndroid = true; } }
        /// <summary>
        /// The implicit conversion never reads this value, unlike Xamarin.Forms, which returns the
        /// value set for the platform the app is running on.
        /// </summary>
        public T iOS { get; set; }
        public T WinPhone { get; set; }
        public T Default { get => _default; set { _default = value; _hasDefault = true; } }
        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform._hasAndroid ? onPlatform._android : onPlatform._default;

        bool IOnPlatformValue.TryGetValue(out object value)
        {
            value = _hasAndroid ? _android : _default;
            return _hasAndroid || _hasDefault;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> s_classes = new ConcurrentDictionary<Assembly, Dictionary<string, string>>();

        // Builds `view` from the embedded .xaml whose x:Class is callingType (else the view's own type).
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            foreach (Type t in new[] { callingType, view?.GetType() })
            {
                if (t == null) continue;
                if (!ClassesOf(t.Assembly).TryGetValue(t.FullName, out string resource)) continue;
                using (Stream s = t.Assembly.GetManifestResourceStream(resource))
                using (var reader = new StreamReader(s, Encoding.UTF8, true))
                    new XamlLoader(resource).Load(view, reader.ReadToEnd());
                return view;
            }
            // When no resource matches, this stub only writes to the error stream and returns the
            // view unbuilt, unlike Xamarin.Forms, which throws a XamlParseException.
            Console.Error.WriteLine($"XAML: no embedded .xaml has x:Class {callingType?.FullName}");
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(null).Load(view, xaml);
            return view;
        }

        // x:Class -> manifest resource name, for every .xaml embedded in an assembly (read once).
        static Dictionary<string, string> ClassesOf(Assembly assembly) => s_classes.GetOrAdd(assembly, a =>
        {
            var map = new Dictionary<string, string>();
            foreach (string name in a.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n))
            {
                try
                {
                    using (Stream s = a.GetManifestResourceStream(name))
                    using (XmlReader r = XmlReader.Create(s))
                    {
                        r.MoveToContent();
                        string cls = r.GetAttribute("Class", XamlTypeResolver.X);
                        if (cls == null) continue;
                        if (map.TryGetValue(cls, out string first))
                            Console.Error.WriteLine($"XAML: {name} and {first} both have x:Class {cls}; using {first}");
                        else map[cls] = name;
                    }
                }
                catch (XmlException e) { Console.Error.WriteLine($"XAML {name}: {e.Message}"); }
            }
            return map;
        });
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    // Maps XAML element names (namespace URI + name) to CLR types.
    public sealed class XamlTypeResolver
    {
        internal const string Forms = "http://xamarin.com/schemas/2014/forms";
        internal const string Design = "http://xamarin.com/schemas/2014/forms/design";
        internal const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        internal const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        internal const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        XamlTypeResolver() { }

        static readonly Dictionary<string, Type> s_forms = typeof(Element).Assembly.GetExportedTypes()
            .Where(t => !t.IsNested && (t.Namespace == "Xamarin.Forms" || t.Namespace == "Xamarin.Forms.Xaml"))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        static readonly Dictionary<string, Type> s_x = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Double"] = typeof(double),
            ["Single"] = typeof(float), ["Decimal"] = typeof(decimal), ["Boolean"] = typeof(bool), ["Char"] = typeof(char),
            ["Object"] = typeof(object), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri), ["DateTime"] = typeof(DateTime),
        };

        static readonly ConcurrentDictionary<string, Type> s_found = new ConcurrentDictionary<string, Type>();

        internal static Type Resolve(string uri, string name, Type[] typeArgs = null)
        {
            string clrName = typeArgs?.Length > 0 ? name + "`" + typeArgs.Length : name;
            string key = uri + "|" + clrName;
            if (!s_found.TryGetValue(key, out Type t))
            {
                t = Lookup(uri, clrName);
                if (t == null) return null;
                s_found[key] = t;
            }
            if (typeArgs?.Length > 0) t = t.MakeGenericType(typeArgs);
            return t;
        }

        static Type Lookup(string uri, string name)
        {
            if (uri == Forms) return s_forms.TryGetValue(name, out Type f) ? f : null;
            if (uri == X || uri == X2006) return s_x.TryGetValue(name, out Type x) ? x : null;
            if (!uri.StartsWith("clr-namespace:")) return null;
            string ns = uri.Substring("clr-namespace:".Length), asmName = null;
            int semi = ns.IndexOf(';');
            if (semi >= 0)
            {
                string rest = ns.Substring(semi + 1).Trim();
                ns = ns.Substring(0, semi).Trim();
                if (rest.StartsWith("assembly=")) asmName = rest.Substring("assembly=".Length).Trim();
            }
            var candidates = new List<string> { ns + "." + name };
            if (name.Contains('.')) candidates.Add(ns + "." + name.Replace('.', '+'));
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            if (asmName != null && !assemblies.Any(a => a.GetName().Name == asmName))
            {
                try { assemblies.Add(Assembly.Load(new AssemblyName(asmName))); } catch (Exception e) when (e is IOException || e is BadImageFormatException) { }
            }
            foreach (Assembly a in assemblies.OrderBy(a => a.GetName().Name == asmName ? 0 : 1))
                foreach (string c in candidates)
                {
                    if (a.IsDynamic) continue;
                    Type t = a.GetType(c);
                    if (t != null) return t;
                }
            return null;
        }
    }

    internal sealed class Markup
    {
        public string Name;
        public readonly List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();

        public object Arg(string key, int position = 0)
        {
            foreach (var kv in Args) if (kv.Key == key) return kv.Value;
            var positional = Args.Where(kv => kv.Key == null).ToList();
            return position < positional.Count ? positional[position].Value : null;
        }

        public static bool IsMarkup(string s) => s != null && s.StartsWith("{") && !s.StartsWith("{}");

        // {Name positional, Key=value, Key='quoted, text', Key={Nested ...}}
        public static Markup Parse(string s)
        {
            int i = 0;
            return Parse(s, ref i);
        }

        static Markup Parse(string s, ref int i)
        {
            Expect(s, ref i, '{');
            var m = new Markup { Name = Token(s, ref i, " \t\r\n,}").Trim() };
            while (true)
            {
                Skip(s, ref i);
                if (i >= s.Length) throw new FormatException("markup extension not closed: " + s);
                if (s[i] == '}') { i++; return m; }
                if (s[i] == ',') { i++; continue; }
                string key = null;
                object value = Value(s, ref i, "=,}");
                Skip(s, ref i);
                if (i < s.Length && s[i] == '=' && value is string k)
                {
                    i++;
                    Skip(s, ref i);
                    key = k.Trim();
                    value = Value(s, ref i, ",}");
                }
                m.Args.Add(new KeyValuePair<string, object>(key, value is string str ? str.Trim() : value));
            }
        }

        static object Value(string s, ref int i, string stops)
        {
            if (i < s.Length && s[i] == '{')
            {
                if (i + 1 < s.Length && (char.IsLetter(s[i + 1]) || s[i + 1] == '_')) return Parse(s, ref i);
                int depth = 0, start = i;
                for (; i < s.Length; i++) { if (s[i] == '{') depth++; else if (s[i] == '}' && --depth == 0) { i++; break; } }
                return s.Substring(start, i - start);
            }
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                char q = s[i++];
                int end = s.IndexOf(q, i);
                if (end < 0) throw new FormatException("unclosed quote: " + s);
                string v = s.Substring(i, end - i);
                i = end + 1;
                return v;
            }
            return Token(s, ref i, stops);
        }

        static string Token(string s, ref int i, string stops)
        {
            int start = i;
            while (i < s.Length && stops.IndexOf(s[i]) < 0) i++;
            return s.Substring(start, i - start);
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static void Expect(string s, ref int i, char c)
        {
            Skip(s, ref i);
            if (i >= s.Length || s[i] != c) throw new FormatException($"'{c}' expected in {s}");
            i++;
        }
    }
}
