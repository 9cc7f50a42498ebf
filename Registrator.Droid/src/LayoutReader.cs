// Stands in for Android's compiled resources (Android is the host and is not on this machine): the
// Android stand-in's LayoutInflater asks LayoutInflater.LayoutFactory for the view tree of a layout id,
// and Resources looks colours and dimensions up in its tables. This reader is that source for the app: it
// builds a layout's views from its file in Resources/layout (embedded in this assembly), as a device's
// inflater does from the compiled layout: each element becomes the view class it names (a framework
// widget, a class by its full name, or a custom view by its [Register] name), made with its (Context,
// IAttributeSet) constructor; android:id, the layout size, android:visibility and android:text are
// applied. The colour and dimension tables are filled from Resources/values. It is set when this
// assembly is loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Registrator.Droid
{
    internal static class LayoutReader
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private const string AppNs = "http://schemas.android.com/apk/res-auto";

        private static readonly Assembly App = typeof(LayoutReader).Assembly;
        private static readonly Dictionary<int, string> LayoutNames = Fields(typeof(Resource.Layout)).ToDictionary(x => x.Value, x => x.Key);
        private static readonly Dictionary<int, XElement> Layouts = new Dictionary<int, XElement>();
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<string, int>> AttributeValues = ReadAttributeValues();
        private static List<Type> _views;

        [ModuleInitializer]
        internal static void Register()
        {
            LayoutInflater.LayoutFactory = Inflate;
            FillValues();
        }

        /// <summary>A new view tree of the layout, in the context; null for an id that is no layout.</summary>
        public static View Inflate(Context context, int layoutId)
        {
            XElement root;
            lock (Layouts)
            {
                if (!Layouts.TryGetValue(layoutId, out root))
                {
                    if (!LayoutNames.TryGetValue(layoutId, out var name))
                    {
                        return null;
                    }

                    root = XDocument.Load(App.GetManifestResourceStream("layout/" + name + ".xml")).Root;
                    Layouts[layoutId] = root;
                }
            }

            return Create(context, root);
        }

        private static View Create(Context context, XElement element)
        {
            var view = (View)Activator.CreateInstance(FindType(element), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { context, new AttributeSet(element) }, CultureInfo.InvariantCulture);

            var id = (string)element.Attribute(XName.Get("id", AndroidNs));
            if (id != null)
            {
                view.Id = ResourceId(id);
            }

            switch ((string)element.Attribute(XName.Get("visibility", AndroidNs)))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }

            var width = (string)element.Attribute(XName.Get("layout_width", AndroidNs));
            var height = (string)element.Attribute(XName.Get("layout_height", AndroidNs));
            if (width != null && height != null)
            {
                view.LayoutParameters = new ViewGroup.LayoutParams(Size(width), Size(height));
            }

            var text = (string)element.Attribute(XName.Get("text", AndroidNs));
            if (text != null && view is TextView textView)
            {
                textView.Text = text;
            }

            foreach (var child in element.Elements())
            {
                if (!(view is ViewGroup group))
                {
                    throw new InflateException($"<{element.Name.LocalName}> is no view group and cannot hold <{child.Name.LocalName}>");
                }

                group.AddView(Create(context, child));
            }

            return view;
        }

        /// <summary>
        /// A custom view by its registered name, a class by its full name (Java package names in their
        /// C# case), or a widget by its class name (framework widgets first, as Android's inflater does).
        /// A framework widget the Android stand-in lacks is a plain view group (with children) or view.
        /// </summary>
        private static Type FindType(XElement element)
        {
            var name = element.Name.LocalName;
            lock (ViewTypes)
            {
                if (ViewTypes.TryGetValue(name, out var type))
                {
                    return type;
                }

                if (_views == null)
                {
                    _views = new[] { App }.Concat(App.GetReferencedAssemblies().Select(Assembly.Load))
                        .SelectMany(a => a.GetTypes())
                        .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                        .ToList();
                }

                type = _views.FirstOrDefault(t => t.GetCustomAttribute<Android.Runtime.RegisterAttribute>()?.Name == name)
                       ?? _views.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                if (type == null && !name.Contains("."))
                {
                    type = _views.Where(t => t.Name == name)
                               .OrderBy(t => t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" ? 0 : 1)
                               .FirstOrDefault()
                           ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
                }

                ViewTypes[name] = type ?? throw new InflateException($"Error inflating class {name}");
                return type;
            }
        }

        /// <summary>match_parent, wrap_content, or a size such as "40dp" (one pixel per dp).</summary>
        private static int Size(string size) => size switch
        {
            "match_parent" => ViewGroup.LayoutParams.MatchParent,
            "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => (int)Dimension(size),
        };

        private static float Dimension(string value) =>
            float.Parse(new string(value.Trim().TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), CultureInfo.InvariantCulture);

        /// <summary>"@+id/x", "@id/x", "@drawable/x" ... as the id of Resource's member x of that kind.</summary>
        private static int ResourceId(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            var kind = typeof(Resource).GetNestedTypes().First(t => t.Name == Kind(parts[0]));
            return (int)kind.GetField(parts[1]).GetValue(null);
        }

        /// <summary>The name of Resource's nested class of a resource kind, as Resources.py names them.</summary>
        private static string Kind(string kind) => kind switch
        {
            "dimen" => nameof(Resource.Dimension),
            "attr" => nameof(Resource.Attribute),
            _ => char.ToUpperInvariant(kind[0]) + kind.Substring(1),
        };

        private static IEnumerable<KeyValuePair<string, int>> Fields(Type kind) =>
            kind.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .Select(f => new KeyValuePair<string, int>(f.Name, (int)f.GetValue(null)));

        private static XDocument Values(string name) => XDocument.Load(App.GetManifestResourceStream("values/" + name + ".xml"));

        /// <summary>The names of the flag and enum values of attrs.xml, per attribute.</summary>
        private static Dictionary<string, Dictionary<string, int>> ReadAttributeValues() =>
            Values("attrs").Descendants("attr")
                .Where(a => a.Elements().Any())
                .ToDictionary(a => (string)a.Attribute("name"),
                    a => a.Elements().ToDictionary(v => (string)v.Attribute("name"), v => Convert.ToInt32((string)v.Attribute("value"), 16)));

        private static void FillValues()
        {
            var colors = Fields(typeof(Resource.Color)).ToDictionary(x => x.Key, x => x.Value);
            lock (Android.Content.Res.Resources.Colors)
            {
                foreach (var color in Values("colors").Root.Elements("color"))
                {
                    Android.Content.Res.Resources.Colors[colors[(string)color.Attribute("name")]] =
                        unchecked((int)uint.Parse(color.Value.Trim().TrimStart('#'), NumberStyles.HexNumber));
                }
            }

            var dimensions = Fields(typeof(Resource.Dimension)).ToDictionary(x => x.Key, x => x.Value);
            lock (Android.Content.Res.Resources.Dimensions)
            {
                foreach (var dimen in Values("dimens").Root.Elements("dimen"))
                {
                    Android.Content.Res.Resources.Dimensions[dimensions[(string)dimen.Attribute("name")]] = Dimension(dimen.Value);
                }
            }
        }

        /// <summary>
        /// The attributes of a layout element: the app's own (res-auto) attributes carry their resource id,
        /// a resource reference is "@" and its id, a flag or enum name is its number.
        /// </summary>
        private sealed class AttributeSet : IAttributeSet
        {
            private readonly XAttribute[] _attributes;

            public AttributeSet(XElement element)
            {
                _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
            }

            public int AttributeCount => _attributes.Length;

            public string GetAttributeName(int index) => _attributes[index].Name.LocalName;

            public int GetAttributeNameResource(int index)
            {
                var attribute = _attributes[index];
                return attribute.Name.NamespaceName == AppNs
                    ? (int?)typeof(Resource.Attribute).GetField(attribute.Name.LocalName)?.GetValue(null) ?? 0
                    : 0;
            }

            public string GetAttributeValue(int index)
            {
                var attribute = _attributes[index];
                var value = attribute.Value;
                if (value.StartsWith("@", StringComparison.Ordinal) && value.Contains("/") && !value.StartsWith("@android:", StringComparison.Ordinal))
                {
                    return "@" + ResourceId(value).ToString(CultureInfo.InvariantCulture);
                }

                if (attribute.Name.NamespaceName == AppNs && AttributeValues.TryGetValue(attribute.Name.LocalName, out var names))
                {
                    return value.Split('|').Aggregate(0, (all, name) => all | names[name.Trim()]).ToString(CultureInfo.InvariantCulture);
                }

                return value;
            }
        }
    }
}
