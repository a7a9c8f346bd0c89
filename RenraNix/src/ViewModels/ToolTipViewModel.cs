/*
 * Supplies the tooltip for the running timer: the current entry's elapsed time and today's running
 * total. Today's total from stored entries is computed once, at construction. Each
 * TimerTimeChanged tick adds the current elapsed time to that fixed base. Dispose removes the
 * event subscription; until it is called, the tracker view model keeps a reference to this one.
 */
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Concurrent;
using System.Windows;
using InputBinding = System.Windows.Input.InputBinding;
using RenraNix.Localization;
using Garlelio.Shared.Handlers.Interfaces;
using RenraNix.Helpers;
using CommandBinding = System.Windows.Input.CommandBinding;

namespace RenraNix.ViewModels;

public partial class ToolTipViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Fixed at construction, so entries saved later do not change this base.
    /// </summary>
    private readonly TimeSpan _todayTotalSpan;
    private readonly ILocalDataHandler _localDataHandler;

    [ObservableProperty]
    private string _entryTime;

    [ObservableProperty]
    private string _todayTotal;

    /// <summary>
    /// Falls back to the localized placeholder when there is no description, and strips newlines so
    /// the tooltip shows a single line.
    /// </summary>
    public string Description => string.IsNullOrEmpty(TimeTrackerViewModel.CurrentTimeEntry?.description)
                                            ? LocalizationStrings.AddDescription
                                            : TimeTrackerViewModel.CurrentTimeEntry.description.RemoveNewLines();

    public Visibility IsStarted => TimeTrackerViewModel.IsStarted
                                       ? Visibility.Visible
                                       : Visibility.Collapsed;

    public ToolTipViewModel(TimeTrackerViewModel timeTrackerViewModel, ILocalDataHandler localDataHandler)
    {
        TimeTrackerViewModel = timeTrackerViewModel;
        _localDataHandler = localDataHandler;
        _todayTotalSpan = DateTimeUtil.GetTodayTotalTimeSpan(_localDataHandler.DataContainer.Data.timeEntriesList, DateTime.UtcNow, false);

        // The initial values are set before subscribing, so the tooltip shows a time before the
        // first tick. CurrentTimeEntry must be non-null here.
        var defaultTime = TimeTrackerViewModel.CurrentTimeEntry.GetDuration();
        var defaultTimeFormatted = DateTimeUtil.FormatTimeSpan(defaultTime, DurationFormat, NumberFormat);

        UpdateEntryTime(defaultTime, defaultTimeFormatted);
        TimeTrackerViewModel.TimerTimeChanged += UpdateEntryTime;
    }


    public TimeTrackerViewModel TimeTrackerViewModel { get; set; }

    public void Dispose()
    {
        TimeTrackerViewModel.TimerTimeChanged -= UpdateEntryTime;
    }

    private void UpdateEntryTime(TimeSpan time, string displayTime)
    {
        EntryTime = displayTime;
        // For example, a base of 2 hours plus a tick reporting 15 minutes formats as 2 hours 15
        // minutes.
        TodayTotal = DateTimeUtil.FormatTimeSpan(_todayTotalSpan.Add(time), DurationFormat, NumberFormat);
    }
}
