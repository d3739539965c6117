/*
 * Settings contract: a networked flag, storage and install paths, and an Initialize call.
 */
namespace Sollavo.Core.Document
{
    public interface IPreferencesSettings
    {
        void Initialize();

        bool IsNetworked { get; set; }

        string StoragePath { get; set; }

        string InstallPath { get; set; }
    }
}
