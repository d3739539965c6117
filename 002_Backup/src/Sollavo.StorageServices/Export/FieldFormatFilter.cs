/*
 * Reformats one metadata field in place on a batch of stored-item descriptors, inserting a hyphen
 * into values of a fixed shape, and exposes this as an operation step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sollavo.Core.Storage;
using Sollavo.Core.Metadata;

namespace Sollavo.StorageServices.Export
{
    public class FieldFormatFilter : IOperation<IEnumerable<IStoredItemDescriptor>>
    {
        private readonly MetadataKey _metadataKey;

        public FieldFormatFilter(MetadataKey metadataKey)
        {
            _metadataKey = metadataKey;
        }

        public IEnumerable<IStoredItemDescriptor> Filter(IEnumerable<IStoredItemDescriptor> descriptors)
        {
            foreach (var descriptor in descriptors.ToList())
            {
                var metadata = descriptor.Metadata.GetMetadataValue(_metadataKey);
                // Only a value of exactly nine digits followed by one letter is changed, with the
                // hyphen placed after the fourth character, so 123456789A becomes 1234-56789A.
                // Descriptors without the field are left alone.
                if (metadata != null
                    && Regex.IsMatch(metadata.Value.AsString, @"^[0-9]{9}[a-zA-Z]$"))
                {
                    metadata.Value = metadata.Value.AsString.Insert(4, "-");
                }
            }
            // The input sequence itself is returned, and the changes live on the metadata objects
            // it holds.
            return descriptors;
        }

        public IEnumerable<IStoredItemDescriptor> Execute(IEnumerable<IStoredItemDescriptor> input)
        {
            return Filter(input);
        }
    }
}
