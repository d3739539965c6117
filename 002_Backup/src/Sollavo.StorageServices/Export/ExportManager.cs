/*
 * Coordinates formset export and import by handing the work to an injected export processor and
 * import processor, and routes each operation through one shared executor. The synchronous methods
 * run their work through ExecuteSynchronizedAction. The Async variants wrap the same calls in an
 * action passed to StartTask, along with the caller's cancellation token and optional exception
 * handler, and invoke the optional callback only after processing returns. File-based imports
 * group files by directory, store each directory as the export location preference, and then
 * import that group by name under the fixed formset service name. Count queries are passed to an
 * imported counting service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Sollavo.Core;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Client;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// MEF registers this class as the IExportManager. The [Import] fields and properties are
    /// filled after the importing constructor runs, so they are still null inside the constructor.
    /// </summary>
    [Export(typeof(IExportManager))]
    public class ExportManager : IExportManager
    {
        /// <summary>
        /// Used for the default extension and for file-based imports. It matches the service name
        /// that ExportServiceBuilder gives the service it builds.
        /// </summary>
        private const string FormsetExportServiceName = "ExportFormsets";

        /// <summary>
        /// Every export and import path in this class goes through this single executor, which
        /// Dispose releases.
        /// </summary>
        private readonly SynchronizedActionExecutor Executor = new SynchronizedActionExecutor();
        private readonly IUnityContainer _container;
        private readonly PreferenceRepository _preferences;

        [Import]
        private IExportProcessor _exportProcessor;

        [Import]
        private IImportProcessor _importProcessor;

        [ImportingConstructor]
        public ExportManager(IUnityContainer container)
        {
            _container = container;
            // Resolved once from the Unity container. The private file-group Import writes the
            // export location into this repository's metadata.
            _preferences = _container.Resolve<PreferenceRepository>();
        }

        [Import]
        public IItemExportServiceProvider ItemServiceProvider { get; set; }

        public string GetDefaultExportExtension()
        {
            // Asks the processor for the extension of the service registered under the formset
            // name. The processor returns an empty string when no service matches.
            return _exportProcessor.GetDefaultExportExtension(FormsetExportServiceName);
        }

        public void Export(string serviceName, IEnumerable<FormsetId> ids, IProgress<ExportEventArgs> progress)
        {
            // Passes CancellationToken.None to the processor, so this overload offers no way to
            // cancel the export once it has started.
            Executor.ExecuteSynchronizedAction(() =>
                                                   {
                                                       _exportProcessor.ProcessByIds(serviceName, ids, CancellationToken.None, progress);
                                                   });
        }

        public Task ExportAsync(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, IProgress<ExportEventArgs> progress = null, Action callback = null, Action<Exception> exceptionHandler = null)
        {
            // The callback runs only if ProcessByIds returns without throwing. If it throws, the
            // callback is skipped and the exception goes to StartTask and the optional
            // exceptionHandler.
            Action action = () =>
                                {
                                    _exportProcessor.ProcessByIds(serviceName, ids, cancellationToken, progress);
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                };
            return Executor.StartTask(action, cancellationToken, exceptionHandler);
        }

        public void Import(IEnumerable<FileInfo> files, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress)
        {
            // Each directory group is imported in its own executor call, in ascending
            // directory-name order. For example, files a\x, b\y and a\z become two calls: one for
            // a with x and z, then one for b.
            OrderAndGroupFiles(files).ForEach(g =>
                Executor.ExecuteSynchronizedAction(() =>
                                                       {
                                                           Import(g.Key, g.AsEnumerable().Select(fi => fi.FullName), CancellationToken.None, duplicateHandler, progress);
                                                       }));
        }

        public Task ImportAsync(IEnumerable<FileInfo> files, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress, Action callback, Action<Exception> exceptionHandler = null)
        {
            Action action = () =>
                                {
                                    // Unlike the synchronous overload, all groups run inside one
                                    // started task, in directory order, and share the caller's
                                    // token.
                                    OrderAndGroupFiles(files).ForEach(g =>
                                       Import(g.Key, g.AsEnumerable().Select(fi => fi.FullName), cancellationToken, duplicateHandler, progress));
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                };
            return Executor.StartTask(action, cancellationToken, exceptionHandler);
        }

        private static IEnumerable<IGrouping<string, FileInfo>> OrderAndGroupFiles(IEnumerable<FileInfo> files)
        {
            // Groups by DirectoryName and sorts the groups by that key. Files within a group keep
            // their input order.
            return files.GroupBy(f => f.DirectoryName).OrderBy(k => k.Key);
        }

        private void Import(string configuration, IEnumerable<string> names, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress)
        {
            // Overwrites the persisted export location with the group's directory before
            // processing, and leaves it set afterwards. ExportServiceBuilder.GetExportService
            // builds its service from this same preference.
            _preferences.Metadata[ExportPreferences.ExportLocation] = configuration;
            _importProcessor.ProcessByName(FormsetExportServiceName, names, cancellationToken, duplicateHandler, progress);
        }

        [Import]
        public IExportCountingService CountingService { get; set; }

        public IEnumerable<Tuple<string, int>> GetAvailableExportCount(IList<string> serviceNames)
        {
            // Returns the counting service's per-name results unchanged.
            return CountingService.AvailableForExportCount(serviceNames);
        }

        public void Import(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress)
        {
            // Imports the given ids through the named service directly. It neither touches the
            // export location preference nor goes through the executor.
            _importProcessor.ProcessByName(serviceName, ids, cancellationToken, duplicateHandler, progress);
        }

        public Task ImportAsync(string serviceName, IEnumerable<FormsetId> ids, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<FormsetId>> duplicateHandler, IProgress<ExportEventArgs> progress, Action callback,
                                Action<Exception> exceptionHandler = null)
        {
            Action action = () =>
                                {
                                    Import(serviceName, ids, cancellationToken, duplicateHandler, progress);
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                };
            return Executor.StartTask(action, cancellationToken, exceptionHandler);
        }

        public void Import(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler, IProgress<ExportEventArgs> progress)
        {
            // This overload takes no ids, and its duplicate handler is typed on Variant rather
            // than FormsetId.
            _importProcessor.ProcessByName(serviceName, cancellationToken, duplicateHandler, progress);
        }

        public Task ImportAsync(string serviceName, CancellationToken cancellationToken, EventHandler<RestoreEventArgs<Variant>> duplicateHandler, IProgress<ExportEventArgs> progress, Action callback,
                                Action<Exception> exceptionHandler = null)
        {
            Action action = () =>
                                {
                                    Import(serviceName, cancellationToken, duplicateHandler, progress);
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                };
            return Executor.StartTask(action, cancellationToken, exceptionHandler);
        }

        public void GetAvailableExportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
        {
            // A null names list or callback makes this a silent no-op. Otherwise the count runs in
            // a new task that is not returned, so callers learn of completion only through the
            // callback.
            if (serviceNames == null || callback == null)
            {
                return;
            }
            Task.Factory.StartNew(() => callback(GetAvailableExportCount(serviceNames)));
        }

        public IEnumerable<Tuple<string, int>> GetAvailableForImportCount(IList<string> serviceNames)
        {
            return CountingService.AvailableForImportCount(serviceNames);
        }

        public Task GetAvailableForImportCountAsync(IList<string> serviceNames, Action<IEnumerable<Tuple<string, int>>> callback)
        {
            // Unlike the export variant, this also checks CountingService, and it returns null
            // instead of a Task when any check fails. Callers must therefore test for null before
            // waiting on the result.
            if (serviceNames == null || callback == null || CountingService == null)
            {
                return null;
            }
            return Task.Factory.StartNew(() => callback(CountingService.AvailableForImportCount(serviceNames)));
        }

        public void Dispose()
        {
            // Only the executor is disposed here.
            if (Executor != null)
            {
                Executor.Dispose();
            }
        }
    }
}
