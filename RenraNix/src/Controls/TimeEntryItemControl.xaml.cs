/*
 * A row for a single time entry, whose left click opens it for editing through the tracker view
 * model. The click is dropped once after the context menu opens, but only for entries that are
 * unlocked, have all required fields and have no approval request.
 */
#nullable enable
using Garlelio.Shared.Model;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls
{
	public partial class TimeEntryItemControl : UserControl
	{
		private readonly TimeEntry _timeEntry;
		private readonly TimeEntryItemControlViewModel _timeEntryItemControlViewModel;
		private bool _isContextMenuOpened;

		public TimeEntryItemControl()
		{
			InitializeComponent();
		}

		public TimeEntryItemControl(TimeEntry timeEntry, TimeSpan timeSpan, ITimeTrackerViewModel timeTrackerViewModel)
		{
			InitializeComponent();
			_timeEntryItemControlViewModel = new TimeEntryItemControlViewModel(timeEntry, timeSpan, timeTrackerViewModel);
			DataContext = _timeEntryItemControlViewModel;
			_timeEntry = timeEntry;
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// For locked, incomplete or approval-pending entries the flag stays unset, so the next
			// click still opens the editor.
			if ((_timeEntry.isLocked) || _timeEntry.HasMissingRequiredFields || !string.IsNullOrEmpty(_timeEntry.approvalRequestId))
				return;
			_isContextMenuOpened = true;
		}

		private async void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!_timeEntryItemControlViewModel.TimeTrackerViewModel.IsLoaded)
			{
				return;
			}

			if (_isContextMenuOpened)
			{
				_isContextMenuOpened = false;
				return;
			}

			if (string.IsNullOrEmpty(_timeEntry.id))
			{
				return;
			}

			// Takes out every "dpEntry" in the id before editing.
			var timeEntryId = _timeEntry.id.Replace("dpEntry", "");
			await _timeEntryItemControlViewModel.TimeTrackerViewModel.EditTimeEntryAsync(timeEntryId, this);
		}
	}
}
