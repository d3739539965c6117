/*
 * Payload of ReturnClosedEvent: the formset descriptor and a Canceled flag, both fixed at
 * construction.
 */
using Sollavo.Runtime.Structure.Forms.Common;

namespace Sollavo.Taxes.Messages
{
    public class ReturnClosedEventArgs
    {
        public ReturnClosedEventArgs(IFormsetDescriptor formset, bool canceled)
        {
            this.formset = formset;
            Canceled = canceled;
        }

        public IFormsetDescriptor formset { get; private set; }

        public bool Canceled { get; private set; }
    }
}
