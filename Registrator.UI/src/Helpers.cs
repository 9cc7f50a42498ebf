using System.Text.RegularExpressions;

namespace Registrator.UI
{
    /// <summary>
    /// Sort keys for names shown in the lists.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Pads every run of digits with leading zeros, so that an ordinal sort puts "M2" before "M10".
        /// </summary>
        public static string PadNumbers(this string input)
        {
            return Regex.Replace(input, "[0-9]+", match => match.Value.PadLeft(10, '0'));
        }
    }
}
