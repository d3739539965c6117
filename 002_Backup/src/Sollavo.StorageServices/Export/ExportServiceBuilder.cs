/*
 * Builds the formset export service for a target folder from the preferences. It reads the export
 * extension, sets up a zip container context and a zip container builder with encryption off, and
 * creates a formset repository over them. It then wraps that repository in a backup service set to
 * the Export direction and exposes the result as an item export service. GetExportService is
 * exported as a factory delegate and rebuilds all of this on every call, using the current export
 * location preference.
 */
using System;
using System.ComponentModel.Composition;
using Unity;
using Sollavo.Core.Preferences;
using Sollavo.Core.Storage.Zip;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Forms.StoredFormset.Storage;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.StoredFormset.Storage;

namespace Sollavo.StorageServices.Export
{
    [Export(typeof(IExportServiceBuilder))]
    public class ExportServiceBuilder : IExportServiceBuilder
    {
        private readonly IUnityContainer _container;
        private readonly IFormsetEnvironment _formsetServerHost;
        /// <summary>
        /// Matches the formset service name used by ExportManager and ExportProgressViewModel.
        /// </summary>
        private const string ServiceName = "ExportFormsets";
        private readonly PreferenceRepository _preferences;

        [ImportingConstructor]
        public ExportServiceBuilder(IUnityContainer container,
                                   IFormsetEnvironment formsetServerHost,
                                   PreferenceRepository preferences)
        {
            _container = container;
            _formsetServerHost = formsetServerHost;
            _preferences = preferences;
        }

        /// <summary>
        /// Exported to MEF as a Func factory, so each call rebuilds the service from the export
        /// location in effect at that moment. ExportManager's file-group import changes that
        /// preference before importing.
        /// </summary>
        [Export(typeof(Func<IExportService<FormsetId, IFormsetDescriptor>>))]
        public IExportService<FormsetId, IFormsetDescriptor> GetExportService()
        {
            Build(_preferences.GetExportLocation());
            return ExportService;
        }

        /// <summary>
        /// Holds the most recently built service. It is null until Build or GetExportService has
        /// run, and it is replaced on every build.
        /// </summary>
        public IExportService<FormsetId, IFormsetDescriptor> ExportService { get; private set; }

        public void Build(string configuration)
        {
            // The extension is read once and then given to the context, the container builder and
            // the item service alike.
            var outputExtension = _preferences.GetExportExtension();

            var containerContext = new ZipContainerContext(configuration)
            {
                OutputExtension = outputExtension,
            };
            var containerBuilder = new ZipBasedWithoutSubFolderContainerBuilder(useEncryption: false)
            {
                OutputExtension = outputExtension,
            };
            // The container builder is passed twice, filling two parameters of the factory.
            var repository = FormsetRepositoryFactory.Create(containerContext,
                                                          _formsetServerHost.FormsetDataFactory,
                                                          containerBuilder,
                                                          containerBuilder);

            var exportService = new ClientStoredFormsetBackupService(ServiceName,
                                                                     new BackupServiceConfiguration(1) { UseVersionedId = false, SkipVersioningCheck = true },
                                                                     _formsetServerHost.StoredFormsetRepository,
                                                                     repository,
                                                                     FormsetInOutType.Export);

            // The item service keeps the service name, target folder and extension alongside the
            // backup service it wraps.
            ExportService = new ItemExportService<FormsetId, IFormsetDescriptor>(exportService,
                                                                                                        ServiceName,
                                                                                                        configuration,
                                                                                                        outputExtension);
        }
    }
}
