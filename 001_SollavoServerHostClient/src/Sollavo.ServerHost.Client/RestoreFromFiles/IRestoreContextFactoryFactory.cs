/*
 * Creates a context factory from a progress reporter for restore events and a cancellation token.
 */
using System.Threading;
using Sollavo.ServerHost.Client.UI;
using Sollavo.Core;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public interface IRestoreContextFactoryFactory
    {
        IRestoreContextFactory Create(IProgressWithEvent<RestoreProgressEventArgs> progress, CancellationToken token);
    }
}
