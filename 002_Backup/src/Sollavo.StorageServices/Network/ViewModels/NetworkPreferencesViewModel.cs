/*
 * Binds a preference item holding the network path list to an editable selected path and an
 * observable history collection. Every change is written back to the item as [selected,
 * history...]. Setting Preference moves the ValueReset subscription to the new item and resolves a
 * placeholder path. It then rebuilds the history, and a reset repeats these steps from the item's
 * current value. The SelectedPath setter and history collection changes both funnel into
 * PathsChangedHandler, which is the only writer of the item's value during editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;

namespace Sollavo.StorageServices.Network.ViewModels
{
    public class NetworkPreferencesViewModel : ViewModelBase
    {
        /// <summary>
        /// Duplicates are ignored. Adding fires CollectionChanged, which stores the list, and
        /// setting SelectedPath stores it again with the new path first.
        /// </summary>
        public void UpdateNetworkPathHistory(String path)
        {
            if (NetworkPathHistory.Contains(path))
                return;

            NetworkPathHistory.Add(path);
            SelectedPath = path;
        }

        readonly INetworkPathResolver _resolver;
        readonly PreferenceRepository _preferences;

        public NetworkPreferencesViewModel(INetworkPathResolver resolver, PreferenceRepository preferences)
        {
            _resolver = resolver;
            _preferences = preferences;
        }

        private PreferenceItem _preferenceItem;
        public PreferenceItem Preference
        {
            get
            {
                return _preferenceItem;
            }
            set
            {
                // Unhooks the previous item so its resets no longer rebuild this view model's
                // state.
                if (_preferenceItem != null)
                {
                    _preferenceItem.ValueReset -= this.PreferenceValueResetHandler;
                }

                _preferenceItem = value;
                if (_preferenceItem == null)
                    return;

                // the history shown so far is not this item's: PathsChangedHandler must not store it into the item
                _networkPathHistory = null;
                // The history is null at this point, so the setter's call to PathsChangedHandler
                // writes nothing.
                SelectedPath = NetworkPreferenceAccessor.SelectedNetworkPath(_preferenceItem.Value);
                if (_resolver.RequiresResolving(SelectedPath))
                {
                    string resolved = _resolver.Resolve(SelectedPath);
                    SelectedPath = resolved;
                    // The resolved path is written through the repository's NetworkPathStorage
                    // key, not through the item itself.
                    NetworkPreferenceModifier.UpdateSelectedPath(_preferences, resolved);
                    NetworkPreferenceModifier.AddPathToHistory(_preferences, resolved);
                }
                NetworkPathHistory = new ObservableCollection<String>(NetworkPreferenceAccessor.NetworkPathHistory(_preferenceItem.Value));
                // Subscribing after construction means the initial fill writes nothing; only later
                // edits are persisted.
                NetworkPathHistory.CollectionChanged += PathsChangedHandler;

                if (_preferenceItem != null)
                {
                    _preferenceItem.ValueReset += this.PreferenceValueResetHandler;
                }
            }
        }

        string _selectedPath;
        /// <summary>
        /// Every assignment, even of an unchanged value, raises PropertyChanged and rewrites the
        /// item's value through PathsChangedHandler.
        /// </summary>
        public string SelectedPath { get { return _selectedPath; } set { _selectedPath = value; OnPropertyChanged("SelectedPath"); PathsChangedHandler(this, null); } }

        ObservableCollection<string> _networkPathHistory;
        public ObservableCollection<string> NetworkPathHistory { get { return _networkPathHistory; } set { _networkPathHistory = value; OnPropertyChanged("NetworkPathHistory"); } }

        /// <summary>
        /// The sender and event arguments are ignored, so the setter can call this with null.
        /// </summary>
        protected void PathsChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_preferenceItem != null && NetworkPathHistory != null)
            {
                List<string> values = NetworkPathHistory.ToList();
                // History ["B","C"] with selected "A" stores ["A","B","C"]; a null or empty
                // selection stores an empty first entry.
                values.Insert(0, string.IsNullOrEmpty(SelectedPath) ? String.Empty : SelectedPath);
                _preferenceItem.Value = Variant.Create(values.Select(Variant.Create));
            }
        }

        protected virtual void PreferenceValueResetHandler(object sender, EventArgs args)
        {
            // Cleared first so the SelectedPath assignments below cannot write the previous
            // history under the new selection.
            _networkPathHistory = null;
            SelectedPath = NetworkPreferenceAccessor.SelectedNetworkPath(_preferenceItem.Value);
            if (_resolver.RequiresResolving(SelectedPath))
            {
                string resolved = _resolver.Resolve(SelectedPath);
                SelectedPath = resolved;
                // Storing [resolved, resolved] makes NetworkPathHistory return [resolved]: the
                // list has two entries, so only the first is dropped.
                _preferenceItem.Value = Variant.Create<Variant[]>(new Variant[]{ resolved, resolved });
            }

            NetworkPathHistory = new ObservableCollection<String>(NetworkPreferenceAccessor.NetworkPathHistory(_preferenceItem.Value));
            NetworkPathHistory.CollectionChanged += PathsChangedHandler;
        }
    }
}
