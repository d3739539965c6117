/*
 * Reads a header and returns the given default when the header is absent (the indexer yields null)
 * or empty.
 */
using System.Net;

namespace Sollavo
{
    public static class WebHeaderCollectionExtensions
    {
        public static string GetValueAsString(this WebHeaderCollection headers, string name, string defaultValue)
        {
            var value = headers[name];
            return value.IsNullOrEmpty() ? defaultValue : value;
        }
    }
}
