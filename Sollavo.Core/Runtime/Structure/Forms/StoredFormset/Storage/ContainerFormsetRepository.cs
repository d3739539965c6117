/*
 * Keeps each formset in its own container with three entries: the id text, the name text and the
 * saved formset bytes. One object serves as both the repository and its collection. Store
 * serializes the data into memory, then passes the three entries to the writer, with the context
 * folder as location and the id text as container name. Enumeration reads each container path the
 * context lists through the reader and wraps its entries in a ContainerFormset. That object parses
 * id and name at once but loads the data only in LoadSecure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sollavo.Core.Storage;
using Sollavo.Core.Storage.Zip;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Data;

namespace Sollavo.Runtime.Structure.Forms.StoredFormset.Storage
{
    internal class ContainerFormsetRepository : IStoredFormsetRepository, IStoredFormsetCollection
    {
        /// <summary>
        /// Store and ContainerFormset share these entry keys; changing one breaks the reading of
        /// containers already written.
        /// </summary>
        private const string IdEntry = "Id";
        private const string NameEntry = "Name";
        private const string FormsetEntry = "Formset";

        private readonly ZipContainerContext _context;
        private readonly IFormsetDataFactory _dataFactory;
        private readonly IContainerBuilder _reader;
        private readonly IContainerBuilder _writer;

        public ContainerFormsetRepository(ZipContainerContext context, IFormsetDataFactory dataFactory, IContainerBuilder reader, IContainerBuilder writer)
        {
            _context = context;
            _dataFactory = dataFactory;
            _reader = reader;
            _writer = writer;
        }

        public IStoredFormsetCollection StoredFormsets
        {
            get { return this; }
        }

        public IStoredFormset GetItem(FormsetId id)
        {
            // Linear scan that reads and parses containers until one matches, or returns null if
            // none does. Every call enumerates again, calling _reader.Read for each path.
            return this.FirstOrDefault(f => f.Id.Equals(id));
        }

        public void Store(IFormsetDescriptor descriptor, IFormsetData formsetData)
        {
            using (var content = new MemoryStream())
            {
                formsetData.Save(content);
                // The container name is the id's Guid text, the same text stored in the Id entry,
                // so a second Store of one id targets the same container name.
                _writer.Write(_context.Folder, descriptor.Id.ToString(), new Dictionary<string, byte[]>
                    {
                        { IdEntry, Encoding.UTF8.GetBytes(descriptor.Id.ToString()) },
                        { NameEntry, Encoding.UTF8.GetBytes(descriptor.Name) },
                        { FormsetEntry, content.ToArray() }
                    });
            }
        }

        public IEnumerator<IStoredFormset> GetEnumerator()
        {
            return _context.Containers.Select(path => (IStoredFormset)new ContainerFormset(_reader.Read(path), _dataFactory)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class ContainerFormset : IStoredFormset
        {
            private readonly IDictionary<string, byte[]> _entries;
            private readonly IFormsetDataFactory _dataFactory;

            public ContainerFormset(IDictionary<string, byte[]> entries, IFormsetDataFactory dataFactory)
            {
                _entries = entries;
                _dataFactory = dataFactory;
                // A missing entry throws KeyNotFoundException and malformed id text throws
                // FormatException; both surface during enumeration, so one bad container stops
                // GetItem and any foreach.
                Id = new FormsetId(Guid.Parse(Encoding.UTF8.GetString(entries[IdEntry])));
                Name = Encoding.UTF8.GetString(entries[NameEntry]);
            }

            public FormsetId Id { get; private set; }

            public string Name { get; private set; }

            public IFormsetData LoadSecure()
            {
                // Each call wraps the stored bytes in a new non-writable MemoryStream, so the
                // factory cannot modify the entry.
                return _dataFactory.Load(new MemoryStream(_entries[FormsetEntry], false));
            }
        }
    }
}
