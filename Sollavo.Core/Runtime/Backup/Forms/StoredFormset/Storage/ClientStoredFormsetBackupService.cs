/*
 * Copies stored formsets between two repositories: Backup copies from source to target, and
 * Restore copies from target back to source. Both run one Copy loop. The loop clears Results,
 * records one ServiceResult per id it handles and checks the Cancel flag before each id. On
 * restore, it asks DuplicatingRestore subscribers what to do when the destination already holds an
 * id. Results is observable, so listeners see each outcome as it is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sollavo.Core;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.StoredFormset;

namespace Sollavo.Runtime.Backup.Forms.StoredFormset.Storage
{
    public class ClientStoredFormsetBackupService : IBackupService<IFormsetDescriptor, FormsetId>
    {
        private readonly IStoredFormsetRepository _source;
        private readonly IStoredFormsetRepository _target;

        public ClientStoredFormsetBackupService(string serviceName, BackupServiceConfiguration configuration, IStoredFormsetRepository source, IStoredFormsetRepository target, FormsetInOutType type)
        {
            Id = serviceName;
            Configuration = configuration;
            Type = type;
            _source = source;
            _target = target;
            Results = new ObservableCollection<ServiceResult<FormsetId, object>>();
        }

        public event EventHandler<RestoreEventArgs<FormsetId>> DuplicatingRestore;

        public Variant Id { get; private set; }

        public BackupServiceConfiguration Configuration { get; private set; }

        public FormsetInOutType Type { get; private set; }

        public bool Cancel { get; set; }

        public ObservableCollection<ServiceResult<FormsetId, object>> Results { get; private set; }

        public IEnumerable<IFormsetDescriptor> AvailableForBackup
        {
            get { return _source.StoredFormsets; }
        }

        public IEnumerable<IFormsetDescriptor> NeedsBackingUp
        {
            // An id needs backing up when the target has no item for it; the filter is lazy and
            // runs again on every enumeration.
            get { return AvailableForBackup.Where(d => _target.StoredFormsets.GetItem(d.Id) == null); }
        }

        public IEnumerable<IFormsetDescriptor> AvailableForRestore
        {
            get { return _target.StoredFormsets; }
        }

        public IEnumerable<IEnumerable<IFormsetDescriptor>> AvailableForRestoreOrderedGrouped
        {
            // Groups restore candidates by id in the order the ids first appear; no sorting
            // happens here.
            get { return AvailableForRestore.GroupBy(d => d.Id); }
        }

        public void Backup(IEnumerable<FormsetId> ids)
        {
            // Backup never asks about duplicates and records each copy as Export.
            Copy(ids, _source, _target, ServiceAction.Export, false);
        }

        public void Restore(IEnumerable<FormsetId> ids)
        {
            // Restore records each copy as Write and raises DuplicatingRestore when the source
            // already holds the id.
            Copy(ids, _target, _source, ServiceAction.Write, true);
        }

        private void Copy(IEnumerable<FormsetId> ids, IStoredFormsetRepository from, IStoredFormsetRepository to, ServiceAction copied, bool askOnDuplicate)
        {
            Results.Clear();
            // Once a subscriber picks ModifyAll_ReplaceAll, no later duplicate in this run raises
            // the event.
            var replaceAll = false;
            foreach (var id in ids)
            {
                var formset = from.StoredFormsets.GetItem(id);
                var name = formset == null ? id.ToString() : formset.Name;
                // Cancel is not reset here, so a flag left true stops the next run at its first
                // id; ids after the current one get no result.
                if (Cancel)
                {
                    AddResult(id, name, ServiceAction.Cancel, null);
                    return;
                }
                if (formset == null)
                {
                    AddResult(id, name, ServiceAction.Failed, new Result<object>.Failure("The return was not found."));
                    continue;
                }
                if (askOnDuplicate && !replaceAll && to.StoredFormsets.GetItem(id) != null)
                {
                    // Ignore_SkipAll is the default, so with no subscriber every duplicate is
                    // skipped.
                    var e = new RestoreEventArgs<FormsetId>(id, "Return", name) { Action = ServiceAction.Ignore_SkipAll };
                    var handler = DuplicatingRestore;
                    if (handler != null)
                    {
                        handler(this, e);
                    }
                    if (e.Action == ServiceAction.StopProcessing_CancelAll)
                    {
                        AddResult(id, name, ServiceAction.Cancel, null);
                        return;
                    }
                    if (e.Action == ServiceAction.Ignore_SkipAll)
                    {
                        // Only this id is skipped and recorded as ReadMetadata; the next duplicate
                        // raises the event again.
                        AddResult(id, name, ServiceAction.ReadMetadata, null);
                        continue;
                    }
                    // Any other choice copies this id; replaceAll turns true only for
                    // ModifyAll_ReplaceAll, so a one-off choice leaves later duplicates still
                    // asking.
                    replaceAll = e.Action == ServiceAction.ModifyAll_ReplaceAll;
                }
                // A null load is recorded as a failure, and the loop moves on to the next id.
                var formsetData = formset.LoadSecure();
                if (formsetData == null)
                {
                    AddResult(id, name, ServiceAction.Failed, new Result<object>.Failure("The return could not be opened."));
                    continue;
                }
                to.StoredFormsets.Store(formset, formsetData);
                AddResult(id, name, copied, null);
            }
        }

        private void AddResult(FormsetId id, string name, ServiceAction action, Result<object> result)
        {
            Results.Add(new ServiceResult<FormsetId, object>(id, name, action, result));
        }
    }
}
