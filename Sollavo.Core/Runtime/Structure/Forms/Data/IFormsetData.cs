/*
 * Formset data that offers metadata lookup and can write itself to a stream.
 */
using System.IO;

namespace Sollavo.Runtime.Structure.Forms.Data
{
    public interface IFormsetData
    {
        IMetadataValueCollection MetadataValues { get; }

        void Save(Stream stream);
    }
}
