/*
 * Supplies restore wording for the titles, headers and descriptions of the progress dialog. Every
 * status and count rule, and the section description formats, come from BackupProgressViewModel.
 */
using System.Collections.Generic;
using Sollavo.UI.Wpf.UI.Progress;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	// The restore adapter reports the same events as the backup adapter; only the texts differ.
	public class RestoreProgressViewModel : BackupProgressViewModel
	{
		/// <summary>
		/// The sections go to the base constructor, which sets their description formats and adds
		/// them to Sections.
		/// </summary>
		public RestoreProgressViewModel(IEnumerable<SectionProgress> sections)
			: base(sections)
		{
		}

		public override string InProgressTitle
		{
			get { return "Restoring..."; }
		}

		public override string CompletedTitle
		{
			get { return "Restore Results"; }
		}

		public override string InProgressHeader
		{
			get { return "Restore Progress"; }
		}

		public override string CompletedSuccessfullyHeader
		{
			get { return "Restore completed successfully!"; }
		}

		public override string CompletedWithErrorsHeader
		{
			get { return "Restore did not complete successfully."; }
		}

		public override string InProgressLocationDescription
		{
			get { return "Restoring from:"; }
		}

		public override string InProgressActionDescription
		{
			get { return "Restoring:"; }
		}

		public override string CompletedActionDescription
		{
			get { return "Restored:"; }
		}

		public override string CancelDescription
		{
			get { return "User canceled the restore before it could complete."; }
		}
	}
}
