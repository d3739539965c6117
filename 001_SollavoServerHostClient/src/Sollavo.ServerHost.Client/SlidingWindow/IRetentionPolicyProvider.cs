/*
 * Declares retention policy storage with queryable reads, async register, update and delete by id,
 * and an observable stream of changes, which PolicyChangeType labels as delete, put or unknown.
 */
using System;

namespace Sollavo.ServerHost.Client.SlidingWindow{
    public interface IRetentionPolicyProvider{
        System.Linq.IQueryable<RetentionPolicy> QueryPolicies();
        System.Threading.Tasks.Task<bool> TryRegisterPolicyAsync(RetentionPolicy policy);
        System.Threading.Tasks.Task DeletePolicyAsync(String id);
        IObservable<PolicyChange> PolicyChanges { get; }
        System.Threading.Tasks.Task UpdatePolicyAsync(RetentionPolicy policy);
    }
    public enum PolicyChangeType
    {
        Delete,
        Put,
        Unknown
    }
}
