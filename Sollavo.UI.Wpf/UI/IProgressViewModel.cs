/*
 * Marker interface without members, implemented by ProgressViewModel<T>.
 */
namespace Sollavo.UI.Wpf.UI
{
    public interface IProgressViewModel<T>
    {
    }
}
