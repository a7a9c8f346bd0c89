using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Analytics;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using RenraNix.Controls;
using RenraNix.Controls.CustomDataGrid.Handlers;
using RenraNix.Controls.CustomDataGrid.Handlers.Base;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Commands;
using RenraNix.View.Interfaces;
using GarlelioWindow = RenraNix.Helpers.GarlelioWindow;
using AppRelayCommand = RenraNix.Commands.RelayCommand;
using Application = System.Windows.Application;
using RenraNix.Localization;
using RenraNix.View.Modals;
using RenraNix.ViewData;
using Garlelio.Shared.Model.Base;
using RenraNix.AutoTracker;
using RenraNix;
using RenraNix.Helpers;
using Garlelio.Shared.Timers;
using RenraNix.Extensions;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;

namespace RenraNix.ViewModels;

public partial class AutoTrackerViewModel : ViewModelBase, IAutoTrackerViewModel
{
    #region Fields

    private const int DaysInPast = 45;
    private const double UpdateLastTrackedItemIntervalMs = 180000;

    private static readonly Lock _handleTrackingLockObject = new Lock();
    private static readonly Lock _itemSentToServerLockObject = new Lock();
    private static readonly SemaphoreSlim _openDetailsWindowSemaphore = new SemaphoreSlim(1, 1);

    private readonly IAutoLoggingHandler _autoLoggingHandler;
    private readonly IAutoTrackerDataBaseHandler _autoTrackerDataBaseHandler;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IAutoTrackerHandler _autoTrackerHandler;
    private readonly AutoTrackerModel _autoTrackerModel;
    private readonly ISettingsHandler _settingsHandler;
    private readonly IAppTimer _changeTrackingDayTimer;
    private readonly IAppTimer _updateLastTrackedItemTimer;
    private readonly IDataAnalyticsHandler _dataAnalyticsHandler;
    private readonly IDetailsWindowHandler _detailsWindowHandler;
    private readonly Stopwatch _addTrackingItemStopwatch = new Stopwatch();

    private bool _addEntryClicked;
    private ICommand _addEntryCommand;
    private ICommand _atTimelineItemClickedCommand;
    private double _autotrackerWindowHeight;
    private double _autotrackerWindowWidth;
    private ICommand _bulkAddCommand;
    private ICommand _bulkDeleteCommand;
    private ICommand _bulkMergeCommand;
    private string _endTime;
    private ObservableCollection<GroupedTrackingItem> _groupedTrackingItems;
    private bool _isGroupViewVisible;
    private bool _isStarted;
    private bool _isWindowFullScreen;
    private bool _midnightItemSplitInProgress;
    private ICommand _nextDayCommand;
    private ICommand _openSettingsCommand;
    private ICommand _previousDayCommand;
    private DateTime _searchDate;
    private ICommand _searchInfoCommand;
    private ICommand _showGroupViewCommand;
    private bool _silentSearchTextSet;
    private string _startTime;
    private ICommand _startTrackingCommand;
    private ICommand _stopTrackingCommand;
    private TimeTrackerViewModel _timeTrackerViewModel;
    private ICommand _todayDateCommand;
    private string _totalTime;
    private ConcurrentObservableCollection<TrackingItem> _trackingItems;
    private IAppTimer _trackingTimer;

    #endregion

    #region Events

    public event Action<TrackingItem> NewTrackingItemAdded;

    public event Action<DateTime, IList<TrackingItem>> SearchDateChanged;

    #endregion

	public AutoTrackerViewModel(TimeTrackerViewModel timeTrackerViewModel,
        ISettingsHandler settingsHandler, IDispatcherWrapper dispatcherWrapper, 
        IAutoTrackerDataBaseHandler autoTrackerDataBaseHandler, 
        IAutoTrackerHandler autoTrackerHandler, IAutoLoggingHandler autoLoggingHandler,
        IDetailsWindowHandler detailsWindowHandler, IDataAnalyticsHandler dataAnalyticsHandler)
	{
		TimeZoneUtil.TimeZoneChanged += TimeZoneChanged;

        // Created with an initial due time of 1 and fires once. The constructor then restarts it
        // for the real time until midnight.
        _changeTrackingDayTimer = new AppTimer(new TimerCallback(MidnightPassedCallback), null, 1) { FireCallbackOnce = true };
        _updateLastTrackedItemTimer = new AppTimer(new TimerCallback(UpdateLastTrackingItemCallback), null, UpdateLastTrackedItemIntervalMs);

        TimeTrackerViewModel = timeTrackerViewModel;
        _dispatcherWrapper = dispatcherWrapper;
        _detailsWindowHandler = detailsWindowHandler;
        _settingsHandler = settingsHandler;
        _autoTrackerDataBaseHandler = autoTrackerDataBaseHandler;
        _autoTrackerHandler = autoTrackerHandler;
        _autoLoggingHandler = autoLoggingHandler;
        _autoLoggingHandler.AutoTrackerViewModel = this;
        _autoTrackerHandler.OnItemSentToServer += OnItemSentToServer;
        _autoTrackerHandler.OnItemsSentToServerFinished += OnItemsSentToServerFinished;
        _dataAnalyticsHandler = dataAnalyticsHandler;

        IsStarted = settingsHandler.AutoTrackerSettings.IsStarted;
        GroupDataGridWidth = 400;

        TrackingItem = new TrackingItem();

        SetIsGroupViewVisible(settingsHandler.AutoTrackerSettings.IsGroupViewVisible, false);
        GroupByAppNameAndDescription = settingsHandler.AutoTrackerSettings.GroupByAppAndDescription;
        // Old items are cleaned up before today's items are loaded by SetTodayDate.
        _autoTrackerDataBaseHandler.CleanOldTrackingItems();

        SetTodayDate();

        _autoTrackerModel = new AutoTrackerModel();

        SetWindowWidthAndHeight();

        LogMidnightTimerRestarted("Midnight timer started from AT view model constructor");
        _changeTrackingDayTimer.Start(TimeZoneUtil.MilisecondsUntilMidnight);
    }

    #region Translations handling

    /// <summary>
    /// Gets called after the user changed the language of the app.
    /// Here you can raise the <see cref="INotifyPropertyChanged.PropertyChanged"/> event
    /// for all properties that need to translate if it does not happen automatically.
    /// </summary>
    public void LanguageChanged(Language language)
    {
        OnPropertyChanged(nameof(ATInformationMessage));
        OnPropertyChanged(nameof(NumberOfEntriesSelected));
        OnPropertyChanged(nameof(CannotDeleteTooltip));
        OnPropertyChanged(nameof(DatePickerLanguage));
    }

    #endregion

    #region AccountSettingsChanged handling

    public void OnAccountSettingChanged(AccountSettingField accountSettingField)
    {
        OnPropertyChanged(nameof(SearchDateDisplayText));

        RefreshStartEndAndDurationTime();

        foreach (var item in TrackingItems)
        {
            item.OnPropertyChangedPublic(nameof(item.Start));
            item.OnPropertyChangedPublic(nameof(item.End));
        }
    }

