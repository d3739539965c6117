using System;

namespace Sollavo.StorageServices.Backup.UI
{
    /// <summary>
    /// Raised when one configured folder is the same as the other or nested inside it.
    /// </summary>
    public class IllegalSubFolderException : Exception
    {
        public IllegalSubFolderException(string path, string otherPath)
            : base("'{0}' is the same folder as '{1}' or one of its sub-folders.".FormatWith(path, otherPath))
        {
        }
    }
}
