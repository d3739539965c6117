/*
 * Record of how one item was processed: its id and name, the ServiceAction applied and the Result
 * produced. None of these can be changed after construction. IBackupService.Results collects these
 * with TResult as object.
 */
using Sollavo.Core;

namespace Sollavo.Runtime.Backup
{
    public class ServiceResult<TId, TResult>
    {
        public ServiceResult(TId id, string name, ServiceAction action, Result<TResult> result)
        {
            Id = id;
            Name = name;
            Action = action;
            Result = result;
        }

        public TId Id { get; private set; }

        public string Name { get; private set; }

        public ServiceAction Action { get; private set; }

        public Result<TResult> Result { get; private set; }
    }
}
