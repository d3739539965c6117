/*
 * Holds a display name that differs from the "WebServer" lookup key.
 */
namespace Sollavo.ServerHost.Client.Administration
{
    public class ServerNameConstants
    {
        public const string WebServerName = "Web Server";
    }
}
