// Stand-in for Xamarin.Forms' XAML loader (not the real package): builds a XAML text's objects onto its root at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class XamlLoader
    {
        /// <summary>
        /// Named sizes map to fixed numbers here. In Xamarin.Forms they come from
        /// Device.GetNamedSize and differ per platform and element.
        /// </summary>
        static readonly Dictionary<string, double> FontSizes = new Dictionary<string, double>
        {
            ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22, ["Title"] = 24, ["Subtitle"] = 16
        };

        // Called by the generated InitializeComponent(): applies the XAML to root; returns the objects by x:Name.
        public static Dictionary<string, object> Load(object root, string xaml)
        {
            var e = XElement.Parse(xaml);
            var type = root.GetType();
            while (type.FullName != (string)e.Attribute(Reader.X + "Class"))
            {
                type = type.BaseType;
            }
            var reader = new Reader { Root = root, Handlers = type };
            reader.Fill(root, e);
            return reader.Names;
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (!(value is string s))
            {
                return type == typeof(string) ? value.ToString() : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, s);
            }
            if (type == typeof(double) && FontSizes.TryGetValue(s, out var size))
            {
                return size;
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(IList<string>))
            {
                return s.Split(',').Select(x => x.Trim()).ToList();
            }
            if (type == typeof(ImageSource))
            {
                return (ImageSource)s;
            }
            if (s.StartsWith("#"))
            {
                return Color.FromHex(s);
            }
            // Only a bare "*" becomes Star here. Xamarin.Forms also reads weighted forms such as
            // "2*".
            var name = s == "*" ? "Star" : s;
            return type.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? type.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? Activator.CreateInstance(type, s.Split(',').Select(x => (object)double.Parse(x, CultureInfo.InvariantCulture)).ToArray());
        }
    }

    sealed class Reader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        public object Root;
        public Type Handlers;
        public Element TemplatedParent;
        public Dictionary<string, object> Names = new Dictionary<string, object>();
        public List<ResourceDictionary> Resources = new List<ResourceDictionary>();
        Type styleTarget;

        public void Fill(object o, XElement e)
        {
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.LocalName != "Style"))
            {
                var name = a.Name.LocalName;
                var dot = name.IndexOf('.');
                var ev = o.GetType().GetEvent(name);
                if (a.Name.Namespace == X)
                {
                    // Of the x: attributes, only x:Name is acted on here. Others, such as
                    // x:DataType, which Xamarin.Forms uses for compiled bindings, are skipped.
                    if (name == "Name")
                    {
                        Names[a.Value] = o;
                    }
                }
                else if (dot > 0)
                {
                    Apply(o, Attached(Resolve(e.GetDefaultNamespace() + name.Substring(0, dot)), name.Substring(dot + 1)), Value(a.Value));
                }
                else if (ev != null)
                {
                    var handler = Handlers.GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, Root, handler));
                }
                else
                {
                    Set(o, name, Value(a.Value), e);
                }
            }
            foreach (var c in e.Elements())
            {
                var name = c.Name.LocalName;
                var dot = name.IndexOf('.');
                if (dot > 0)
                {
                    var owner = Resolve(c.Name.Namespace + name.Substring(0, dot));
                    foreach (var v in c.Elements().Select(Build).ToList())
                    {
                        if (owner.IsInstanceOfType(o))
                        {
                            Set(o, name.Substring(dot + 1), v, c);
                        }
                        else
                        {
                            Apply(o, Attached(owner, name.Substring(dot + 1)), v);
                        }
                    }
                }
                else if (o is ResourceDictionary d)
                {
                    var key = (string)c.Attribute(X + "Key");
                    var v = Build(c);
                    if (key == null)
                    {
                        d.Add((Style)v);
                    }
                    else
                    {
                        d[key] = v;
                    }
                }
                else
                {
                    Set(o, o.GetType().GetCustomAttribute<ContentPropertyAttribute>(true).Name, Build(c), c);
                }
            }
        }

        object Build(XElement e)
        {
            var generic = (string)e.Attribute(X + "TypeArguments");
            var type = Resolve(e.Name, generic == null ? "" : "`1");
            if (generic != null)
            {
                type = type.MakeGenericType(TypeOf(e, generic));
            }
            if (typeof(ElementTemplate).IsAssignableFrom(type))
            {
                var template = (ElementTemplate)Activator.CreateInstance(type);
                var body = e.Elements().Single();
                template.Load = parent => new Reader { Root = Root, Handlers = Handlers, TemplatedParent = parent, Resources = Resources }.Build(body);
                return template;
            }
            if (!e.HasElements && e.Value.Trim() != "")
            {
                return XamlLoader.Convert(e.Value.Trim(), type);
            }
            var o = Activator.CreateInstance(type);
            if (o is ResourceDictionary dictionary)
            {
                Resources.Add(dictionary);
            }
            Fill(o, e);
            return o is IValueProvider provider ? provider.ProvideValue() : o;
        }

        void Set(object o, string name, object value, XElement scope)
        {
            var p = o.GetType().GetProperties().FirstOrDefault(x => x.Name == name) ?? throw new MissingMemberException(o.GetType().Name, name);
            if (value is Binding)
            {
                Apply(o, BindableProperty.Find(o.GetType(), name), value);
                return;
            }
            if (value is string t && p.PropertyType == typeof(Type))
            {
                value = styleTarget = TypeOf(scope, t);
            }
            if (value is string n && p.PropertyType == typeof(BindableProperty))
            {
                value = BindableProperty.Find(styleTarget, n);
            }
            if (p.CanWrite)
            {
                p.SetValue(o, XamlLoader.Convert(value, p.PropertyType));
            }
            else
            {
                ((IList)p.GetValue(o)).Add(value);
            }
        }

        static BindableProperty Attached(Type owner, string name) => (BindableProperty)owner.GetField(name + "Property").GetValue(null);

        static void Apply(object o, BindableProperty p, object value)
        {
            if (value is Binding binding)
            {
                ((BindableObject)o).SetBinding(p, binding);
            }
            else
            {
                ((BindableObject)o).SetValue(p, XamlLoader.Convert(value, p.ReturnType));
            }
        }

        Type TypeOf(XElement scope, string qualifiedName)
        {
            var i = qualifiedName.IndexOf(':');
            var ns = i < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualifiedName.Substring(0, i));
            return Resolve(ns + qualifiedName.Substring(i + 1));
        }

        Type Resolve(XName name, string suffix = "")
        {
            var ns = name.NamespaceName;
            var clr = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';') : null;
            var full = (clr?[0] ?? (ns.Contains("devexpress") ? "DevExpress.XamarinForms.Editors" : "Xamarin.Forms")) + "." + name.LocalName + suffix;
            return new[] { Handlers.Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Select(a => a.GetType(full)).FirstOrDefault(t => t != null)
                ?? Type.GetType(full + (clr?.Length > 1 ? ", " + clr[1].Substring(9) : ""), true);
        }

        // An attribute's value: a markup extension ({StaticResource}, {x:Reference}, {Binding}, {TemplateBinding}) or the text.
        object Value(string text)
        {
            if (!text.StartsWith("{"))
            {
                return text;
            }
            var body = text.Substring(1, text.Length - 2).Trim();
            var space = body.IndexOf(' ');
            var args = new Dictionary<string, object>();
            foreach (var part in space < 0 ? new List<string>() : Split(body.Substring(space + 1), ','))
            {
                var pair = Split(part, '=');
                var v = pair[pair.Count - 1].Trim();
                args[pair.Count > 1 ? pair[0].Trim() : "Path"] = v.StartsWith("{") ? Value(v) : v.Trim('\'');
            }
            args.TryGetValue("Path", out var path);
            switch (space < 0 ? body : body.Substring(0, space))
            {
                case "StaticResource":
                    // This searches every dictionary built so far by this reader, the latest
                    // first, and then the application's resources. Xamarin.Forms instead walks the
                    // element's own ancestors.
                    return Resources.Where(d => d.ContainsKey((string)path)).Select(d => d[(string)path]).LastOrDefault()
                        ?? Application.Current.Resources[(string)path];
                case "x:Reference":
                    return Names[(string)path];
                case "TemplateBinding":
                    return new Binding((string)path) { Source = TemplatedParent };
                // Any other extension name, such as DynamicResource or x:Static, ends up here as a
                // Binding. Xamarin.Forms resolves each of these through its own extension.
                default:
                    args.TryGetValue("Source", out var source);
                    args.TryGetValue("StringFormat", out var format);
                    args.TryGetValue("Mode", out var mode);
                    return new Binding((string)path) { Source = source, StringFormat = (string)format, Mode = (BindingMode)(XamlLoader.Convert(mode, typeof(BindingMode)) ?? BindingMode.Default) };
            }
        }

        static List<string> Split(string s, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (s[i] == '{' || s[i] == '}'))
                {
                    depth += s[i] == '{' ? 1 : -1;
                }
                else if (!quoted && depth == 0 && s[i] == separator)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(s.Substring(start));
            return parts;
        }
    }
}
