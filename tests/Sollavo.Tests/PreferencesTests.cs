/*
 * Tests saving preferences to an in-memory Raven store and reading
 * DocumentStorage.PreferencesSettings from the preferences through the service locator.
 * ApplicationPreferencesStorage is expected to write only AutoBackup and NetworkMode into the
 * "__Application" document. It leaves out a DevMode-marked Application key and the other values
 * that were set. The settings test takes the storage path from the first entry of
 * NetworkPathStorage. The ProcessWideServices collection keeps these tests from running in
 * parallel with others in it, since the second test replaces the global service locator.
 */
using System;
using System.IO;
using System.Linq;
using CommonServiceLocator;
using Raven.Client.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.StorageServices;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Document;
using Sollavo.StorageServices.Network;
using Sollavo.StorageServices.Raven;
using Xunit;

namespace Sollavo.Tests
{
    [Collection(ProcessWideServices.Name)]
    public class PreferencesTests
    {
        private readonly PreferenceRepository _preferences = new PreferenceRepository();

        [Fact]
        public void ApplicationPreferencesAreSavedWithoutDevModeOrOtherValues()
        {
            // A GUID in the memory URL gives each run its own store.
            var store = new DocumentStore { Url = "memory://preferences/" + Guid.NewGuid() };
            // The contract resolver is set before Initialize, so the store's conventions cover the
            // DictionaryMetadata saved and loaded below.
            store.Conventions.JsonContractResolver = new DictionaryContractResolver();
            // A persisted key marked both as an Application preference and as DevMode; the
            // assertion shows it is left out of the saved document.
            var trace = new MetadataKey { Name = "TraceQueries", PersistValue = true, Metadata = { { PreferenceMetadata.Type, "Application" }, { DevModeMetadata.DevMode, Variant.Create(true) } } };
            _preferences.Metadata[trace] = Variant.Create(true);
            _preferences.Metadata[BackupPreferences.AutoBackup] = Variant.Create(true);
            _preferences.Metadata[BackupPreferences.BackupSyncFolder] = "/srv/sync";
            // NetworkMode is false here, and the saved document is expected to keep it as false
            // rather than drop it.
            _preferences.Metadata[NetworkPreferences.NetworkMode] = Variant.Create(false);
            _preferences.Metadata[NetworkPreferences.CurrentNetworkPath] = "/srv/returns";
            _preferences.Metadata[UserPreferences.BackupAndFilesSettings] = Variant.Create(new Variant[] { "/srv/backups", "/srv/files" });

            new ApplicationPreferencesStorage(new RavenDatabase(store.Initialize())).Save(_preferences.Metadata);

            using (var session = store.OpenSession())
            {
                var saved = session.Load<DictionaryMetadata>("__Application");
                // Key names are sorted, so the order in which the storage writes them does not
                // matter.
                Assert.Equal(new[] { "AutoBackup", "NetworkMode" }, saved.Select(v => v.Key.Name).OrderBy(n => n));
                Assert.False(saved[NetworkPreferences.NetworkMode].AsBool);
            }
        }

        [Fact]
        public void SettingsReadTheStoragePathFromThePreferences()
        {
            _preferences.Metadata[NetworkPreferences.NetworkMode] = Variant.Create(true);
            // The first entry, "/srv/returns", is the selected path; "/srv/old" is only history.
            _preferences.Metadata[NetworkPreferences.NetworkPathStorage] = Variant.Create(new Variant[] { "/srv/returns", "/srv/old" });
            var locator = new TestServiceLocator();
            locator.Services[typeof(PreferenceRepository)] = _preferences;
            locator.Services[typeof(Core.Document.IPreferencesSettings)] = new PreferencesSettings();
            // This replaces the global locator provider, and the test does not put the earlier one
            // back.
            ServiceLocator.SetLocatorProvider(() => locator);

            var settings = DocumentStorage.PreferencesSettings;
            settings.Initialize();

            // Mono has no Program Files folder: its empty path starts every path, which moves under the common application data
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "srv", "returns"), settings.StoragePath);
            // the network mode comes from the client's configuration (none here), not from the preference
            Assert.False(settings.IsNetworked);
            // no registry root is configured
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, settings.InstallPath);
        }
    }
}
