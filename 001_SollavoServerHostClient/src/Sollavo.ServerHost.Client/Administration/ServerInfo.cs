/*
 * One server's identity, endpoint address, free-form info pairs, current state and expected
 * startup time, held as plain settable properties.
 */
using System;
using System.Collections.Generic;

namespace Sollavo.ServerHost.Client.Administration
{
    public class ServerInfo
    {
        public string Id { get; set; }

        public string EndPoint { get; set; }

        public IDictionary<string, string> Info { get; set; }

        public ServerState State { get; set; }

        public DateTimeOffset ExpectedStartupTime { get; set; }
    }
}
