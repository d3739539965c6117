/*
 * Tests that initializing NetworkModule on a container holding a PathProvider over a fresh
 * temporary root registers the module as INetworkPathResolver and fills the network path storage
 * preference. That preference then holds root/Environment/Network as both the selected path and
 * the only history entry. The second test drives NetworkPreferencesViewModel over a PreferenceItem
 * for that storage through browsing a path, resetting, editing the history collection and
 * switching to another preference. The default path the assertions expect is built from the same
 * root the PathProvider gets in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.Prism.Events;
using Sollavo.Core.IO;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.StorageServices.Network;
using Sollavo.StorageServices.Network.ViewModels;
using Unity;
using Xunit;

namespace Sollavo.Tests
{
    public class NetworkModuleTests
    {
        private readonly PreferenceRepository _preferences = new PreferenceRepository();
        private readonly UnityContainer _container = new UnityContainer();
        /// <summary>
        /// A GUID-named folder under the temp path gives each test its own expected default path;
        /// these tests never delete it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _network;

        public NetworkModuleTests()
        {
            _container.RegisterInstance(new PathProvider(_root));
            // Expected default: for a root of /tmp/abc this is /tmp/abc/Environment/Network, the
            // value the module should store as selected path and history.
            _network = Path.Combine(_root, "Environment", "Network");
        }

        [Fact]
        public void RegistersTheResolverAndResolvesTheDefaultPath()
        {
            // Both DevMode and NetworkMode are switched on before the module initializes, and the
            // trace line checked at the end is expected under these settings.
            _preferences.Metadata[DevModeMetadata.DevMode] = Variant.Create(true);
            _preferences.Metadata[NetworkPreferences.NetworkMode] = Variant.Create(true);
            var log = new TraceLines();
            // The listener is attached only around Initialize and removed in finally, so a
            // throwing initialization never leaves it in the process-wide Trace.Listeners.
            Trace.Listeners.Add(log);
            try
            {
                Initialize();
            }
            finally
            {
                Trace.Listeners.Remove(log);
            }

            Assert.IsType<NetworkModule>(_container.Resolve<INetworkPathResolver>());
            Assert.Equal(_network, NetworkPreferenceAccessor.SelectedNetworkPath(_preferences.Metadata[NetworkPreferences.NetworkPathStorage]));
            Assert.Equal(new[] { _network }, NetworkPreferenceAccessor.NetworkPathHistory(_preferences.Metadata[NetworkPreferences.NetworkPathStorage]));
            // Matched by suffix, so any text the trace system writes before the message does not
            // matter.
            Assert.Contains(log.Lines, l => l.EndsWith("Network Mode path changed to: " + _network));
        }

        [Fact]
        public void PreferencesViewModelSelectsBrowsedPathsAndKeepsTheirHistory()
        {
            // The item starts as Variant.Empty, and the next assertion expects the view model to
            // show the module's default path anyway.
            var item = new PreferenceItem(_preferences, NetworkPreferences.NetworkPathStorage, Variant.Empty);
            var viewModel = new NetworkPreferencesViewModel(Initialize(), _preferences) { Preference = item };
            Assert.Equal(_network, viewModel.SelectedPath);

            // Browsing makes the path the selected one and appends it to the history, so [network]
            // becomes [network, /srv/returns].
            viewModel.UpdateNetworkPathHistory("/srv/returns");

            Assert.Equal("/srv/returns", NetworkPreferenceAccessor.SelectedNetworkPath(item.Value));
            Assert.Equal(new[] { _network, "/srv/returns" }, NetworkPreferenceAccessor.NetworkPathHistory(item.Value));

            // After Reset the view model shows the default again, so it follows changes to the
            // item's value.
            item.Reset();

            Assert.Equal(_network, viewModel.SelectedPath);
            Assert.Equal(new[] { _network }, viewModel.NetworkPathHistory);
            // Adding to the view model's history collection writes through to the item's stored
            // value.
            viewModel.NetworkPathHistory.Add("/srv/archive");
            Assert.Equal(new[] { _network, "/srv/archive" }, NetworkPreferenceAccessor.NetworkPathHistory(item.Value));

            var other = new PreferenceItem(new PreferenceRepository(), NetworkPreferences.NetworkPathStorage, Variant.Empty);
            // A stored history with the same path twice; once attached to the view model only one
            // entry is left, in both the stored value and the view model.
            other.Value = Variant.Create(new Variant[] { "/srv/other", "/srv/other" });
            viewModel.Preference = other;
            Assert.Equal(new[] { "/srv/other" }, NetworkPreferenceAccessor.NetworkPathHistory(other.Value));
            Assert.Equal(new[] { "/srv/other" }, viewModel.NetworkPathHistory);

            // Detaching the preference keeps the last selected path instead of clearing it.
            viewModel.Preference = null;
            Assert.Equal("/srv/other", viewModel.SelectedPath);
        }

        private NetworkModule Initialize()
        {
            // Each call builds a new module over the shared container and preferences with a fresh
            // EventAggregator.
            var module = new NetworkModule(_container, new EventAggregator(), _preferences);
            module.Initialize();
            return module;
        }

        private class TraceLines : TraceListener
        {
            /// <summary>
            /// Collects only WriteLine messages, because Write is ignored; the lock covers writes
            /// that may arrive on other threads.
            /// </summary>
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                lock (Lines)
                {
                    Lines.Add(message);
                }
            }
        }
    }
}
