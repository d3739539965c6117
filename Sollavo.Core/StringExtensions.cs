/*
 * Extension wrappers that let string's static helpers be called on an instance; as extension
 * methods they also run on a null reference. Also a filter that strips characters the platform
 * forbids in file names.
 */
using System.IO;
using System.Linq;

namespace Sollavo
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string RemoveInvalidFileNameCharacters(this string value)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Keeps the remaining characters in order, so "a/b" becomes "ab"; a null value throws
            // here.
            return new string(value.Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
