/*
 * Drives a restore progress screen from RestoreProgressEventArgs. Each event first maps its Type
 * onto OverallStatus; then, if it names a section and carries a section event type, it updates
 * that section's status or counters. After a section update, change notifications go out for the
 * aggregate properties and Sections is replaced with a fresh collection so bound views redraw;
 * events without section data skip that refresh. The remaining overrides supply fixed restore
 * captions for the base progress UI.
 */
using Sollavo.UI.Wpf.UI.Progress;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sollavo.ServerHost.Client.UI
{
    public class DatabaseRestorerProgressViewModel : ProgressViewModel<RestoreProgressEventArgs>
    {

        /// <summary>
        /// Events find sections by exact Name, so names given here must match SectionName values
        /// sent later.
        /// </summary>
        public DatabaseRestorerProgressViewModel(IEnumerable<SectionProgress> sections)
        {
            Sections.AddRange(sections);
            LocationNotDisplayed = true;
        }

        protected override void HandleProgressChanged(object sender, EventArgs<RestoreProgressEventArgs> e)
        {
            // handle overall events -- these can interrupt but would not be ignored
            switch (e.Data.Type)
            {
                case RestoreProgressEventType.Started:
                    OverallStatus = OperationStatus.InProgress;
                    break;
                case RestoreProgressEventType.Completed:
                    OverallStatus = OperationStatus.Completed;
                    break;
                case RestoreProgressEventType.Aborted:
                    OverallStatus = OperationStatus.Cancelled;
                    break;
                case RestoreProgressEventType.Failed:
                    OverallStatus = OperationStatus.Failed;
                    break;
            }

            // Both parts are needed; an event with only one of them touches nothing but the
            // overall status.
            if (string.IsNullOrEmpty(e.Data.SectionName) || e.Data.SectionEventType == null)
            {
                return;
            }

            // handle section-specific stuff
            var section = Sections.FirstOrDefault(s => s.Name == e.Data.SectionName);
            // The target section was located above by exact, case-sensitive name equality.
            switch (e.Data.SectionEventType.Value)
            {
                case SectionProgressEventType.Started:
                    section.Status = OperationStatus.InProgress;
                    break;
                case SectionProgressEventType.ItemComplete:
                    // Example: three ItemComplete events and one ItemSkipped on a section give
                    // CompletedItems 3 and SkippedItems 1.
                    section.CompletedItems += 1;
                    break;
                case SectionProgressEventType.ItemSkipped:
                    section.SkippedItems += 1;
                    break;
                case SectionProgressEventType.TotalItems:
                    // Replaces rather than adds, so a later TotalItems event overwrites the
                    // earlier value.
                    section.TotalItems = e.Data.SectionTotalItems;
                    break;
                case SectionProgressEventType.Completed:
                    section.Status = OperationStatus.Completed;
                    break;
                case SectionProgressEventType.Canceled:
                    section.Status = OperationStatus.Cancelled;
                    break;
                case SectionProgressEventType.Failed:
                    section.Status = OperationStatus.Failed;
                    break;
            }

            UpdateProperties();
        }

        /// <summary>
        /// The names are strings and must match the base class's properties exactly.
        /// </summary>
        private void UpdateProperties()
        {
            // our base ui listens for these events
            OnPropertyChanged("CurrentAttemptedItems");
            OnPropertyChanged("CurrentTotalItems");
            OnPropertyChanged("CompletionPercentage");

            // UI will update with this
            Sections = new System.Collections.ObjectModel.ObservableCollection<SectionProgress>(Sections);
            OnPropertyChanged("Sections");
        }

        /// <summary>
        /// The remaining overrides are fixed captions; both location descriptions are empty.
        /// </summary>
        public override string CancelDescription
        {
            get { return "User cancelled the update before it could complete."; }
        }

        public override string CompletedActionDescription
        {
            get { return "Restored:"; }
        }

        public override string CompletedLocationDescription
        {
            get { return String.Empty; }
        }

        public override string CompletedSuccessfullyHeader
        {
            get { return "Restore Completed Successfully!"; }
        }

        public override string CompletedTitle
        {
            get { return "Restore Results"; }
        }

        public override string CompletedWithErrorsHeader
        {
            get { return "Restore incomplete"; }
        }

        public override string InProgressActionDescription
        {
            get { return "Restoring:"; }
        }

        public override string InProgressHeader
        {
            get { return "Restore Progress"; }
        }

        public override string InProgressLocationDescription
        {
            get { return String.Empty; }
        }

        public override string InProgressTitle
        {
            get { return "Restoring..."; }
        }
    }
}
