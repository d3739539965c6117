/*
 * Holds search and paging state for backup and restore dialogs. Changing the search text or the
 * page size returns to page 0, and each page change or reset ends in one call to the subclass's
 * RefreshItems. Setting FilteredCount clamps the current page again.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Sollavo.UI.Wpf.UI;

namespace Sollavo.StorageServices.Backup.ViewModels
{
	public abstract class BackupRestoreViewModelBase : StandardDialogViewModel, IDisposable 
	{
		private int _filteredCount;
		/// <summary>
		/// Hides the base class member, so code that reaches this object through the base type uses
		/// the base PageSize instead.
		/// </summary>
		private new int _pageSize;
		private int _page;
		private string _searchText;
		protected abstract void RefreshItems();

		protected BackupRestoreViewModelBase()
		{
			PreviousPageCommand = new DelegateCommand<object>(_ => Page--);
			NextPageCommand = new DelegateCommand<object>(_ => Page++);
		}

		public DelegateCommand<object> PreviousPageCommand { get; private set; }

		public DelegateCommand<object> NextPageCommand { get; private set; }

		public string SearchText
		{
			get { return _searchText; }
			set
			{
				_searchText = value;
				OnPropertyChanged("SearchText");
				GotoFirstPage();
			}
		}

		// whether a name is shown under the search text
		protected bool Matches(string name)
		{
			// An empty search matches every name; otherwise the text must appear anywhere in the
			// name, ignoring case.
			return string.IsNullOrEmpty(_searchText) || name.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public int FilteredCount
		{
			get { return _filteredCount; }
			set
			{
				if (_filteredCount == value)
				{
					return;
				}
				_filteredCount = value;
				OnPropertyChanged("FilteredCount");
				Page = EnsureValidPage(Page);
			}
		}

		public int Page
		{
			get { return _page; }
			set
			{
				// The check uses the value before clamping, so NextPageCommand on the last page
				// clamps back to that page but still raises PropertyChanged and refreshes.
				if (_page == value)
				{
					return;
				}
				_page = EnsureValidPage(value);
				OnPropertyChanged("Page");
				RefreshItems();
			}
		}

		public new int PageSize
		{
			get { return _pageSize; }
			set
			{
				if (_pageSize == value)
				{
					return;
				}
				_pageSize = value;
				OnPropertyChanged("PageSize");
				GotoFirstPage();
			}
		}

		private int PageCount
		{
			// Never below 1: 25 matches at size 10 give 3 pages (0 to 2), and 0 matches still give
			// one page.
			get { return Math.Max(1, (int)Math.Ceiling((double) FilteredCount / (double) PageSize)); }
		}
		
		private int EnsureValidPage(int proposedPage)
		{
			if (proposedPage < 0) { return 0; }
			if (proposedPage >= PageCount) { return PageCount - 1; }
			return proposedPage;
		}

		public virtual void Dispose()
		{
		}

		protected virtual void GotoFirstPage() 
		{
			// Both branches refresh once: the Page setter refreshes when the page changes, and
			// otherwise RefreshItems is called directly.
			if (Page != 0)
			{
				Page = 0;
			}
			else
			{
				RefreshItems();
			}
		}
	}
}
