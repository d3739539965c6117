/*
 * Checks that Variant values and IMetadata survive a round trip through an in-memory Raven store
 * with DictionaryContractResolver as the JSON contract resolver. StoreAndLoad saves in one session
 * and loads in another, so the value is read back from the store and not from the first session's
 * cache.
 */
using System;
using System.Linq;
using Raven.Client;
using Raven.Client.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Values;
using Sollavo.StorageServices.Raven;
using Xunit;

namespace Sollavo.Tests
{
    public class JsonConvertersTests
    {
        public class Setting
        {
            public string Id { get; set; }
            public Variant Value { get; set; }
            public IMetadata Metadata { get; set; }
        }

        /// <summary>
        /// Only keys with PersistValue set are meant to be written. Transient leaves it unset;
        /// Cleared sets it but holds an empty value.
        /// </summary>
        private static readonly MetadataKey Kept = new MetadataKey { Name = "Kept", PersistValue = true };
        private static readonly MetadataKey Transient = new MetadataKey { Name = "Transient" };
        private static readonly MetadataKey Cleared = new MetadataKey { Name = "Cleared", PersistValue = true };

        /// <summary>
        /// A unique memory URL gives each test instance its own empty database.
        /// </summary>
        private readonly IDocumentStore _store = new DocumentStore { Url = "memory://json/" + Guid.NewGuid() }.Initialize();

        public JsonConvertersTests()
        {
            _store.Conventions.JsonContractResolver = new DictionaryContractResolver();
        }

        [Fact]
        public void VariantsRoundTripThroughTheDatabase()
        {
            var guid = Guid.NewGuid();
            var value = Variant.Create(new[]
            {
                "text", Variant.Create(true), Variant.Create(42), (Variant)guid, Variant.Create(new byte[] { 1, 2, 3 }),
                Variant.CreateAppDefinedValue(7, "seven"), Variant.CreateEnhancedValue("value", "extra"), Variant.Empty
            });

            var loaded = StoreAndLoad(new Setting { Value = value }).Value;

            Assert.Equal(value, loaded);
            // List elements keep their types: the Guid reads back as a Guid.
            Assert.Equal(guid, loaded.AsValueList.ElementAt(3).AsGuid);
            // 42 reads back as an int object, not as a wider JSON number type.
            Assert.Equal(42, loaded.AsValueList.ElementAt(2).AsObject);
        }

        [Fact]
        public void MetadataKeepsOnlyPersistedValuesAndReadsEmptyAsEmpty()
        {
            var metadata = new DictionaryMetadata { { Kept, "kept" }, { Transient, "gone" }, { Cleared, Variant.Empty } };

            var loaded = StoreAndLoad(new Setting { Metadata = metadata }).Metadata;

            // Transient is not persisted and Cleared is empty, so only Kept survives the round
            // trip.
            Assert.Equal(new[] { "Kept" }, loaded.Select(v => v.Key.Name));
            Assert.Equal("kept", loaded.GetMetadataValue(Kept).Value.AsString);
            // The string "Empty" reads back as an empty variant, not as the text "Empty".
            Assert.True(StoreAndLoad(new Setting { Metadata = new DictionaryMetadata { { Kept, "Empty" } } }).Metadata.GetMetadataValue(Kept).Value.IsEmpty);
        }

        private Setting StoreAndLoad(Setting setting)
        {
            using (var session = _store.OpenSession())
            {
                session.Store(setting);
                session.SaveChanges();
            }

            using (var session = _store.OpenSession())
            {
                // Store assigned the Id in the first session, so the fresh session can load by it.
                return session.Load<Setting>(setting.Id);
            }
        }
    }
}
