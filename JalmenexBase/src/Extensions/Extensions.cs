// Jalmenex.Base.Extensions: the maker's base library's helpers, written here from their callers.
using System;
using System.Globalization;
using System.IO;

namespace Jalmenex.Base.Extensions
{
    public static class DoubleExtension
    {
        public const double Epsilon = 1e-7;

        public static bool IsEqual(this double a, double b, double eps = Epsilon) => Math.Abs(a - b) < eps;
        public static bool IsNotEqual(this double a, double b, double eps = Epsilon) => !a.IsEqual(b, eps);
        public static bool IsMore(this double a, double b, double eps = Epsilon) => a > b + eps;
        public static bool IsLess(this double a, double b, double eps = Epsilon) => a < b - eps;
        public static bool IsMoreOrEqual(this double a, double b, double eps = Epsilon) => a >= b - eps;
        public static bool IsLessOrEqual(this double a, double b, double eps = Epsilon) => a <= b + eps;

        /// <summary>Fixed decimals with the invariant culture, as written to CSV and Excel files.</summary>
        public static string ToPrecisionString(this double value, int precision) =>
            value.ToString("F" + Math.Max(0, precision), CultureInfo.InvariantCulture);
    }

    public static class BitExtension
    {
        public static bool GetBit(this byte value, int index) => (value >> index & 1) != 0;
        public static bool GetBit(this int value, int index) => (value >> index & 1) != 0;
        public static int SetBit(this int value, int index, bool bit) => bit ? value | 1 << index : value & ~(1 << index);
    }

    public static class EnumExtension
    {
        /// <summary>The underlying number of an enum value.</summary>
        public static int ToInt(this Enum value) => Convert.ToInt32(value);
    }

    /// <summary>The text forms of dates and times that the project's importers parse back.</summary>
    public static class DateTimeExtension
    {
        public static string ToTimeString(this DateTime dateTime) => dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

        public static string ToDateString(this DateTime dateTime, bool withTime = false) =>
            dateTime.ToString(withTime ? "dd.MM.yyyy HH:mm:ss" : "dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>A date safe for a file name: the day alone, or the day and the time.</summary>
        public static string ToFileDateString(this DateTime dateTime, bool onlyDate = true) =>
            dateTime.ToString(onlyDate ? "yyyy-MM-dd" : "yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
    }

    public static class StreamExtension
    {
        public static byte[] ReadBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static byte[] ReadBytes(this Stream stream, long offset, SeekOrigin origin)
        {
            stream.Seek(offset, origin);
            return stream.ReadBytes();
        }

        /// <summary>The bytes a memory stream can still take, from its position up to its capacity.</summary>
        public static long RemainingCapacity(this MemoryStream stream) => stream.Capacity - stream.Position;

        /// <summary>Writes the whole stream, from its start, to a file.</summary>
        public static void SaveFile(this Stream stream, string path, FileMode mode)
        {
            using (var file = new FileStream(path, mode, FileAccess.Write))
                stream.CopyStream(file);
        }

        /// <summary>Copies the whole stream, from its start, to another stream.</summary>
        public static void CopyStream(this Stream stream, Stream destination)
        {
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
            stream.CopyTo(destination);
            destination.Flush();
        }

        /// <summary>Writes the text as UTF-8 (no byte order mark) at the stream's position.</summary>
        public static void WriteUTF8(this Stream stream, string text)
        {
            var bytes = new System.Text.UTF8Encoding(false).GetBytes(text ?? string.Empty);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