    #endregion

    #region Commands

    public ICommand AddEntryCommand => _addEntryCommand ??= new AppRelayCommand(async id =>
    {
        // One flag is shared by add, bulk add and merge, so a second click during any of them is
        // ignored until the first one finishes.
        if (_addEntryClicked)
        {
            return;
        }

        try
        {
            _addEntryClicked = true;
            var itemsToAdd = TrackingItems.Where(x => x.id.Equals(id)).ToList();
            await BulkAddAsync(itemsToAdd);
        }
        finally
        {
            _addEntryClicked = false;
        }
    });

    public Func<string, Task> ATItemsSearch => SearchAutoTrackerItemsAsync;

    public ICommand ATTimelineItemClickedCommand => _atTimelineItemClickedCommand ??= new AppRelayCommand(item =>
    {
        _ = Task.Run(() =>
        {
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Timeline Select", "Timeline > Select");
        });

        if (GarlelioWindow.AutotrackerWindow == null || item is not TrackingItem trackingItem)
        {
            return;
        }

        ClearSearchTextSilently();
        AtEntriesGridHandler.ClearFilter();
        AtEntriesGridHandler.SetCheckedStateToSingleItem(trackingItem.id, true, true, false);
    });

    public ICommand BulkAddCommand => _bulkAddCommand ??= new AppRelayCommand(async _ =>
    {
        if (_addEntryClicked)
        {
            return;
        }

        try
        {
            _addEntryClicked = true;
            await BulkAddAsync(AtEntriesGridHandler.SelectedItems);
        }
        finally
        {
            _addEntryClicked = false;
        }
    });

    public ICommand BulkDeleteCommand => _bulkDeleteCommand ??= new AppRelayCommand(async _ =>
    {
        await BulkDeleteAsync();
    });

    public ICommand BulkMergeCommand => _bulkMergeCommand ??= new AppRelayCommand(async _ =>
    {
        if (_addEntryClicked)
        {
            return;
        }

        try
        {
            _addEntryClicked = true;
            await BulkMergeAsync();
        }
        finally
        {
            _addEntryClicked = false;
        }
    });

    public ICommand NextDayCommand => _nextDayCommand ??= new AppRelayCommand(_ => NextDay(), _ => NextDayCanExecute());

    public ICommand OpenSettingsCommand => _openSettingsCommand ??= new AppRelayCommand(async _ =>
    {
        await TimeTrackerViewModel.OpenPreferencesWindowAsync(true);
    });

    public ICommand PreviousDayCommand => _previousDayCommand ??= new AppRelayCommand(_ => PreviousDay(), _ => PreviousDayCanExecute());

    public ICommand SearchInfoCommand => _searchInfoCommand ??= new AppRelayCommand(_ =>
    {
        var searchInfoButton = GarlelioWindow.AutotrackerWindow?.SearchInfoButton;
        if (searchInfoButton == null)
        {
            return;
        }

        var popup = new CustomPopup
        {
            Placement = PlacementMode.Top,
            Width = 224,
            MinHeight = 112,
            PlacementTarget = searchInfoButton,
            StaysOpen = false,
            Text = LocalizationStrings.FilterActivitiesMessage,
            Title = LocalizationStrings.SearchFilter,
            VerticalOffset = 5
        };
        popup.HorizontalOffset = -popup.Width / 2 + searchInfoButton.GetValidWidth() / 2;
        popup.IsOpen = true;
    });

    public ICommand ShowGroupViewCommand => _showGroupViewCommand ??= new AppRelayCommand(_ => ShowGroupView());

    public ICommand StartTrackingCommand => _startTrackingCommand ??= new AppRelayCommand(_ =>
    {
        _autoLoggingHandler?.StopAutoLoggingTimers();
        StartTracking();
    });

    public ICommand StopTrackingCommand => _stopTrackingCommand ??= new AppRelayCommand(_ =>
    {
        _autoLoggingHandler?.StopAutoLoggingTimers();
        StopTracking(false);
    });

    public ICommand TodayDateCommand => _todayDateCommand ??= new AppRelayCommand(_ =>
    {
        if (SearchDate.Date == TimeZoneUtil.CurrentTimeInAppTimeZone.Date)
        {
            return;
        }

        SetTodayDate();
    });

    public async Task BulkDeleteAsync()
    {
        _ = Task.Run(() =>
        {
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Delete Selected", "Autotracker > Delete Selected");
        });

        var selectedItems = AtEntriesGridHandler.SelectedItems;
        if (selectedItems == null || selectedItems.Count <= 0)
        {
            return;
        }

        // Deleting is not allowed while tracking runs, matching IsDeleteOptionEnabled. The active
        // item could otherwise be deleted while it is still being written.
        if (IsStarted)
        {
            // timer cannot be running
            return;
        }

        try
        {
            // ask for delete
            var dialogResult = await new InfoModal(LocalizationStrings.DeleteRecord, LocalizationStrings.DeleteTrackedEntries,
                    LocalizationStrings.Delete, "Garlelio", true)
            {
                Owner = GarlelioWindow.AutotrackerWindow,
            }.ShowModalAsync();

            if(dialogResult.Cancelled || dialogResult.Result is false)
                return;

            // The selection is read again after the modal, because it can change while the dialog
            // is open.
            var selectedItemsCopy = AtEntriesGridHandler.SelectedItems;
            if (selectedItemsCopy == null)
                return;

            // remove from send queue
            await _autoTrackerHandler.RemoveFromSendToServerListAsync(selectedItemsCopy);

            // delete
            await _autoTrackerDataBaseHandler.DeleteTrackingItemsAsync(selectedItemsCopy);

            // remove from list
            for (var i = selectedItemsCopy.Count - 1; i >= 0; i--)
            {
                var item = selectedItemsCopy[i];
                TrackingItems.Remove(item);
                AtEntriesGridHandler.SelectedItems.Remove(item);
            }

            // The day is reloaded from the database after the deletion so the list and the groups
            // match what was stored.
            SetSearchDate(SearchDate);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    [RelayCommand]
    private void ATItemsSearchEnter(object suggestion)
    {
    }

    [RelayCommand]
    private async Task ATItemsSearchSuggestionConfirmedAsync(object suggestion)
    {
        await SearchAutoTrackerItemsAsync(suggestion?.ToString());
    }

    private bool NextDayCanExecute()
    {
        return SearchDate.Date < TimeZoneUtil.CurrentTimeInAppTimeZone.Date;
    }

    private bool PreviousDayCanExecute()
    {
        // The earliest date allowed is DaysInPast (45) days before today in the app time zone, the
        // same window that ATInformationMessage reports.
        return SearchDate.Date > TimeZoneUtil.CurrentTimeInAppTimeZone.AddDays(-DaysInPast).Date;
    }

    private void ShowGroupView()
    {
        IsGroupViewVisible = !IsGroupViewVisible;

        if (IsGroupViewVisible)
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Group View Expand", "Autotracker > Expand Group View");
            });
            return;
        }

