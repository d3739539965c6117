/*
 * Describes one restore step: display order, generated and required names, its progress section,
 * and the async restore.
 */
using System.Threading.Tasks;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public interface IRestorer
    {
        double UiOrder { get; }
        string[] Generates { get; }
        string[] DependsOn { get; }
        SectionProgress Section { get; }

        Task RestoreAsync(IRestoreContext context);
    }
}
