using System;
using System.Collections.Generic;

namespace Sollavo.StorageServices.Backup
{
    /// <summary>
    /// Reports per-service counts for what still needs backing up and what can already be restored.
    /// Each result pairs a service name with its count.
    /// </summary>
    public interface IBackupCountingService
    {
        /// <summary> Returns the count of items that need backed up for each service. </summary>
        /// <param name="serviceNames">List of services.</param>
        /// <returns> A enumerable of a Tuple containing the service's Name and the count that needs backed up.</returns>
        IEnumerable<Tuple<string, int>> NeedsBackupCount(IList<string> serviceNames);

        /// <summary> Returns the count of items that are backed for each service. </summary>
        /// <param name="serviceNames">List of services.</param>
        /// <returns> A enumerable of a Tuple containing the service's Name and the count that are backed up.</returns>
        IEnumerable<Tuple<string, int>> AvailableForRestoreCount(IList<string> serviceNames);
    }
}
