/*
 * Prism event types that mark the stages of export and import, all carrying ExportEventArgs.
 * ReportProgress records the event's type as EventType so that one args class serves every stage.
 * ExportEventArgs extends BackupEventArgs with an export header and a location string.
 */
using Microsoft.Practices.Prism.Events;
using Sollavo.Core;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Export;
using Sollavo.StorageServices.Backup;

namespace Sollavo.StorageServices.Export
{
    public class ExportStartedEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ExportCompletedEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ImportStartedEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ImportCompletedEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ImportingDuplicateEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ExportItemCompletedEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class CancelExportImportEvent : CompositePresentationEvent<ExportEventArgs>
    {
    }

    public class ExportEventArgs : BackupEventArgs
    {
        public IExportHeader Header { get; set; }
        public string ExportLocation { get; set; }
    }
}
