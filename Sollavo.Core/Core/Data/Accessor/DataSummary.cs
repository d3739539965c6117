/*
 * Summary row that IDataAccessor.List returns; it holds only an id.
 */
namespace Sollavo.Core.Data.Accessor
{
    public class DataSummary
    {
        public string Id { get; set; }
    }
}
