/*
 * A settable Cancel flag, which CancellableProgress copies and sets on its targets.
 */
namespace Sollavo.Core.ComponentModel
{
    public interface ICancellable
    {
        bool Cancel { get; set; }
    }
}
