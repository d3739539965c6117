/*
 * Declares the export and import surface. Each export and import operation comes as a blocking
 * method and a Task-returning async variant, which takes a CancellationToken, a completion
 * callback and an exception handler. Services are chosen by name. Formsets are addressed by
 * FormsetId and other stored items by Variant, and duplicates found on import are reported through
 * RestoreEventArgs handlers. IExportProcessor separately exports by ids for one service and
 * reports that service's default extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;

using Sollavo.Core.Preferences;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using IExportService = Sollavo.StorageServices.Export.IExportService<Sollavo.Runtime.Structure.Forms.Client.FormsetId, Sollavo.Runtime.Structure.Forms.Common.IFormsetDescriptor>;
using IItemExportService = Sollavo.StorageServices.Export.IExportService<Sollavo.Core.Values.Variant, Sollavo.Core.Storage.IStoredItemDescriptor>;
namespace Sollavo.StorageServices.Export
{
    public interface IExportManager
    {
        string GetDefaultExportExtension();
        void Export(string serviceName, IEnumerable<FormsetId> ids, IProgress<ExportEventArgs> progress = null);
        Task ExportAsync(string serviceName, IEnumerable<FormsetId> ids, System.Threading.CancellationToken cancellationToken, IProgress<ExportEventArgs> progress = null, Action callback = null, Action<Exception> exceptionHandler = null);
        /// <summary>
        /// Imports from files rather than from a named service, so no service name is passed.
        /// </summary>
        void Import(IEnumerable<FileInfo> files, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress);
        Task ImportAsync(IEnumerable<FileInfo> files, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress = null, Action callback = null, Action<Exception> exceptionHandler = null);
        /// <summary>
        /// Formset import from one service, limited to the given ids.
        /// </summary>
        void Import(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress);
        Task ImportAsync(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress, Action callback, Action<Exception> exceptionHandler = null);
        /// <summary>
        /// Imports a service's non-formset items, so duplicates are keyed by Variant rather than
        /// FormsetId.
        /// </summary>
        void Import(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler, IProgress<ExportEventArgs> progress);
        Task ImportAsync(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler, IProgress<ExportEventArgs> progress, Action callback, Action<Exception> exceptionHandler = null);
        /// <summary>
        /// Each tuple pairs a service name with its count.
        /// </summary>
        IEnumerable<Tuple<string, int>> GetAvailableExportCount(IList<string> serviceNames);
        /// <summary>
        /// Unlike the import count below, this returns nothing to await; the result arrives only
        /// through callback.
        /// </summary>
        void GetAvailableExportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback);
        IEnumerable<Tuple<string, int>> GetAvailableForImportCount(IList<string> serviceNames);
        Task GetAvailableForImportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback);
    }

    public interface IExportProcessor
    {
        void ProcessByIds(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, IProgress<ExportEventArgs> progress = null);

        string GetDefaultExportExtension(string serviceName);
    }
}
