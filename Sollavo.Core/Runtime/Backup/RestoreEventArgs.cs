/*
 * Event data for one restore item. The item, its type and its name are fixed at construction.
 * Action stays settable so a handler can hand back a ServiceAction; it starts as Write, the zero
 * value.
 */
using System;

namespace Sollavo.Runtime.Backup
{
    public class RestoreEventArgs<T> : EventArgs
    {
        public RestoreEventArgs(T item, string itemType, string itemName)
        {
            Item = item;
            ItemType = itemType;
            ItemName = itemName;
        }

        public T Item { get; private set; }

        public string ItemType { get; private set; }

        public string ItemName { get; private set; }

        public ServiceAction Action { get; set; }
    }
}
