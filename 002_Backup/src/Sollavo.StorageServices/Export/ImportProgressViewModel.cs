/*
 * Turns a stream of import progress events into per-section status for a progress dialog. Each
 * event is routed by ProcessName: the Aggregate process opens and closes the whole operation,
 * while any other name is matched to the section of that name when it starts or completes.
 * Item-completion events are credited to whichever section is currently in progress. Four flags
 * carry errors and cancellation from one event to the next, so an action's start and completion
 * must surround its items for the final statuses to come out right. Every event is forwarded after
 * the state is updated.
 */
using Sollavo.Core.Preferences;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Sollavo.Core;
using Sollavo.UI.Wpf.UI;
using Sollavo.UI.Wpf.UI.Progress;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Backup.Structure;
using System.IO;

namespace Sollavo.StorageServices.Export
{
    /// <summary>
    /// The constructor registers one returns section; start or completion events whose ProcessName
    /// matches no section still update Location and raise notifications.
    /// </summary>
    public class ImportProgressViewModel : ProgressViewModel<ExportEventArgs>
    {
        #region State

        /// <summary>
        /// Set by any failed or mismatched item and never cleared in this class, so the Aggregate
        /// completion reports WithErrors for the whole operation.
        /// </summary>
        private bool _operationHasErrors;
        /// <summary>
        /// Reset by every start event, Aggregate or named, and set by failed items; it decides
        /// whether a completing section ends WithErrors.
        /// </summary>
        private bool _currentActionHasErrors;
        /// <summary>
        /// Set by a Cancel item and never reset here; at Aggregate completion it makes the overall
        /// status Canceled.
        /// </summary>
        private bool _operationCanceled;
        /// <summary>
        /// Set together with the operation flag and not cleared by a later start event, so once
        /// set, every later section completion takes the canceled branch.
        /// </summary>
        private bool _currentActionCanceled;

        #endregion

        #region Private members

        /// <summary>
        /// Its Name is what named start and completion events must match for their counts and
        /// statuses to land in this section.
        /// </summary>
        private readonly SectionProgress _returnsSection = new SectionProgress(Constants.ImportFormsets)
        {
            NotStartedDescription = "Returns...",
            ProgressDescriptionWithoutSkips = "{0} of {1} returns",
            ProgressDescriptionWithSkips = "{0} of {1} returns ({2} skipped)",
            UpToDateDescription = "No returns selected",
            FailureDescription = "The following returns could not be imported:",
        };

        #endregion

        #region Constructors

        public ImportProgressViewModel()
        {

            Sections.Add(_returnsSection);
        }

        #endregion

        #region Overrides of ProgressViewModel<Data>

