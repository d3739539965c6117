/*
 * Exercises the abstract NetworkViewModel<T> through a subclass whose items are a fixed list of
 * folder names, after NetworkModule has filled the network path preferences. The test checks the
 * default path on the view model, in the CurrentNetworkPath preference and in the history. It then
 * checks filtering by search text, select all over the shown items, clearing the search and
 * unselect all.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Sollavo.Core.IO;
using Sollavo.Core.Model;
using Sollavo.Core.Preferences;
using Sollavo.StorageServices.Network;
using Sollavo.StorageServices.Network.ViewModels;
using Unity;
using Xunit;

namespace Sollavo.Tests
{
    public class NetworkViewModelTests
    {
        /// <summary>
        /// A minimal IHasName item; the search is expected to match against Name.
        /// </summary>
        public class Folder : IHasName
        {
            public string Name { get; set; }
        }

        // NetworkViewModel<T> is abstract and nothing in the tree derives from it.
        private class Folders : NetworkViewModel<Folder>
        {
            private readonly string[] _names;

            public Folders(IUnityContainer container, PreferenceRepository preferences, params string[] names)
                : base(container, preferences)
            {
                // _names has to be set before RefreshItems reads it, and the base constructor has
                // already run by this point.
                _names = names;
                RefreshItems();
            }

            protected override void RefreshItems()
            {
                // Clearing first keeps repeated refreshes from adding the same names twice.
                Items.Clear();
                Items.AddRange(_names.Select(n => new Selectable<Folder>(new Folder { Name = n })));
            }
        }

        [Fact]
        public void FiltersBySearchTextAndSelectsAllShownItems()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var preferences = new PreferenceRepository();
            var container = new UnityContainer();
            container.RegisterInstance(new PathProvider(root));
            // The module is initialized before the view model is built, so the default network
            // path is already in the preferences the view model reads.
            new NetworkModule(container, new EventAggregator(), preferences).Initialize();

            var folders = new Folders(container, preferences, "Smith 2016", "Jones 2016", "Smithers");

            var network = Path.Combine(root, "Environment", "Network");
            Assert.Equal(network, folders.NetworkPath);
            Assert.Equal(network, preferences.Metadata[NetworkPreferences.CurrentNetworkPath].AsString);
            Assert.Equal(new[] { network }, folders.NetworkPathHistory);

            // The text is applied by running SearchTextChangedCommand; "smith" matches "Smith
            // 2016" and "Smithers" regardless of case, but not "Jones 2016".
            folders.SearchText = "smith";
            folders.SearchTextChangedCommand.Execute(null);
            // Select all acts on the shown items only, so two of the three items end up selected.
            folders.SelectAllCommand.Execute(null);

            Assert.Equal(new[] { "Smith 2016", "Smithers" }, folders.FilteredItems.Select(i => i.Item.Name));
            Assert.Equal(new[] { "Smith 2016", "Smithers" }, folders.SelectedFilteredItems.Select(f => f.Name));

            folders.ClearSearchTextCommand.Execute(null);
            // With the search cleared all three items show again, yet the two selections remain
            // until unselect all clears them.
            folders.SearchTextChangedCommand.Execute(null);
            Assert.Equal(3, folders.FilteredItems.Count);
            Assert.Equal(2, folders.SelectedItems.Count());

            folders.UnselectAllCommand.Execute(null);
            Assert.Empty(folders.SelectedItems);
        }
    }
}
