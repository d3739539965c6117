using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using Sollavo.Core;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.UI.Wpf.UI;
using System.Windows.Forms;
using System.Windows;

namespace Sollavo.StorageServices.Network.ViewModels
{
    /// <summary>
    /// Base class for view models that look at stuff on the network.
    /// </summary>
    /// <typeparam name="T">
    /// The type of data this ViewModel represents on the network and OpenTax storage service.
    /// </typeparam>
    public abstract class NetworkViewModel<T> : StandardDialogMultiSelectViewModel<T> where T : IHasName
    {
        private readonly IUnityContainer _container;

        protected readonly PreferenceRepository Preferences;
        private readonly INetworkPathResolver _resolver;

        /// <summary>
        /// Gets all of the items associated with either the network or OpenTax's storage
        /// </summary>
        public IEnumerable<T> Formsets;

        private ObservableCollection<Selectable<T>> _filteredItems;

        protected NetworkViewModel(IUnityContainer container, PreferenceRepository preferences) 
            : base(Enumerable.Empty<T>())
        {
            _container = container;
            // The resolver must be obtained before NetworkPath is first set below.
            _resolver = _container.Resolve<INetworkPathResolver>();
            Preferences = preferences;
            Formsets = Enumerable.Empty<T>();  /* We need to initialize the Formsets to an empty enumerable because
                                                * there are derived classes that reference this data, but don't initialize it.
                                                * This could lead to a NullReferenceException. */

            NetworkPath = NetworkPreferenceAccessor.SelectedNetworkPath(Preferences.Metadata[NetworkPreferences.NetworkPathStorage]);

            // Check if we need to do network resolution
            if (_resolver.RequiresResolving(NetworkPath))
            {
                // The resolved path is stored as both the selected path and a history entry.
                // Assigning NetworkPath also writes it to CurrentNetworkPath.
                NetworkPath = _resolver.Resolve(NetworkPath);
                NetworkPreferenceModifier.UpdateSelectedPath(Preferences, NetworkPath);
                NetworkPreferenceModifier.AddPathToHistory(Preferences, NetworkPath);
            } 

	        // History is read after resolution so it already contains the resolved path.
	        NetworkPathHistory = NetworkPreferenceAccessor.NetworkPathHistory(Preferences.Metadata[NetworkPreferences.NetworkPathStorage]);

            BrowseToPathCommand = new DelegateCommand<object>(_ => BrowseToPath(), _ => true);
            SearchTextChangedCommand = new DelegateCommand<object>(HandleSearchTextChangedCommand, CanExecuteSearchTextChangedCommand);
            SelectAllCommand = new DelegateCommand<object>(HandleSelectAllCommand, CanExecuteSelectAllCommand);
            UnselectAllCommand = new DelegateCommand<object>(HandleUnselectAllCommand, CanExecuteUnselectAllCommand);
            ClearSearchTextCommand = new DelegateCommand<object>(_ => ExecuteClearSearchText());

            // Initially the filtered view is the same instance as Items, with no filter applied.
            FilteredItems = Items;
        }

        protected abstract void RefreshItems();

        protected virtual bool ShowNewFolderCommand
        {
            get { return true; }
        }

        public ObservableCollection<Selectable<T>> FilteredItems
        {
            get { return _filteredItems; }
            protected set
            {
                _filteredItems = value; OnPropertyChanged("FilteredItems");
            }
        }

        public IEventAggregator EventAggregator
        {
            get { return _container.Resolve<IEventAggregator>(); }
        }

        private string _networkPath;
        /// <summary>
        /// The value is assigned before it is persisted. If persisting throws, the path becomes
        /// empty and a message is raised. Either way the change notification fires. During
        /// construction no handler can be attached yet, so the base InvokeDisplayMessage shows
        /// nothing then.
        /// </summary>
        public string NetworkPath
        {
            get { return _networkPath; }
            set
            {
                try
                {
                    _networkPath = value;
                    EnsureCurrentPathIsSet();
                }
                catch (Exception e)
                {
                    InvokeDisplayMessage("Invalid Network Path", e.Message);
                    _networkPath = string.Empty;
                }

                OnPropertyChanged("NetworkPath");
            }
        }

        public IEnumerable<string> NetworkPathHistory { get; private set; }

        public Selectable<T> SelectedItem { get; set; }

        public DelegateCommand<object> BrowseToPathCommand { get; private set; }

        private void BrowseToPath()
        {
            using (var fd = new FolderBrowserDialog
            {
                SelectedPath = NetworkPath,
                ShowNewFolderButton = ShowNewFolderCommand
            })
            {
                // Cancelling leaves the path and history unchanged.
                if (fd.ShowDialog() != DialogResult.OK) return;

                NetworkPath = fd.SelectedPath;
                UpdateNetworkPathHistory();
            }
        }

