/*
 * Mutable holder for a single name string.
 */
namespace Sollavo.Taxes.Structure.Forms.Returns
{
    public class ReturnName
    {
        public string Name { get; set; }
    }
}
