/*
 * View model for one row of the time tracker list; the row shows either a single time entry or a
 * group of entries, and the first entry in TimeEntries stands for the whole row in description,
 * project, tags and status flags. Assigning TimeEntries runs OnTimeEntriesChanged, which caches
 * the earliest start, latest end, total duration and pipe-joined ids across all entries, then
 * raises change notifications for the dependent properties. For a group, the view then assigns
 * MainBorderPanelControl, which creates one collapsed child control and child view model per
 * entry. IsExpanded later shows or hides those children and the collapsed-count element. Continue,
 * delete and duplicate go to the time tracker view model; split runs a modal, refreshes the list
 * and offers undo through a snackbar.
 */
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.Controls.Snackbar;
using RenraNix.Controls.TimeEntries;
using RenraNix.Helpers;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Handlers.Interfaces;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using Garlelio.Shared.Logger;
using RenraNix.ViewData;
using RenraNix.Commands;
using RenraNix.ViewModels.Base;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Shell;
using System.Diagnostics.CodeAnalysis;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.ViewModels
{
    public partial class TimeEntryControlViewModel : ViewModelBase, ITimeEntryControlViewModel
    {
        /// <summary>
        /// Toggled by ExpandGroupedItemsCommand and by clicks on a group row; each change runs
        /// OnIsExpandedChanged, which switches the child controls' visibility.
        /// </summary>
        [ObservableProperty]
        bool _isExpanded;

        /// <summary>
        /// Entries shown by this row; the generated setter calls OnTimeEntriesChanged, so every
        /// cached aggregate and binding refresh depends on replacing the list, not changing it in
        /// place.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        List<TimeEntry> _timeEntries;

        /// <summary>
        /// Commands are created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        ICommand _continueCommand;
        ICommand _deleteCommand;
        ICommand _duplicateCommand;
        ICommand _splitCommand;
        ICommand _undoSplitCommand;
        ICommand _expandGroupedItemsCommand;

        /// <summary>
        /// Panel that receives the grouped child controls; assigned by the view, see its property
        /// setter.
        /// </summary>
        Panel _mainBorderPanelControl;
        UIElement _multipleItemsPresentUIElement;

        /// <summary>
        /// Cached by OnTimeEntriesChanged; StartTimeString treats DateTime.MaxValue as no start and
        /// shows an empty string.
        /// </summary>
        private DateTime _earliestStartTime;
        /// <summary>
        /// Cached by OnTimeEntriesChanged; EndTimeString treats DateTime.MinValue as no end and
        /// shows an empty string.
        /// </summary>
        private DateTime _latestEndTime;
        /// <summary>
        /// Ids of every entry in the row joined with "|", used by DeleteCommand for both execution
        /// and CanExecute.
        /// </summary>
        private string _timeEntryIds;
        /// <summary>
        /// Sum over the row's entries, formatted by TotalTime.
        /// </summary>
        private TimeSpan _totalTime;
        /// <summary>
        /// Set only on child view models built for a group; holds the id of the group's first entry
        /// and drives the automation id rule.
        /// </summary>
        private string _parentEntryId;

        /// <summary>
        /// These six dependencies are also passed on to each child view model built in
        /// MainBorderPanelControl.
        /// </summary>
        private readonly ITimeTrackerViewModel _timeTrackerViewModel;
        private readonly ITimeEntryHandler _timeEntryHandler;
        private readonly IDetailsWindowHandler _detailsWindowHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IPomodoroBreakEntriesHandler _pomodoroBreakEntriesHandler;
        private readonly ISplitEntryHandler _splitEntryHandler;

        public TimeEntryControlViewModel(
            ITimeTrackerViewModel timeTrackerViewModel,
            ITimeEntryHandler timeEntryHandler,
            IDetailsWindowHandler detailsWindowHandler,
            ILocalDataHandler localDataHandler,
            IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler,
            ISplitEntryHandler splitEntryHandler)
        {
            _timeTrackerViewModel = timeTrackerViewModel;
            _timeEntryHandler = timeEntryHandler;
            _detailsWindowHandler = detailsWindowHandler;
            _localDataHandler = localDataHandler;
            _pomodoroBreakEntriesHandler = pomodoroBreakEntriesHandler;
            _splitEntryHandler = splitEntryHandler;
        }

        #region ICommand properties

        public ICommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new RelayCommand(_ =>
                {
                    // Continues only the row's first entry; the returned task is not awaited, so
                    // the command returns at once.
                    _timeTrackerViewModel.ContinueTimeEntryAsync(TimeEntry?.id, true);
                }));
            }
        }

        // used xml binding
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(_ =>
                {
                    // Passes the pipe-joined ids of every entry in the row, so a grouped row hands
                    // over all its entries in one call.
                    _timeTrackerViewModel.DeleteAsync(_timeEntryIds, GarlelioWindow.TimeTrackerWindow);
                }, _ =>
                {
                    // CanExecute is checked against the same joined id string used for the delete
                    // itself.
                    return _timeEntryHandler.CanDeleteTimeEntry(_timeEntryIds);
                }));
            }
        }

        // used xml binding
        public ICommand SplitCommand
        {
            get
            {
                return _splitCommand ?? (_splitCommand = new RelayCommand(async _ =>
                {
                    // The modal is built for the row's first entry and owned by the time tracker
                    // window so it stays on top of it.
                    var splitWindow = new SplitEntryModal(new SplitEntryModalViewModel(TimeEntry, _splitEntryHandler))
                    {
                        Owner = GarlelioWindow.TimeTrackerWindow
                    };
                    DialogResult<SplitEventArgs> splitModalResult = await splitWindow.ShowModalAsync();

                    // A cancelled or failed modal, or one with no result, ends the command with no
                    // message and no refresh.
                    if (splitModalResult is null || !splitModalResult.IsSuccess || splitModalResult.Result is null)
                    {
                        return;
                    }

                    // Missing required fields block the split; a message is shown and the list is
                    // left as it was.
                    if (splitModalResult.Result.SplitResult == SplitResult.MISSING_RF)
                    {
                        string messageStringFormat = string.Empty;

                        if (splitModalResult.Result.ResultInfoObject is List<string> requiredFieldsMissing)
                        {
                            // Field names are lower-cased and joined, e.g. ["Project", "Task"]
                            // becomes "project, task", which then uses the plural message.
                            string fields = string.Join(", ", requiredFieldsMissing.Select(x => x?.ToLower()));
                            // More than one missing field picks the plural message; exactly one or
                            // an empty list picks the singular one.
                            messageStringFormat = requiredFieldsMissing is not null && requiredFieldsMissing.Count > 1
                                ? string.Format(LocalizationStrings.EntryCannotSplitRequiredFields, fields)
                                : string.Format(LocalizationStrings.EntryCannotBeSplitRequiredFieldSingular, fields);
                        }
                        else
                        {
                            // When the result carries no field list, the singular message is used
                            // with an empty field name.
                            messageStringFormat = string.Format(LocalizationStrings.EntryCannotBeSplitRequiredFieldSingular, string.Empty);
                        }

                        await GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow, new(LocalizationStrings.Error, messageStringFormat, LocalizationStrings.Ok));
                        return;
                    }

                    // Split may be done from details window, close it if it is open

                    if (DetailsWindowHandler.IsDetailsOpenedForTimeEntry(TimeEntry.id))
                    {
                        // The split entry no longer exists in its old form, so its open details
                        // window is closed.
                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                    }

                    // The refresh is awaited before the lookup below, which searches the handler's
                    // view models for the new split entries.
                    await _timeTrackerViewModel.RefreshTimeEntriesListAsync(true);

                    // Pomodoro break status moves from the original entry to both halves: the old
                    // id is removed and the two new ids are registered.
                    if (_pomodoroBreakEntriesHandler.IsPomodoroBreakEntry(splitModalResult.Result.OriginalEntry?.id))
                    {
                        _pomodoroBreakEntriesHandler.RemovePomodoroBreakEntry(splitModalResult.Result.OriginalEntry?.id);
                        _pomodoroBreakEntriesHandler.AddPomodoroBreakEntries(CurrentUser.id, ActiveWorkspace.id, splitModalResult.Result.SplitEntry1.id, splitModalResult.Result.SplitEntry2.id);
                    }

                    // May return null, e.g. when no row holds either split entry; then nothing is
                    // expanded.
                    var timeEntryControlViewModelToExpand = GetTimeEntryControlViewModelToExpandAfterSplit(splitModalResult.Result);
                    if (timeEntryControlViewModelToExpand is not null)
                    {
                        timeEntryControlViewModelToExpand.IsExpanded = true;
                    }

                    // The split result is handed to the snackbar as its data and stays visible for
                    // 5 seconds.
                    GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbar(new SnackbarData(LocalizationStrings.EntrySplitSuccessfully, string.Empty, null,
                        splitModalResult.Result, TimeSpan.FromSeconds(5)));
                }));
            }
        }

        // used xml binding
        public ICommand UndoSplitCommand
        {
            get
            {
                return _undoSplitCommand ?? (_undoSplitCommand = new RelayCommand(async args =>
                {
                    // Any argument that is not a SplitEventArgs is ignored.
                    if (args is not SplitEventArgs splitArgs) return;

                    // On success the list is refreshed and a 2.75 second snackbar confirms it; on
                    // failure only an error is logged and the list is not refreshed.
                    bool success = await _splitEntryHandler.UndoSplitAsync(splitArgs);
                    if (success)
                    {
                        await _timeTrackerViewModel.RefreshTimeEntriesListAsync(true);
                        GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbar(new SnackbarData(LocalizationStrings.EntryRestored, null, null, null, TimeSpan.FromSeconds(2.75)));
                    }
                    else
                    {
                        GarlelioLogger.AddError(null, "Undo split failed");
                    }
                }));
            }

        }
        #endregion

        #region Properties
        public string Description
        {
            get
            {
                // Blank or whitespace-only descriptions fall back to the localized placeholder;
                // newlines are removed so the text shows as a single line.
                if (!string.IsNullOrWhiteSpace(TimeEntry?.description))
                {
                    return StringUtil.RemoveNewLines(TimeEntry.description);
                }

                return LocalizationStrings.NoDescription;
            }
        }

        public string DetailsText
        {
            get
            {
                TimeEntry timeEntry = TimeEntry;

                if (timeEntry is null) return string.Empty;

                // When the entry yields no details text, the tracker's no-project label is shown
                // instead.
                string details = timeEntry.GetDetailsText(CurrentUser, true);

                if (string.IsNullOrEmpty(details))
                    details = _timeTrackerViewModel.NoProjectLabelText;

                return details;
            }
        }

        // used xml binding
        public ICommand DuplicateCommand
        {
            get
            {
                return _duplicateCommand ?? (_duplicateCommand = new RelayCommand(_ =>
                {
                    // Duplicates only the row's first entry, and CanExecute checks that same id.
                    _timeTrackerViewModel.DuplicateAsync(TimeEntry?.id, GarlelioWindow.TimeTrackerWindow);
                }, _ =>
                {
                    return _timeEntryHandler.CanDuplicateTimeEntry(TimeEntry?.id);
                }));
            }
        }

        public string EndTimeString
        {
            get
            {
                // Shows the latest end across all entries in the row, not only the first one.
                if (_latestEndTime == DateTime.MinValue) return string.Empty;

                return _latestEndTime.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
            }
        }

        public bool EntryIsRegular
        {
            get
            {
                var timeEntry = TimeEntry;

                // A row with no entry counts as regular.
                if (timeEntry == null) return true;

                return timeEntry.IsRegular();
            }
        }

        public string EntryType
        {
            get
            {
                if (TimeEntry is null)
                {
                    return string.Empty;
                }

                // Any entry that is not time off gets the Break label, including regular entries.
                return TimeEntry.IsTimeOffEntry() ? LocalizationStrings.TimeOff : LocalizationStrings.Break;
            }
        }

        // used xml binding
        public ICommand ExpandGroupedItemsCommand
        {
            get
            {
                return _expandGroupedItemsCommand ?? (_expandGroupedItemsCommand = new RelayCommand(_ =>
                {
                    // Only the flag is flipped here; OnIsExpandedChanged applies the visibility
                    // changes.
                    IsExpanded = !IsExpanded;
                }));
            }
        }

        public bool IsApproved
        {
            get
            {
                TimeEntry timeEntry = TimeEntry;

                if (timeEntry is null) return false;

                return timeEntry.IsApproved();
            }
        }

        public bool IsTimeOff
        {
            get
            {
                TimeEntry timeEntry = TimeEntry;

                if (timeEntry is null) return false;

                return timeEntry.IsTimeOffEntry();
            }
        }

        public bool IsLocked
        {
            get
            {
                // Unlike IsApproved and IsTimeOff, a missing entry is reported as locked.
                return TimeEntry == null || TimeEntry.IsReadonly(CurrentUser);
            }
        }

        public bool IsNotSynchronized
        {
            get
            {
                var timeEntry = TimeEntry;

                // True when the first entry has missing required fields; false with no entry.
                return timeEntry != null && timeEntry.HasMissingRequiredFields;
            }
        }

        public string ItemsCount
        {
            get
            {
                // Returned as text for a label; an unset list shows "0".
                if (TimeEntries == null) return "0";
                return TimeEntries.Count.ToString();
            }
        }


        public string ParentEntryId
        {
            get { return _parentEntryId; }
            // A blank value is stored but raises nothing; a non-blank value re-raises every
            // automation id property listed, because each one compares against this id.
            set
            {
                _parentEntryId = value;

                if (string.IsNullOrWhiteSpace(_parentEntryId)) return;

                OnPropertyChanged(nameof(MainBorderAutomationId));
                OnPropertyChanged(nameof(DescriptionLabelAutomationId));
                OnPropertyChanged(nameof(DetailsLabelAutomationId));
                OnPropertyChanged(nameof(BillableImageAutomationId));
                OnPropertyChanged(nameof(TimeOffAutomationId));
                OnPropertyChanged(nameof(TagsImageAutomationId));
                OnPropertyChanged(nameof(GroupEntriesCountLabelAutomationId));
                OnPropertyChanged(nameof(ExpandGroupedEntriesButtonAutomationId));
                OnPropertyChanged(nameof(ApprovedLabelAutomationId));
                OnPropertyChanged(nameof(NotSyncLabelAutomationId));
                OnPropertyChanged(nameof(PadlockImageAutomationId));
                OnPropertyChanged(nameof(TotalTimeLabelAutomationId));
                OnPropertyChanged(nameof(ContinueButtonAutomationId));
                OnPropertyChanged(nameof(StartTimeLabelAutomationId));
                OnPropertyChanged(nameof(EndTimeLabelAutomationId));
                OnPropertyChanged(nameof(ThreeDotsMenuButtonAutomationId));
            }
        }

        public Panel MainBorderPanelControl
        {
            get { return _mainBorderPanelControl; }
            // Needs TimeEntries set first, because a group is detected from that list. Nothing is
            // removed, so each assignment adds another set of child controls; assign it once per
            // row.
            set
            {
                _mainBorderPanelControl = value;

                // create TimeEntryGroupedItemControl for each GROUPED TimeEntry
                if (TimeEntries != null && MultipleItemsPresent)
                {
                    // Every entry gets a child, including the first one that the row itself
                    // already shows.
                    for (int i = 0; i < TimeEntries.Count; i++)
                    {
                        // Each child holds a one-entry list, so it never counts as a group. Its
                        // ParentEntryId is the group's first id; e.g. for group [A, B, C] the
                        // children hold A, B and C, and only child A's id matches its parent id.
                        var viewModel = new TimeEntryControlViewModel(_timeTrackerViewModel, _timeEntryHandler, _detailsWindowHandler,
                            _localDataHandler, _pomodoroBreakEntriesHandler, _splitEntryHandler)
                        {
                            TimeEntries = new() { TimeEntries[i] },
                            ParentEntryId = TimeEntry?.id
                        };

                        // Children start collapsed and appear only when the row is expanded.
                        var control = new TimeEntryGroupedItemControl(viewModel)
                        {
                            Margin = new Thickness(0, 1, 0, 0),
                            Visibility = Visibility.Collapsed,
                        };

                        // Appended after the panel's existing children; OnIsExpandedChanged
                        // toggles visibility from index 1 and leaves the first child alone.
                        _mainBorderPanelControl.Children.Add(control);
                    }
                }
            }
        }

        public bool MultipleItemsPresent
        {
            get
            {
                // Two or more entries make a group; zero or one does not.
                return TimeEntries != null && TimeEntries.Count > 1;
            }
        }

        public UIElement MultipleItemsPresentUIElement
        {
            get { return _multipleItemsPresentUIElement; }
            set
            {
                _multipleItemsPresentUIElement = value;
                // Visibility is set once here from the current entry count, so TimeEntries must
                // already be set; OnIsExpandedChanged flips it later.
                _multipleItemsPresentUIElement.Visibility = MultipleItemsPresent ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Brush ProjectColor
        {
            // A missing entry passes a null project to the color lookup.
            get { return ProjectsHandler.GetProjectColor(TimeEntry?.project); }
        }

        public string StartTimeString
        {
            get
            {
                // Shows the earliest start across all entries in the row.
                if (_earliestStartTime == DateTime.MaxValue) return string.Empty;

                return _earliestStartTime.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
            }
        }

        public object TagsToolTip
        {
            get
            {
                // Null removes the tooltip when the first entry has no tags.
                if (!HasTags) return null;

                // E.g. tags named "a" and "b" give the localized Tags label followed by ": a, b".
                return LocalizationStrings.Tags + ": " + string.Join(", ", TimeEntry.tags.Select(x => x.name));
            }
        }

        /// <summary>
        /// Representative entry for the row: the first element, or null when the list is missing or
        /// empty.
        /// </summary>
        TimeEntry TimeEntry
        {
            get
            {
                if (TimeEntries == null || TimeEntries.Count <= 0) return null;

                return TimeEntries[0];
            }
        }
        #endregion

        public bool IsBillable
        {
            get
            {
                // Also needs BillableVisible, so a billable entry shows as non-billable when that
                // flag is off.
                return (TimeEntry?.billable ?? false) && BillableVisible;
            }
        }

        public bool HasTags
        {
            get
            {
                // A null entry or tag list compares as false.
                return TimeEntry?.tags?.Count > 0;
            }
        }

        public bool IsBreak
        {
            get
            {
                TimeEntry timeEntry = TimeEntry;

                if (timeEntry is null) return false;

                return timeEntry.IsBreakEntry();
            }
        }

        public bool IsSplitOptionVisible
        {
            get
            {
                // Groups and workspaces not on the Pro plan never offer split.
                if (MultipleItemsPresent || !ActiveWorkspace.IsOnProPlan())
                {
                    return false;
                }

                // Time off entries offer split only to admins whose workspace has time off active.
                if (TimeEntry.IsTimeOffEntry())
                {
                    if (!(CurrentUser.isAdmin && ActiveWorkspace?.workspaceSettings?.timeOff?.active == true))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool IsSplitOptionEnabled
        {
            get
            {
                // Also needs manual mode, an entry the current user may edit, and at least two
                // minutes of duration; e.g. 1:59 keeps it disabled.
                return IsSplitOptionVisible
                    && ManualEnabled
                    && !TimeEntry.IsReadonly(CurrentUser)
                    && TimeEntry.GetDuration() >= TimeSpan.FromMinutes(2);
            }
        }

        public object SplitToolTip
        {
            get
            {
                // No tooltip when the entry lasts at least two minutes or is read-only; e.g. an
                // editable 1:30 entry gets the not-possible text, while a read-only 1:30 entry
                // gets none.
                return TimeEntry.GetDuration() >= TimeSpan.FromMinutes(2) || TimeEntry.IsReadonly(CurrentUser) ? null : LocalizationStrings.SplitNotPossible;
            }
        }

        public string TotalTime
        {
            get
            {
                if (TimeEntries == null) return string.Empty;

                // Formats the cached group total using the user's duration and number formats,
                // with ":" as the separator.
                return DateTimeUtil.FormatTimeSpan(_totalTime,
                    DurationFormat,
                    NumberFormat,
                    ":", "", "", "",
                    true);
            }
        }

        #region OnPropertyChanged

        public void UpdateTimeFormat()
        {
            // Lets bindings re-read both times after the time format changes; the cached DateTime
            // values stay the same.
            OnPropertyChanged(nameof(StartTimeString));
            OnPropertyChanged(nameof(EndTimeString));
        }

        public async Task EntryControlClickedAsync(FrameworkElement timeEntryControl)
        {
            // Rows whose first entry has no id are ignored.
            if (string.IsNullOrWhiteSpace(TimeEntry?.id)) return;

            // A click on a group expands or collapses it; a click on a single entry opens its
            // details.
            if (MultipleItemsPresent)
            {
                IsExpanded = !IsExpanded;
            }
            else
            {
                await EditTimeEntryAsync(timeEntryControl);
            }
        }

        public void OpenThreeDotsMenu(UIElement threeDotsUIElement)
        {
            // Uses the shared context menu resource and anchors it below the clicked element;
            // nothing opens if the resource is missing.
            var contextMenu = ResourcesHelper.GetResource<ContextMenu>("TimeEntryThreeDotsMenu");
            if (contextMenu != null)
            {
                contextMenu.PlacementTarget = threeDotsUIElement;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        public bool IsContinueEnabled
        {
            get
            {
                // Evaluated on every read; no change notification is raised for it here.
                return _timeEntryHandler.CanContinueTimeEntry(TimeEntry);
            }
        }

        public void ThemeChanged(string theme)
        {
            // Only the color binding is refreshed, so it is read again for the new theme.
            OnPropertyChanged(nameof(ProjectColor));
        }

        public void TagUpdated(GarlelioTag updatedTag)
        {
            // Raised for every tag update, whether or not this entry carries the tag.
            OnPropertyChanged(nameof(TagsToolTip));
        }

        public void ProjectUpdated(Project updatedProject)
        {
            // Only rows whose project matches the updated id change; the project object is updated
            // in place, then details and color are re-read.
            if (TimeEntry?.project == null || TimeEntry.project.id != updatedProject.id) return;

            TimeEntry.project.UpdateProjectProperties(updatedProject, _timeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
            OnPropertyChanged(nameof(DetailsText));
            OnPropertyChanged(nameof(ProjectColor));
        }

        public void ClientUpdated(Client updatedClient)
        {
            // Matches on the project's client id; a project inside the favorites section keeps the
            // Favorites group name instead of the client name.
            if (TimeEntry.project?.clientId != updatedClient.id) return;
            TimeEntry.project.client?.UpdateClientProperties(updatedClient);
            TimeEntry.project.clientName = updatedClient.name;
            TimeEntry.project.GroupName = TimeEntry.project.IsInFavoritesSection ? LocalizationStrings.Favorites : updatedClient.name;
            OnPropertyChanged(nameof(DetailsText));
        }

        public void TaskUpdated(GarlelioTask updatedTask)
        {
            // Only the task name is copied; rows without a task or with another task are left
            // alone.
            if (!TimeEntry.HasTask() || TimeEntry.task.id != updatedTask.id) return;

            TimeEntry.task.name = updatedTask.name;
            OnPropertyChanged(nameof(DetailsText));
        }
        #endregion

        #region Methods

        // when time entry is clicked, show details
        async Task EditTimeEntryAsync(FrameworkElement timeEntryControlFWElement)
        {
            // Groups never open details; their click toggles expansion instead.
            if (MultipleItemsPresent) return;

            // show details only for existing time entries
            var timeEntryId = TimeEntry?.id;
            // Entries without an id are not opened.
            if (string.IsNullOrEmpty(timeEntryId)) return;

            // get existing time entry
            var timeEntry = _localDataHandler.DataContainer?.Data?.timeEntriesList?.FirstOrDefault(t => t.id == timeEntryId);
            if (timeEntry == null) return;

            // The row keeps a focused border while its details are open; the callback below
            // restores the default brush when the handler reports a result.
            SetBorderBrushToTimeEntryControl(timeEntryControlFWElement, "ComboBoxBorderBrushFocused");

            await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(timeEntry,
                true, true, result =>
                {
                    SetBorderBrushToTimeEntryControl(timeEntryControlFWElement, "ControlStrokeColorDefaultBrush");
                });
        }

        static void SetBorderBrushToTimeEntryControl(FrameworkElement timeEntryControlFWElement, string brushKey)
        {
            // A grouped child control takes the brush on itself, a main row control on its
            // mainBorder; other element types are left unchanged.
            if (timeEntryControlFWElement is TimeEntryGroupedItemControl)
            {
                (timeEntryControlFWElement as TimeEntryGroupedItemControl).BorderBrush = ResourcesHelper.GetResource<Brush>(brushKey);
            }

            if (timeEntryControlFWElement is TimeEntryControl)
            {
                (timeEntryControlFWElement as TimeEntryControl).mainBorder.BorderBrush = ResourcesHelper.GetResource<Brush>(brushKey);
            }
        }

        string GetTimeEntryIds(string delimiter = "|")
        {
            if (TimeEntries == null || TimeEntries.Count <= 0) return String.Empty;

            // A single entry returns its id with no delimiter.
            if (!MultipleItemsPresent)
            {
                return TimeEntry.id;
            }

            var idsString = new StringBuilder();
            for (int i = 0; i < TimeEntries.Count; i++)
            {
                idsString.Append($"{TimeEntries[i].id}{delimiter}");
            }

            // E.g. ids "a" and "b" build "a|b|", and removing the last character gives "a|b".
            idsString.Remove(idsString.Length - 1, 1); // remove last delimiter
            return idsString.ToString();
        }

        // if parent control is not expanded, we need to expand it, so the new item (one of split entries), appears in expanded parent control
        ITimeEntryControlViewModel GetTimeEntryControlViewModelToExpandAfterSplit(SplitEventArgs splitArgs)
        {
            // For a top-level row, finds the row whose first entry is one of the two split halves.
            if (string.IsNullOrWhiteSpace(ParentEntryId))
            {
                return _timeEntryHandler.TimeEntryControlViewModels?.FirstOrDefault(x => x.TimeEntries[0].id == splitArgs.SplitEntry1.id || x.TimeEntries[0].id == splitArgs.SplitEntry2.id);
            }

            // For a child row, finds the group row that now contains either half, so that group
            // can be expanded to show it.
            return _timeEntryHandler.TimeEntryControlViewModels?.FirstOrDefault(x => x.TimeEntries?.Count > 1 && x.TimeEntries.Any(te => te.id == splitArgs.SplitEntry1.id || te.id == splitArgs.SplitEntry2.id));
        }
        #endregion

        #region OnPropertyChanged

        partial void OnIsExpandedChanged(bool oldValue, bool newValue)
        {
            // Single-entry rows have no children to show or hide.
            if (!MultipleItemsPresent) return;

            // Starts at 1 so the panel's first child stays visible in both states.
            for (int i = 1; i < MainBorderPanelControl.Children.Count; i++)
            {
                MainBorderPanelControl.Children[i].Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // The collapsed-count element is hidden while the group is expanded and shown again
            // when it collapses.
            MultipleItemsPresentUIElement.Visibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region Handlers

        partial void OnTimeEntriesChanged(List<TimeEntry> oldValue, List<TimeEntry> newValue)
        {
            // Aggregates start, end and total over every entry in the new list, using the active
            // workspace settings.
            ModelsExtensions.GetEarliestLatestAndTotal(newValue, ActiveWorkspace?.workspaceSettings,
                out _earliestStartTime, out _latestEndTime, out _totalTime);


            // Cached so DeleteCommand does not rebuild the string on each CanExecute check.
            _timeEntryIds = GetTimeEntryIds("|");


            // Every property derived from the entry list is re-raised, because none of them notify
            // on their own.
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(DetailsText));
            OnPropertyChanged(nameof(StartTimeString));
            OnPropertyChanged(nameof(EndTimeString));
            OnPropertyChanged(nameof(ItemsCount));
            OnPropertyChanged(nameof(ProjectColor));
            OnPropertyChanged(nameof(IsNotSynchronized));
            OnPropertyChanged(nameof(MultipleItemsPresent));
            OnPropertyChanged(nameof(TagsToolTip));
            OnPropertyChanged(nameof(IsBillable));
            OnPropertyChanged(nameof(HasTags));
            OnPropertyChanged(nameof(EntryType));
            OnPropertyChanged(nameof(EntryIsRegular));
            OnPropertyChanged(nameof(TotalTime));
            OnPropertyChanged(nameof(IsApproved));
            OnPropertyChanged(nameof(IsTimeOff));
            OnPropertyChanged(nameof(IsLocked));
        }
        #endregion

        #region AutomationIds

        public string MainBorderAutomationId
        {
            get
            {
                // Returns null for the child that shows the group's first entry, because the
                // parent row uses that same entry id and the automation ids would otherwise be
                // duplicated.
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_MAIN_BORDER_{TimeEntry?.id}";
            }
        }

        /// <summary>
        /// Each automation id below follows the same null rule; only the fixed text before the
        /// entry id differs.
        /// </summary>
        public string DescriptionLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_DESCRIPTION_LABEL_{TimeEntry?.id}";
            }
        }

        public string DetailsLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_DETAILS_LABEL_ID_{TimeEntry?.id}";
            }
        }

        public string BillableImageAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_BILLABLE_IMAGE_{TimeEntry?.id}";
            }
        }

        public string TimeOffAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_CONTAINER_CONTROL_TIME_OFF_IMAGE_{TimeEntry?.id}";
            }
        }

        public string TagsImageAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_TAGS_IMAGE_{TimeEntry?.id}";
            }
        }

        public string GroupEntriesCountLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_GROUP_ENTRIES_COUNT_LABEL_{TimeEntry?.id}";
            }
        }

        public string ExpandGroupedEntriesButtonAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_EXPAND_GROUP_ENTRIES_BUTTON_{TimeEntry?.id}";
            }
        }

        public string ApprovedLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_APPROVED_LABEL_{TimeEntry?.id}";
            }
        }

        public string BreakImageAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_BREAK_IMAGE_{TimeEntry?.id}";
            }
        }

        public string NotSyncLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_NOT_SYNC_LABEL_{TimeEntry?.id}";
            }
        }

        public string PadlockImageAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_PADLOCK_IMAGE_{TimeEntry?.id}";
            }
        }

        public string TotalTimeLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_TOTAL_TIME_LABEL_{TimeEntry?.id}";
            }
        }

        public string ContinueButtonAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_CONTINUE_BUTTON_{TimeEntry?.id}";
            }
        }

        public string StartTimeLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_START_TIME_LABEL_{TimeEntry?.id}";
            }
        }

        public string EndTimeLabelAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_END_TIME_LABEL_{TimeEntry?.id}";
            }
        }

        public string ThreeDotsMenuButtonAutomationId
        {
            get
            {
                if (StringUtil.AreEqual(_parentEntryId, TimeEntry?.id)) return null;
                return $"TIME_ENTRY_COINTAINER_CONTROL_THREE_DOTS_MENU_BUTTON_{TimeEntry?.id}";
            }
        }
        #endregion
    }
}
