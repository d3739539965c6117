/*
 * Returns the MD5 hash of a byte array as lowercase hex. The 16 hash bytes become 32 characters.
 */
using System.Linq;
using System.Security.Cryptography;

namespace Sollavo.Core.Data.Accessor
{
    public static class HashGenerator
    {
        public static string GetHash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }
    }
}
