using System.ComponentModel;
using System.Threading.Tasks;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.BackupRestore
{
    /// <summary>
    /// Restore counterpart of IBackupProvider. It has the same Name, Section and IsSelected, plus a
    /// CanRestore gate and a manifest picked from an IRestoreInfoProvider.
    /// </summary>
    public interface IRestoreProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the targeted storage engine or service.
        /// </summary>
        string Name { get; }

        bool CanRestore { get; }
        /// <summary>
        /// Gets the <see cref="SectionProgress"/> instance which can be bound in the UI to show
        /// progress of a requested backup or restore operation.
        /// </summary>
        SectionProgress Section { get; }

        /// <summary>
        /// RestoreManifest.FromBackup turns this result into a restore job.
        /// </summary>
        Task<BackupManifest> GetManifestToRestoreAsync();

        Task SetRestoreInfoProvider(IRestoreInfoProvider restoreInfoProvider);

        /// <summary>
        /// Gets or sets a value indicating whether this data engine will be included in a backup 
        /// operation.  This property is to be bound to a two-state UI menu option, such as a checkbox,
        /// when providing a "managed UI" for the backup/restore operations.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
