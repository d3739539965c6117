/*
 * Runs an import for one named service, selecting items by name, by FormsetId, or with no
 * selection at all. In the last case duplicates are keyed by Variant. Duplicates go to an optional
 * RestoreEventArgs handler and progress goes to an optional IProgress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;

namespace Sollavo.StorageServices.Export
{
    public interface IImportProcessor
    {
        void ProcessByName(string serviceName, IEnumerable<string> names, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null);
        void ProcessByName(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null);

        void ProcessByName(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler = null, IProgress<ExportEventArgs> progress = null);
    }
}
