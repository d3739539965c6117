/*
 * Native callback signature held in BrowseInfo's callback field.
 */
using System;

namespace Sollavo.ServerHost.Client.Configuration.ComputerBrowser
{
    internal delegate int BrowseCallBackProc(IntPtr hwnd, int msg, IntPtr lp, IntPtr wp);
}
