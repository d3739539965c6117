/*
 * Exported through MEF. It keeps the imported data accessor and document store and, for each
 * restore run, combines them with that run's progress sink and cancellation token into a
 * RestoreContextFactory.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Raven.Client;
using Sollavo.Core;
using Sollavo.Core.Data.Accessor;
using Sollavo.ServerHost.Client.UI;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    [Export(typeof(IRestoreContextFactoryFactory))]
    internal class RestorerContextFactoryFactory : IRestoreContextFactoryFactory
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly IDocumentStore _database;

        [ImportingConstructor]
        public RestorerContextFactoryFactory(IDataAccessor dataAccessor, IDocumentStore database)
        {
            _dataAccessor = dataAccessor;
            _database = database;
        }

        /// <summary>
        /// DatabaseRestoreService calls this once per run inside its background task.
        /// </summary>
        public IRestoreContextFactory Create(IProgressWithEvent<RestoreProgressEventArgs> progress, CancellationToken token)
        {
            return new RestoreContextFactory(_dataAccessor, _database, progress, token);
        }
    }
}
