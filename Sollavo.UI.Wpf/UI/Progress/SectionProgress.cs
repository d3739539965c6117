using System.Collections.Generic;

namespace Sollavo.UI.Wpf.UI.Progress
{
    /// <summary>
    /// Progress of one section of an operation: total, completed and skipped counts, failed item
    /// texts, and optional description texts that Description picks from by status.
    /// </summary>
    public class SectionProgress
    {
        public SectionProgress(string name)
        {
            Name = name;
            FailedItems = new List<string>();
        }

        public string Name { get; set; }

        public OperationStatus Status { get; set; }

        public int TotalItems { get; set; }

        public int CompletedItems { get; set; }

        public int SkippedItems { get; set; }

        public IList<string> FailedItems { get; private set; }

        public string NotStartedDescription { get; set; }

        public string ProgressDescriptionWithoutSkips { get; set; }

        public string ProgressDescriptionWithSkips { get; set; }

        public string UpToDateDescription { get; set; }

        public string FailureDescription { get; set; }

        public virtual string Description
        {
            get
            {
                // NotStarted and Failed use their own text, falling back to Name. Success with
                // zero items uses UpToDateDescription. Every other case, including InProgress,
                // Cancelled and Success with items, falls through to the progress templates.
                switch (Status)
                {
                    case OperationStatus.NotStarted:
                        return NotStartedDescription ?? Name;
                    case OperationStatus.Failed:
                        return FailureDescription ?? Name;
                    case OperationStatus.Success:
                        if (TotalItems == 0)
                        {
                            return UpToDateDescription ?? Name;
                        }
                        break;
                }

                // The with-skips template is used only when some items were skipped and that
                // template is set; otherwise the without-skips one is used.
                var progress = SkippedItems != 0 && ProgressDescriptionWithSkips != null ? ProgressDescriptionWithSkips : ProgressDescriptionWithoutSkips;
                // Templates take {0} completed, {1} total and {2} skipped, so "{0} of {1}" with 3
                // and 5 yields "3 of 5"; with no template the Name is shown.
                return progress == null ? Name : progress.FormatWith(CompletedItems, TotalItems, SkippedItems);
            }
        }
    }
}
