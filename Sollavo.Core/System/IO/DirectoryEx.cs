/*
 * Extension form of Directory.Exists for a path string.
 */
namespace System.IO
{
    public static class DirectoryEx
    {
        public static bool SafeExists(this string path)
        {
            return Directory.Exists(path);
        }
    }
}
