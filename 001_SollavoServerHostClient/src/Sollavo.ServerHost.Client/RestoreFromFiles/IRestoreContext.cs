/*
 * Gives a restore step cancellation checks, id lookup by prefix, typed loading and storing by
 * string id, and progress reports; being disposable, its owner must release it after use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public interface IRestoreContext : IDisposable
    {
        void ThrowIfCancellationRequested();

        Task<IEnumerable<String>> GetIdsStartingWithAsync(string idPrefix);
        Task<T> LoadData<T>(string id);
        Task<T> LoadDocument<T>(string id);
        /// <summary>
        /// With params, callers can pass ids singly or as an array.
        /// </summary>
        Task<T[]> LoadDocuments<T>(params string[] ids);
        Task Store<T>(T document, string id);

        void ReportStarted();
        void ReportComplete();
        void ReportTotalItems(int count);
        void ReportItemSkipped();
        void ReportItemComplete();
        void ReportCancelled();
        void ReportError();

    }
}
