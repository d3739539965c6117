/*
 * Names the progress events for one section, matching the report kinds in IRestoreContext.
 */
namespace Sollavo.ServerHost.Client.UI
{
    public enum SectionProgressEventType
    {
        Started,
        Completed,
        ItemComplete,
        ItemSkipped,
        TotalItems,
        Canceled,
        Failed,
    }
}
