/*
 * Reads the NetworkMode app setting as a NetworkStatus. UsingRemoteServer is true only when that
 * setting parses to WorkstationOnly; a missing or unknown value yields false.
 */
using System;
using System.Configuration;

namespace Sollavo.ServerHost.Client.Configuration
{
    public static class ClientNetworkConfiguration
    {
        public static NetworkStatus? NetworkMode
        {
            get
            {
                NetworkStatus networkMode;
                // This Enum.TryParse overload is case-sensitive. A missing key or an unparsable
                // value yields null rather than an exception.
                return Enum.TryParse(ConfigurationManager.AppSettings["NetworkMode"], out networkMode) ? networkMode : (NetworkStatus?)null;
            }
        }

        public static bool UsingRemoteServer
        {
            get { return NetworkMode == NetworkStatus.WorkstationOnly; }
        }
    }
}
