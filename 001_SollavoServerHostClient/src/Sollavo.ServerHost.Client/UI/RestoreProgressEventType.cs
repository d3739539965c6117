/*
 * Lists overall restore states; None, at zero, is the default value.
 */
namespace Sollavo.ServerHost.Client.UI
{
    public enum RestoreProgressEventType
    {
        None,
        Started,
        Completed,
        Aborted,
        Failed,
    }
}
