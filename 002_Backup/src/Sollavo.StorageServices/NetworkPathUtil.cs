namespace Sollavo.StorageServices
{
    using System;
    using System.IO;
    using System.Management;

    /// <summary>
    /// Utility methods for dealing with UNC file system paths.
    /// </summary>
    public static class NetworkPathUtil
    {
        /// <summary>
        /// Determines whether the specified local path is a UNC path and returns the UNC path if possible.
        /// </summary>
        /// <param name="localPath">The local path to be checked for UNC validity.</param>
        /// <param name="uncPath">The UNC path that was determined by this method.</param>
        /// <returns>
        /// True if the specified local path was valid UNC path, otherwise false.
        /// </returns>
        public static bool TryResolveToUnc(string localPath, out string uncPath)
        {
            // uncPath is cleared first so every false return leaves it as an empty string.
            uncPath = string.Empty;

            // Ensure there is not a trailing slash; this can prevent the actual remote folder from being returned as an actual UNC path.
            localPath = localPath.TrimEnd('\\');

            // The order matters: a path already in UNC form is returned unchanged, then a mapped
            // network drive is tried, then a share on this machine.
            if (IsUncPath(localPath))
            {
                uncPath = localPath;
                return true;
            }

            var candidatePath = string.Empty;
            if (TryResolveMappedDriveToUnc(localPath, out candidatePath))
            {
                uncPath = candidatePath;
                return true;
            }

            // This is reached for local drives and for any failed WMI query. It looks for a
            // Win32_Share on this machine that covers the folder or one of its parents.
            if (SharedFolder.TryGetUncPathForFolder(localPath, out candidatePath))
            {
                uncPath = candidatePath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the specified path is in UNC format.
        /// </summary>
        /// <param name="localPath">The local path to be checked.</param>
        /// <returns>True if the local path starts with '\\'.</returns>
        public static bool IsUncPath(string localPath)
        {
            return localPath.StartsWith(@"\\");
        }

        /// <summary>
        /// For a given path on the file system, if the path points to a mapped drive, calculate the
        /// actual UNC path value.  If the specified path is already a UNC path, it is returned as is.
        /// </summary>
        /// <param name="localPath">Path to validate.</param>
        /// <param name="uncPath">UNC representation of the specified path.</param>
        /// <returns>True if operation succeded, otherwise false.</returns>
        private static bool TryResolveMappedDriveToUnc(string localPath, out string uncPath)
        {
            // Default
            uncPath = string.Empty;

            try
            {
                // This repeats the caller's check so the method also works on its own, and it
                // keeps UNC input away from GetDriveLetter, which throws for it.
                if (IsUncPath(localPath))
                {
                    uncPath = localPath;
                    return true;
                }

                // Get just the drive letter for WMI call
                var driveLetter = GetDriveLetter(localPath);

                // Query WMI if the drive is a network drive, and if so the UNC path for it
                using (var disk = new ManagementObject { Path = new ManagementPath($"Win32_LogicalDisk='{driveLetter}'") })
                {
                    // Drive type 4 is a network drive
                    if (Convert.ToUInt32(disk["DriveType"]) != 4u)
                    {
                        // Local, removable and optical drives are reported as not resolved, so the
                        // caller falls through to the share lookup.
                        return false;
                    }

                    // For a network drive, ProviderName holds the remote share path. For example,
                    // with driveLetter "Z:" and ProviderName "\\host\share", "Z:\data" becomes
                    // "\\host\share\data".
                    var description = Convert.ToString(disk["ProviderName"]);

                    // The resulting path will not be exactly the same; just replace the mapped drive letter with the UNC path
                    uncPath = localPath.Replace(driveLetter, description);
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, including an unknown drive letter, a WMI error or the exception
                // from GetDriveLetter, becomes false instead of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Gets the drive letter from an absolute path.
        /// </summary>
        /// <param name="pPath">Absolute path name.</param>
        /// <returns>The drive component of the absolute path that uniquely identifies the drive.</returns>
        /// <exception cref="System.ArgumentException">
        /// Get drive letter is not valid for UNC paths.
        /// </exception>
        private static string GetDriveLetter(string pPath)
        {
            if (pPath.StartsWith(@"\\"))
            {
                throw new ArgumentException("A UNC path was passed to GetDriveLetter");
            }
            
            // Relative paths are resolved against the current directory first. For example,
            // "C:\data\x" has the root "C:\", which gives "C:".
            return Directory.GetDirectoryRoot(pPath).Substring(0, 2);
        }
    }
}
