/*
 * Carries an export progress reporter alongside formset in/out event data, and lets any holder of
 * such data report a location description for the span of a scoped block. ReportExportProgress
 * reports the description at once and returns a disposable that reports an empty location when
 * disposed, so a using block brackets the work. For event args that are not the export subtype it
 * reports nothing and hands back an empty disposable.
 */
using System;
using Sollavo.Core;
using Sollavo.Core.Metadata;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Forms.StoredFormset.Storage;
using Sollavo.Runtime.Backup.Structure;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Data;
using System.Reactive.Disposables;

namespace Sollavo.StorageServices.Export
{
    using Sollavo.Runtime.Backup.Forms.StoredFormset.Storage;
    using Sollavo.Runtime.Structure.Forms.Client;
    using Sollavo.Runtime.Structure.Forms.Data;

    public class ExportFormsetInOutEventArgs : FormsetInOutEventArgs
    {
        public IProgressWithEvent<ExportEventArgs> EventProgress { get; private set; }

        /// <summary>
        /// actualId and type default to null and Export and go to the base unchanged; only the
        /// progress reporter is kept here.
        /// </summary>
        public ExportFormsetInOutEventArgs(IFormsetData formsetData, FormsetId formsetId, IProgressWithEvent<ExportEventArgs> eventProgress, FormsetId actualId = null, FormsetInOutType type = FormsetInOutType.Export) : 
            base(formsetData, formsetId, actualId, type)
        {
            EventProgress = eventProgress;
        }
    }

    public static class FormsetInOutEventArgsExtensions
    {
        public static IDisposable ReportExportProgress(this FormsetInOutEventArgs args, string description)
        {
            // Plain FormsetInOutEventArgs have no progress reporter, so the cast yields null and
            // the caller gets a disposable that does nothing.
            var exportArgs = args as ExportFormsetInOutEventArgs;
            if (exportArgs == null)
            {
                return Disposable.Empty;
            }

            exportArgs.EventProgress.Report(
                new ExportEventArgs()
                {
                    Action = ServiceAction.Import,
                    ProcessName = "UpdateLocation",
                    Location = description
                });

            // Disposing the returned object reports an empty Location, which clears the
            // description shown by the first report.
            return Disposable.Create(
                () =>
                {
                    exportArgs.EventProgress.Report(
                        new ExportEventArgs()
                        {
                            Action = ServiceAction.Import,
                            ProcessName = "UpdateLocation",
                            Location = ""
                        });
                });
        }
    }
}
