/*
 * Exports formsets as in-memory streams by running a zip-based backup service into a private temp
 * directory, then reading each produced file back and deleting it. The constructor only picks the
 * directory name. Build runs lazily on the first non-empty Export: it creates the directory and
 * wires the container builder, repository, backup service and ItemExportService. Export matches
 * the written files to ids by name, and Dispose removes the directory with anything left in it. An
 * extension method narrows this to a single formset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using Sollavo.Core;
using Sollavo.Core.Preferences;
using Sollavo.Core.Storage.Zip;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Forms.StoredFormset.Storage;
using Sollavo.Runtime.Export;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Data;
using Sollavo.Runtime.Structure.Forms.StoredFormset;
using Sollavo.Runtime.Structure.Forms.StoredFormset.Storage;


namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// Exports a set of Formsets into a stream
    /// </summary>
    public class FormsetToStreamExporter : IFormsetToStreamExporter
    {
        /// <summary>
        /// Unique name under the system temp folder; the directory itself exists only after the
        /// first Export triggers Build.
        /// </summary>
        private readonly string _exportPath;
        private const string ServiceName = "ExportFormsetsToStream";
        private readonly Lazy<IExportService<FormsetId, IFormsetDescriptor>> _exportService;

        public FormsetToStreamExporter(IFormsetDataFactory formsetDataFactory,
            IStoredFormsetRepository storedFormsetRepository, PreferenceRepository preferences)
        {
            // Preferences are not checked here and are only read inside Build for the file
            // extension.
            if (formsetDataFactory == null)
                throw new ArgumentNullException("formsetDataFactory", "formsetDataFactory is null.");
            if (storedFormsetRepository == null)
                throw new ArgumentNullException("storedFormsetRepository", "storedFormsetRepository is null.");

            _exportPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _exportService = new Lazy<IExportService<FormsetId, IFormsetDescriptor>>(() =>
                Build(_exportPath, formsetDataFactory, storedFormsetRepository, preferences));
        }

        /// <summary>
        /// Export the set of Formset Ids as disk-based files 
        /// and return the result as in-memory streams with the 
        /// file names, removing the exported files.
        /// </summary>
        /// <param name="ids">The Formset Ids to be exported.</param>
        /// <returns>The set of Formsets exported as Id/File/Stream tuples.</returns>
        public IEnumerable<Tuple<FormsetId, string, MemoryStream>> Export(IEnumerable<FormsetId> ids)
        {
            // Null or empty input returns before the lazy service is built, so no directory is
            // created.
            if (ids == null || ids.IsEmpty())
                return Enumerable.Empty<Tuple<FormsetId, string, MemoryStream>>();

            _exportService.Value.Export(ids);
            // Lists everything in the directory, including files from earlier calls whose results
            // were never enumerated.
            var files = Directory.GetFiles(_exportPath);

            // A file is paired with every id whose string appears in its name without extension,
            // so one id can yield several tuples. As a query, it reads and deletes files only as
            // the caller enumerates it. Each file's bytes are copied into a read-only MemoryStream
            // before the Do step deletes the file.
            return (from id in ids
                    from file in files
                    where Path.GetFileNameWithoutExtension(file).Contains(id.ToString())
                    select new {id, file, stream = new MemoryStream(File.ReadAllBytes(file), false)})
                .Do(item => File.Delete(item.file))
                .Select(item => Tuple.Create(item.id, Path.GetFileName(item.file), item.stream));
        }

        /// <summary>
        /// Disposes of the object resources.
        /// </summary>
        public void Dispose()
        {
            // Remove the temporary export directory and its contents
            if (Directory.Exists(_exportPath))
                Directory.Delete(_exportPath, true);
        }

        private IExportService<FormsetId, IFormsetDescriptor> Build(string path,
            IFormsetDataFactory formsetDataFactory,
            IStoredFormsetRepository storedFormsetRepository,
            PreferenceRepository preferences)
        {
            if (!path.SafeExists())
                Directory.CreateDirectory(path);

            // File extension is taken from the preferences 
            var exportBuilder = new ZipBasedWithoutSubFolderContainerBuilder(false)
            {
                OutputExtension = ExportPreferences.GetExportExtension(preferences)
            };

            // The same builder instance fills both builder arguments, and the context takes the
            // builder's extension so the written files and the service agree on it.
            var exportRepository = FormsetRepositoryFactory.Create(
                new ZipContainerContext(path) {OutputExtension = exportBuilder.OutputExtension},
                formsetDataFactory, exportBuilder, exportBuilder);

            // Backs up from the stored-formset repository into the zip-based export repository,
            // with versioned ids off and the versioning check skipped.
            var backupExportService = new ClientStoredFormsetBackupService(ServiceName,
                new BackupServiceConfiguration(1) {UseVersionedId = false, SkipVersioningCheck = true},
                storedFormsetRepository,
                exportRepository,
                FormsetInOutType.Description);

            // The export directory becomes the service's Configuration.
            return new ItemExportService<FormsetId, IFormsetDescriptor>(
                backupExportService, ServiceName, path, exportBuilder.OutputExtension);
        }
    }

    public static class FormsetToStreamExporterExtensions
    {
        public static Tuple<string, MemoryStream> Export(
            this IFormsetToStreamExporter exporter, FormsetId id)
        {
            // SingleOrDefault throws if more than one tuple comes back for the id.
            var item =
                exporter.Export(new[] {id}).SingleOrDefault();
            // No matching file for the id is reported as an IOException; on success the id is
            // dropped and only the file name and stream are returned.
            if (item == null)
                throw new IOException("Unable to export the specified Formset.");

            return Tuple.Create(item.Item2, item.Item3);
        }
    }
}