        protected override void HandleProgressChanged(object sender, EventArgs<ExportEventArgs> e)
        {
            var importEvent = e.Data;

            switch (importEvent.ProcessName)
            {
                case Constants.Aggregate:
                    {
                        // An Aggregate start resets the per-action error flag and the failure
                        // text. It then re-raises change notifications for every title and
                        // description property, so bound views re-read them before the status
                        // becomes InProgress.
                        if (importEvent.EventType == typeof(ImportStartedEvent))
                        {
                            _currentActionHasErrors = false;

                            _returnsSection.FailureDescription = "An error occured while trying to import one or more files. Please correct \r\n the files and try importing again.";
                            _returnsSection.Name = Constants.ImportFormsets;
                            OnPropertyChanged("InProgressTitle");
                            OnPropertyChanged("CompletedTitle");
                            OnPropertyChanged("InProgressHeader");
                            OnPropertyChanged("CompletedSuccessfullyHeader");
                            OnPropertyChanged("CompletedWithErrorsHeader");
                            OnPropertyChanged("InProgressLocationDescription");
                            OnPropertyChanged("CompletedLocationDescription");
                            OnPropertyChanged("InProgressActionDescription");
                            OnPropertyChanged("CompletedActionDescription");
                            OnPropertyChanged("CancelDescription");

                            OverallStatus = OperationStatus.InProgress;
                            break;
                        }

                        if (importEvent.EventType == typeof(ImportCompletedEvent))
                        {
                            // Cancellation wins over errors: a canceled operation ends Canceled
                            // even if items failed, and only sections still NotStarted are marked
                            // Canceled.
                            if (_operationCanceled)
                            {
                                OverallStatus = OperationStatus.Canceled;

                                // Go through all the sections that didn't even get started and mark them as canceled.
                                foreach (SectionProgress section in Sections)
                                {
                                    if (section.Status == OperationStatus.NotStarted)
                                    {
                                        section.Status = OperationStatus.Canceled;
                                    }
                                }
                            }
                            else
                            {
                                // If there was an error whatsoever, we want to notify that there was an error.  However, if there was no error
                                // *and* we just skipped that section, then we want it to appear as success.
                                OverallStatus = _operationHasErrors ? OperationStatus.WithErrors : OperationStatus.Success;

                                // Go through all sections, and if they were additions and we have no data then we technically succeed.
                                foreach (SectionProgress section in Sections)
                                {
                                    // A section left NotStarted with zero items counts as Success,
                                    // so selecting nothing in a section does not show as
                                    // incomplete.
                                    if (section.Status == OperationStatus.NotStarted && section.TotalItems == 0)
                                    {
                                        section.Status = OperationStatus.Success;
                                    }
                                }
                            }

                            break;
                        }
                    }
                    // An Aggregate event of any other type changes no state but is still forwarded
                    // at the end.
                    break;
                default:
                    {
                        if (importEvent.EventType == typeof(ImportStartedEvent))
                        {
                            _currentActionHasErrors = false;

                            // A named start records its location and adds the event's Count to the
                            // matching section, so two starts with counts 3 and 2 leave TotalItems
                            // at 5.
                            Location = importEvent.Location;
                            OnPropertyChanged("Location");
                            var currentImporting = Sections.Where(a => a.Name == importEvent.ProcessName).FirstOrDefault();

                            if (currentImporting != null)
                            {
                                currentImporting.TotalItems += importEvent.Count;
                                currentImporting.Status = OperationStatus.InProgress;

                            }

                            OnPropertyChanged("CurrentAttemptedItems");
                            OnPropertyChanged("CurrentTotalItems");

                            // The collection is rebuilt from the same section objects and
                            // reassigned, so bound views get a new Sections value even though only
                            // members of its items changed.
                            Sections = new ObservableCollection<SectionProgress>(Sections);
                            OnPropertyChanged("Sections");

                            break;
                        }

                        if (importEvent.EventType == typeof(ImportCompletedEvent))
                        {
                            var currentImporting =
                                Sections.Where(
                                    a => a.Name == importEvent.ProcessName).FirstOrDefault();

                            if (currentImporting != null)
                            {
                                // The status is chosen in order: a canceled action gives Canceled,
                                // or WithErrors if it also had errors; otherwise an action error
                                // or any recorded failed item gives WithErrors; else Success.
                                if (_currentActionCanceled)
                                {
                                    currentImporting.Status = _currentActionHasErrors ? OperationStatus.WithErrors : OperationStatus.Canceled;
                                }
                                else if (_currentActionHasErrors || currentImporting.FailedItems.Count != 0)
                                {
                                    currentImporting.Status = OperationStatus.WithErrors;
                                }
                                else
                                {
                                    currentImporting.Status = OperationStatus.Success;
                                }
                            }

                            Sections = new ObservableCollection<SectionProgress>(Sections);
                            OnPropertyChanged("Sections");

                            break;
                        }

                        if (importEvent.EventType == typeof(ExportItemCompletedEvent))
                        {
                            // Items are credited to the first section in progress rather than
                            // matched by name, so a start event must have set a section to
                            // InProgress. With none, no counts or notifications change, though the
                            // event is still forwarded.
                            var currentImporting =
                                Sections.Where(
                                    a => a.Status == OperationStatus.InProgress).FirstOrDefault();

                            if (currentImporting != null)
                            {
                                switch (importEvent.Action)
                                {
                                    case ServiceAction.Write:
                                    case ServiceAction.Read:
                                    case ServiceAction.ReadMetadata:
                                        {
                                            // All three read and write actions count as one
                                            // successful item each.
                                            currentImporting.CompletedItems++;
                                            break;
                                        }
                                    case ServiceAction.Cancel:
                                        {
                                            // A canceled item is counted neither as completed nor
                                            // as failed.
                                            _currentActionCanceled = true;
                                            _operationCanceled = true;
                                            break;
                                        }

                                    case ServiceAction.FalseNegative:
                                        {
                                            // This is perfectly fine, but because we can only check
                                            // if it is a valid atx file after we dug out the whole xml, we are at this
                                            // point and we have to inform the user that the file is not up to date.
                                            _currentActionHasErrors = true;
                                            _operationHasErrors = true;

                                            currentImporting.FailedItems.Add(
                                              "This export file was created by a different program version and cannot be imported.  (" +
                                              importEvent.Name + ")");

                                            break;
                                        }


                                    default:
                                        {
                                            // Any other action counts as a failure of both the
                                            // current action and the whole operation.
                                            _currentActionHasErrors = true;
                                            _operationHasErrors = true;

                                            string fileName = "";

                                            // With a header and a result reason equal to the
                                            // ProcessedInvalid name, only the header's file name
                                            // is shown, so a header path of C:\in\a.atx yields the
                                            // InvalidReturn text followed by (a.atx); otherwise
                                            // the event's Name is used.
                                            if (importEvent.Header != null && importEvent.Result.Reason.Equals(ProcessedResult.FamilyResults.ProcessedInvalid.ToString()))
                                            {
                                                fileName = new FileInfo(importEvent.Header.FullName).Name;
                                            }
                                            else
                                            {
                                                fileName = importEvent.Name;
                                            }

                                            currentImporting.FailedItems.Add(string.Format("{0} ({1})",
                                                Sollavo.Runtime.Structure.Forms.Data.Constants.
                                                    InvalidReturn,
                                                fileName));
                                            break;
                                        }
                                }

                                // These notifications are raised only when an in-progress section
                                // took the item.
                                OnPropertyChanged("CurrentAttemptedItems");
                                OnPropertyChanged("CompletionPercentage");
                                Sections = new ObservableCollection<SectionProgress>(Sections);
                                OnPropertyChanged("Sections");
                            }

                            break;
                        }
                    }
                    break;

            }


            // Every event, including ones that matched no section or event type, is forwarded
            // after the state above is updated, so listeners see counts and statuses that already
            // reflect it.
            ProgressChangedRaiseEvent(e);

        }

        #endregion

        #region Overrides of ProgressViewModel<Data>

        /// <summary>
        /// These fixed strings are what the Aggregate start notifications ask bound views to
        /// re-read.
        /// </summary>
        public override string InProgressTitle { get { return "Importing..."; } }
        public override string CompletedTitle { get { return "Import Results"; } }
        public override string InProgressHeader { get { return "Import Progress"; } }
        public override string CompletedSuccessfullyHeader { get { return "Import completed successfully!"; } }
        public override string CompletedWithErrorsHeader { get { return "Import did not complete successfully"; } }
        public override string InProgressLocationDescription { get { return "The program is importing data from this location:"; } }
        public override string CompletedLocationDescription { get { return "Import data location:"; } }
        public override string InProgressActionDescription { get { return "Importing"; } }
        public override string CompletedActionDescription { get { return "Imported:"; } }
        public override string CancelDescription { get { return "User canceled the import before it could complete."; } }

        #endregion
    }
}
