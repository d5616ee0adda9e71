// Part of the stand-in for Xamarin.Forms: the runtime XAML loader (builds an element tree from a .xaml text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;
using R = Xamarin.Forms.Xaml.Internals.XamlTypeResolver;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlLoader
    {
        // What an element, attribute or markup extension yields when it must leave the target untouched.
        static readonly object Skip = new object();

        // Something in the XAML that cannot be resolved: reported, then loading goes on.
        sealed class XamlIssue : Exception { public XamlIssue(string m) : base(m) { } }
        sealed class NotYetNamed : Exception { }

        // The chain of objects being built (for resources, names and a Style/Trigger's TargetType).
        sealed class Frame
        {
            public object Instance;
            public Frame Up;
            public NameScope Scope;
            public Type TargetType;
        }

        const BindingFlags Statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        string _file;
        object _root;
        readonly HashSet<XNamespace> _ignorable = new HashSet<XNamespace> { R.Design, R.Mc };
        List<Action> _pending = new List<Action>();
        bool _final;

        public XamlLoader(string file) { _file = file; }

        public void Load(object view, string xaml)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { Report(null, $"not valid XML: {e.Message}"); return; }
            XElement el = doc.Root;
            _file ??= el.Attribute(XName.Get("Class", R.X))?.Value ?? "xaml";
            foreach (XElement e in doc.Descendants())
            {
                string ign = e.Attribute(XName.Get("Ignorable", R.Mc))?.Value;
                if (ign == null) continue;
                foreach (string prefix in ign.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (e.GetNamespaceOfPrefix(prefix) is XNamespace ns) _ignorable.Add(ns);
            }
            _root = view;
            var scope = new NameScope();
            if (view is Element root) root.NameScope = scope;
            Populate(el, view, new Frame { Instance = view, Scope = scope }, new HashSet<string>());
            RunPending();
        }

        void RunPending()
        {
            List<Action> todo = _pending;
            _pending = new List<Action>();
            bool wasFinal = _final;
            _final = true;
            foreach (Action a in todo) a();
            _final = wasFinal;
        }

        /// <summary>
        /// Writes problems to standard error and lets loading continue. The Xamarin.Forms runtime
        /// loader throws XamlParseException for such errors instead.
        /// </summary>
        void Report(XObject at, string message)
        {
            int line = (at as IXmlLineInfo)?.LineNumber ?? 0;
            Console.Error.WriteLine($"XAML {_file}{(line > 0 ? $"({line})" : "")}: {message}");
        }

        bool Ignored(XName name) => _ignorable.Contains(name.Namespace);
        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains('.') && e.Name.NamespaceName != R.X;
        static string Prefixed(XElement e) => (e.GetPrefixOfNamespace(e.Name.Namespace) is string p && p.Length > 0 ? p + ":" : "") + e.Name.LocalName;

        // ---- elements ----

        object CreateValue(XElement el, Frame up)
        {
            if (Ignored(el.Name)) return Skip;
            Type type = ResolveElementType(el);
            if (type == null) { Report(el, $"unknown type {Prefixed(el)}"); return Skip; }
            if (type == typeof(DataTemplate)) return MakeTemplate(el, up);

            var consumed = new HashSet<string>();
            string text = el.HasElements ? null : el.Value.Trim();
            object obj;
            XElement args = el.Element(XName.Get("Arguments", R.X));
            if (args != null) obj = CreateWithArguments(type, args, up);
            else if (!string.IsNullOrEmpty(text) && ContentPropertyOf(type) == null)
            {
                if (!ConvertTo(text, type, el, out obj)) { Report(el, $"cannot convert \"{text}\" into {type.Name}"); return Skip; }
                return obj;
            }
            else obj = Create(type, el, consumed, up);
            if (obj == null) return Skip;

            var frame = new Frame
            {
                Instance = obj, Up = up, Scope = up.Scope,
                TargetType = (obj as Style)?.TargetType ?? (obj as TriggerBase)?.TargetType ?? up.TargetType,
            };
            Populate(el, obj, frame, consumed);
            if (obj is Setter setter && setter.Property == null) return Skip;
            if (obj is IOnPlatformValue op) return op.TryGetValue(out object v) ? v : Skip;
            return obj;
        }

        Type ResolveElementType(XElement el)
        {
            Type[] typeArgs = null;
            string ta = el.Attribute(XName.Get("TypeArguments", R.X))?.Value;
            if (ta != null)
            {
                typeArgs = ta.Split(',').Select(n => ResolveTypeName(n.Trim(), el)).ToArray();
                if (typeArgs.Any(t => t == null)) return null;
            }
            return R.Resolve(el.Name.NamespaceName, el.Name.LocalName, typeArgs);
        }

        Type ResolveTypeName(string qualified, XElement context)
        {
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ns == null ? null : R.Resolve(ns.NamespaceName, colon < 0 ? qualified : qualified.Substring(colon + 1));
        }

        object Create(Type type, XElement el, HashSet<string> consumed, Frame up)
        {
            if (type.IsAbstract) { Report(el, $"cannot create abstract type {type.Name}"); return null; }
            try
            {
                if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
                // a constructor whose parameters are named by attributes, e.g. Style(TargetType), GridItemsLayout(Orientation)
                foreach (ConstructorInfo c in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var attrs = c.GetParameters().Select(p => el.Attributes().FirstOrDefault(a =>
                        a.Name.Namespace == XNamespace.None && a.Name.LocalName.Equals(p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                    if (attrs.Any(a => a == null)) continue;
                    var values = new object[attrs.Count];
                    ParameterInfo[] ps = c.GetParameters();
                    for (int i = 0; i < ps.Length; i++)
                        if (!ConvertTo(attrs[i].Value, ps[i].ParameterType, el, out values[i]))
                            throw new XamlIssue($"cannot convert \"{attrs[i].Value}\" for {type.Name}({ps[i].Name})");
                    foreach (XAttribute a in attrs) consumed.Add(a.Name.LocalName);
                    return c.Invoke(values);
                }
                Report(el, $"no usable constructor for {type.Name}");
            }
            catch (XamlIssue e) { Report(el, e.Message); }
            catch (TargetInvocationException e) { Report(el, $"creating {type.Name} failed: {e.InnerException?.GetType().Name}: {e.InnerException?.Message}"); }
            return null;
        }

        object CreateWithArguments(Type type, XElement args, Frame up)
        {
            object[] values = args.Elements().Select(e => CreateValue(e, up)).Where(v => v != Skip).ToArray();
            foreach (ConstructorInfo c in type.GetConstructors())
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length != values.Length) continue;
                var converted = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++) ok = ValueConverter.TryConvert(values[i], ps[i].ParameterType, out converted[i]);
                if (!ok) continue;
                try { return c.Invoke(converted); }
                catch (TargetInvocationException e) { Report(args, $"creating {type.Name} failed: {e.InnerException?.Message}"); return null; }
            }
            Report(args, $"no constructor of {type.Name} takes these x:Arguments");
            return null;
        }

        DataTemplate MakeTemplate(XElement el, Frame up)
        {
            XElement content = el.Elements().FirstOrDefault(c => !Ignored(c.Name) && !IsPropertyElement(c));
            return new DataTemplate(() => BuildTemplate(content, up));
        }

        // A template's content is built anew each time (one instance per list item), with its own name scope.
        object BuildTemplate(XElement content, Frame up)
        {
            if (content == null) return null;
            var scope = new NameScope { Outer = up.Scope };
            List<Action> saved = _pending;
            _pending = new List<Action>();
            object value;
            try
            {
                value = CreateValue(content, new Frame { Up = up, Scope = scope, TargetType = up.TargetType });
                RunPending();
            }
            finally { _pending = saved; }
            if (value is Element e) e.NameScope = scope;
            return value == Skip ? null : value;
        }

        void Populate(XElement el, object obj, Frame f, HashSet<string> consumed)
        {
            string name = el.Attribute(XName.Get("Name", R.X))?.Value;
            if (name != null)
            {
                if (!f.Scope.Register(name, obj)) Report(el, $"x:Name {name} is used twice");
                if (obj is Element named && named.StyleId == null) named.StyleId = name;
                // as compiled XAML: the page's x:Name field is set before the element's properties (handlers that run while the page is built see it)
                if (f.Scope == (_root as Element)?.NameScope && _root.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) is FieldInfo field
                    && field.FieldType.IsInstanceOfType(obj))
                    field.SetValue(_root, obj);
            }
            if (obj is Setter setter) { PopulateSetter(el, setter, f); return; }

            List<XElement> children = el.Elements().Where(c => !Ignored(c.Name) && c.Name != XName.Get("Arguments", R.X)).ToList();
            foreach (XElement c in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                Guard(c, () => SetPropertyElement(c, obj, f));
            foreach (XAttribute a in el.Attributes())
            {
                // Attributes in the x namespace are never set as members, so x:FactoryMethod,
                // which Xamarin.Forms honours, is ignored without a report.
                if (a.IsNamespaceDeclaration || Ignored(a.Name) || a.Name.NamespaceName == R.X || a.Name.NamespaceName == R.X2006) continue;
                if (a.Name.Namespace == XNamespace.None && consumed.Contains(a.Name.LocalName)) continue;
                XAttribute attr = a;
                Guard(a, () => SetAttribute(obj, attr, f));
            }
            foreach (XElement c in children)
            {
                if (IsPropertyElement(c)) { if (!c.Name.LocalName.EndsWith(".Resources")) Guard(c, () => SetPropertyElement(c, obj, f)); continue; }
                object value = Skip;
                Guard(c, () => value = CreateValue(c, f));
                if (value != Skip) Guard(c, () => AddContent(obj, c, value, f));
            }
            if (!el.HasElements && el.Value.Trim().Length > 0 && ContentPropertyOf(obj.GetType()) is string cp)
                Guard(el, () => SetMember(obj, cp, el.Value.Trim(), el, f));
        }

        // Runs one member assignment; problems are reported, x:Reference to a later name is retried at the end.
        void Guard(XObject at, Action action)
        {
            try { action(); }
            catch (NotYetNamed) { _pending.Add(() => Guard(at, action)); }
            catch (XamlIssue e) { Report(at, e.Message); }
            catch (TargetInvocationException e) when (e.InnerException != null) { Report(at, $"{e.InnerException.GetType().Name}: {e.InnerException.Message}"); }
            catch (Exception e) { Report(at, $"{e.GetType().Name}: {e.Message}"); }
        }

        void AddContent(object obj, XElement child, object value, Frame f)
        {
            if (obj is ResourceDictionary rd) { AddResource(rd, child, value); return; }
            string cp = ContentPropertyOf(obj.GetType());
            if (cp != null) AssignOrAdd(obj, cp, new List<object> { value }, child, f);
            else if (obj is IList list) list.Add(value);
            else throw new XamlIssue($"{obj.GetType().Name} takes no content ({child.Name.LocalName})");
        }

        void AddResource(ResourceDictionary rd, XElement child, object value)
        {
            string key = child.Attribute(XName.Get("Key", R.X))?.Value ?? (value as Style)?.TargetType.FullName;
            if (key == null) throw new XamlIssue($"resource {child.Name.LocalName} has no x:Key");
            if (rd.ContainsKey(key)) throw new XamlIssue($"resource key {key} is defined twice");
            rd.Add(key, value);
        }

        static string ContentPropertyOf(Type t) => t.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        void SetPropertyElement(XElement pe, object obj, Frame f)
        {
            string local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            string prop = local.Substring(dot + 1);
            Type owner = R.Resolve(pe.Name.NamespaceName, local.Substring(0, dot));
            List<XElement> kids = pe.Elements().Where(c => !Ignored(c.Name)).ToList();
            BindableProperty attached = owner != null && !owner.IsInstanceOfType(obj) ? FindBP(owner, prop) : null;

            if (attached == null && prop == "Resources" && FindProperty(obj.GetType(), "Resources") is PropertyInfo rp && rp.PropertyType == typeof(ResourceDictionary))
            {
                foreach (XElement c in kids)
                {
                    object v = CreateValue(c, f);
                    if (v == Skip) continue;
                    if (v is ResourceDictionary given) rp.SetValue(obj, given);
                    else Guard(c, () => AddResource((ResourceDictionary)rp.GetValue(obj), c, v));
                }
                return;
            }

            var values = new List<object>();
            if (kids.Count == 0) { if (pe.Value.Trim().Length > 0) values.Add(pe.Value.Trim()); }
            else values.AddRange(kids.Select(c => CreateValue(c, f)).Where(v => v != Skip));
            if (values.Count == 0) return;

            if (attached != null) SetBindable(obj, attached, null, values.Last(), pe, f, local);
            else AssignOrAdd(obj, prop, values, pe, f);
        }

        // Sets a property, or adds the values to it when it is a collection that does not take them whole.
        void AssignOrAdd(object obj, string prop, List<object> values, XElement at, Frame f)
        {
            PropertyInfo pi = FindProperty(obj.GetType(), prop);
            BindableProperty bp = FindBP(obj.GetType(), prop);
            if (pi == null && bp == null) throw new XamlIssue($"{obj.GetType().Name}.{prop}: unknown member");
            Type memberType = pi?.PropertyType ?? bp.ReturnType;
            bool collection = typeof(IEnumerable).IsAssignableFrom(memberType) && memberType != typeof(string);
            if (collection && !(values.Count == 1 && memberType.IsInstanceOfType(values[0]) && pi?.SetMethod?.IsPublic == true))
            {
                if (!(pi?.GetValue(obj) is IList list)) throw new XamlIssue($"{obj.GetType().Name}.{prop} cannot take items");
                foreach (object v in values) list.Add(v);
                return;
            }
            SetBindable(obj, bp, pi, values.Last(), at, f, prop);
        }

        void SetAttribute(object obj, XAttribute a, Frame f)
        {
            string name = a.Name.LocalName;
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                XNamespace ns = a.Name.Namespace == XNamespace.None ? a.Parent.GetDefaultNamespace() : a.Name.Namespace;
                string ownerName = name.Substring(0, dot), prop = name.Substring(dot + 1);
                Type owner = R.Resolve(ns.NamespaceName, ownerName)
                    ?? throw new XamlIssue($"unknown type {ownerName} (attached property {name})");
                if (owner.IsInstanceOfType(obj)) { SetMember(obj, prop, a.Value, a.Parent, f); return; }
                BindableProperty bp = FindBP(owner, prop) ?? throw new XamlIssue($"{name}: no {prop}Property on {owner.Name}");
                SetBindable(obj, bp, null, a.Value, a.Parent, f, name);
                return;
            }
            EventInfo ev = obj.GetType().GetEvent(name);
            if (ev != null) { WireEvent(obj, ev, a.Value.Trim()); return; }
            SetMember(obj, name, a.Value, a.Parent, f);
        }

        void SetMember(object obj, string name, object value, XElement at, Frame f)
        {
            PropertyInfo pi = FindProperty(obj.GetType(), name);
            BindableProperty bp = obj is BindableObject ? FindBP(obj.GetType(), name) : null;
            if (pi == null && bp == null) throw new XamlIssue($"{obj.GetType().Name}.{name}: unknown member");
            SetBindable(obj, bp, pi, value, at, f, name);
        }

        // Assigns a (possibly markup) value to a CLR property and/or bindable property.
        void SetBindable(object obj, BindableProperty bp, PropertyInfo pi, object value, XElement at, Frame f, string name)
        {
            Type memberType = pi?.PropertyType ?? bp.ReturnType;
            if (value is string s && Markup.IsMarkup(s)) value = Evaluate(Markup.Parse(s), f, at);
            else if (value is string lit && lit.StartsWith("{}")) value = lit.Substring(2);
            if (value == Skip) return;
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(memberType))
            {
                if (bp == null || !(obj is BindableObject target)) throw new XamlIssue($"{name} is not bindable");
                target.SetBinding(bp, binding);
                return;
            }
            if (!ConvertTo(value, memberType, at, out object converted))
                throw new XamlIssue($"cannot convert \"{value}\" into {memberType.Name} for {obj.GetType().Name}.{name}");
            if (pi?.SetMethod?.IsPublic == true) pi.SetValue(obj, converted);
            else if (bp != null && obj is BindableObject b) b.SetValue(bp, converted);
            else throw new XamlIssue($"{obj.GetType().Name}.{name} is read-only");
        }

        bool ConvertTo(object value, Type type, XElement at, out object result)
        {
            if (type == typeof(Type) && value is string typeName)
            {
                result = ResolveTypeName(typeName.Trim(), at);
                return result != null;
            }
            return ValueConverter.TryConvert(value, type, out result);
        }

        void PopulateSetter(XElement el, Setter setter, Frame f)
        {
            string prop = el.Attribute("Property")?.Value?.Trim();
            if (prop == null) { Report(el, "Setter without Property"); return; }
            BindableProperty bp;
            int dot = prop.LastIndexOf('.');
            if (dot > 0)
            {
                Type owner = ResolveTypeName(prop.Substring(0, dot), el);
                bp = owner == null ? null : FindBP(owner, prop.Substring(dot + 1));
            }
            else bp = f.TargetType == null ? null : FindBP(f.TargetType, prop);
            if (bp == null) { Report(el, $"Setter: no property {prop} on {f.TargetType?.Name ?? "(no TargetType)"}"); return; }

            object value = el.Attribute("Value")?.Value;
            XElement valueElement = el.Elements().FirstOrDefault(c => c.Name.LocalName == "Setter.Value");
            if (valueElement != null)
                value = valueElement.HasElements ? CreateValue(valueElement.Elements().First(), f) : valueElement.Value.Trim();
            try
            {
                if (value is string s && Markup.IsMarkup(s)) value = Evaluate(Markup.Parse(s), f, el);
                if (value == Skip) return;
                if (!(value is BindingBase) && !ConvertTo(value, bp.ReturnType, el, out value))
                    throw new XamlIssue($"Setter {prop}: cannot convert \"{el.Attribute("Value")?.Value}\" into {bp.ReturnType.Name}");
                setter.Property = bp;
                setter.Value = value;
            }
            catch (NotYetNamed) { Report(el, $"Setter {prop}: x:Reference is not supported here"); }
            catch (Exception e) { Report(el, e is XamlIssue ? e.Message : $"{e.GetType().Name}: {e.Message}"); }
        }

        void WireEvent(object obj, EventInfo ev, string handler)
        {
            MethodInfo invoke = ev.EventHandlerType.GetMethod("Invoke");
            Type[] wanted = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
            for (Type t = _root.GetType(); t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handler || m.ReturnType != invoke.ReturnType) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != wanted.Length || ps.Where((p, i) => !p.ParameterType.IsAssignableFrom(wanted[i])).Any()) continue;
                    Delegate d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, _root, m, false);
                    if (d == null) continue;
                    ev.AddEventHandler(obj, d);
                    return;
                }
            string sig = string.Join(", ", wanted.Select(t => t.Name));
            throw new XamlIssue($"{ev.Name}=\"{handler}\": no method {handler}({sig}) on {_root.GetType().Name}");
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static BindableProperty FindBP(Type t, string name) => t.GetField(name + "Property", Statics)?.GetValue(null) as BindableProperty;

        // ---- markup extensions ----

        object Evaluate(Markup m, Frame f, XElement at)
        {
            string name = m.Name.Substring(m.Name.IndexOf(':') + 1);
            if (name.EndsWith("Extension")) name = name.Substring(0, name.Length - "Extension".Length);
            object Arg(string key, int pos = 0) => Value(m.Arg(key, pos), f, at);
            // Only the extensions named below are known. A custom IMarkupExtension class, which
            // Xamarin.Forms would call, is reported as unsupported.
            switch (name)
            {
                case "Binding":
                    var b = new Binding();
                    foreach (var kv in m.Args)
                        switch (kv.Key)
                        {
                            case null: case "Path": b.Path = kv.Value as string; break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)kv.Value, true); break;
                            case "StringFormat": b.StringFormat = kv.Value as string; break;
                            case "Converter":
                                b.Converter = Value(kv.Value, f, at) as IValueConverter ?? throw new XamlIssue("Binding Converter is not an IValueConverter");
                                break;
                            case "ConverterParameter": b.ConverterParameter = Value(kv.Value, f, at); break;
                            case "Source": b.Source = Value(kv.Value, f, at); break;
                            // FallbackValue, TargetNullValue, UpdateSourceEventName and other
                            // Binding options that Xamarin.Forms accepts are reported here and not
                            // applied.
                            default: Report(at, $"Binding {kv.Key} is not supported"); break;
                        }
                    return b;
                case "StaticResource":
                // DynamicResource is looked up once, like StaticResource, and fails when the key
                // is missing. Xamarin.Forms keeps it linked, so later changes to the resource
                // reach the property.
                case "DynamicResource":
                    return FindResource(Arg("Key") as string, f);
                case "Static":
                    return FindStatic(Arg("Member") as string, at);
                case "Reference":
                    string refName = Arg("Name") as string;
                    if (f.Scope.TryFind(refName, out object found)) return found;
                    if (!_final) throw new NotYetNamed();
                    throw new XamlIssue($"x:Reference {refName}: no such x:Name");
                case "RelativeSource":
                    // Only Self is handled. Xamarin.Forms also offers FindAncestor,
                    // FindAncestorBindingContext and TemplatedParent.
                    if ((Arg("Mode") as string) == "Self") return RelativeBindingSource.Self;
                    throw new XamlIssue($"RelativeSource {Arg("Mode")} is not supported");
                case "OnPlatform":
                    return m.Args.Any(kv => kv.Key == "Android") ? Arg("Android")
                        : m.Args.Any(kv => kv.Key == "Default") ? Arg("Default") : Skip;
                case "AppThemeBinding":
                    // Takes the Light value (or Default) once, while Xamarin.Forms makes a binding
                    // that switches values when the app theme changes.
                    return m.Args.Any(kv => kv.Key == "Light") ? Arg("Light")
                        : m.Args.Any(kv => kv.Key == "Default") ? Arg("Default") : Skip;
                case "Null":
                    return null;
                case "Type":
                    return ResolveTypeName(Arg("TypeName") as string ?? "", at) ?? throw new XamlIssue($"x:Type {Arg("TypeName")}: unknown type");
                default:
                    throw new XamlIssue($"markup extension {m.Name} is not supported");
            }
        }

        object Value(object arg, Frame f, XElement at) => arg is Markup nested ? Evaluate(nested, f, at) : arg;

        object FindResource(string key, Frame f)
        {
            for (Frame x = f; x != null; x = x.Up)
            {
                ResourceDictionary rd = x.Instance is ResourceDictionary r ? r
                    : x.Instance is VisualElement ve ? ve.ResourcesIfAny
                    : (x.Instance as Application)?.ResourcesIfAny;
                if (rd != null && rd.TryGetValue(key, out object v)) return v;
            }
            if (Application.Current?.ResourcesIfAny is ResourceDictionary app && app.TryGetValue(key, out object av)) return av;
            throw new XamlIssue($"StaticResource {key} not found");
        }

        object FindStatic(string member, XElement at)
        {
            int dot = member?.LastIndexOf('.') ?? -1;
            if (dot <= 0) throw new XamlIssue($"x:Static {member}: expected Type.Member");
            Type t = ResolveTypeName(member.Substring(0, dot), at) ?? throw new XamlIssue($"x:Static {member}: unknown type");
            string name = member.Substring(dot + 1);
            FieldInfo fi = t.GetField(name, Statics);
            if (fi != null) return fi.GetValue(null);
            PropertyInfo pi = t.GetProperty(name, Statics);
            if (pi != null) return pi.GetValue(null);
            throw new XamlIssue($"x:Static {member}: no static member {name} on {t.Name}");
        }
    }
}
