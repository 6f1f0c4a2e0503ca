// Stand-in for Xamarin.Forms.Xaml's runtime loader (Extensions.LoadFromXaml): reads a page's XAML
// (embedded in its assembly) and builds the real element tree on the given root: xmlns to CLR types,
// attributes and property elements, content properties, attached properties, literals through type
// conversion, events to root methods, resources and merged dictionaries, markup extensions and
// DataTemplates (built anew each time they are used). What it cannot apply is a XamlParseException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        /// <summary>Loads the XAML whose x:Class is <paramref name="callingType"/> (an embedded resource of its assembly) into view.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var (xaml, name) = XamlResources.ForClass(callingType);
            new XamlLoader(view, name, callingType.Assembly).Load(xaml);
            return view;
        }

        /// <summary>Loads XAML text into view.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(view, "(xaml)", view.GetType().Assembly).Load(xaml);
            return view;
        }
    }

    static class XamlResources
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> byClass = new Dictionary<Assembly, Dictionary<string, string>>();
        static readonly Regex xClass = new Regex("x:Class\\s*=\\s*\"([^\"]+)\"");

        public static string Read(Assembly a, string resource)
        {
            using var s = a.GetManifestResourceStream(resource);
            using var r = new StreamReader(s, Encoding.UTF8);
            return r.ReadToEnd();
        }

        public static (string xaml, string name) ForClass(Type type)
        {
            var a = type.Assembly;
            Dictionary<string, string> map;
            lock (byClass)
                if (!byClass.TryGetValue(a, out map))
                {
                    byClass[a] = map = new Dictionary<string, string>();
                    foreach (var res in a.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        var m = xClass.Match(Read(a, res));
                        if (m.Success && !map.ContainsKey(m.Groups[1].Value)) map[m.Groups[1].Value] = res;
                    }
                }
            if (!map.TryGetValue(type.FullName, out var name))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{type.FullName}\" in {a.GetName().Name}");
            return (Read(a, name), name);
        }

        public static string ByPath(Assembly a, string path)
        {
            var tail = path.Replace('/', '.').Replace('\\', '.').TrimStart('.');
            var res = a.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(tail, StringComparison.OrdinalIgnoreCase));
            return res == null ? null : Read(a, res);
        }
    }

    sealed class XamlLoader
    {
        internal const string XF = "http://xamarin.com/schemas/2014/forms";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly string[] Ignored = { "Name", "Key", "Class", "DataType", "TypeArguments", "FieldModifier" };
        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            ["Static"] = typeof(StaticExtension), ["Type"] = typeof(TypeExtension), ["Reference"] = typeof(ReferenceExtension), ["Null"] = typeof(NullExtension),
            ["String"] = typeof(string), ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["Int32"] = typeof(int), ["Int64"] = typeof(long),
            ["Double"] = typeof(double), ["Single"] = typeof(float), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char), ["Byte"] = typeof(byte),
            ["DateTime"] = typeof(DateTime), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri),
        };

        readonly object root; readonly string file; readonly Assembly local;

        public XamlLoader(object root, string file, Assembly local) { this.root = root; this.file = file; this.local = local; }

        sealed class Ctx
        {
            public NameScope Names = new NameScope();
            public List<object> Parents = new List<object>();
            public Dictionary<XElement, object> Made = new Dictionary<XElement, object>();
            public HashSet<XAttribute> Consumed = new HashSet<XAttribute>();
            public HashSet<object> ContentSet = new HashSet<object>();
            public Type SetterTarget;
        }

        sealed class Member
        {
            public string Name; public BindableProperty Bp; public PropertyInfo Pi; public EventInfo Ev;
            public Type Type => Bp?.ReturnType ?? Pi?.PropertyType;
            public bool Settable => Bp != null || Pi?.SetMethod?.IsPublic == true;
        }

        Exception Err(string message, IXmlLineInfo li, Exception inner = null) => new XamlParseException(file + ": " + message, li, inner);

        public void Load(string xaml)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException ex) { throw new XamlParseException(file + ": " + ex.Message, null, ex); }
            var ctx = new Ctx();
            Create(doc.Root, ctx, true);
            if (root is BindableObject b) NameScope.SetNameScope(b, ctx.Names);
            Apply(doc.Root, root, ctx);
        }

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.Contains('.');

        // ---------- phase 1: make every object of this scope and register its x:Name ----------
        void Create(XElement e, Ctx ctx, bool isRoot)
        {
            if (!IsPropertyElement(e))
            {
                var o = isRoot ? root : Instantiate(e, ctx);
                ctx.Made[e] = o;
                var name = (string)e.Attribute(X + "Name");
                if (name != null)
                {
                    try { ctx.Names.RegisterName(name, o); }
                    catch (ArgumentException ex) { throw Err(ex.Message, e); }
                }
                if (o is DataTemplate && !(o is DataTemplateSelector)) return;
            }
            foreach (var c in e.Elements()) Create(c, ctx, false);
        }

        Type ElementType(XElement e)
        {
            Type[] args = null;
            var ta = (string)e.Attribute(X + "TypeArguments");
            if (ta != null) args = ta.Split(',').Select(s => ResolveTypeName(s.Trim(), e, e)).ToArray();
            return ResolveType(e.Name.NamespaceName, e.Name.LocalName, e, args, false);
        }

        object Instantiate(XElement e, Ctx ctx)
        {
            var type = ElementType(e);
            var text = e.HasElements ? null : e.Value.Trim();
            try
            {
                if (!string.IsNullOrEmpty(text) && (type.IsValueType || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null))
                    return ConvertLiteral(text, type, e, e);
                if (type == typeof(string)) return "";
                if (type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType) return Activator.CreateInstance(type);
                var attrs = e.Attributes().Where(a => a.Name.Namespace == XNamespace.None).ToList();
                foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var ps = ctor.GetParameters();
                    var found = ps.Select(p => attrs.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                    if (ps.Length == 0 || found.Any(a => a == null)) continue;
                    var values = ps.Select((p, i) => ValueOf(found[i].Value, p.ParameterType, e, ctx, found[i])).ToArray();
                    foreach (var a in found) ctx.Consumed.Add(a);
                    return ctor.Invoke(values);
                }
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Err($"Cannot create {type.Name}: {ex.GetBaseException().Message}", e, ex); }
            throw Err($"No constructor of {type.Name} fits this element", e);
        }

        object ValueOf(string raw, Type type, XElement e, Ctx ctx, IXmlLineInfo li)
        {
            var v = IsMarkup(raw) ? EvalMarkup(raw, e, ctx, null, null, li) : Literal(raw);
            return v is string s ? ConvertLiteral(s, type, e, li) : ConvertTo(v, type, li);
        }

        // ---------- phase 2: set properties, content and children ----------
        void Apply(XElement e, object o, Ctx ctx)
        {
            if (o is DataTemplate dt && !(o is DataTemplateSelector)) { SetupTemplate(e, dt, ctx); return; }
            ctx.Parents.Add(o);
            var savedTarget = ctx.SetterTarget;
            if (o is Style st) ctx.SetterTarget = st.TargetType;
            else if (o is TriggerBase tb) ctx.SetterTarget = tb.TargetType;
            try
            {
                foreach (var pe in e.Elements().Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                    ApplyPropertyElement(e, o, pe, ctx);
                var attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration && !ctx.Consumed.Contains(a))
                    .OrderBy(a => o is Setter && a.Name.LocalName == "Value" ? 1 : 0).ToList();
                foreach (var a in attrs) ApplyAttribute(e, o, a, ctx);
                foreach (var c in e.Elements())
                {
                    if (IsPropertyElement(c)) { if (!c.Name.LocalName.EndsWith(".Resources")) ApplyPropertyElement(e, o, c, ctx); }
                    else AddContent(e, o, c, Value(c, ctx, o), ctx);
                }
                if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && !(o is string) && !o.GetType().IsValueType && o.GetType().GetConstructor(Type.EmptyTypes) != null)
                    AddContent(e, o, e, e.Value.Trim(), ctx);
            }
            finally { ctx.Parents.RemoveAt(ctx.Parents.Count - 1); ctx.SetterTarget = savedTarget; }
        }

        object Value(XElement c, Ctx ctx, object target, Member m = null)
        {
            var o = ctx.Made[c];
            Apply(c, o, ctx);
            if (o is IMarkupExtension me && !(o is DataTemplate))
            {
                try { return me.ProvideValue(new Sp(this, ctx, c, c, target, (object)m?.Bp ?? m?.Pi)); }
                catch (XamlParseException) { throw; }
                catch (Exception ex) { throw Err(ex.GetBaseException().Message, c, ex); }
            }
            return o;
        }

        void SetupTemplate(XElement e, DataTemplate dt, Ctx ctx)
        {
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                throw Err($"Cannot set {a.Name.LocalName} on a DataTemplate", a);
            var content = e.Elements().ToList();
            if (content.Count != 1 || IsPropertyElement(content[0])) throw Err("A DataTemplate must hold exactly one element", e);
            var names = ctx.Names; var parents = new List<object>(ctx.Parents) { dt };
            dt.LoadTemplate = () =>
            {
                var t = new Ctx { Names = new NameScope { ParentScope = names }, Parents = new List<object>(parents) };
                Create(content[0], t, false);
                var made = t.Made[content[0]];
                if (made is BindableObject b) NameScope.SetNameScope(b, t.Names);
                return Value(content[0], t, dt);
            };
        }

        void ApplyAttribute(XElement e, object o, XAttribute a, Ctx ctx)
        {
            if (a.Name.Namespace == X)
            {
                if (Ignored.Contains(a.Name.LocalName)) return;
                // Any other x: attribute stops the load with a XamlParseException. That includes
                // x:Arguments and x:FactoryMethod, which Xamarin.Forms XAML accepts for building
                // an object through constructor or factory-method arguments. Here a type without a
                // parameterless constructor can be built only by matching its constructor's
                // parameter names to the element's plain attributes in Instantiate.
                throw Err($"x:{a.Name.LocalName} is not supported", a);
            }
            if (a.Name.Namespace != XNamespace.None) throw Err($"Attribute {a.Name} in xmlns {a.Name.NamespaceName} is not supported", a);
            try
            {
                if (o is ResourceDictionary rd && a.Name.LocalName == "Source") { LoadSource(rd, a.Value, a); return; }
                var m = FindMember(e, o.GetType(), a.Name.LocalName, a);
                if (m.Ev != null) { HookEvent(o, m.Ev, a.Value, a); return; }
                object v = IsMarkup(a.Value) ? EvalMarkup(a.Value, e, ctx, o, m, a) : Literal(a.Value);
                Assign(e, o, m, v, ctx, a);
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Err($"Cannot set {a.Name.LocalName}=\"{a.Value}\" on {o.GetType().Name}: {ex.GetBaseException().Message}", a, ex); }
        }

        void ApplyPropertyElement(XElement e, object o, XElement pe, Ctx ctx)
        {
            var m = FindMember(pe, o.GetType(), pe.Name.LocalName, pe, ownerPrefixFrom: pe);
            var saved = ctx.SetterTarget;
            if (m.Bp == VisualStateManager.VisualStateGroupsProperty) ctx.SetterTarget = o.GetType();
            try
            {
                var children = pe.Elements().ToList();
                if (children.Count == 0) { Assign(e, o, m, pe.Value.Trim(), ctx, pe); return; }
                foreach (var c in children)
                {
                    var v = Value(c, ctx, o, m);
                    var current = m.Bp != null && o is BindableObject bo ? bo.GetValue(m.Bp) : m.Pi?.GetValue(o);
                    bool isCollection = current is ICollection || current is IDictionary<string, object> || IsGenericCollection(current);
                    if (children.Count == 1 && m.Settable && (v is BindingBase || m.Type.IsInstanceOfType(v) || !isCollection) && !(current is ResourceDictionary && !(v is ResourceDictionary)))
                        Assign(e, o, m, v, ctx, c);
                    else if (isCollection) AddToCollection(current, c, v);
                    else throw Err($"{m.Name} takes one value", c);
                }
            }
            finally { ctx.SetterTarget = saved; }
        }

        void AddContent(XElement e, object o, XElement c, object v, Ctx ctx)
        {
            if (o is ResourceDictionary || o is IList) { AddToCollection(o, c, v); return; }
            var cp = o.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name
                     ?? throw Err($"{o.GetType().Name} has no content property: cannot add {c.Name.LocalName}", c);
            var m = FindMember(e, o.GetType(), cp, c);
            var current = m.Bp != null && o is BindableObject bo ? bo.GetValue(m.Bp) : m.Pi?.GetValue(o);
            if (m.Type != typeof(string) && (current is IList || IsGenericCollection(current)) && !(m.Type.IsInstanceOfType(v) && m.Settable)) { AddToCollection(current, c, v); return; }
            if (!ctx.ContentSet.Add(o)) throw Err($"{o.GetType().Name}.{cp} is set more than once", c);
            Assign(e, o, m, v, ctx, c);
        }

        static bool IsGenericCollection(object o) => o != null && o.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

        void AddToCollection(object coll, XElement c, object v)
        {
            if (coll is ResourceDictionary rd)
            {
                var key = (string)c.Attribute(X + "Key");
                if (key != null) rd.Add(key, v);
                else if (v is Style s) rd.Add(s);
                else if (v is ResourceDictionary m) rd.MergedDictionaries.Add(m);
                else throw Err("Resources in a ResourceDictionary need an x:Key", c);
                return;
            }
            var itf = coll.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            var elem = itf?.GetGenericArguments()[0] ?? typeof(object);
            if (!Conversion.TryTo(v, elem, out var item)) throw Err($"Cannot add {v?.GetType().Name} to a collection of {elem.Name}", c);
            if (coll is IList list) list.Add(item);
            else if (itf != null) itf.GetMethod("Add").Invoke(coll, new[] { item });
            else throw Err($"Cannot add to {coll.GetType().Name}", c);
        }

        void Assign(XElement e, object o, Member m, object v, Ctx ctx, IXmlLineInfo li)
        {
            if (v is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(m.Type))
            {
                if (m.Bp == null || !(o is BindableObject bb)) throw Err($"Cannot bind {m.Name}: it is not a bindable property", li);
                bb.SetBinding(m.Bp, binding);
                return;
            }
            var type = m.Type;
            if (o is Setter setter)
            {
                if (m.Name == "Property" && v is string pn) v = SetterProperty(pn, e, ctx, li);
                else if (m.Name == "Value" && setter.Property != null) type = setter.Property.ReturnType;
            }
            v = v is string s ? ConvertLiteral(s, type, e, li) : ConvertTo(v, type, li);
            if (m.Bp != null && o is BindableObject bo) bo.SetValue(m.Bp, v);
            else if (m.Pi != null && m.Pi.SetMethod != null) m.Pi.SetValue(o, v);
            else throw Err($"Property {m.Name} of {o.GetType().Name} is read-only", li);
        }

        BindableProperty SetterProperty(string name, XElement e, Ctx ctx, IXmlLineInfo li)
        {
            var target = ctx.SetterTarget ?? throw Err("Setter.Property needs a TargetType", li);
            var m = FindMember(e, target, name, li);
            return m.Bp ?? throw Err($"{name} is not a bindable property of {target.Name}", li);
        }

        void HookEvent(object o, EventInfo ev, string handler, IXmlLineInfo li)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == handler))
                {
                    var d = Delegate.CreateDelegate(ev.EventHandlerType, root, mi, false);
                    if (d != null) { ev.AddEventHandler(o, d); return; }
                }
            throw Err($"No method {handler} with a matching signature found on {root.GetType().Name} (for event {ev.Name})", li);
        }

        void LoadSource(ResourceDictionary rd, string path, IXmlLineInfo li)
        {
            var xaml = XamlResources.ByPath(local, path) ?? throw Err($"Resource {path} not found", li);
            var cls = Regex.Match(xaml, "x:Class\\s*=\\s*\"([^\"]+)\"");
            var type = cls.Success ? local.GetType(cls.Groups[1].Value) : null;
            if (type != null) rd.MergedDictionaries.Add((ResourceDictionary)Activator.CreateInstance(type));
            else { var loaded = new ResourceDictionary(); new XamlLoader(loaded, path, local).Load(xaml); rd.MergedDictionaries.Add(loaded); }
        }

        // ---------- members ----------
        static PropertyInfo ClrProperty(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static IEnumerable<Type> Bases(Type t) { for (; t != null; t = t.BaseType) yield return t; }

        static BindableProperty BpField(Type t, string name)
        {
            for (var x = t; x != null; x = x.BaseType)
            {
                var f = x.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        Member FindMember(XElement e, Type t, string name, IXmlLineInfo li, XElement ownerPrefixFrom = null)
        {
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var ownerName = name.Substring(0, dot); var prop = name.Substring(dot + 1);
                var owner = ownerPrefixFrom != null
                    ? ResolveType(ownerPrefixFrom.Name.NamespaceName, ownerName, li, null, false)
                    : ResolveTypeName(ownerName, e, li);
                if (owner.IsAssignableFrom(t) || (owner.IsGenericTypeDefinition && Bases(t).Any(b => b.IsGenericType && b.GetGenericTypeDefinition() == owner)))
                    return FindMember(e, t, prop, li);
                var bp = BpField(owner, prop) ?? throw Err($"No attached property {prop} on {owner.Name}", li);
                return new Member { Name = name, Bp = bp };
            }
            var pi = ClrProperty(t, name);
            var bpf = typeof(BindableObject).IsAssignableFrom(t) ? (pi != null ? BpField(pi.DeclaringType, name) : BpField(t, name)) : null;
            if (bpf != null && (pi == null || bpf.ReturnType == pi.PropertyType || pi.PropertyType.IsAssignableFrom(bpf.ReturnType) || bpf.ReturnType.IsAssignableFrom(pi.PropertyType)))
                return new Member { Name = name, Bp = bpf, Pi = pi };
            if (pi != null) return new Member { Name = name, Pi = pi };
            var ev = t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null) return new Member { Name = name, Ev = ev };
            throw Err($"No property, bindable property, or event found for '{name}' on {t.Name}", li);
        }

        // ---------- values ----------
        static bool IsMarkup(string s) => s.TrimStart().StartsWith("{") && !s.TrimStart().StartsWith("{}");
        static string Literal(string s) => s.StartsWith("{}") ? s.Substring(2) : s;

        object ConvertLiteral(string s, Type type, XElement e, IXmlLineInfo li)
        {
            if (type == null || type == typeof(string) || type == typeof(object)) return s;
            if (type == typeof(Type)) return ResolveTypeName(s, e, li);
            try { return Conversion.FromString(s, type); }
            catch (Exception ex) { throw Err($"Cannot convert \"{s}\" into {type.Name}: {ex.GetBaseException().Message}", li, ex); }
        }

        object ConvertTo(object v, Type type, IXmlLineInfo li) =>
            Conversion.TryTo(v, type, out var r) ? r : throw Err($"Cannot assign {v?.GetType().Name} to a property of type {type?.Name}", li);

        object EvalMarkup(string text, XElement e, Ctx ctx, object target, Member m, IXmlLineInfo li)
        {
            text = text.Trim();
            if (!text.EndsWith("}")) throw Err($"Markup extension not closed: {text}", li);
            var inner = text.Substring(1, text.Length - 2).Trim();
            int sp = 0; while (sp < inner.Length && !char.IsWhiteSpace(inner[sp]) && inner[sp] != ',') sp++;
            var type = ResolveTypeName(inner.Substring(0, sp), e, li, true);
            object ext;
            try { ext = Activator.CreateInstance(type); }
            catch (Exception ex) { throw Err($"Cannot create {type.Name}: {ex.Message}", li, ex); }
            foreach (var (key, raw) in SplitArgs(inner.Substring(sp), li))
            {
                var name = key ?? type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name
                           ?? throw Err($"{type.Name} takes no positional argument", li);
                var pi = ClrProperty(type, name) ?? throw Err($"{type.Name} has no property {name}", li);
                object v = IsMarkup(raw) ? EvalMarkup(raw, e, ctx, ext, null, li) : Unquote(raw);
                v = v is string s ? ConvertLiteral(s, pi.PropertyType, e, li) : ConvertTo(v, pi.PropertyType, li);
                pi.SetValue(ext, v);
            }
            if (!(ext is IMarkupExtension me)) return ext;
            try { return me.ProvideValue(new Sp(this, ctx, e, li, target, (object)m?.Bp ?? m?.Pi)); }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Err($"{type.Name}: {ex.GetBaseException().Message}", li, ex); }
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;

        IEnumerable<(string key, string value)> SplitArgs(string s, IXmlLineInfo li)
        {
            var parts = new List<string>(); var cur = new StringBuilder(); int depth = 0; bool quote = false;
            foreach (var ch in s)
            {
                if (ch == '\'' && depth == 0) quote = !quote;
                else if (!quote && ch == '{') depth++;
                else if (!quote && ch == '}') depth--;
                if (ch == ',' && depth == 0 && !quote) { parts.Add(cur.ToString()); cur.Clear(); } else cur.Append(ch);
            }
            if (quote || depth != 0) throw Err($"Unbalanced markup: {s}", li);
            parts.Add(cur.ToString());
            foreach (var p in parts.Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                int eq = -1; depth = 0; quote = false;
                for (int i = 0; i < p.Length && eq < 0; i++)
                {
                    if (p[i] == '\'') quote = !quote;
                    else if (!quote && p[i] == '{') depth++;
                    else if (!quote && p[i] == '}') depth--;
                    else if (!quote && depth == 0 && p[i] == '=') eq = i;
                }
                yield return eq < 0 ? (null, p) : (p.Substring(0, eq).Trim(), p.Substring(eq + 1).Trim());
            }
        }

        // ---------- types ----------
        internal Type ResolveTypeName(string qname, XElement e, IXmlLineInfo li, bool extension = false)
        {
            int c = qname.IndexOf(':');
            var prefix = c < 0 ? "" : qname.Substring(0, c);
            var ns = prefix == "" ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(prefix);
            if (ns == null) throw Err($"Undeclared xmlns prefix '{prefix}'", li);
            return ResolveType(ns.NamespaceName, qname.Substring(c + 1), li, null, extension);
        }

        Type ResolveType(string xmlns, string name, IXmlLineInfo li, Type[] args, bool extension)
        {
            if (xmlns == X.NamespaceName && args == null && XTypes.TryGetValue(name, out var xt)) return xt;
            var where = new List<(Assembly a, string ns)>();
            if (xmlns == XF || xmlns == X.NamespaceName || xmlns == "")
            {
                where.Add((typeof(Element).Assembly, "Xamarin.Forms")); where.Add((typeof(Element).Assembly, "Xamarin.Forms.Xaml"));
            }
            else if (xmlns.StartsWith("clr-namespace:") || xmlns.StartsWith("using:"))
            {
                var parts = xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';');
                var clrNs = parts[0].Trim();
                var asmName = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=")).Select(p => p.Substring(9)).FirstOrDefault();
                var asm = asmName == null ? local : FindAssembly(asmName);
                if (asm != null) where.Add((asm, clrNs));
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != asm && !a.IsDynamic)) where.Add((a, clrNs));
            }
            else throw Err($"Unknown xmlns {xmlns}", li);
            var names = extension ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
            foreach (var n in names)
                foreach (var (a, ns) in where)
                {
                    if (args != null)
                    {
                        var g = a.GetType(ns + "." + n + "`" + args.Length);
                        if (g != null) return g.MakeGenericType(args);
                    }
                    var t = a.GetType(ns + "." + n);
                    if (t != null) return t;
                    // a generic type named without x:TypeArguments (the owner of a property element)
                    if (!extension && args == null && n == name)
                        for (int k = 1; k <= 3; k++)
                            if (a.GetType(ns + "." + name + "`" + k) is Type open) return open;
                }
            throw Err($"Type {name} not found in xmlns {xmlns}", li);
        }

        static Assembly FindAssembly(string name)
        {
            // the copy the app's own load context gives (an app loaded in its own context sees its own assemblies)
            try { return System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Element).Assembly).LoadFromAssemblyName(new AssemblyName(name)); } catch { }
            var a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == name);
            if (a != null) return a;
            try { return Assembly.Load(new AssemblyName(name)); } catch { return null; }
        }

        /// <summary>The services a markup extension gets: target, root, type resolver, names, resources, line.</summary>
        sealed class Sp : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IXamlTypeResolver, IReferenceProvider, IXmlLineInfoProvider, IResourceLookup
        {
            readonly XamlLoader loader; readonly Ctx ctx; readonly XElement e;
            public Sp(XamlLoader loader, Ctx ctx, XElement e, IXmlLineInfo li, object target, object property)
            { this.loader = loader; this.ctx = ctx; this.e = e; XmlLineInfo = li; TargetObject = target; TargetProperty = property; }
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
            public object TargetObject { get; } public object TargetProperty { get; }
            public object RootObject => loader.root;
            public IXmlLineInfo XmlLineInfo { get; }
            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => loader.ResolveTypeName(qualifiedTypeName, e, XmlLineInfo);
            public bool TryResolve(string qualifiedTypeName, out Type type)
            {
                try { type = Resolve(qualifiedTypeName); return true; } catch (XamlParseException) { type = null; return false; }
            }
            public object FindByName(string name) => ctx.Names.FindByName(name);
            public bool TryGetResource(string key, out object value)
            {
                for (int i = ctx.Parents.Count - 1; i >= 0; i--)
                {
                    var p = ctx.Parents[i];
                    if (p is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                    if (p is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
                }
                value = null;
                return false;
            }
        }
    }
}
