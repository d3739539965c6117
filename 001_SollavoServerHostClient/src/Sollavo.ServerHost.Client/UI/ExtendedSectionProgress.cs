/*
 * Section progress entry whose Description depends on Status: a completed section formats
 * SuccessDescription with TotalItems, a cancelled one shows CancelledDescription when set, and
 * every other case falls back to the base text.
 */
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.ServerHost.Client.UI
{
    public class ExtendedSectionProgress : SectionProgress
    {
        /// <summary>
        /// Passes an empty cancelled text, so cancellation shows the base description.
        /// </summary>
        public ExtendedSectionProgress(string name, string successDescription):this(name, successDescription, string.Empty)
        {
        }

        public ExtendedSectionProgress(string name, string successDescription, string cancelledDescription) : base(name)
        {
            SuccessDescription = successDescription;
            CancelledDescription = cancelledDescription;
        }

        public string SuccessDescription
        {
            get;
            private set;
        }

        public string CancelledDescription
        {
            get;
            private set;
        }

        public override string Description
        {
            get
            {
                switch (Status)
                {
                    case OperationStatus.Completed:
                        return SuccessDescription.FormatWith(TotalItems);
                    case OperationStatus.Cancelled:
                        // An empty or null cancelled text falls back to the base description.
                        if(string.IsNullOrEmpty(CancelledDescription)){
                            return base.Description;
                        }
                        return CancelledDescription;
                    default:
                        return base.Description;
                }
            }
        }
    }
}
