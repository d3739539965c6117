/*
 * Prism aggregator event whose payload is a ReturnClosedEventArgs.
 */
using Microsoft.Practices.Prism.Events;

namespace Sollavo.Taxes.Messages
{
    public class ReturnClosedEvent : CompositePresentationEvent<ReturnClosedEventArgs>
    {
    }
}
