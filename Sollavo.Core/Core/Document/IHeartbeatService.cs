/*
 * Contract with two calls, Run and Shutdown; ILockingService exposes one instance as Heartbeat.
 */
namespace Sollavo.Core.Document
{
    public interface IHeartbeatService
    {
        void Run();

        void Shutdown();
    }
}
