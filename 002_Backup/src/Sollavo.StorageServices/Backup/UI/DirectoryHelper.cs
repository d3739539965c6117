using System;
using System.IO;
using System.Windows.Forms;

namespace Sollavo.StorageServices.Backup.UI
{
    /// <summary>
    /// Resolves configured paths and checks that the files folder and the backup folder never nest
    /// inside each other.
    /// </summary>
    public static class DirectoryHelper
    {
        public static string GetFilesPath(string path)
        {
            return GetFullPath(path);
        }

        public static string GetBackupPath(string path)
        {
            return GetFullPath(path);
        }

        /// <summary>
        /// Throws IllegalSubFolderException when the files path equals the backup path or lies
        /// anywhere beneath it.
        /// </summary>
        public static void ValidateFilesPath(string filesPath, string backupPath)
        {
            ValidateNotWithin(filesPath, backupPath);
        }

        public static void ValidateBackupPath(string backupPath, string filesPath)
        {
            ValidateNotWithin(backupPath, filesPath);
        }

        public static bool DisplayChangeLocationWarnings()
        {
            return MessageBox.Show(
                "Files already in the current location are not moved to the new one. Do you want to change the location?",
                "Change Location",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning) == DialogResult.OK;
        }

        private static string GetFullPath(string path)
        {
            // Blank input becomes an empty string instead of going to Path.GetFullPath.
            return path.IsNullOrWhiteSpace() ? string.Empty : Path.GetFullPath(path);
        }

        private static void ValidateNotWithin(string path, string otherPath)
        {
            // If either side is unset there is nothing to compare, so validation passes.
            if (path.IsNullOrEmpty() || otherPath.IsNullOrEmpty())
            {
                return;
            }

            // Both sides end in exactly one separator. "C:\Backup2\" does not start with
            // "C:\Backup\", so sibling folders with a shared prefix pass. The same folder matches
            // and is rejected. The comparison ignores case.
            var folder = WithSeparator(GetFullPath(path));
            if (folder.StartsWith(WithSeparator(GetFullPath(otherPath)), StringComparison.OrdinalIgnoreCase))
            {
                throw new IllegalSubFolderException(path, otherPath);
            }
        }

        private static string WithSeparator(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
