/*
 * Dialog view model that wraps each item as a Selectable entry; its constructor is protected, so
 * only subclasses create one. SelectedItems is evaluated anew on each read and returns the wrapped
 * items whose IsSelected is set, in list order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sollavo.Core.Model;

namespace Sollavo.UI.Wpf.UI
{
    public class StandardDialogMultiSelectViewModel<T> : StandardDialogViewModel
    {
        protected StandardDialogMultiSelectViewModel(IEnumerable<T> items)
        {
            Items = new ObservableCollection<Selectable<T>>(items.Select(item => new Selectable<T>(item)));
        }

        public ObservableCollection<Selectable<T>> Items { get; private set; }

        public IEnumerable<T> SelectedItems
        {
            get { return Items.Where(item => item.IsSelected).Select(item => item.Item); }
        }
    }
}
