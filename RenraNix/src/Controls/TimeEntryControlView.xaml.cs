/*
 * Shows one time-entry row, which may stand for a group of entries. A left click on a group shows
 * or hides the panel holding its items; on a single entry it opens editing of that entry through
 * the tracker view model, after "dpEntry" is taken out of the id. A click that follows the opening
 * of the context menu is dropped once.
 */
#nullable enable
using Garlelio.Shared.Model;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls
{
	/// <summary>
	/// Interaction logic for TimeEntryControlView.xaml
	/// </summary>
	public partial class TimeEntryControlView : UserControl
	{
		public TimeEntryControlView(ITimeTrackerViewModel timeTrackerViewModel, TimeEntryContainer entry, TimeEntry timeEntry, int counter, StackPanel spItems)
		{
			InitializeComponent();
			timeEntryControlViewModel = new TimeEntryControlViewModel(timeTrackerViewModel, entry, timeEntry, counter);
			DataContext = timeEntryControlViewModel;
			_entry = entry;
			_spItems = spItems;
			// Without a time entry the id stays null, and clicks on a single-item row do nothing.
			if (timeEntry != null)
			{
				_entryId = timeEntry.id;
			}
		}

		public TimeEntryControlView(ITimeTrackerViewModel timeTrackerViewModel, TimeEntryContainer entry, string entryId, int counter, StackPanel spItems)
		{
			InitializeComponent();
			timeEntryControlViewModel = new TimeEntryControlViewModel(timeTrackerViewModel, entry, entryId, counter);
			_entryId = entryId;
			_entry = entry;
			_spItems = spItems;
			DataContext = timeEntryControlViewModel;
		}

		public bool HasMissingRequiredFields => timeEntryControlViewModel.IsNotSynchronized;

		private readonly TimeEntryContainer _entry;
		private readonly string _entryId;
		private readonly StackPanel _spItems;

		private readonly TimeEntryControlViewModel timeEntryControlViewModel;
		private bool areGroupedItemsOpened;
		private bool isContextMenuOpened;

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// Duplicating is removed for entries with missing required fields or when manual entry
			// is off.
			if (HasMissingRequiredFields || !ViewModelBase.ManualEnabled)
			{
				contextMenu.Items.Remove(MenuDuplicate);
			}
			// Makes the next left click only reset this flag instead of opening the editor.
			isContextMenuOpened = true;
		}

		private async void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!timeEntryControlViewModel.TimeTrackerViewModel.IsLoaded)
			{
				return;
			}

			// A group has more than one item; its click toggles the items panel and opens nothing.
			if (_entry.Items.Count > 1)
			{
				if (areGroupedItemsOpened)
				{
					areGroupedItemsOpened = false;
					_spItems.Visibility = Visibility.Collapsed;
				}
				else
				{
					areGroupedItemsOpened = true;
					_spItems.Visibility = Visibility.Visible;
				}
			}
			else
			{
				if (isContextMenuOpened)
				{
					isContextMenuOpened = false;
					return;
				}

				if (!string.IsNullOrEmpty(_entryId))
				{
					// Takes out every "dpEntry" in the id before it is passed to the editor.
					var timeEntryId = _entryId.Replace("dpEntry", "");
					await timeEntryControlViewModel.TimeTrackerViewModel.EditTimeEntryAsync(timeEntryId, this);
				}
			}
		}
	}
}
