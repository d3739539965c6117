/*
 * Static slot for the process-wide ILockingService; it stays null until some code assigns it.
 */
namespace Sollavo.Core.Document
{
    public static class LockingService
    {
        public static ILockingService Current { get; set; }
    }
}
