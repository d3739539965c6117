/*
 * Turns BackupEventArgs events into per-section counts and statuses plus an overall status for the
 * progress dialog. Events whose ProcessName is Constants.Aggregate drive the overall state; every
 * other event is matched to a section by name. An event whose name matches no section changes
 * nothing, but it still raises the change notifications and is forwarded. The text properties give
 * backup wording to the base dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Structure;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	public class BackupProgressViewModel : ProgressViewModel<BackupEventArgs>
	{
		public BackupProgressViewModel(IEnumerable<SectionProgress> sections)
		{
			foreach (var section in sections)
			{
				// The {0}, {1} and {2} placeholders are filled outside this class. One format is
				// for sections without skips and one is for sections with skips.
				section.ProgressDescriptionWithoutSkips = section.Name + ": {0} of {1}";
				section.ProgressDescriptionWithSkips = section.Name + ": {0} of {1} ({2} skipped)";
				Sections.Add(section);
			}
		}

		protected override void HandleProgressChanged(object sender, EventArgs<BackupEventArgs> e)
		{
			var eventArgs = e.Data;
			// The lookup is by name only. If two sections share a name, the first one is used.
			var section = Sections.FirstOrDefault(s => s.Name == eventArgs.ProcessName);
			if (eventArgs.EventType == typeof(BackupStartedEvent))
			{
				if (eventArgs.ProcessName == Constants.Aggregate)
				{
					OverallStatus = OperationStatus.InProgress;
					Location = eventArgs.Location;
					OnPropertyChanged("Location");
				}
				else if (section != null)
				{
					section.Status = OperationStatus.InProgress;
					section.TotalItems = eventArgs.Count;
				}
			}
			else if (eventArgs.EventType == typeof(BackupItemCompletedEvent) && section != null)
			{
				switch (eventArgs.Action)
				{
					// Skipped and Failed items are counted separately from completed ones. A
					// Cancelled item flags the whole section, and any other action counts as a
					// completion.
					case ServiceAction.Skipped:
						section.SkippedItems++;
						break;
					case ServiceAction.Failed:
						section.FailedItems.Add(eventArgs.Result.Reason);
						break;
					case ServiceAction.Cancelled:
						section.Status = OperationStatus.Cancelled;
						break;
					default:
						section.CompletedItems++;
						break;
				}
			}
			else if (eventArgs.EventType == typeof(BackupCompletedEvent))
			{
				if (eventArgs.ProcessName == Constants.Aggregate)
				{
					// Failed takes precedence over Cancelled, and Cancelled takes precedence over
					// Success. For example, one failed section and one cancelled section give
					// Failed. Only the status each section holds when the aggregate completion
					// arrives is considered.
					OverallStatus = Sections.Any(s => s.Status == OperationStatus.Failed) ? OperationStatus.Failed
						: Sections.Any(s => s.Status == OperationStatus.Cancelled) ? OperationStatus.Cancelled
						: OperationStatus.Success;
				}
				else if (section != null)
				{
					section.TotalItems = eventArgs.Count;
					// Completed is recomputed from the final count. For example, a count of 10
					// with 2 skipped and 1 failed gives 7 completed. Any failure marks the section
					// Failed, even when it was cancelled.
					section.CompletedItems = eventArgs.Count - section.SkippedItems - section.FailedItems.Count;
					section.Status = section.FailedItems.Count > 0 ? OperationStatus.Failed
						: section.Status == OperationStatus.Cancelled ? OperationStatus.Cancelled
						: OperationStatus.Success;
				}
			}

			OnPropertyChanged("CurrentAttemptedItems");
			OnPropertyChanged("CurrentTotalItems");
			OnPropertyChanged("CompletionPercentage");
			// Replacing Sections with a new collection of the same items, then raising the change,
			// makes bindings read the list again after the items' counts have changed.
			Sections = new ObservableCollection<SectionProgress>(Sections);
			OnPropertyChanged("Sections");
			// The event is forwarded only after this view model's own state and notifications are
			// updated.
			ProgressChangedRaiseEvent(e);
		}

		public override string InProgressTitle
		{
			get { return "Backing up..."; }
		}

		public override string CompletedTitle
		{
			get { return "Backup Results"; }
		}

		public override string InProgressHeader
		{
			get { return "Backup Progress"; }
		}

		public override string CompletedSuccessfullyHeader
		{
			get { return "Backup completed successfully!"; }
		}

		public override string CompletedWithErrorsHeader
		{
			get { return "Backup did not complete successfully."; }
		}

		public override string InProgressLocationDescription
		{
			get { return "Backing up to:"; }
		}

		public override string InProgressActionDescription
		{
			get { return "Backing up:"; }
		}

		public override string CompletedActionDescription
		{
			get { return "Backed up:"; }
		}

		public override string CancelDescription
		{
			get { return "User canceled the backup before it could complete."; }
		}
	}
}
