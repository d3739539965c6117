/*
 * Shows the Windows shell's browse dialog rooted at the Network folder, limited to computers, and
 * returns the chosen computer's display name, or null if the user cancels. The shell's IMalloc
 * frees the item ID lists that the shell allocates.
 */
using System;
using System.Runtime.InteropServices;

namespace Sollavo.ServerHost.Client.Configuration.ComputerBrowser
{
    public static class ComputerBrowser
    {
        private const int CsidlNetwork = 0x0012;
        private const int BifBrowseForComputer = 0x1000;
        private const int MaxPath = 260;

        [DllImport("shell32.dll")]
        private static extern int SHGetMalloc(out IMalloc malloc);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int folder, out IntPtr pidl);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHBrowseForFolder(ref BrowseInfo browseInfo);

        public static string GetComputerName(string title)
        {
            IMalloc malloc;
            SHGetMalloc(out malloc);

            IntPtr networkPidl;
            SHGetSpecialFolderLocation(IntPtr.Zero, CsidlNetwork, out networkPidl);
            try
            {
                // displayName is pre-sized to MaxPath characters to give the dialog a buffer for
                // the chosen name.
                var browseInfo = new BrowseInfo
                {
                    pidlRoot = networkPidl,
                    displayName = new string('\0', MaxPath),
                    title = title,
                    flags = BifBrowseForComputer
                };

                IntPtr pidl = SHBrowseForFolder(ref browseInfo);
                // SHBrowseForFolder returns a null item ID list when the dialog is cancelled.
                if (pidl == IntPtr.Zero)
                {
                    return null;
                }

                // Only the returned ID list is released; the name itself is read back from
                // browseInfo.
                malloc.Free(pidl);
                return browseInfo.displayName;
            }
            finally
            {
                // The finally block releases the network root's ID list on every path, including
                // cancel.
                malloc.Free(networkPidl);
            }
        }
    }
}