        protected void EnsureCurrentPathIsSet()
        {
            // The preference is written only when it differs from the path, which avoids redundant
            // metadata writes.
            if (Preferences.Metadata[NetworkPreferences.CurrentNetworkPath].AsString != NetworkPath)
            {
                Preferences.Metadata[NetworkPreferences.CurrentNetworkPath] = NetworkPath;
            }
        }

        protected void UpdateNetworkPathHistory()
        {
            var historyList = NetworkPreferenceAccessor.NetworkPathHistory(Preferences.Metadata[NetworkPreferences.NetworkPathStorage]);
            // Duplicates are skipped by exact, case-sensitive comparison, so "\\srv\a" and
            // "\\SRV\a" are both kept. The history is rebuilt from stored preferences, not from
            // NetworkPathHistory.
            if (historyList.Contains(NetworkPath)) return;

            var l = historyList.ToList();
            l.Add(NetworkPath);
            NetworkPathHistory = l;
            OnPropertyChanged("NetworkPathHistory");

            NetworkPreferenceModifier.AddPathToHistory(Preferences, NetworkPath);
        }

        private string _searchText;
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public DelegateCommand<object> SearchTextChangedCommand { get; set; }

        private static bool CanExecuteSearchTextChangedCommand(object obj)
        {
            return true;
        }

        private void HandleSearchTextChangedCommand(object obj)
        {
            // An empty search shows Items itself. Otherwise matching is case-insensitive substring
            // via ToUpper, so "bak" matches "Backup 2".
            FilteredItems = SearchText == string.Empty ? Items : new ObservableCollection<Selectable<T>>(Items.Where(f => f.Item.Name.ToUpper().Contains(SearchText.ToUpper())));
        }

        public DelegateCommand<object> SelectAllCommand { get; set; }

        private static bool CanExecuteSelectAllCommand(object obj)
        {
            return true;
        }

        private void HandleSelectAllCommand(object obj)
        {
            CheckAllItems(true);
        }
        
        public DelegateCommand<object> UnselectAllCommand { get; set; }

        private static bool CanExecuteUnselectAllCommand(object obj)
        {
            return true;
        }

        private void HandleUnselectAllCommand(object obj)
        {
            CheckAllItems(false);
        }

        public DelegateCommand<object> ClearSearchTextCommand { get; private set; }
        private void ExecuteClearSearchText()
        {
            SearchText = string.Empty;
        }

        /// <summary>
        /// Only items visible under the current filter are changed. Items is used when
        /// FilteredItems is null.
        /// </summary>
        public void CheckAllItems(bool isChecked)
        {
            (FilteredItems ?? Items).ForEach(i => i.IsSelected = isChecked);
        }

        #region INetworkProgressEventHandler Members

		/// <summary>
        /// Event is raised when a <see cref="NetworkIOCommand"/>  has been executed and
        /// requires that we create a new progress ViewModel to monitor the ongoing
        /// process.  The effect is that it pops open the associated process window. 
        /// </summary>
        public event EventHandler<CancelEventArgs<IProgressViewModel<NetworkEventArgs>>> NeedProgressViewModel;

        /// <summary>
        /// Used to raise the <see cref="NeedProgressViewModel"/> event.  The eventing architecture requires
        /// that we have this level of indirection, but it doesn't add anything else.  It would be a waste
        /// to mirror the functionality in each of the sub classes, so we just base it here.
        /// </summary>
        /// <param name="cancelEventArgs">The yet to be processed IProgressViewModel to execute.</param>
        protected void RaiseNeedProgressViewModelEvent(CancelEventArgs<IProgressViewModel<NetworkEventArgs>> cancelEventArgs)
        {
            NeedProgressViewModel.RaiseEvent(this, cancelEventArgs);
        }
        #endregion

        /// <summary>
        /// Event is raised when the view model wants to display a message to the user.
        /// </summary>
        public event EventHandler<EventArgs<Tuple<string, string>>> DisplayMessage;

        /// <summary>
        /// Invokes the <see cref="DisplayMessage"/> event.
        /// </summary>
        /// <param name="title">
        /// The title of the message
        /// </param>
        /// <param name="message">
        /// The body of the message
        /// </param>
        protected virtual void InvokeDisplayMessage(string title, string message)
        {
            var handler = DisplayMessage;
            if (handler != null) handler(this, new EventArgs<Tuple<string, string>>(new Tuple<string, string>(title, message)));
        }

        /// <summary>
        /// Gets the <see cref="IEnumerable{T}"/> of <typeparamref name="T"/>.
        /// </summary>
        public IEnumerable<T> SelectedFilteredItems
        {
            get 
            {
                // The result keeps items that are both visible and selected, in FilteredItems
                // order, using T's default equality. An item listed twice in SelectedItems appears
                // twice.
                var query = from f in FilteredItems
                            join s in SelectedItems on f.Item equals s
                            select f.Item;

                return query;
            }
        }
    }
}
