/*
 * Builds a restore context bound to one progress section.
 */
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.RestoreFromFiles
{
    public interface IRestoreContextFactory
    {
        IRestoreContext Create(SectionProgress section);
    }
}
