/*
 * Server lifecycle states; AllReady in ServerInfoProvider requires every server to be Started.
 */
namespace Sollavo.ServerHost.Client.Administration
{
    public enum ServerState
    {
        Error = -1,
        Stopped = 0,
        Starting = 1,
        Started = 2,
        Stopping = 3
    }
}
