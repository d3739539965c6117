/*
 * Holds the details of one network event: a result, the event's type, and a process name, count,
 * name and location, all freely settable.
 */
using System;
using Sollavo.Core;
using Sollavo.Core.Data;

namespace Sollavo.StorageServices.Network
{
    public class NetworkEventArgs
    {
        public Result<object> Result { get; set; }
        public Type EventType { get; set; }
        public string ProcessName { get; set; }
        public int Count { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
    }
}
