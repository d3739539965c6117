/*
 * Thrown by ServerInfoInitializer when endpoints are empty or servers are not ready in time.
 */
using System;

namespace Sollavo.ServerHost.Client.Administration
{
    public class ServerInitializerException : Exception
    {
        public ServerInitializerException(string message)
            : base(message)
        {
        }
    }
}