        _ = Task.Run(() =>
        {
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Group View Collapse", "Autotracker > Collapse Group View");
        });
    }

    #endregion

    #region Lifetime

    [LibraryImport("user32.dll")]
    private static partial nint GetForegroundWindow();

    [LibraryImport("user32.dll")]
    private static partial uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    public void Dispose()
    {
        if (AtEntriesGridHandler != null)
        {
            AtEntriesGridHandler.SelectionChanged -= EntriesGridSelectionChanged;
        }

        if (GroupViewGridHandler != null)
        {
            GroupViewGridHandler.SelectionChanged -= GroupedEntriesGridSelectionChanged;
        }

        GroupDataGridWidth = 400;
        _settingsHandler?.UpdateAutoTrackerSettings();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Takes the values the auto-tracker settings window saved and stores them.
    /// </summary>
    public void SaveAtSettings(GarlelioAutoTracker settings)
    {
        _settingsHandler.AutoTrackerSettings.TrackUrLs = settings.TrackUrLs;
        _settingsHandler.AutoTrackerSettings.HideAddedItems = settings.HideAddedItems;
        _settingsHandler.AutoTrackerSettings.MinSeconds = settings.MinSeconds;
        _settingsHandler.AutoTrackerSettings.IsGroupViewVisible = settings.IsGroupViewVisible;
        _settingsHandler.UpdateAutoTrackerSettings();
    }

    public void RefreshAll()
    {
        try
        {
            RefreshStartEndAndDurationTime();
            RefreshOptionsBar();
            OnPropertyChanged(nameof(ATInformationMessage));
            RefreshDetailsBar();
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e);
        }
    }

    public void OnSettingsUpdated()
    {
        OnPropertyChanged(nameof(SearchDateDisplayText));

        TotalWorking = _autoTrackerHandler.GetTotalTime(TrackingItems, "-");

        for (var i = 0; i < TrackingItems.Count; i++)
        {
            TrackingItems[i].RefreshStartEndTotalTime();
        }

        for (var i = 0; i < GroupedTrackingItems.Count; i++)
        {
            GroupedTrackingItems[i].RefreshTotalTime();
        }
    }

    /// <summary>
    /// Should be called when the selected time zone has been changed.
    /// Or also when the device has just woke up (so it does not overlap a day that is in the future for example).
    /// </summary>
    public void RefreshMidnightSplitTimer()
    {
        LogMidnightTimerRestarted("Midnight timer restarted");

        // The timer is restarted with the time left until the next midnight in the current app
        // time zone, so a time zone change or a wake from sleep moves the split to the right
        // moment.
        _changeTrackingDayTimer.Restart(1, TimeZoneUtil.MilisecondsUntilMidnight);
    }

    public void RefreshOptionsBar()
    {
        OnPropertyChanged(nameof(IsMergeOptionEnabled));
        OnPropertyChanged(nameof(IsAddOptionEnabled));
        OnPropertyChanged(nameof(IsDeleteOptionEnabled));
        OnPropertyChanged(nameof(CannotDeleteTooltip));
    }

    public void RefreshTimeFormat()
    {
        try
        {
            TotalWorking = _autoTrackerHandler.GetTotalTime(TrackingItems, "-");

            for (var i = 0; i < TrackingItems.Count; i++)
            {
                TrackingItems[i].TotalTime = TrackingItems[i].TotalTime;
            }

            for (var i = 0; i < GroupedTrackingItems.Count; i++)
            {
                GroupedTrackingItems[i].Total = GroupedTrackingItems[i].Total;
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    public void SetInactiveTrackerItem()
    {
        if (TrackingItem == null)
        {
            GarlelioLogger.AddWarning("Try to set IsActive of the TrackingItem to false, but TrackingItem is null.");
            return;
        }

        TrackingItem.IsActive = false;
    }

    public void SetSearchDate(DateTime date, bool refreshAll = true)
    {
        _searchDate = date;
        ClearSearchTextSilently();
        AtEntriesGridHandler?.ClearFilter();
        // The last item is persisted before the list is replaced, so the reload contains its
        // latest End and total.
        UpdateLastTrackedItem();
        AutoTrackerView?.ClearColumnSorting();

        // Added items are excluded from both the list and the grouping when HideAddedItems is on.
        TrackingItems = new ConcurrentObservableCollection<TrackingItem>(_autoTrackerDataBaseHandler
	        .GetTrackingItemsForSelectedDate(_searchDate, TimeZoneUtil.TimeZone, _settingsHandler.AutoTrackerSettings.HideAddedItems));
        GroupedTrackingItems = _autoTrackerHandler.GetGroupedEntries(TrackingItems, _settingsHandler.AutoTrackerSettings.HideAddedItems);

        OnPropertyChanged(nameof(SearchDate));
        OnPropertyChanged(nameof(SearchDateDisplayText));

        SearchDateChanged?.Invoke(date, TrackingItems);
        if (refreshAll)
        {
            RefreshAll();
        }

        // save data analytics
        if (SearchDate.Date == DateTime.Today)
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Caledar Today", "Calendar > Today");
            });
        }
    }

    public void SetIsGroupViewVisible(bool isVisible, bool refreshSelectedDate = true)
    {
        // Repeating the same value is a no-op, so it neither reloads the day nor writes settings
        // again.
        if (isVisible == _isGroupViewVisible)
        {
            return;
        }

        _isGroupViewVisible = isVisible;
        _settingsHandler.AutoTrackerSettings.IsGroupViewVisible = isVisible;

        if (refreshSelectedDate)
        {
            // refresh selected date at the end
            SetSearchDate(SearchDate);
        }

        OnPropertyChanged(nameof(IsGroupViewVisible));
    }

    public void SetTodayDate()
    {
        SearchDate = TimeZoneUtil.CurrentTimeInAppTimeZone;
    }

    public void StartTracking()
    {
        _dispatcherWrapper.InvokeAsync(Application.Current, () =>
        {
	        try
	        {
		        _ = Task.Run(() =>
		        {
			        _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Start Autotracker", "Autotracker > Start");
		        });

		        // A timer that already exists means tracking is running, so Start is a no-op apart
		        // from the analytics event.
		        if (_trackingTimer != null)
		        {
			        return;
		        }

		        Analytics.TrackEvent($"AutoTracker - Tracking started");
		        // IsStarted must be true before the timer is created. Its setter starts the
		        // periodic save timer, and HandleTracking relies on a started state.
		        IsStarted = true; // must be before timer set

		        _trackingTimer = new AppTimer(HandleTracking, null, 1000);
		        _trackingTimer.Start();

		        TimeTrackerViewModel.TrackerActive = IsStarted;
	        }
	        catch (Exception e)
	        {
		        GarlelioLogger.AddError(e);
	        }
        });
    }

    public void StopAutoTrackerTimer()
    {
        StopTracking(false);
    }

    public void StopTracking(bool isSleepOrLock)
    {
        try
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Stop Autotracker", "Autotracker > Stop");
            });
            _trackingTimer?.Stop();
            _trackingTimer = null;

            _updateLastTrackedItemTimer?.Stop();

            SetInactiveTrackerItem();
            // On sleep or lock IsStarted stays true, so the persisted setting still says started
            // and tracking can resume. Only the timers are stopped.
            if (!isSleepOrLock)
            {
	            IsStarted = false; // must be after timer == null
            }

            UpdateLastTrackedItem();
            if (!isSleepOrLock)
            {
                // Do not call this when isSleepOrLock is true because this
                // would stop the estimate timer as well. The estimate timer should
                // always follow the AT timer, this property is just informative
                TimeTrackerViewModel.TrackerActive = IsStarted;
            }

            LastTrackedItem = null;
            // A fresh empty item is set so the next tick does not continue the stopped item.
            TrackingItem = new TrackingItem();
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e);
        }
    }

    public void UpdateLastTrackedItem()
    {
        _autoTrackerDataBaseHandler.UpdateTrackingItem(LastTrackedItem);
    }

    #endregion

    #region Private

    private static void LogMidnightTimerRestarted(string message)
    {
        GarlelioLogger.AddTrace($"{message}. Time zone {TimeZoneUtil.TimeZone?.StandardName} " +
                                $"(UTC offset: {TimeZoneUtil.TimeZone?.GetUtcOffset(DateTime.UtcNow)}), " +
                                $"Seconds until midnight {(int)(TimeZoneUtil.MilisecondsUntilMidnight / 1000.0)}");
    }

    private void AddNewTrackingItem(TrackingItem item)
    {
        // check if method was called less than 2 seconds ago
        if (_addTrackingItemStopwatch.IsRunning && _addTrackingItemStopwatch.ElapsedMilliseconds < 2000)
        {
            GarlelioLogger.AddWarning($"Tried to call AddNewTrackingItem multiple times within 2 seconds for item {item?.Name}");
            return;
        }

        _addTrackingItemStopwatch.Restart();

        // While the user is looking at another day, the item is only saved to the database and not
        // shown. The visible list belongs to that other day.
        if (SearchDate.Date != TimeZoneUtil.CurrentTimeInAppTimeZone.Date)
        {
            _autoTrackerDataBaseHandler.SaveTrackingItem(item);
            return;
        }

        if (TrackingItems == null)
        {
            GarlelioLogger.AddWarning("AddNewTrackingItem - TrackingItems is null");
            return;
        }

        // The null check runs after the date check, so a null item on a non-today date still
        // reaches SaveTrackingItem.
        if (item == null)
        {
	        GarlelioLogger.AddWarning("AddNewTrackingItem - item that needs to be added is null");
	        return;
        }

		TrackingItems.AddSafe(item, _dispatcherWrapper);
        RefreshDetailsBar();
        NewTrackingItemAdded?.Invoke(item);

        _autoTrackerDataBaseHandler.SaveTrackingItem(item);

        GroupedTrackingItems = _autoTrackerHandler.GetGroupedEntries(TrackingItems, _settingsHandler.AutoTrackerSettings.HideAddedItems);

        if (GroupViewGridHandler != null)
		{
			// Group selection is refreshed at application idle, after the grid has picked up the
			// rebuilt grouping.
			_dispatcherWrapper.InvokeAsync(Application.Current, GroupViewGridHandler.RefreshSelectedItems, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
        }

        OnPropertyChanged(nameof(TrackingItemsAreEmpty));
    }

    private async Task BulkAddAsync(List<TrackingItem> itemsToAdd)
    {
        try
        {
            // A null list passes this check and fails on ForEach, where the catch logs it.
            if(itemsToAdd is { Count: 0 })
            {
                return;
            }

            // The semaphore allows one details window at a time. It is released in finally, even
            // on the early return for an empty list.
            await _openDetailsWindowSemaphore.WaitAsync();
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Add Selected", "Autotracker > Add Selected");
            });

            var timeEntries = new List<Garlelio.Shared.Model.TimeEntry>();

            itemsToAdd.ForEach(x =>
            {
                timeEntries.Add(_autoTrackerHandler.CreateAddEntry(x));
            });

            await _detailsWindowHandler.AddFromAutoTrackerAsync(timeEntries, async void (dialogResult) =>
			{
                if (!dialogResult.IsSuccess)
                {
                    return;
                }

                if (dialogResult.Result == null)
                {
                    return;
                }

                if (dialogResult.Result.OutputEntries is not { Count: > 0 })
                {
                    return;
                }

                var firstTimeEntry = dialogResult.Result.OutputEntries[0];

                if (!string.IsNullOrEmpty(firstTimeEntry.projectId))
                {
                    _settingsHandler.LocalWorkspaceSettings.LastUsedProject = firstTimeEntry.projectId;
                    _settingsHandler.UpdateLocalWorkspaceSettings();
                }

                // Sending is fire-and-forget. Progress and completion come back through
                // OnItemSentToServer and OnItemsSentToServerFinished.
                _ = _autoTrackerHandler.AddToSendToServerListAndStartSendingAsync(itemsToAdd,
                    dialogResult.Result.OutputEntries,
                    TimeTrackerViewModel.TimeEntryHandler);

                await GarlelioWindow.CloseRenraNixSafeAsync([GarlelioWindowEnum.AUTO_TRACKER]);
                await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
			});

            return;
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e);
        }
        finally
        {
            _openDetailsWindowSemaphore.ReleaseSafe();
        }
    }

    private async Task BulkMergeAsync()
    {
        try
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Merge Selected", "Autotracker > Merge Selected");
            });

            if (AtEntriesGridHandler.SelectedItems is { Count: 0 })
            {
                return;
            }

            var timeEntry = _autoTrackerHandler.CreateMergeEntry(AtEntriesGridHandler.SelectedItems);
            if (timeEntry == null) return;
            // Duration is derived from the interval. For example, a start of 09:00 and an end of
            // 10:30 give 1h 30m. A missing end becomes default(DateTime), which gives a negative
            // duration.
            timeEntry.SetDuration(timeEntry.timeInterval.end.GetValueOrDefault() - timeEntry.timeInterval.start);

            await _detailsWindowHandler.MergeFromAutoTrackerAsync(timeEntry, AtEntriesGridHandler.SelectedItems.Count, async void (dialogResult) =>
            {
                if (!dialogResult.IsSuccess)
                {
                    return;
                }

                // The items are read from the grid selection when the dialog returns, not when the
                // merge began.
                foreach (var trackingItem in AtEntriesGridHandler.SelectedItems)
                {
                    trackingItem.IsEntryCreated = true;
                    // update item in DB
                    _autoTrackerDataBaseHandler.UpdateTrackingItem(trackingItem);
                }

                SetSearchDate(SearchDate);
                await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
            });
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private void CheckCurrentTrackingItemReference()
    {
        // Nothing to align when there is no current id or list.
        if (string.IsNullOrEmpty(TrackingItem?.id) || TrackingItems == null)
        {
            return;
        }

        var sameIdItem = TrackingItems.FirstOrDefault(x => x.id == TrackingItem.id);
        // After a reload the list holds new instances. The current item and LastTrackedItem are
        // pointed at the list's instance so updates show in the grid. IsActive is carried over
        // because the loaded copy does not have it.
        if (sameIdItem != null && sameIdItem != TrackingItem)
        {
            var isActive = TrackingItem.IsActive;
            var isInLastTrackedItemReference = LastTrackedItem == TrackingItem;

            TrackingItem = sameIdItem;
            TrackingItem.IsActive = isActive;

            if (isInLastTrackedItemReference)
            {
                LastTrackedItem = TrackingItem;
            }
        }
    }

    private void ClearSearchTextSilently()
    {
        if (string.IsNullOrEmpty(CurrentSearchText))
        {
            return;
        }

        try
        {
            _silentSearchTextSet = true;
            // The flag is reset in finally so a failing setter cannot leave searches suppressed.
            CurrentSearchText = string.Empty;
        }
        finally
        {
            _silentSearchTextSet = false;
        }
    }

    private void EntriesGridSelectionChanged(CustomDataGridSelectionChangedEventArgs<TrackingItem> args)
    {
        try
        {
            // A header checkbox change applies to the group grid as a whole. Per-group counts are
            // then not needed.
            if (args.HeaderCheckBoxState.HasValue)
            {
                // Select all button has been clicked
                GroupViewGridHandler.SetCheckedStateToAllItems(args.HeaderCheckBoxState);
                return;
            }

            var items = _settingsHandler.AutoTrackerSettings.GroupByAppAndDescription
                    ? args.AffectedItems.DistinctBy(x => x.NameAndDescription).Select(x => x.NameAndDescription)
                    : args.AffectedItems.DistinctBy(x => x.Name).Select(x => x.Name);

            // Set group item checkbox state for every group
            foreach (var groupKey in items)
            {
	            // The checkbox state of a group comes from how many of its rows are checked, using
	            // the same grouping key as the setting.
	            var checkedItemsCountByGroupKey = AtEntriesGridHandler.GetAllBy(
		            x => x.GetGroupingKey(_settingsHandler.AutoTrackerSettings) == groupKey &&
		                 x.CheckedState.GetValueOrDefault()).Count;

                GroupViewGridHandler.SetValidCheckedStateForGroupKey(groupKey, checkedItemsCountByGroupKey);
            }
        }
        finally
        {
            RefreshOptionsBar();
            RefreshDetailsBar();
        }
    }

    private void GetUrlForTrackingItem(bool trackerDataTrackUrLs, nint handle)
    {
        TrackingItem = AutoTrackerHelper.GetUrlReader(TrackingItem.Browser)
                                        .GetUrl(TrackingItem, trackerDataTrackUrLs, handle);
        TrackingItem.Url = string.IsNullOrWhiteSpace(TrackingItem.Url) ? "-" : TrackingItem.Url;
        // Access counts as denied only when URL tracking is on and no URL could be read. With
        // tracking off, a "-" URL is not treated as denied.
        TrackingItem.UrlAccessDenied = trackerDataTrackUrLs && TrackingItem.Url.Equals("-");
    }

    private void GroupedEntriesGridSelectionChanged(CustomDataGridSelectionChangedEventArgs<GroupedTrackingItem> args)
    {
        try
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Group View Select", "Group View > Select Item");
            });

            if (args.HeaderCheckBoxState.HasValue)
            {
                // Select all button has been clicked
                AtEntriesGridHandler.SetCheckedStateToAllItems(args.HeaderCheckBoxState);
                return;
            }

            // Set all grid items checkbox state based on every affected group
            foreach (var affectedItem in args.AffectedItems.Where(x => x.CheckedState.HasValue))
            {
                AtEntriesGridHandler.SetCheckedStateToMultipleItems(
	                x => affectedItem.GetGroupingKey(_settingsHandler.AutoTrackerSettings) == x.GetGroupingKey(_settingsHandler.AutoTrackerSettings), affectedItem.CheckedState);
            }
        }
        finally
        {
            RefreshOptionsBar();
            RefreshDetailsBar();
        }
    }

    /// <summary>
    /// Callback that gets called every second.
    /// The task of this method is to create new tracking items and save them into the database.
    /// </summary>
    private void HandleTracking(object? state)
    {
        // Ensure that midnight callback has time to handle split items
        if (_midnightItemSplitInProgress)
        {
	        return;
        }
        
        // HandleTracking, the midnight callback and the periodic save all take this same static
        // lock, so only one of them touches TrackingItem, LastTrackedItem and TrackingItems at a
        // time. The flag check above runs before the lock, so a tick that starts during the
        // midnight split is skipped rather than queued behind it.
        using var handleTrackingScope = _handleTrackingLockObject.EnterScope();
        
        try
        {
            ReadValuesForCurrentlyActiveWindow();

            // End is stored in UTC, while day boundaries and the search date use the app time
            // zone.
            TrackingItem.End = DateTime.UtcNow;
            // Each tick adds exactly one second to TotalTime, which assumes the timer fires once
            // per second (interval 1000).
            TrackingItem.TotalTime = TrackingItem.TotalTime.Add(TimeSpan.FromSeconds(1));
            RefreshStartEndAndDurationTime();
            _autoTrackerHandler.HandleIdleTime(TrackingItem);

            // A new item is recorded only once it differs from the last one and has lasted at
            // least MinSeconds. For example, with MinSeconds = 5, a window focused for 3 seconds
            // is never saved.
            if (LastTrackedItem?.id != null && LastTrackedItem.id.Equals(TrackingItem.id) || TrackingItem.TotalTime.TotalSeconds < _settingsHandler.AutoTrackerSettings.MinSeconds)
            {
                return;
            }

            // When the title changed but name and description match the last item, time keeps
            // accumulating on that item. Its TotalTime is recomputed as End minus Start instead of
            // adding one second per tick, so the time in between counts as well.
            if (_autoTrackerHandler.HasSameNameAndDescriptionAsLastTrackedItem(TrackingItem, LastTrackedItem))
            {
				// Update the same tracking item
                TrackingItem = LastTrackedItem;
                TrackingItem.End = DateTime.UtcNow;
                TrackingItem.TotalTime = TrackingItem.End.GetValueOrDefault() - TrackingItem.Start.GetValueOrDefault();
                TrackingItem.IsActive = true;

                var trackingItemIndex = TrackingItems.GetFirstIndexOf(x => x.id == TrackingItem.id);
                // The list can hold a different instance with the same id, for example after a
                // reload from the database. The slot is replaced on the UI thread so the grid
                // shows the object that is being updated.
                if (trackingItemIndex >= 0 && TrackingItems[trackingItemIndex] != TrackingItem)
                {
                    _dispatcherWrapper.Invoke(Application.Current, () =>
                    {
						 return TrackingItems[trackingItemIndex] = TrackingItem;
					});
                }

                return;
            }

			// Different item is now tracked, update the previous one and create a new one
            UpdateLastTrackedItem();
            LastTrackedItem = TrackingItem;

            // An item with no name becomes LastTrackedItem but is never added or saved.
            if (string.IsNullOrEmpty(TrackingItem.Name))
            {
                return;
            }

			// New tracking item is created
            TrackingItem?.SetEmptyIconIfNull();
            AddNewTrackingItem(TrackingItem);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private bool IsNewTab(bool trackerDataTrackUrLs)
    {
        if (TrackingItem.UrlAccessDenied)
        {
            return false;
        }

        if (LastTrackedItem == null
            || !trackerDataTrackUrLs
            || !TrackingItem.Url.Equals("-"))
        {
            return false;
        }

        TrackingItem = LastTrackedItem;

        return true;
    }

    private async void MidnightPassedCallback(object? state)
    {
        try
        {
            // The flag is set before the delay so HandleTracking ticks return during the 2 second
            // wait. The lock is only taken after the delay, which lets a tick already in progress
            // finish first.
            _midnightItemSplitInProgress = true;
            await Task.Delay(2000); // Delay to avoid data racing with HandleTracking

            using var midnightCallbackScope = _handleTrackingLockObject.EnterScope();

            AutoTrackerView?.DefineBlackOutDaysForCalendar();

            var isTrackingItemActive = TrackingItem is { IsActive: true };
            // A split only happens while tracking is started and the current item is still active.
            // A stopped tracker or an inactive item leaves yesterday's data as it is.
            var splitExecuted = IsStarted && isTrackingItemActive;

            var splitItemId = string.Empty;
            if (splitExecuted)
            {
                var newItem = _autoTrackerDataBaseHandler.SplitMultiDayItem(TrackingItem, TimeZoneUtil.TimeZone);
                splitItemId = newItem.id;
            }

            // This runs on the UI thread and is waited for. Because SetTodayDate reloads
            // TrackingItems, the lookup of the split item further down then sees the reloaded list.
            _dispatcherWrapper.Invoke(Application.Current, SetTodayDate);

            GarlelioLogger.AddInfo($"AT Midnight elapsed. Timer started:{IsStarted}; TrackingItem was active:{isTrackingItemActive}; " +
                                   $"split performed:{splitExecuted}. Split item id: {splitItemId}");

            if (splitExecuted)
            {
                var newItem = TrackingItems?.FirstOrDefault(x => x.id == splitItemId);
                if (newItem == null)
                {
                    GarlelioLogger.AddWarning($"AT Midnight elapsed. Split item could not be found in TrackingItems list (count:{TrackingItems?.Count}).");
                    return;
                }
                
                // Tracking continues on the item for the new day, so the next ticks extend today's
                // part and not the one that ended at midnight.
                TrackingItem = newItem;
                GarlelioLogger.AddInfo($"AT Midnight elapsed and split occured. New split item start time is {TrackingItem?.Start}, " +
                                       $"end time is {TrackingItem?.End}, total time is {TrackingItem.TotalTime}");
                TrackingItem.IsActive = true;
                LastTrackedItem = TrackingItem;
            }
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e);
        }
        finally
        {
	        _midnightItemSplitInProgress = false;
	        // The timer was created with FireCallbackOnce, so it has to be rearmed here, in
	        // finally, even after a failure. Otherwise no later midnight would be handled.
	        RefreshMidnightSplitTimer(); // Restart timer so it fires next midnight
        }
    }

    private void UpdateLastTrackingItemCallback(object? state)
    {
	    // Do not mess with timers while midnight is in progress
	    if (_midnightItemSplitInProgress)
	    {
		    return;
	    }

	    using var scope = _handleTrackingLockObject.EnterScope();

        // No save while stopped, because StopTracking has already stored the last item and cleared
        // the reference.
        if (!IsStarted || LastTrackedItem == null)
        {
            return;
        }

        UpdateLastTrackedItem();
    }

    private void NextDay()
    {
        try
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Calendar Next", "Calendar > Next");
            });
            AutoTrackerView?.DefineBlackOutDaysForCalendar();
            SearchDate = SearchDate.AddDays(1);

            OnPropertyChanged(nameof(TrackingItemsAreEmpty));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Notifies about progress of a countstepper during new tracking items sending.
    /// The header and the summary bar of Garlelio window will be updated from here.
    /// This also makes sure that the item states are updated.
    /// </summary>
    private void OnItemSentToServer(TrackingItem sentItem, int sentCount, int totalCount)
    {
        // A static lock serializes the progress callbacks, because they can arrive from worker
        // threads.
        using var itemSentScope = _itemSentToServerLockObject.EnterScope();                
        // With fewer than 10 items no progress is shown, so a short send does not make the banner
        // flash. Every item is still marked and saved below.
        if (totalCount >= 10)
        {                    
            // to avoid flickering the messages
            SendingEntriesToServerInfoMessage = $"{LocalizationStrings.SendingTimeEntriesToTheServer} {sentCount}/{totalCount}";
            TimeTrackerViewModel.SendingATEntriesProgressText = $"{sentCount}/{totalCount}";

            if (TimeTrackerViewModel.ShowSendingATEntriesBanner is false)
            {
                TimeTrackerViewModel.ShowSendingATEntriesBanner = true;
            }
        }

        sentItem.IsEntryCreated = true;
        _autoTrackerDataBaseHandler.UpdateTrackingItem(sentItem);        
    }

    /// <summary>
    /// Notifies about finished attempt of sending of items to Garlelio API.
    /// The method hides the progress message from the app UI.
    /// </summary>
    /// <param name="sentItems">List of items that were sent attemted to be sent to the server. The count and the item states are checked by the handler.</param>
    /// <param name="httpErrorMessage">Message from the last response. Message from the last unsuccessful response of one the last unsuccessful response.</param>
    private void OnItemsSentToServerFinished(List<TrackingItem> sentItems, string httpErrorMessage)
    {
        SendingEntriesToServerInfoMessage = string.Empty;
        TimeTrackerViewModel.ShowSendingATEntriesBanner = false;

        TimeTrackerViewModel.UpdateDataManager(true);

        // The reload and the error modal are marshalled to the UI thread, since this callback can
        // come from the sending task.
        _dispatcherWrapper.InvokeAsync(Application.Current, () =>
        {
            SetSearchDate(SearchDate);
            HandleHttpErrorMessageAndClear(httpErrorMessage);
        });

		void HandleHttpErrorMessageAndClear(string response)
        {
            if (!string.IsNullOrWhiteSpace(response))
            {                
                var ownerWnd = GarlelioWindow.TimeTrackerWindow; 
                new InfoModal(LocalizationStrings.Error, response, LocalizationStrings.Ok, "Garlelio", false)
                {
                    Owner = ownerWnd
                }
                .ShowModalAsync();            
            }            
        }
    }

    private void PreviousDay()
    {
        try
        {
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Clendar Previous", "Calendar > Previous");
            });

            AutoTrackerView?.DefineBlackOutDaysForCalendar();
            SearchDate = SearchDate.AddDays(-1);
            OnPropertyChanged(nameof(TrackingItemsAreEmpty));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private void ReadValuesForCurrentlyActiveWindow()
    {
        try
        {
            var handle = GetForegroundWindow();
            var currentAppTitle = _autoTrackerModel.AppTitle;
            
            // The title before this tick is kept in currentAppTitle above so the browser branch
            // can tell whether the title really changed.
            _autoTrackerModel.AppTitle = AutoTrackerHandler.RemoveStopwatchFromGarlelioTitle(AutoTrackerHelper.GetActiveWindowTitle(handle));

            _ = GetWindowThreadProcessId(handle, out var appProcessId);
            _autoTrackerModel.AppExePath = AutoTrackerHelper.GetExePath(appProcessId);

            // Nothing changes while the foreground title stays the same. An empty title, such as
            // when no window is readable, also keeps the current item instead of starting a new
            // one.
            if(string.IsNullOrEmpty(_autoTrackerModel.AppTitle) || _autoTrackerModel.AppTitle.Equals(TrackingItem.AppTitle))
            {
                return;
            }

            // The old item is marked inactive before it is replaced, so only one item is active at
            // a time.
            SetInactiveTrackerItem();

            TrackingItem = new TrackingItem
            {
                AppTitle = _autoTrackerModel.AppTitle,
                Name = AutoTrackerHelper.GetCurrentAppName(_autoTrackerModel, appProcessId),
                IsActive = true,
                Icon = AutoTrackerHelper.GetAppIcon(handle)
            };

            var applicationNameFallback = !string.IsNullOrWhiteSpace(_autoTrackerModel.AppExePath)
                                          ? _autoTrackerModel.AppExePath
                                          : TrackingItem.Name;

            //check if tracking item is browser
            if (_autoTrackerHandler.CheckIfTrackingComesFromBrowser(applicationNameFallback, TrackingItem))
            {
                // Same title as the previous tick while the item was rebuilt: the new browser item
                // is kept without reading a URL, and it also gets no new id.
                if (currentAppTitle == _autoTrackerModel.AppTitle)
                {
                    return;
                }

                GetUrlForTrackingItem(_settingsHandler.AutoTrackerSettings.TrackUrLs, handle);
                if (string.IsNullOrWhiteSpace(TrackingItem.Description) || TrackingItem.Description == "-")
                {
                    TrackingItem.Description = AutoTrackerHandler.RemoveStopwatchFromGarlelioTitle(_autoTrackerModel.AppTitle);
                }

                // When URLs are tracked but none could be read, the tab counts as the same
                // activity and TrackingItem falls back to LastTrackedItem.
                if (IsNewTab(_settingsHandler.AutoTrackerSettings.TrackUrLs))
                {
                    return;
                }
            }
            else if (_autoTrackerHandler.CheckIfAppInstalledFromBrowser(TrackingItem, applicationNameFallback))
            {
                TrackingItem = _autoTrackerHandler.GetBrowserExtensionData(TrackingItem);
            }
            else
            {
                TrackingItem.Description = _autoTrackerHandler.GetNonBrowserAppDescription(TrackingItem, _autoTrackerModel.AppTitle, TrackingItem.Name);
            }

            // When the title matches an existing item in another window, the new item keeps its
            // default id. Otherwise it gets a fresh id, so that the LastTrackedItem id comparison
            // treats it as new.
            if (!_autoTrackerHandler.SameTitleDifferentWindow(TrackingItems, _autoTrackerModel.AppTitle))
            {
                TrackingItem.id = IdUtil.GenerateId();
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private void RefreshDetailsBar()
    {
        OnPropertyChanged(nameof(NumberOfEntriesSelected));
        OnPropertyChanged(nameof(TotalSelectedTime));
    }

    private void RefreshStartEndAndDurationTime()
    {
        // When a search filter is active, totals cover only the filtered rows. Otherwise they
        // cover the whole day.
        var filteredItems = AtEntriesGridHandler?.IsFilteringInProgress ?? false ? AtEntriesGridHandler.FilteredItems : null;
        IList<TrackingItem> items = filteredItems != null ? filteredItems : TrackingItems;
        StartTime = _autoTrackerHandler.GetStartTime(items);
        EndTime = _autoTrackerHandler.GetEndTime(items);
        TotalWorking = _autoTrackerHandler.GetTotalTime(items, "-");
    }

    private Task SearchAutoTrackerItemsAsync(string? searchText)
    {
        _ = Task.Run(() =>
        {
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Search Filter", "Autotracker > Search");
        });

        if (string.IsNullOrWhiteSpace(searchText))
        {
            AtEntriesGridHandler.ClearFilter();
        }
        else
        {
            AtEntriesGridHandler.SetFilter(item =>
            {
                if (item is not TrackingItem trackingItem)
                {
                    return false;
                }

                return !string.IsNullOrEmpty(trackingItem.Name) && trackingItem.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                       !string.IsNullOrEmpty(trackingItem.Description) && trackingItem.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                       !string.IsNullOrEmpty(trackingItem.Url) && trackingItem.Url.Contains(searchText, StringComparison.OrdinalIgnoreCase);
            });
        }

        // Suggestions are built only while a filter is applied. Clearing the search empties them.
        AtSearchSuggestions = AtEntriesGridHandler?.IsFilteringInProgress ?? false ?
                              [..AutoTrackerHandler.GetAutoTrackerItemsSearchSuggestions(AtEntriesGridHandler.FilteredItems, searchText)] :
                              [];

        RefreshStartEndAndDurationTime();
        return Task.CompletedTask;
    }

    private void SetWindowWidthAndHeight()
    {
        AutotrackerWindowHeight = _settingsHandler.AutoTrackerSettings.AutoTrackerHeight <= 0 ? 500 : _settingsHandler.AutoTrackerSettings.AutoTrackerHeight;
        AutotrackerWindowWidth = _settingsHandler.AutoTrackerSettings.AutoTrackerWidth <= 0 ? 1300 : _settingsHandler.AutoTrackerSettings.AutoTrackerWidth;
    }

    private void TimeZoneChanged(TimeZoneInfo? newTimeZone)
    {
	    // A null time zone leaves the existing midnight timer as it is.
	    if(newTimeZone == null) return;
        RefreshMidnightSplitTimer();
    }

    partial void OnCurrentSearchTextChanged(string oldValue, string newValue)
    {
        // Reacts only when the text becomes empty through user input. Silent clears set the flag
        // so no extra search runs, and non-empty text is handled by the search command.
        if (_silentSearchTextSet || !string.IsNullOrEmpty(newValue))
        {
            return;
        }

        _ = SearchAutoTrackerItemsAsync(string.Empty);
    }

    #endregion

    #region Properties

    [ObservableProperty]
    private ObservableCollection<string> _atSearchSuggestions;

    [ObservableProperty]
    private string _currentSearchText;

    [ObservableProperty]
    private string _sendingEntriesToServerInfoMessage;

    [ObservableProperty]
    private bool _groupByAppNameAndDescription;

    [ObservableProperty]
    private double _groupDataGridWidth;

    private AtEntriesGridHandler _atEntriesGridHandler;

    public AtEntriesGridHandler AtEntriesGridHandler
    {
        get => _atEntriesGridHandler;
        set
        {
            if (_atEntriesGridHandler != null)
            {
                _atEntriesGridHandler.SelectionChanged -= EntriesGridSelectionChanged;
            }

            _atEntriesGridHandler = value;

            if (value != null)
            {
                _atEntriesGridHandler.SelectionChanged += EntriesGridSelectionChanged;
            }
        }
    }
    public string ATInformationMessage
    {
        get
        {
            var message = LocalizationStrings.ATOnlyYou;
            message = message.EndsWith('.') ? message : message + ".";
            message += Environment.NewLine;
            return SearchDate == default
                   ? message
                   : message + string.Format(LocalizationStrings.RecordsAvailableForXDays,
                                             Math.Clamp(DaysInPast - (int)(TimeZoneUtil.CurrentTimeInAppTimeZone.Date - SearchDate.Date).TotalDays, 0, DaysInPast));
        }
    }

    public IAutoTrackerView? AutoTrackerView { get; set; }

    public double AutotrackerWindowHeight
    {
        get => _autotrackerWindowHeight;
        set
        {
            // A value of 0 or less falls back to 590. SetWindowWidthAndHeight already maps such
            // settings to 500 before it gets here.
            _autotrackerWindowHeight = value > 0 ? value : 590;
            OnPropertyChanged(nameof(AutotrackerWindowHeight));
        }
    }

    public double AutotrackerWindowWidth
    {
        get => _autotrackerWindowWidth;
        set
        {
            // A value of 0 or less falls back to 1150. The constructor passes 1300 in that case.
            _autotrackerWindowWidth = value > 0 ? value : 1150;
            OnPropertyChanged(nameof(AutotrackerWindowWidth));
        }
    }

    public string EndTime
    {
        get => _endTime;
        set => SetProperty(ref _endTime, value);
    }

    public ObservableCollection<GroupedTrackingItem> GroupedTrackingItems
    {
        get => _groupedTrackingItems;
        set
        {
            _groupedTrackingItems = value;
            OnPropertyChanged(nameof(GroupedTrackingItems));
        }
    }

    private GroupViewGridHandler _groupViewGridHandler;

    public GroupViewGridHandler GroupViewGridHandler
    {
        get => _groupViewGridHandler;
        set
        {
            if (_groupViewGridHandler != null)
            {
                _groupViewGridHandler.SelectionChanged -= GroupedEntriesGridSelectionChanged;
            }

            _groupViewGridHandler = value;

            if (value != null)
            {
                _groupViewGridHandler.SelectionChanged += GroupedEntriesGridSelectionChanged;
            }
        }
    }

    /// <summary>
    /// Do not allow to add if none of entries selected.
    /// </summary>
    public bool IsAddOptionEnabled => AtEntriesGridHandler?.SelectedItems is {Count: > 0};

    /// <summary>
    /// Do not allow to delete when none of entries selected or timer is running.
    /// </summary>
    public bool IsDeleteOptionEnabled => !IsStarted && AtEntriesGridHandler?.SelectedItems is {Count: > 0};

    /// <summary>
    /// When the delete button is disabled, then a tooltip with explanation will be shown
    /// when hovering the delete button.
    /// When the delete button is enabled then null can be returned, leaving the tooltip blank.
    /// </summary>
    public string? CannotDeleteTooltip => IsStarted && AtEntriesGridHandler?.SelectedItems is {Count: > 0} ? LocalizationStrings.CannotDeleteRecordWhenTimerIsRunning : null;

    /// <summary>
    /// Language used for the DatePicker in the Autotracker header.
    /// </summary>
    public XmlLanguage DatePickerLanguage => XmlLanguage.GetLanguage(AppCulture.CurrentCulture.Name);

    public bool IsGroupViewVisible
    {
        get => _isGroupViewVisible;
        set => SetIsGroupViewVisible(value);
    }

    /// <summary>
    /// Merge is available only for 2 items and more.
    /// </summary>
    public bool IsMergeOptionEnabled => AtEntriesGridHandler?.SelectedItems is {Count: > 1};

    public bool IsStarted
    {
        get => _isStarted;
        set
        {
            _isStarted = value;
            OnPropertyChanged(nameof(IsStarted));
            _settingsHandler.AutoTrackerSettings.IsStarted = value;
            OnPropertyChanged(nameof(IsDeleteOptionEnabled));
            OnPropertyChanged(nameof(CannotDeleteTooltip));

            if (value)
            {
                // The periodic save follows IsStarted. It persists LastTrackedItem every 180000 ms
                // (3 minutes) while tracking.
                _updateLastTrackedItemTimer?.Start(UpdateLastTrackedItemIntervalMs);
            }
            else
            {
                _updateLastTrackedItemTimer?.Stop();
            }
        }
    }

    public bool IsWindowFullScreen
    {
        get => _isWindowFullScreen;
        set => SetProperty(ref _isWindowFullScreen, value);
    }

    public TrackingItem? LastTrackedItem { get; set; }

    public string NumberOfEntriesSelected
    {
        get
        {
            var selectedCount = AtEntriesGridHandler?.SelectedItems == null ? 0 : AtEntriesGridHandler.SelectedItems.Count;
            return $"{LocalizationStrings.Selected} {selectedCount}/{TotalTrackingItemsCountForSelectedDate}";
        }
    }

    public DateTime SearchDate
    {
        get => _searchDate;
        set => SetSearchDate(value);
    }

    public string SearchDateDisplayText => SearchDate.ToString(DateTimeUtil.GetValidDateFormat(CurrentUser?.settings?.dateFormat), CultureInfo.InvariantCulture);

    public string StartTime
    {
        get => _startTime;
        set
        {
            if (_startTime == value)
            {
                return;
            }

            _startTime = value;
            OnPropertyChanged(nameof(StartTime));
        }
    }

    public TimeTrackerViewModel TimeTrackerViewModel
    {
        get => _timeTrackerViewModel;
        set => SetProperty(ref _timeTrackerViewModel, value);
    }

    public string TotalSelectedTime => _autoTrackerHandler.GetTotalTime(AtEntriesGridHandler?.SelectedItems, "0h 0m");

    public int TotalTrackingItemsCountForSelectedDate => AtEntriesGridHandler?.TotalItemsCount ?? 0;

    public string TotalWorking
    {
        get => _totalTime;
        set => SetProperty(ref _totalTime, value);
    }

    public TrackingItem TrackingItem { get; set; }

    public ConcurrentObservableCollection<TrackingItem> TrackingItems
    {
        get => _trackingItems;
        set
        {
            _trackingItems = value;
            OnPropertyChanged(nameof(TrackingItems));
            OnPropertyChanged(nameof(TrackingItemsAreEmpty));

            RefreshDetailsBar();

            // The live item is only in the list when the list is for today.
            if (SearchDate.Date == TimeZoneUtil.CurrentTimeInAppTimeZone.Date)
            {
                CheckCurrentTrackingItemReference();
            }
        }
    }

    public bool TrackingItemsAreEmpty => !TrackingItems.Any();

    #endregion Properties
}
