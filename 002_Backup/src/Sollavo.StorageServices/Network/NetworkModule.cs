/*
 * A Prism module that registers itself in the Unity container as the network path resolver. When
 * dev mode and network mode are both on, it logs later changes to the network mode and the stored
 * path list. It then replaces an empty or placeholder selected path with the environment "Network"
 * path from PathProvider. The resolved path becomes the first entry of the stored list and is also
 * checked against the history. Resolve falls back to the given path when the container yields no
 * PathProvider.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Gibraltar.Agent;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Sollavo.Core;
using Sollavo.Core.IO;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;

namespace Sollavo.StorageServices.Network
{
    public class NetworkModule : IModule, INetworkPathResolver
    {
        readonly IUnityContainer _container;
        readonly IEventAggregator _eventAggregator;
        readonly PreferenceRepository _preferences;

        public NetworkModule(IUnityContainer container, IEventAggregator eventAggregator, PreferenceRepository preferences)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _preferences = preferences;
        }

        public void Initialize()
        {
            // Registration comes before the dev-mode check, so the resolver is available to other
            // code even when network mode is off.
            _container.RegisterInstance(typeof (INetworkPathResolver), this);
            // Both conditions must hold; with either off, no logging subscriptions are made and
            // the stored path is left unresolved.
            if (DevModeMetadata.IsDevModeEnabled(_preferences) && _preferences.Metadata[NetworkPreferences.NetworkMode].AsBool)
            {
                _preferences.MetadataChanged.Where(e => e.Key == NetworkPreferences.NetworkMode)
                    .Select(e => e.Value.Value.AsBool).Subscribe(networkMode =>
                    {
                        string str = "Network Mode changed to: {0}".FormatWith(networkMode ? "On" : "Off");
                        Log.Information(LogWriteMode.Queued, "Information Messages", "Network", str);
                    });

                _preferences.MetadataChanged.Where(e => e.Key == NetworkPreferences.NetworkPathStorage)
                    .Select(e => e.Value.Value.AsValueList.Select(v => v.AsString)).Subscribe(varList =>
                    {
                        // Only the first list entry is logged, which is the selected path in the
                        // stored layout (selected first, history after).
                        string str = "Network Mode path changed to: {0}".FormatWith(varList.FirstOrDefault());
                        Log.Information(LogWriteMode.Queued, "Information Messages", "Network", str);
                    });

                var path = NetworkPreferenceAccessor.SelectedNetworkPath(_preferences.Metadata[NetworkPreferences.NetworkPathStorage]);
                // SelectedNetworkPath returns the placeholder for an empty or missing value, so a
                // fresh preference always gets resolved here.
                if (RequiresResolving(path))
                {
                    // UpdateSelectedPath must run first so the resolved path is the selected
                    // entry; AddPathToHistory then appends it only if the history lacks it. Each
                    // Resolve call looks up PathProvider again.
                    NetworkPreferenceModifier.UpdateSelectedPath(_preferences, Resolve(path));
                    NetworkPreferenceModifier.AddPathToHistory(_preferences, Resolve(path));
                }
            }
        }

        #region INetworkPathResolver implementation

        public bool RequiresResolving(string path)
        {
            // True for blank input such as "   " or for the placeholder in any letter case. A null
            // path throws on Trim rather than returning true.
            return string.IsNullOrEmpty(path.Trim()) || String.Compare(path, NetworkPreferences.DefaultValueToResolve, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public  string Resolve(string path)
        {
            PathProvider pathProvider = _container.Resolve<PathProvider>();
            return (pathProvider == null) ? path : pathProvider.GetPath(new PathDescriptor(PathClassifications.Environment, "Network")).FullName;
        }

        #endregion
    }
}
