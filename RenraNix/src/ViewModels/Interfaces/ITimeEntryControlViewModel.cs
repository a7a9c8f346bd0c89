/*
 * Declares the view model behind one time entry control, which can stand for one entry or several
 * held in TimeEntries. It exposes display strings, state flags, tooltips and commands for the
 * control. The view sets references to its own panel and element back on it. Update calls are
 * declared for when a project, tag, client or task changes, and for refreshing the time format.
 * Through IViewModelBase and IThemeAware it also gets busy state, lifecycle calls and theme
 * changes.
 */
using Garlelio.Shared.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.ViewModels.Interfaces
{
	public interface ITimeEntryControlViewModel : IViewModelBase, IThemeAware
	{
		ICommand ContinueCommand { get; }

		ICommand DeleteCommand { get; }

		string Description { get; }

		string DetailsText { get; }

		ICommand DuplicateCommand { get; }

		string EndTimeString { get; }

		bool EntryIsRegular { get; }

		string EntryType { get; }

		ICommand ExpandGroupedItemsCommand { get; }

		bool IsApproved { get; }

		bool IsExpanded { get; set; }

		bool IsLocked { get; }

		bool IsNotSynchronized { get; }

		bool IsBreak { get; }

		bool IsContinueEnabled { get; }

		bool IsSplitOptionVisible { get; }
		bool IsSplitOptionEnabled { get; }

		object SplitToolTip { get; }

		string ItemsCount { get; }

		/// <summary>
		/// Settable, so the view can hand its panel to the view model after construction.
		/// </summary>
		Panel MainBorderPanelControl { get; set; }

		bool MultipleItemsPresent { get; }

		UIElement MultipleItemsPresentUIElement { get; set; }

		Brush ProjectColor { get; }

		string StartTimeString { get; }

		object TagsToolTip { get; }

		/// <summary>
		/// A settable list of entries, so one control can hold more than one entry.
		/// </summary>
		List<TimeEntry> TimeEntries { get; set; }

		string TotalTime { get; }

		string ParentEntryId { get; }

		/// <summary>
		/// Takes the clicked control itself, not just its data.
		/// </summary>
		Task EntryControlClickedAsync(FrameworkElement timeEntryControl);

		void OpenThreeDotsMenu(UIElement threeDotsUIElement);

		void ProjectUpdated(Project updatedProject);

		void TagUpdated(GarlelioTag updatedTag);

		void ClientUpdated(Client updatedClient);

		void TaskUpdated(GarlelioTask updatedTask);

		void UpdateTimeFormat();
	}
}
