/*
 * Cancelable event arguments that also carry the item concerned.
 */
namespace Sollavo.Core.Model
{
    public class CancelEventArgs<T> : System.ComponentModel.CancelEventArgs
    {
        public T Item { get; set; }
    }
}
