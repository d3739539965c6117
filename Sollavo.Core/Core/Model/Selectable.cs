/*
 * Wraps an item with a bindable selection flag.
 */
namespace Sollavo.Core.Model
{
    public class Selectable<T> : ViewModelBase
    {
        private bool _isSelected;

        public Selectable(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raises the change event on every assignment, even when the value does not
                // change.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
