/*
 * Sequential layout passed to the native folder browse dialog; with CharSet.Auto, its string
 * fields marshal as the platform's native string type.
 */
using System;
using System.Runtime.InteropServices;

namespace Sollavo.ServerHost.Client.Configuration.ComputerBrowser
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct BrowseInfo
    {
        public IntPtr hwndOwner;
        public IntPtr pidlRoot;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string displayName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string title;
        public int flags;
        /// <summary>
        /// The delegate must stay referenced while native code can call it, or it may be
        /// garbage-collected.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public BrowseCallBackProc callback;
        public IntPtr lparam;
    };
}
