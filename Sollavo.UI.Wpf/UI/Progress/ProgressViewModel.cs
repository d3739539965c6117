/*
 * Abstract base for an operation's progress screen. Its cancellation source supplies Token to the
 * operation and is cancelled by CancelCommand. It also holds the SectionProgress list and the
 * texts the dialog shows. Reports raised on EventProgress go to the subclass's
 * HandleProgressChanged, which can pass them on through ProgressChangedRaiseEvent. The percentage
 * comes from the current section: the first one in progress, otherwise the last one that has
 * started.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Commands;
using Sollavo.Core;
using Sollavo.Core.Model;

namespace Sollavo.UI.Wpf.UI.Progress
{
    public abstract class ProgressViewModel<T> : ViewModelBase, IProgressViewModel<T>
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly ProgressWithEvent<T> _eventProgress = new ProgressWithEvent<T>();
        private OperationStatus _overallStatus;

        protected ProgressViewModel()
        {
            Sections = new ObservableCollection<SectionProgress>();
            CancelCommand = new DelegateCommand<object>(_ => _cancellation.Cancel());
            _eventProgress.ProgressChanged += HandleProgressChanged;
        }

        public event EventHandler<EventArgs<T>> ProgressChanged;

        public IProgressWithEvent<T> EventProgress
        {
            get { return _eventProgress; }
        }

        public CancellationToken Token
        {
            get { return _cancellation.Token; }
        }

        public DelegateCommand<object> CancelCommand { get; private set; }

        public ObservableCollection<SectionProgress> Sections { get; protected set; }

        public string Location { get; set; }

        public bool LocationNotDisplayed { get; set; }

        public OperationStatus OverallStatus
        {
            get { return _overallStatus; }
            set
            {
                _overallStatus = value;
                // This is the only setter here that raises PropertyChanged. Changes to Location or
                // to section counts reach a ProgressDialog only with a later status change or a
                // notification the subclass raises.
                OnPropertyChanged("OverallStatus");
            }
        }

        public int CurrentAttemptedItems
        {
            get
            {
                var section = CurrentSection;
                // Attempted items are completed plus skipped plus failed.
                return section == null ? 0 : section.CompletedItems + section.SkippedItems + section.FailedItems.Count;
            }
        }

        public int CurrentTotalItems
        {
            get
            {
                var section = CurrentSection;
                return section == null ? 0 : section.TotalItems;
            }
        }

        public int CompletionPercentage
        {
            // Integer division truncates: 3 completed, 1 skipped and 1 failed out of 8 gives 5 *
            // 100 / 8 = 62. Counts above the total are capped at 100, and a total of 0 gives 0.
            get { return CurrentTotalItems == 0 ? 0 : Math.Min(100, CurrentAttemptedItems * 100 / CurrentTotalItems); }
        }

        private SectionProgress CurrentSection
        {
            get
            {
                // Returns null when every section is NotStarted or the list is empty, which makes
                // both counts 0.
                return Sections.FirstOrDefault(s => s.Status == OperationStatus.InProgress)
                    ?? Sections.LastOrDefault(s => s.Status != OperationStatus.NotStarted);
            }
        }

        public abstract string InProgressTitle { get; }

        public abstract string CompletedTitle { get; }

        public abstract string InProgressHeader { get; }

        public abstract string CompletedSuccessfullyHeader { get; }

        public abstract string CompletedWithErrorsHeader { get; }

        public abstract string InProgressLocationDescription { get; }

        public virtual string CompletedLocationDescription
        {
            // Falls back to the in-progress text unless a subclass overrides it.
            get { return InProgressLocationDescription; }
        }

        public abstract string InProgressActionDescription { get; }

        public abstract string CompletedActionDescription { get; }

        public abstract string CancelDescription { get; }

        protected abstract void HandleProgressChanged(object sender, EventArgs<T> e);

        protected void ProgressChangedRaiseEvent(EventArgs<T> e)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
