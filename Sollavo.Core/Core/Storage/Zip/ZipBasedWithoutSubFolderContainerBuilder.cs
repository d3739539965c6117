/*
 * Stores a flat map of entry names to bytes as one zip file, and reads such a file back into a
 * map.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Sollavo.Core.Storage.Zip
{
    public class ZipBasedWithoutSubFolderContainerBuilder : IContainerBuilder
    {
        public ZipBasedWithoutSubFolderContainerBuilder(bool useEncryption)
        {
        }

        public string OutputExtension { get; set; }

        public void Write(string folder, string name, IDictionary<string, byte[]> entries)
        {
            // File.Create overwrites an existing file; the file name is the name plus
            // OutputExtension, so a null extension leaves the bare name.
            using (var archive = new ZipArchive(File.Create(Path.Combine(folder, name + OutputExtension)), ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (var stream = archive.CreateEntry(entry.Key).Open())
                    {
                        // Each byte array is written whole as one entry named by its key.
                        stream.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
            }
        }

        public IDictionary<string, byte[]> Read(string path)
        {
            using (var archive = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                // ToDictionary runs eagerly, so every entry is read before the archive is
                // disposed; two entries with the same full name make it throw.
                return archive.Entries.ToDictionary(e => e.FullName, e =>
                {
                    using (var stream = e.Open())
                    using (var content = new MemoryStream())
                    {
                        stream.CopyTo(content);
                        return content.ToArray();
                    }
                });
            }
        }
    }
}
