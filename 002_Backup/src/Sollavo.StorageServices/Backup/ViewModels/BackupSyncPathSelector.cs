/*
 * Declares a delegate that maps a remembered path to a chosen one, and a per-formset counter.
 */
using Sollavo.Core;
using Sollavo.Core.Diagnostics;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Backup.ViewModels
{
    public delegate string BackupSyncPathSelector(string rememberedPath);

    public interface ICountEfileDescriptors
    {
        int GetCount(Runtime.Structure.Forms.Client.FormsetId formsetId);
    }
}
