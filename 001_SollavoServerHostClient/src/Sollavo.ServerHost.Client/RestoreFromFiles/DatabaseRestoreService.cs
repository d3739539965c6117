/*
 * Runs a restore from files across a set of restorers imported through MEF. At construction the
 * restorers are grouped into dependency waves. StartRestore builds a progress view model with one
 * section per restorer, starts the work on a background task, and then blocks on a modal progress
 * dialog. The background work takes a named lock and runs every restorer one after another, wave
 * by wave, each with its own disposable context, then reports the overall outcome. Errors in one
 * restorer are reported against its section and do not stop later restorers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Sollavo.Core;
using Sollavo.Core.Diagnostics;
using Sollavo.Core.Document;
using Sollavo.ServerHost.Client.Configuration;
using Sollavo.ServerHost.Client.UI;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    [Export(typeof(IDatabaseRestoreService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DatabaseRestoreService : IDatabaseRestoreService
    {
        private readonly ILog _log = LogFactory.GetCurrentClassLogger();

        /// <summary>
        /// Each inner sequence is one wave; a wave holds only restorers whose DependsOn entries are
        /// all generated by earlier waves.
        /// </summary>
        private readonly IEnumerable<IEnumerable<IRestorer>> _databaseRestorers;
        private readonly IRestoreContextFactoryFactory _contextFactoryFactory;

        [ImportingConstructor]
        public DatabaseRestoreService([ImportMany]IEnumerable<IRestorer> databaseRestorers, IRestoreContextFactoryFactory contextFactoryFactory)
        {
            // Ordering happens in the constructor, so an unresolvable dependency set makes
            // construction itself throw.
            _databaseRestorers = OrderRestorers(databaseRestorers);
            _contextFactoryFactory = contextFactoryFactory;
        }

        /// <summary>
        /// Builds the waves by repeated passes. For example, A generates "x", B depends on "x" and
        /// C depends on nothing: pass one picks A and C, sorted by UiOrder, and adds "x" to the
        /// generated list; pass two picks B. A cycle, or a dependency that no restorer generates,
        /// leaves a pass with nothing ready, and the method throws.
        /// </summary>
        private static IEnumerable<IEnumerable<IRestorer>> OrderRestorers(IEnumerable<IRestorer> restorers)
        {
            var result = new List<IEnumerable<IRestorer>>();

            var generatedDocuments = new List<string>();
            var remainingRestorers = restorers.ToList();

            while (remainingRestorers.Count != 0)
            {
                var readyRestorers = remainingRestorers
                    .Where(restorer => restorer.DependsOn.Length == 0 || restorer.DependsOn.All(generatedDocuments.Contains))
                    .OrderBy(r => r.UiOrder)
                    .ToList();

                if (readyRestorers.Count == 0)
                {
                    throw new Exception("Could not resolve all dependencies for restorers");
                }

                foreach (var readyRestorer in readyRestorers)
                {
                    // Removing the restorer keeps it out of later passes, and adding its Generates
                    // entries unblocks restorers that depend on them in the next pass.
                    remainingRestorers.Remove(readyRestorer);
                    generatedDocuments.AddRange(readyRestorer.Generates);
                }

                result.Add(readyRestorers);
            }

            return result;
        }

        public void StartRestore()
        {
            // Create our progress view model before showing our progress dialog so that we can pass it in.
            var progressViewModel = new DatabaseRestorerProgressViewModel(_databaseRestorers.SelectMany(g => g.Select(r => r.Section)));
            
            var progressDialog = new ProgressDialog<RestoreProgressEventArgs>(progressViewModel)
            {
                Owner = WindowHelper.GetCurrentActiveWindow(Application.Current)
            };

            // This will launch the async task to do our restore (non-blocking)
            RestoreAsync(progressViewModel.EventProgress, progressViewModel.Token);

            // This is a blocking call. So will show and hide the progress dialog.
            progressDialog.ShowDialog();
        }

        private void RestoreAsync(IProgressWithEvent<RestoreProgressEventArgs> progress, CancellationToken cancellationToken)
        {
            // Started is reported on the calling thread before the task is queued.
            progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.Started));

            Task.Run(async () =>
            {
                var contextFactory = _contextFactoryFactory.Create(progress, cancellationToken);

                try
                {
                    // A null lock means another holder has it. Failed is reported, and the return
                    // exits the task without running any restorer.
                    using (var serviceLock = LockingService.Current.AcquireLock("RestoreDatabaseFromFiles", "Doing critical operation"))
                    {
                        if (serviceLock == null)
                        {
                            progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.Failed));
                            return;
                        }

                        foreach (var orderedRestorers in _databaseRestorers)
                        {
                            foreach (var restorer in orderedRestorers)
                            {
                                // Disposing the context after each restorer releases any session
                                // or bulk insert the restorer opened.
                                using (var context = contextFactory.Create(restorer.Section))
                                {
                                    await SafeRestoreAsync(restorer, context);
                                }
                            }
                        }
                    }

                    // The outcome depends on the token rather than on exceptions, because
                    // SafeRestoreAsync absorbs cancellation per restorer. Any cancel request
                    // therefore ends the run as Aborted.
                    progress.Report(new RestoreProgressEventArgs(cancellationToken.IsCancellationRequested ? RestoreProgressEventType.Aborted : RestoreProgressEventType.Completed));
                }
                catch (Exception ex)
                {
                    _log.WarnException("Database Restorer Service", ex);
                    progress.Report(new RestoreProgressEventArgs(RestoreProgressEventType.Failed));
                }
            });
        }

        /// <summary>
        /// Wraps one restorer so that it never throws. Started comes first. ReportComplete then
        /// runs inside the same try, so a failed flush or save in the context is reported as Failed
        /// rather than Completed. Cancellation maps to Canceled, and any other error is logged and
        /// mapped to Failed.
        /// </summary>
        private async Task SafeRestoreAsync(IRestorer restorer, IRestoreContext context)
        {
            try
            {
                context.ReportStarted();

                await restorer.RestoreAsync(context);

                context.ReportComplete();
            }
            catch (OperationCanceledException)
            {
                context.ReportCancelled();
            }
            catch (Exception ex)
            {
                _log.WarnException("Database Restorer", ex);
                context.ReportError();
            }
        }
    }
}
