/*
 * Tests RavenDatabase over in-memory Raven stores through the IDatabase interface and directly.
 * Covered are sync and async sessions with generated and explicit ids, multi-load, queries wrapped
 * in SafeQueryable, a change feed filtered by id prefix, and a LazyDocumentStore built on first
 * use and refused after dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DocumentChangeTypes = Raven.Abstractions.Data.DocumentChangeTypes;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Data;
using Sollavo.StorageServices.Raven;
using Xunit;

namespace Sollavo.Tests
{
    public class RavenDatabaseTests
    {
        public class Client
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Returns { get; set; }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh GUID URL and its own
        /// store.
        /// </summary>
        private readonly string _url = "memory://database/" + Guid.NewGuid();

        [Fact]
        public async Task StoresLoadsAndQueriesThroughSessions()
        {
            IDatabase database = new RavenDatabase(new DocumentStore { Url = _url }.Initialize());
            using (var session = database.OpenAsyncSession())
            {
                // No id given, so the store generates one; the first Client gets "Clients/1",
                // which the load below relies on, while "Clients/bob" is kept as given.
                await session.StoreAsync(new Client { Name = "Ann", Returns = 3 });
                await session.StoreAsync(new Client { Name = "Bob", Returns = 1 }, "Clients/bob");
                await session.SaveChangesAsync();
            }

            using (var session = database.OpenSession())
            {
                Assert.Equal("Ann", session.Load<Client>("Clients/1").Name);
                // Multi-load returns the documents in the order of the ids passed, Ann then Bob.
                Assert.Equal(new[] { "Ann", "Bob" }, (await database.OpenAsyncSession().LoadAsync<Client>("Clients/1", "Clients/bob")).Select(c => c.Name));
                var query = session.Query<Client>().Where(c => c.Returns > 2);
                // A query from a database session comes back wrapped in SafeQueryable, and the
                // Where still applies: only Ann has more than 2 returns.
                Assert.IsType<SafeQueryable<Client>>(query);
                Assert.Equal("Ann", query.Single().Name);
                // The overload taking a TimeSpan still counts both stored clients.
                Assert.Equal(2, session.Query<Client>(TimeSpan.FromSeconds(1)).Count());
            }
        }

        [Fact]
        public void ReportsDocumentChanges()
        {
            var database = new RavenDatabase(new DocumentStore { Url = _url }.Initialize());
            var changes = new List<DocumentChangeNotification>();
            // Subscription and session are both disposed before the assertions; the feed reports
            // the save then the delete, both for Clients/1.
            using (database.Changes().ForDocumentsStartingWith("Clients/").Subscribe(changes.Add))
            using (var session = database.OpenSession())
            {
                var client = new Client { Name = "Ann" };
                session.Store(client);
                session.SaveChanges();
                session.Delete(client);
                session.SaveChanges();
            }

            Assert.Equal(new[] { DocumentChangeTypes.Put, DocumentChangeTypes.Delete }, changes.Select(c => c.Type).ToArray());
            Assert.All(changes, c => Assert.Equal("Clients/1", c.Id));
        }

        [Fact]
        public void LazyStoreIsMadeOnFirstUseAndRefusesUseAfterDispose()
        {
            var made = 0;
            // The factory counts its calls, so the test can see when the store gets built.
            var store = new LazyDocumentStore(() => { made++; return new DocumentStore { Url = _url }.Initialize(); });
            var database = new RavenDatabase(store);
            Assert.Equal(0, made);

            // Nothing has built the store before this point; after reading Url and opening one
            // session the factory has run exactly once.
            Assert.Equal(_url, database.Url);
            database.OpenSession().Dispose();
            Assert.Equal(1, made);

            database.Dispose();
            Assert.True(database.IsDisposed);
            // After Dispose, opening a session throws ObjectDisposedException instead of building
            // the store again.
            Assert.Throws<ObjectDisposedException>(() => database.OpenSession());
        }
    }
}
