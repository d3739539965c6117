/*
 * Exports formsets by id, yielding for each a tuple of its id, a string and a memory stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using Sollavo.Runtime.Structure.Forms.Client;

namespace Sollavo.StorageServices.Export
{
    public interface IFormsetToStreamExporter
    {
        IEnumerable<Tuple<FormsetId, string, MemoryStream>> Export(IEnumerable<FormsetId> ids);
    }
}
