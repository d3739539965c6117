/*
 * Holds the data accessor, the Raven document store, one run's progress sink and one run's
 * cancellation token. Create builds a new RestoreItemContext for each section from these shared
 * values.
 */
using System.Threading;
using Sollavo.Core;
using Sollavo.Core.Data.Accessor;
using Sollavo.ServerHost.Client.UI;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    internal class RestoreContextFactory : IRestoreContextFactory
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly global::Raven.Client.IDocumentStore _database;
        private readonly IProgressWithEvent<RestoreProgressEventArgs> _progress;
        private readonly CancellationToken _cancellationToken;

        public RestoreContextFactory(IDataAccessor dataAccessor, global::Raven.Client.IDocumentStore database, IProgressWithEvent<RestoreProgressEventArgs> progress, CancellationToken cancellationToken)
        {
            _dataAccessor = dataAccessor;
            _database = database;
            _progress = progress;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Each call returns a separate context that owns its own lazy session and bulk insert, so
        /// one restorer's writes are not flushed with another's.
        /// </summary>
        public IRestoreContext Create(SectionProgress section)
        {
            return new RestoreItemContext(_dataAccessor, _database, section, _progress, _cancellationToken);
        }
    }
}
