/*
 * Names a folder and lists its top-level files ending in OutputExtension, reading them fresh from
 * disk each time Containers is enumerated.
 */
using System.Collections.Generic;
using System.IO;

namespace Sollavo.Core.Storage.Zip
{
    public class ZipContainerContext
    {
        public ZipContainerContext(string path)
        {
            Folder = path;
        }

        public string Folder { get; private set; }

        public string OutputExtension { get; set; }

        public IEnumerable<string> Containers
        {
            get { return Directory.EnumerateFiles(Folder, "*" + OutputExtension); }
        }
    }
}
