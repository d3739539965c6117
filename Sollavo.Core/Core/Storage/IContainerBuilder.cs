/*
 * Writes named byte entries into a container in a folder, and reads a container's entries back by
 * path.
 */
using System.Collections.Generic;

namespace Sollavo.Core.Storage
{
    public interface IContainerBuilder
    {
        void Write(string folder, string name, IDictionary<string, byte[]> entries);

        IDictionary<string, byte[]> Read(string path);
    }
}
