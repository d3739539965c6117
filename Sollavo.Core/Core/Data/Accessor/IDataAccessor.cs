/*
 * Lists summaries by id prefix and loads one item by id, with version defaulting to 0.
 */
using System.Collections.Generic;

namespace Sollavo.Core.Data.Accessor
{
    public interface IDataAccessor
    {
        IEnumerable<DataSummary> List(string idPrefix);

        T Load<T>(string id, int version = 0);
    }
}
