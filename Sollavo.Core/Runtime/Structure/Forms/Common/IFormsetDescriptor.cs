/*
 * Formset descriptor: identified by a FormsetId and carrying a name.
 */
using Sollavo.Core.Identity;
using Sollavo.Runtime.Structure.Forms.Client;

namespace Sollavo.Runtime.Structure.Forms.Common
{
    public interface IFormsetDescriptor : IDescriptor<FormsetId>
    {
        string Name { get; }
    }
}
