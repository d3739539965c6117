using Sollavo.Core.Values;
using Sollavo.ServerHost.Client.Configuration;

namespace Sollavo.StorageServices.Backup
{
    /// <summary>
    /// Allows for checking if the Backup Path
    /// contains variables that require resolving and an additional resolve method.
    /// </summary>
    public interface IBackupPathResolver
    {
        /// <summary>
        ///   Checks for any strings that may need resolving.
        /// </summary>
        bool RequiresResolving(string path);

        /// <summary>
        /// Returns the path resolved.
        /// </summary>
        string Resolve(string path);
    }
}
