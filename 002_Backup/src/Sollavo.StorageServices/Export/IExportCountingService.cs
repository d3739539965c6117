using System;
using System.Collections.Generic;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// This mirrors the backup counting service. Each result pairs a service name with its count of
    /// exportable or importable items.
    /// </summary>
    public interface IExportCountingService
    {
        /// <summary> Returns the count of items that can be backed up for each service. </summary>
        /// <param name="serviceNames">List of services.</param>
        /// <returns><c>IEnumerable</c> of a <c>Tuple</c> containing the service's Name and the count that can be exported.</returns>
        IEnumerable<Tuple<string, int>> AvailableForExportCount(IList<string> serviceNames);

        /// <summary> Returns the count of items that are available to be restored for each service. </summary>
        /// <param name="serviceNames">List of services.</param>
        /// <returns><c>IEnumerable</c> of a <c>Tuple</c> containing the service's Name and the count that can be restored.</returns>
        IEnumerable<Tuple<string, int>> AvailableForImportCount(IList<string> serviceNames);
    }
}
