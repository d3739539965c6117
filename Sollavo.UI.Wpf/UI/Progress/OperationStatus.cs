/*
 * Progress states with aliases that share values: InProcess with InProgress, Succeed and Completed
 * with Success, Canceled with Cancelled, WithErrors with Failed.
 */
namespace Sollavo.UI.Wpf.UI.Progress
{
    public enum OperationStatus
    {
        NotStarted,
        InProgress,
        InProcess = InProgress,
        Success,
        Succeed = Success,
        Completed = Success,
        Cancelled,
        Canceled = Cancelled,
        Failed,
        WithErrors = Failed
    }
}
