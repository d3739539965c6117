/*
 * Turns ExportEventArgs progress reports into per-return sections and an overall status for a WPF
 * progress view. The constructor creates one section per marked return name. HandleProgressChanged
 * then moves a cursor through those sections as item-completed events arrive, recording success,
 * cancellation or failure text, and settles the overall status when the Aggregate completed event
 * arrives. A completed event with any other process name appends a summary section and resets the
 * counters. After each handled event type, Sections is replaced with a fresh copy and
 * property-change notifications are raised, and every event is then forwarded through
 * ProgressChangedRaiseEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Export
{
    public class ExportProgressViewModel : ProgressViewModel<ExportEventArgs>
    {
        /// <summary>
        /// Every section created in the constructor is tagged with this service name.
        /// </summary>
        private const string FormsetExportServiceName = "ExportFormsets";

        /// <summary>
        /// Set by any failed item and never cleared in this class, so a single failure makes the
        /// whole run Failed.
        /// </summary>
        private bool _operationHasErrors;
        /// <summary>
        /// Set when an item reports the Cancel action, and checked when the Aggregate completed
        /// event arrives.
        /// </summary>
        private bool _operationCanceled;
        /// <summary>
        /// Index of the section the next item-completed event applies to. Items must complete in
        /// the same order the marked returns were listed.
        /// </summary>
        private int _sectionIndex;
        /// <summary>
        /// Number of items reported as exported. It feeds the summary text and is reset together
        /// with the section index.
        /// </summary>
        private int _exportedCount;

        /// <summary>
        /// Builds the sections from the descriptors' Name values, so sections follow the
        /// collection's enumeration order.
        /// </summary>
        public ExportProgressViewModel(ICollection<IFormsetDescriptor> markedReturns)
            :this(markedReturns.Select(r => r.Name).ToList())
        {
        }

        public ExportProgressViewModel(IList<string> markedReturns)
        {
            // Each section's TotalItems is the count of all marked returns, not 1; with three
            // returns, every section reports 3. As a result, the Aggregate success pass, which
            // only marks NotStarted sections with TotalItems 0, never changes these sections when
            // the list is non-empty.
            Sections = new ObservableCollection<SectionProgress>(markedReturns.Select(r => new SectionProgress(FormsetExportServiceName)
                                                                                                {
                                                                                                    NotStartedDescription = r,
                                                                                                    ProgressDescriptionWithoutSkips = r,
                                                                                                    UpToDateDescription = r,
                                                                                                    FailureDescription = "The following return could not be exported:",
                                                                                                    TotalItems = markedReturns.Count
                                                                                                }
                                                                                        ));
        }

        protected override void HandleProgressChanged(object sender, System.EventArgs<ExportEventArgs> e)
        {
            var eventArgs = e.Data;
            // An UpdateLocation report changes the location, and handling then continues with the
            // event-type checks below.
            if (eventArgs.ProcessName == "UpdateLocation")
            {

                Location = eventArgs.Location;
                OnPropertyChanged("Location");

            }
            if (eventArgs.EventType == typeof(ExportStartedEvent))
            {
                switch (eventArgs.ProcessName)
                {
                    case "Aggregate":
                        OverallStatus = OperationStatus.InProcess;
                        break;
                }

                OnPropertyChanged("CurrentAttemptedItems");
                OnPropertyChanged("CurrentTotalItems");

                // Replacing the collection with a copy, instead of mutating it, makes bindings to
                // Sections refresh when the property change is raised.
                Sections = new ObservableCollection<SectionProgress>(Sections);
                OnPropertyChanged("Sections");
            }
            else if (eventArgs.EventType == typeof(ExportCompletedEvent))
            {
                switch (eventArgs.ProcessName)
                {
                    case "Aggregate":
                        // On cancel, unfinished sections (NotStarted or InProcess) become
                        // Cancelled, while finished sections keep their status.
                        if (_operationCanceled)
                        {
                            OverallStatus = OperationStatus.Cancelled;
                            foreach (SectionProgress section in Sections.Where(section => section.Status == OperationStatus.NotStarted || section.Status == OperationStatus.InProcess))
                            {
                                section.Status = OperationStatus.Cancelled;
                            }
                        }
                        else
                        {
                            // Otherwise the status is Failed if any item failed, else Succeed.
                            // Only untouched sections with zero total items are also marked
                            // Succeed.
                            OverallStatus = _operationHasErrors ? OperationStatus.Failed : OperationStatus.Succeed;
                            foreach (SectionProgress section in Sections.Where(section => section.Status == OperationStatus.NotStarted && section.TotalItems == 0))
                            {
                                section.Status = OperationStatus.Succeed;
                            }
                        }
                        Sections = new ObservableCollection<SectionProgress>(Sections);
                        OnPropertyChanged("Sections");

                        break;
                    default:
                        // Any other process name ends one service run and appends a summary
                        // section. For example, 2 exported with a Count of 3 gives "2 of 3 returns
                        // exported to" followed by the location. The cursor and exported count
                        // then return to 0 for a following run.
                        var resultSection = new SectionProgress("ExportResult")
                                          {
                                              UpToDateDescription = _exportedCount + " of " + eventArgs.Count + " returns  exported to " + eventArgs.Location,
                                              Status = OperationStatus.Succeed
                                          };
                        Sections.Add(resultSection);
                        _sectionIndex = 0;
                        _exportedCount = 0;
                        Location = eventArgs.Location;
                        OnPropertyChanged("Location");
                        break;
                }
                // For the Aggregate case, Sections is refreshed a second time here, after that
                // case's own refresh.
                Sections = new ObservableCollection<SectionProgress>(Sections);
                OnPropertyChanged("Sections");
            }
            else if (eventArgs.EventType == typeof(ExportItemCompletedEvent))
            {
                Location = eventArgs.Location;
                OnPropertyChanged("Location");

                // Past the last section, currentSection is null and the event only updates the
                // location and raises notifications.
                var currentSection = _sectionIndex < Sections.Count ? Sections[_sectionIndex] : null;
                SectionProgress nextSection = null;
                if (_sectionIndex + 1 < Sections.Count)
                {
                    nextSection = Sections[_sectionIndex + 1];
                }
                if (currentSection != null)
                {
                    // The index advances before CompletedItems is set. So the first item gives the
                    // current section 1 and the next section 2, and that next section is then
                    // shown as InProcess.
                    _sectionIndex++;
                    currentSection.CompletedItems = _sectionIndex;
                    if (nextSection != null)
                    {
                        nextSection.CompletedItems = _sectionIndex + 1;
                        nextSection.Status = OperationStatus.InProcess;
                    }
                    switch (eventArgs.Action)
                    {
                        case ServiceAction.Export:
                            currentSection.Status = OperationStatus.Succeed;
                            _exportedCount++;
                            break;
                        // A Cancel action marks only this section. The remaining sections are set
                        // to Cancelled when the Aggregate completed event arrives.
                        case ServiceAction.Cancel:
                            _operationCanceled = true;
                            currentSection.Status = OperationStatus.Cancelled;
                            break;
                        // Any action other than Export or Cancel counts as a failure. The failure
                        // text depends on whether a header is present and on the result reason.
                        default:
                            _operationHasErrors = true;
                            // ExportWithError adds the header's own error text, ProcessedInvalid
                            // adds the header file's name, and anything else falls back to the
                            // event's Name.
                            if (eventArgs.Header != null && eventArgs.Result.Reason.Equals("ExportWithError"))
                            {
                                currentSection.FailedItems.Add(eventArgs.Header.Errors);
                            }
                            else if (eventArgs.Header != null && eventArgs.Result.Reason.Equals("ProcessedInvalid"))
                            {
                                // Only the file-name part of the header's FullName is shown; a
                                // path ending in a.x shows a.x.
                                var exportFile = new System.IO.FileInfo(eventArgs.Header.FullName);
                                currentSection.FailedItems.Add(string.Format("{0} ({1})", "Invalid or corrupt export file. ", exportFile.Name));
                            }
                            else
                            {
                                currentSection.FailedItems.Add(string.Format("{0} ({1})", "Invalid or corrupt export file. ", eventArgs.Name));
                            }

                            currentSection.Status = OperationStatus.Failed;
                            break;
                    }
                }

                OnPropertyChanged("CurrentAttemptedItems");
                OnPropertyChanged("CompletionPercentage");

                Sections = new ObservableCollection<SectionProgress>(Sections);
                OnPropertyChanged("Sections");
            }
            // Every event, whether handled above or not, is passed on to the base class's
            // listeners after the view model's state is updated.
            ProgressChangedRaiseEvent(e);
        }

        /// <summary>
        /// This and the overrides below supply fixed, export-specific titles and descriptions for
        /// the base progress view.
        /// </summary>
        public override string InProgressTitle
        {
            get
            {
                return "Exporting...";
            }
        }
        public override string CompletedTitle
        {
            get
            {
                return "Export Results";
            }
        }

        public override string InProgressHeader
        {
            get
            {
                return "Export Progress";
            }
        }

        public override string CompletedSuccessfullyHeader
        {
            get
            {
                return "Export completed successfully!";
            }
        }
        public override string CompletedWithErrorsHeader
        {
            get
            {
                return "Export did not complete successfully.";
            }
        }
        public override string InProgressLocationDescription
        {
            get
            {
                return "Processing:";
            }
        }
        public override string InProgressActionDescription
        {
            get
            {
                return "Exporting:";
            }
        }
        public override string CompletedActionDescription
        {
            get
            {
                return "Exported:";
            }
        }
        public override string CancelDescription
        {
            get
            {
                return "User canceled the export before it could complete.";
            }
        }
    }
}
