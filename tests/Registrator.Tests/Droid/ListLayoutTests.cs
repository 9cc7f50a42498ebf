using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Registrator.Droid;
using Xunit;

namespace Registrator.Tests.Droid
{
    /// <summary>
    /// The lists of the app's layouts, read as a device runs them: each MvxRecyclerView bound to "ItemsSource X" in a
    /// layout a view inflates (Resource.Layout.name in the view's source) has a row layout (local:MvxItemTemplate), unless
    /// the view sets an adapter of its own, and every source path the row binds is a public member of the item type of X
    /// on the view's view model.
    /// </summary>
    public class ListLayoutTests
    {
        private static readonly XNamespace Local = "http://schemas.android.com/apk/res-auto";
        private static readonly Assembly App = typeof(Setup).Assembly;

        [Fact]
        public void EveryList_HasRowTemplate_BindingMembersOfItsItemType()
        {
            var problems = new List<string>();
            var lists = 0;
            foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot(), "Registrator.Droid", "src"), "*.cs", SearchOption.AllDirectories))
            {
                var source = File.ReadAllText(file);
                var name = Regex.Match(source, @"namespace ([\w.]+)").Groups[1].Value + "." + Regex.Match(source, @"class (\w+)").Groups[1].Value;
                var viewModel = ViewModelOf(App.GetType(name));
                foreach (Match layout in Regex.Matches(source, @"Resource\.Layout\.(\w+)"))
                {
                    foreach (var list in Layout(layout.Groups[1].Value).Descendants().Where(e => e.Name.LocalName == "MvxRecyclerView"))
                    {
                        lists++;
                        var items = Bindings(list).FirstOrDefault(b => b.Target == "ItemsSource").Source;
                        var where = $"{layout.Groups[1].Value} (ItemsSource {items}, {name})";
                        var itemType = viewModel == null || items == null ? null : ItemType(PathType(viewModel, items));
                        var template = (string)list.Attribute(Local + "MvxItemTemplate");
                        if (itemType == null)
                            problems.Add($"{where}: no item type on {viewModel?.Name ?? "no view model"}");
                        else if (template == null && !source.Contains("SetAdapter("))
                            problems.Add($"{where}: no MvxItemTemplate and no adapter");
                        else if (template != null)
                        {
                            var row = Layout(template.Replace("@layout/", ""));
                            if (row == null)
                                problems.Add($"{where}: no layout {template}");
                            foreach (var binding in row?.DescendantsAndSelf().SelectMany(Bindings) ?? Enumerable.Empty<(string, string)>())
                            {
                                if (PathType(itemType, binding.Source) == null)
                                    problems.Add($"{where}: {template} binds {binding.Target} {binding.Source}, no public member of {itemType.Name}");
                            }
                        }
                    }
                }
            }

            Assert.True(lists > 10, $"{lists} lists found");
            Assert.True(problems.Count == 0, string.Join(Environment.NewLine, problems));
        }

        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Registrator.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>The layout as the app reads it (embedded in Registrator.Droid); null if there is none.</summary>
        private static XElement Layout(string name)
        {
            using var stream = App.GetManifestResourceStream("layout/" + name + ".xml");
            return stream == null ? null : XDocument.Load(stream).Root;
        }

        /// <summary>The generic argument of the view's base class (MvxFragment&lt;TViewModel&gt; and the like).</summary>
        private static Type ViewModelOf(Type view)
        {
            for (var t = view?.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType)
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The "Target Source" clauses of an element's local:MvxBind.</summary>
        private static IEnumerable<(string Target, string Source)> Bindings(XElement element) =>
            ((string)element.Attribute(Local + "MvxBind") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(c => c.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries))
            .Select(p => (p[0], p[1].Split(',')[0].Trim()));

        /// <summary>The type a source path reaches through public properties, fields or parameterless methods; null if a step is missing.</summary>
        private static Type PathType(Type type, string path)
        {
            foreach (var step in path.Split('.'))
            {
                type = type?.GetMember(step, BindingFlags.Public | BindingFlags.Instance).Select(m => m switch
                {
                    PropertyInfo p => p.PropertyType,
                    FieldInfo f => f.FieldType,
                    MethodInfo method when method.GetParameters().Length == 0 => method.ReturnType,
                    _ => null
                }).FirstOrDefault(t => t != null);
            }
            return type;
        }

        private static Type ItemType(Type collection) =>
            collection?.GetInterfaces().Append(collection)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
    }
}
