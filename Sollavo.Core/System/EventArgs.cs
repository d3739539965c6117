/*
 * Generic event data that carries a single value fixed at construction.
 */
namespace System
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
