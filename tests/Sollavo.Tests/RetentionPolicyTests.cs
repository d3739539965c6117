/*
 * Tests RetentionPolicyProvider over an in-memory store that it receives through a task-returning
 * factory. A section's policy registers only once and is updated, queried and deleted by the id
 * "RetentionPolicy/" plus the section name. The PolicyChanges stream reports each put and delete
 * with its section, and puts also carry the policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.ServerHost.Client.SlidingWindow;
using Xunit;

namespace Sollavo.Tests
{
    public class RetentionPolicyTests
    {
        private readonly IDocumentStore _store = new DocumentStore { Url = "memory://retention/" + Guid.NewGuid() }.Initialize();

        [Fact]
        public async Task RegistersOnceUpdatesQueriesAndDeletes()
        {
            var provider = new RetentionPolicyProvider(() => Task.FromResult(_store));

            Assert.True(await provider.TryRegisterPolicyAsync(new RetentionPolicy { SectionName = "Returns", Keep = 5, Frequency = TimeSpan.FromDays(1) }));
            // A second register for the same section returns false and leaves Keep at 5;
            // UpdatePolicyAsync is the call that changes it.
            Assert.False(await provider.TryRegisterPolicyAsync(new RetentionPolicy { SectionName = "Returns", Keep = 9 }));
            Assert.Equal(5, provider.QueryPolicies().Single().Keep);

            await provider.UpdatePolicyAsync(new RetentionPolicy { SectionName = "Returns", Keep = 9, Frequency = TimeSpan.FromDays(1) });
            Assert.Equal(9, provider.QueryPolicies().Single(p => p.SectionName == "Returns").Keep);

            // The document id is "RetentionPolicy/" followed by the section name.
            await provider.DeletePolicyAsync("RetentionPolicy/Returns");
            Assert.Empty(provider.QueryPolicies());
        }

        [Fact]
        public async Task NotifiesPolicyChangesWithSectionAndPolicy()
        {
            var provider = new RetentionPolicyProvider(() => Task.FromResult(_store));
            var changes = new List<PolicyChange>();
            using (provider.PolicyChanges.Subscribe(changes.Add))
            {
                await provider.TryRegisterPolicyAsync(new RetentionPolicy { SectionName = "Clients", Keep = 3 });
                // The put notification carries the stored policy with its Keep value.
                Assert.Equal(3, changes.Single().Policy.Value.Keep);
                await provider.DeletePolicyAsync("RetentionPolicy/Clients");
            }

            Assert.Equal(new[] { PolicyChangeType.Put, PolicyChangeType.Delete }, changes.Select(c => c.Type).ToArray());
            // Both notifications name the section, the delete included.
            Assert.All(changes, c => Assert.Equal("Clients", c.Section));
        }
    }
}
