namespace Sollavo.StorageServices.ExportLegacy
{
    using System.IO;
    using Sollavo.Core.Metadata;
    using Sollavo.Runtime.Structure.Forms.Client;
    using Sollavo.Runtime.Structure.Forms.Data.LegacyAtxSerialization;
    using Sollavo.Runtime.Structure.Forms.StoredFormset;

    /// <summary>
    /// This class handles the writing / exporting to a legacy atx file
    /// It does not check formsets, tax years or such
    /// </summary>
    public class ExportToLegacy
    {
        /// <summary>
        /// Writes to the file based on the id or the formset
        /// </summary>
        /// <param name="storedFormsetRepository">
        /// The stored formset repository.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="rootPath">
        /// The root path.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Export(IStoredFormsetRepository storedFormsetRepository, FormsetId id, string rootPath)
        {
            var fileWriter = new LegacyAtxDeltaWriter();

            var storedFormset = storedFormsetRepository.StoredFormsets.GetItem(id);
            if (storedFormset == null)
            {
                // An unknown id returns false, the same result as a failed load, so callers cannot
                // tell the two apart.
                return false;
            }

            var formsetData = storedFormset.LoadSecure();

            // null = wrong password, stop trying
            if (formsetData == null)
            {
                return false;
            }

            var metaData = formsetData.MetadataValues.GetItem(StandardMetadataTypes.Name);
            // A formset with no name metadata still exports, with an empty base name rather than a
            // failure.
            var oldName = metaData != null ? metaData.Value.AsString : string.Empty;

            var fileName = oldName + ".ret";
            var numTries = 1;
            var testFilePath = Path.Combine(rootPath, fileName);

            // Never overwrites an existing file: if Name.ret exists, it tries Name(1).ret, then
            // Name(2).ret, and so on until a free name is found.
            while (File.Exists(testFilePath))
            {
                fileName = oldName + "(" + numTries + ").ret";
                testFilePath = Path.Combine(rootPath, fileName);
                numTries++;
            }

            fileWriter.WriteFormsetToFile(formsetData, new FileInfo(testFilePath));

            return true;
        }
    }
}
