/*
 * Plain record describing one held lock: its name, holder, machine, document type, application,
 * reason and acquisition time.
 */
using System;

namespace Sollavo.Core.Document
{
    public class Lock
    {
        /// <summary>
        /// Leaves every property unset, for code that fills the record through its setters.
        /// </summary>
        public Lock()
        {
        }

        public Lock(string lockName, string lockedBy, string lockedOnMachine, DocumentType docType, string application, string reason)
        {
            // Id is the lock name prefixed with "Locks/", so lock "A1" gets Id "Locks/A1".
            Id = "Locks/" + lockName;
            LockName = lockName;
            LockedBy = lockedBy;
            LockedOnMachine = lockedOnMachine;
            DocType = docType;
            Application = application;
            Reason = reason;
            // The time is taken in UTC when the record is built.
            LockAcquiredDate = DateTime.UtcNow;
        }

        public string Id { get; set; }

        public string LockName { get; set; }

        public string LockedBy { get; set; }

        public string LockedOnMachine { get; set; }

        public DateTime LockAcquiredDate { get; set; }

        public DocumentType DocType { get; set; }

        public string Application { get; set; }

        public string Reason { get; set; }
    }
}
