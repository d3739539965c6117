/*
 * Exercises WebDataAccessor against the host's data endpoint, found through
 * ServerInfoInitializer["data"]. Note and Draft are mapped to collections by DataAccess, and Draft
 * uses versioning. MemoryCache keys its data and ETags by collection name and primary key, and
 * counts Load calls so a test can tell when a result came from the cache. The tests cover save,
 * load, list and delete, reading an older version, a not-modified load, bytes that fail the
 * server's hash check, and a missing data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sollavo.Core.Data.Accessor;
using Sollavo.ServerHost.Client;
using Sollavo.ServerHost.Client.Administration;
using Sollavo.ServerHost.Client.Data;
using Xunit;

namespace Sollavo.Tests
{
    public class WebDataAccessorTests
    {
        [DataAccess("Notes")]
        public class Note
        {
            public string Id { get; set; }

            public string Text { get; set; }
        }

        [DataAccess("Drafts", UseVersioning = true)]
        public class Draft
        {
            public string Id { get; set; }

            public string Text { get; set; }
        }

        // The caller's local cache.
        class MemoryCache : IDataAccessorCache
        {
            /// <summary>
            /// Data and ETags share one key, and Delete removes both, so an item is never left with
            /// an ETag but no bytes.
            /// </summary>
            readonly Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();
            readonly Dictionary<string, string> _eTags = new Dictionary<string, string>();

            /// <summary>
            /// Counts every Load call, whether or not anything was found.
            /// </summary>
            public int Loads { get; private set; }

            public Task SaveAsync(byte[] data, DataAccessAttribute attribute)
            {
                Save(data, attribute);
                return Task.FromResult(0);
            }

            public void Save(byte[] data, DataAccessAttribute attribute)
            {
                _data[Key(attribute)] = data;
            }

            public void SetETag(DataAccessAttribute attribute, string eTag)
            {
                _eTags[Key(attribute)] = eTag;
            }

            public string GetETag(DataAccessAttribute attribute)
            {
                string eTag;
                // Returns null when no ETag has been recorded.
                return _eTags.TryGetValue(Key(attribute), out eTag) ? eTag : null;
            }

            public T Load<T>(DataAccessAttribute attribute, IDataSerializer serializer, int version)
            {
                Loads++;
                byte[] data;
                // The version argument is ignored. With nothing cached the result is default(T),
                // which is null for the classes used here.
                return _data.TryGetValue(Key(attribute), out data) ? (T)serializer.Deserialize(data, typeof(T), attribute.PrimaryKey) : default(T);
            }

            public void Delete(DataAccessAttribute attribute)
            {
                _data.Remove(Key(attribute));
                _eTags.Remove(Key(attribute));
            }

            static string Key(DataAccessAttribute attribute)
            {
                // The collection name and primary key are joined with a slash, so different
                // collections never share an entry.
                return attribute.CollectionName + "/" + attribute.PrimaryKey;
            }
        }

        static WebDataAccessor Accessor(HostedServer server, IDataAccessorCache cache = null)
        {
            // Each call builds its own initializer, so endpoints are looked up again for every
            // accessor. A null cache means the accessor has none.
            var accessor = new WebDataAccessor { BaseUri = new ServerInfoInitializer(() => new ServerInfoProvider(server.Host.EndpointsUrl))["data"], Cache = cache };
            accessor.RegisterSerializer<Note>(new JsonDataSerializer());
            accessor.RegisterSerializer<Draft>(new JsonDataSerializer());
            return accessor;
        }

        [Fact]
        public async Task SaveLoadListDelete_RoundTripThroughTheDataServer()
        {
            using (var server = new HostedServer())
            {
                var accessor = Accessor(server);

                accessor.Save(new Note { Id = "n1", Text = "first" });
                await accessor.SaveAsync(new Note { Id = "n2", Text = "second" });

                Assert.Equal("second", accessor.Load<Note>("n2").Text);
                // Listed ids carry the collection prefix. They are sorted because the tests do not
                // rely on the server's order.
                Assert.Equal(new[] { "Notes/n1", "Notes/n2" }, accessor.List("Notes/").Select(s => s.Id).OrderBy(id => id));
                accessor.Delete<Note>("n1");
                Assert.Null(accessor.Load<Note>("n1"));
                Assert.Equal(new[] { "Notes/n2" }, accessor.List("Notes/").Select(s => s.Id));
            }
        }

        [Fact]
        public void Load_Versioned_ReadsTheVersionAskedFor()
        {
            using (var server = new HostedServer())
            {
                var accessor = Accessor(server);
                accessor.Save(new Draft { Id = "d1", Text = "one" });
                accessor.Save(new Draft { Id = "d1", Text = "two" });

                // The first save of a versioned item is read back as version 1, and a load with no
                // version returns the latest.
                Assert.Equal("one", accessor.Load<Draft>("d1", 1).Text);
                Assert.Equal("two", accessor.Load<Draft>("d1").Text);
            }
        }

        [Fact]
        public void Load_UnchangedItem_ComesFromTheCacheOnNotModified()
        {
            using (var server = new HostedServer())
            {
                var cache = new MemoryCache();
                var accessor = Accessor(server, cache);
                accessor.Save(new Note { Id = "n1", Text = "cached" });

                Assert.Equal("cached", accessor.Load<Note>("n1").Text);
                // A Loads count of 1 shows the text was served by the cache's Load after the
                // server's not-modified answer.
                Assert.Equal(1, cache.Loads);
            }
        }

        [Fact]
        public void Load_BytesNotMatchingTheServersHash_ReturnsNothingAndDropsOnlyTheCachedItem()
        {
            using (var server = new HostedServer())
            {
                var cache = new MemoryCache();
                // The cached accessor records "cached" and its ETag. A second accessor without a
                // cache then overwrites the item with "clean".
                Accessor(server, cache).Save(new Note { Id = "n1", Text = "cached" });
                Accessor(server).Save(new Note { Id = "n1", Text = "clean" });
                var file = Path.Combine(server.Host.DataFolder, "Notes", "n1");
                // Rewriting the file directly changes its bytes without telling the server, so
                // they no longer match the hash it holds.
                File.WriteAllText(file, "{\"Id\":\"n1\",\"Text\":\"scanned\"}");

                Assert.Null(Accessor(server, cache).Load<Note>("n1"));
                Assert.True(File.Exists(file));
                // The cached ETag is gone while the file on the server stays, so only the local
                // copy was dropped.
                Assert.Null(cache.GetETag(DataAccessAttribute.ResolveAttribute<Note>("n1")));
            }
        }

        [Fact]
        public void Load_DataFolderGone_ThrowsServerDataUnavailable()
        {
            using (var server = new HostedServer())
            {
                var accessor = Accessor(server);
                // The folder and everything in it are removed, so the server has no data to read.
                Directory.Delete(server.Host.DataFolder, true);

                Assert.Throws<ServerDataUnavailableException>(() => accessor.Load<Note>("n1"));
            }
        }
    }
}
