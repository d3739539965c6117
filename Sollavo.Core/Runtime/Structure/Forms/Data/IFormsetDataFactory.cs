/*
 * Reads formset data back from a stream, the counterpart of IFormsetData.Save.
 */
using System.IO;

namespace Sollavo.Runtime.Structure.Forms.Data
{
    public interface IFormsetDataFactory
    {
        IFormsetData Load(Stream stream);
    }
}
