// Stand-in for Mono.Android's Android.Util (Android is the host and is not on this machine): Log writes to
// System.Diagnostics.Trace (a host adds a listener to see it) as "D/tag: message"; IAttributeSet is what a
// layout file gives a view's constructor (the app's layout reader implements it).
using System.Diagnostics;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        private static int Write(char level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Trace.WriteLine(line);
            return line.Length;
        }
    }

    /// <summary>The attributes of one element of a layout file.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        /// <summary>The attribute's resource id (what a styleable array holds), 0 if it has none.</summary>
        int GetAttributeNameResource(int index);

        /// <summary>The value as written; a reference to a resource as "@" and its id.</summary>
        string GetAttributeValue(int index);
    }
}
