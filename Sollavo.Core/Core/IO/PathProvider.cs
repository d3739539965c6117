/*
 * Maps a PathDescriptor to a directory below a fixed root.
 */
using System.IO;

namespace Sollavo.Core.IO
{
    public class PathProvider
    {
        private readonly string _rootPath;

        public PathProvider(string rootPath)
        {
            _rootPath = rootPath;
        }

        public DirectoryInfo GetPath(PathDescriptor descriptor)
        {
            // Builds root, classification and name, joined with the platform separator, so root
            // "R" with Environment and "Dev" gives R/Environment/Dev; nothing is created on disk.
            return new DirectoryInfo(Path.Combine(_rootPath, descriptor.Classification.ToString(), descriptor.Name));
        }
    }
}
