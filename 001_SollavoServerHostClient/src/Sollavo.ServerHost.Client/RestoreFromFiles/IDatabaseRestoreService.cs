/*
 * Declares a parameterless, synchronous entry point that begins a database restore.
 */
namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public interface IDatabaseRestoreService
    {
        void StartRestore();
    }
}
