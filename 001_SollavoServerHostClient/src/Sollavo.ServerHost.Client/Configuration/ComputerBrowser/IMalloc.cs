/*
 * Declares COM's standard task-memory allocator interface so managed code can call it through an
 * interface pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Sollavo.ServerHost.Client.Configuration.ComputerBrowser
{

    [Guid("00000002-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     ComImport()]
    interface IMalloc
    {
        /// <summary>
        /// PreserveSig on every method returns raw results with no HRESULT-to-exception mapping,
        /// and sizes use IntPtr to match pointer width.
        /// </summary>
        [PreserveSig]
        IntPtr Alloc(IntPtr cb);

        [PreserveSig]
        IntPtr Realloc(IntPtr pv, IntPtr cb);

        [PreserveSig]
        void Free(IntPtr pv);

        [PreserveSig]
        IntPtr GetSize(IntPtr pv);

        [PreserveSig]
        int DidAlloc(IntPtr pv);

        [PreserveSig]
        void HeapMinimize();
    }

}
