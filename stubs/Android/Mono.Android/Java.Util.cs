// Stand-in for Mono.Android's Java.Util and Java.Util.Zip (Android is the host and is not on this machine):
// ArrayList and IEnumeration as the code calls them. Java.Util.Zip is only named in a using line.
using System.Collections.Generic;

namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }

    internal sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        private readonly IEnumerator<Java.Lang.Object> items;
        private bool hasNext;

        internal Enumeration(IEnumerable<Java.Lang.Object> items)
        {
            this.items = items.GetEnumerator();
            hasNext = this.items.MoveNext();
        }

        public bool HasMoreElements => hasNext;

        public Java.Lang.Object NextElement()
        {
            if (!hasNext)
            {
                throw new NoSuchElementException();
            }

            var current = items.Current;
            hasNext = items.MoveNext();
            return current;
        }
    }

    public class NoSuchElementException : Java.Lang.RuntimeException
    {
    }

    public class ArrayList : Java.Lang.Object
    {
        private readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();

        public int Size() => items.Count;

        public bool Add(Java.Lang.Object item)
        {
            items.Add(item);
            return true;
        }

        public void Clear() => items.Clear();

        internal IReadOnlyList<Java.Lang.Object> Items => items;
    }
}

namespace Java.Util.Zip
{
    // Named only in a using line of the project's code; nothing of java.util.zip is called.
    internal static class NamespaceMarker
    {
    }
}
