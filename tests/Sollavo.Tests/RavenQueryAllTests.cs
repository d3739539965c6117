/*
 * Tests the QueryAll session extension, which returns matching documents as an observable even
 * when there are more than fit in one batch, and which refuses a blank name argument.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.ServerHost.Client.Raven;
using Xunit;

namespace Sollavo.Tests
{
    public class RavenQueryAllTests
    {
        public class Note
        {
            public string Id { get; set; }
            public int Number { get; set; }
        }

        private readonly IDocumentStore _store = new DocumentStore { Url = "memory://queryall/" + Guid.NewGuid() }.Initialize();

        [Fact]
        public async Task StreamsEveryDocumentInBatches()
        {
            using (var bulk = _store.BulkInsert())
            {
                // 2500 documents, half with an even Number, so the filter should return 1250.
                for (var i = 0; i < 2500; i++)
                {
                    bulk.Store(new Note { Number = i }, "Notes/" + i);
                }
            }

            using (var session = _store.OpenSession())
            {
                var requests = session.Advanced.MaxNumberOfRequestsPerSession;
                // ToList on the observable gathers every result; order is not assumed, so the
                // numbers are sorted before comparing.
                var notes = await session.QueryAll<Note>("Lead", q => q.Where(n => n.Number % 2 == 0)).ToList();

                Assert.Equal(Enumerable.Range(0, 1250).Select(i => i * 2), notes.Select(n => n.Number).OrderBy(n => n));
                // Over the run QueryAll raises the session's request limit by exactly 2.
                Assert.Equal(requests + 2, session.Advanced.MaxNumberOfRequestsPerSession);
            }
        }

        [Fact]
        public void RefusesABlankApprover()
        {
            using (var session = _store.OpenSession())
            {
                // A whitespace-only name throws from the call itself, before anything subscribes.
                Assert.Throws<InvalidOperationException>(() => session.QueryAll<Note>(" "));
            }
        }
    }
}
