/*
 * Code-behind for the auto tracker window. The constructor records an analytics event without
 * waiting for it, sets the calendar's blackout dates, and takes the injected view model or builds
 * one from the same dependencies. It then wires that view model into the timeline, both grid
 * handlers, the DataContext and back to this window. The mouse overrides and the separator's
 * MouseDown handler together drag-resize the group grid, sharing a resizing flag and the last
 * pointer position. Closing the window resets both header checkboxes, disposes the view model,
 * then disposes the view, which unhooks the state handler and drops its references.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using RenraNix.Controls.CustomDataGrid.Controls;
using RenraNix.Controls.CustomDataGrid.Handlers;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers.Interfaces;
using RenraNix.View.Base;
using RenraNix.View.Interfaces;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using HtmlAgilityPack;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.View
{
    /// <summary>
    /// Interaction logic for AutoTrackerView.xaml
    /// </summary>
    public partial class AutoTrackerView : BaseWindow, IDisposable, IAutoTrackerView
    {
        /// <summary>
        /// Built in the constructor around the grids, and disposed in Dispose. Null-conditional
        /// calls there cover the parameterless constructor, which never assigns them.
        /// </summary>
        private readonly AtEntriesGridHandler _mainAtGridSelectionHandler;
        private readonly GroupViewGridHandler _groupedGridSelectionHandler;
        private readonly IDataAnalyticsHandler _dataAnalyticsHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Nullable because Dispose clears it. URL_MouseUp reads its IsOffline flag to decide
        /// whether to add a scheme.
        /// </summary>
        private TimeTrackerViewModel? _timeTrackerViewModel;

        // Variables for group data grid resizing
        private bool _isGroupTableResizing = false;
        /// <summary>
        /// Window-relative pointer position from the previous move event. It is overwritten on each
        /// move, so each width change uses only the movement since the last event.
        /// </summary>
        private Point _groupTableInitialMousePosition;

        protected override GarlelioWindowEnum RenraNixEnum { get => GarlelioWindowEnum.AUTO_TRACKER; }

        /// <summary>
        /// Fields used by DefineBlackOutDaysForCalendar must be set first, so the order of the
        /// first statements matters.
        /// </summary>
        public AutoTrackerView(TimeTrackerViewModel timeTrackerViewModel, AutoTrackerViewModel autoTrackerViewModel, ISettingsHandler settingsHandler,
            IAutoTrackerDataBaseHandler autoTrackerDataBaseHandler, IAutoTrackerHandler autoTrackerHandler, IAutoLoggingHandler autoLoggingHandler,
            IDetailsWindowHandler detailsWindowHandler, IDataAnalyticsHandler dataAnalyticsHandler, IDispatcherWrapper dispatcherWrapper)
        {
            InitializeComponent();

            _dataAnalyticsHandler = dataAnalyticsHandler;
            _dispatcherWrapper = dispatcherWrapper;
            // Runs on the thread pool and is not awaited, so opening the window does not wait on
            // analytics.
            Task.Run(() => dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Open Autotracker", "Garlelio > Open Autotracker"));
            _timeTrackerViewModel = timeTrackerViewModel;
            // Must come after _dispatcherWrapper is assigned, because the method calls through it.
            DefineBlackOutDaysForCalendar();
			// The null-conditional skips a null injected model. The block below then builds a
			// replacement, and that new instance does not receive this call.
			autoTrackerViewModel?.SetTodayDate();
            ViewModel = autoTrackerViewModel;

            if (ViewModel == null)
            {
                // Fallback view model built from the same dependencies the constructor received.
                AutoTrackerViewModel autoTrackerViewModelLocal = new AutoTrackerViewModel(timeTrackerViewModel, settingsHandler, dispatcherWrapper,
                    autoTrackerDataBaseHandler, autoTrackerHandler, autoLoggingHandler, detailsWindowHandler, dataAnalyticsHandler);

                ViewModel = autoTrackerViewModelLocal;
            }

            // The timeline and both grid handlers get the view model that was actually kept,
            // injected or created; each grid passes its row clicks to its handler.
            AtTimelineControl.AutoTrackerViewModel = AutoTrackerViewModel;
            _mainAtGridSelectionHandler = new AtEntriesGridHandler(AutoTrackerViewModel, AtEntriesGrid);
            _groupedGridSelectionHandler = new GroupViewGridHandler(AutoTrackerViewModel, AtGroupingGrid, settingsHandler);
            AtEntriesGrid.GridHandler = _mainAtGridSelectionHandler;
            AtGroupingGrid.GridHandler = _groupedGridSelectionHandler;

            // Bindings in the XAML resolve against the view model, and the view model gets a
            // back-reference to this window.
            DataContext = AutoTrackerViewModel;
            AutoTrackerViewModel.AutoTrackerView = this;
            // Removed again in Dispose.
            StateChanged += OnStateChanged;
        }

        /// <summary>
        /// Parameterless constructor that only loads the XAML and swallows any exception. Every
        /// injected field stays null.
        /// </summary>
        internal AutoTrackerView()
        {
            try
            {
                InitializeComponent();
            }
            catch { }
        }

        /// <summary>
        /// The "as" cast returns null when ViewModel is another type, or after Dispose sets it to
        /// null.
        /// </summary>
        public AutoTrackerViewModel AutoTrackerViewModel
        {
            get => ViewModel as AutoTrackerViewModel;
        }

        public void ClearColumnSorting()
        {
            AtEntriesGrid.ClearColumnSorting();
        }

        /// <summary>
        /// Posted through the dispatcher wrapper, so it can be called from any thread. Clearing
        /// first makes repeated calls replace the ranges rather than add to them.
        /// </summary>
        public void DefineBlackOutDaysForCalendar()
        {
            _dispatcherWrapper.InvokeAsync(this, () =>
            {
                // we want to only allow entries from the last 45 days till todays date
                Calendar.BlackoutDates.Clear();
                // With today as day D, this blocks everything up to D-46 and the line below blocks
                // D+1 onward. That leaves D-45 through D selectable.
                Calendar.BlackoutDates.Add(new System.Windows.Controls.CalendarDateRange(DateTime.MinValue, TimeZoneUtil.CurrentTimeInAppTimeZone.AddDays(-46)));
                Calendar.BlackoutDates.Add(new System.Windows.Controls.CalendarDateRange(TimeZoneUtil.CurrentTimeInAppTimeZone.AddDays(+1), DateTime.MaxValue));
            });
        }

        /// <summary>
        /// Unsubscribing StateChanged stops OnStateChanged from reading AutoTrackerViewModel after
        /// ViewModel is set to null below.
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
            _timeTrackerViewModel = null;
            _mainAtGridSelectionHandler?.Dispose();
            _groupedGridSelectionHandler?.Dispose();
            StateChanged -= OnStateChanged;
            ViewModel = null;
            AtTimelineControl?.Dispose();
        }

        /// <summary>
        /// Dragging moves the group grid's width opposite to the pointer. Example: width 400 and a
        /// 30px move right gives 370. In a 1000px-wide window the width is clamped to the 260–740
        /// range. Below 520px of window width the lower bound wins, so the width is 260.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The user is not dragging the border or the mouse moved outside the window
            if (_isGroupTableResizing == false)
            {
                return;
            }

            Point position = e.GetPosition(this);
            double deltaHorizontal = position.X - _groupTableInitialMousePosition.X;

            // Calculate the new width for the table
            AutoTrackerViewModel.GroupDataGridWidth -= deltaHorizontal;
            // Ensure the widths are within the limits
            AutoTrackerViewModel.GroupDataGridWidth = Math.Max(260, Math.Min(this.GetValidWidth() - 260, AutoTrackerViewModel.GroupDataGridWidth));

            // Update the mouse position for the next calculation
            _groupTableInitialMousePosition = position;
        }

        /// <summary>
        /// Releasing the left button anywhere over the window ends a drag started on the separator.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Released)
            {
                _isGroupTableResizing = false;
            }
        }

        /// <summary>
        /// Leaving the window also ends the drag, so moves after the pointer returns do not resize.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _isGroupTableResizing = false;
        }
        /// <summary>
        /// Only Maximized counts as full screen; Normal and Minimized both set false.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs args)
        {
            AutoTrackerViewModel.IsWindowFullScreen = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Re-evaluates the options bar each time the context menu opens.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            AutoTrackerViewModel.RefreshOptionsBar();
        }

        /// <summary>
        /// Delete and Backspace both start a bulk delete of the view model's selection. Handling
        /// KeyUp fires once per key release.
        /// </summary>
        private async void DataGrid_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Delete == e.Key || Key.Back == e.Key)
            {
                await AutoTrackerViewModel.BulkDeleteAsync();
            }
        }
        /// <summary>
        /// Opens the clicked URL cell's text. Right clicks are ignored, as is the "-" cell text.
        /// </summary>
        private void URL_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null || e.ChangedButton == MouseButton.Right || textBlock.Text.Equals("-")) { return; }

            string url = textBlock.Text;
            try
            {
                if (!_timeTrackerViewModel.IsOffline && !String.IsNullOrEmpty(textBlock.Text) && !(textBlock.Text.StartsWith("http")))
                {
                    url = @"https://" + textBlock.Text;
                }

                // UseShellExecute hands the string to the system's default handler. Any failure is
                // logged rather than thrown.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception exc)
            {
                GarlelioLogger.AddError(exc);
            }
        }

        /// <summary>
        /// The header checkboxes are reset while the handlers are still alive, and the view model
        /// is disposed before Dispose nulls ViewModel. Errors are logged so closing never throws.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                _mainAtGridSelectionHandler.HeaderCheckBoxState = false;
                _groupedGridSelectionHandler.HeaderCheckBoxState = false;
                AutoTrackerViewModel?.Dispose();
                Dispose();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        /// <summary>
        /// Analytics only; not awaited, so hovering never blocks the UI.
        /// </summary>
        private void AtTimelineControl_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Task.Run(() => _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Timeline Hover", "Timeline > Hover"));
        }

        /// <summary>
        /// Analytics only, sent each time the calendar popup opens.
        /// </summary>
        private void Calendar_OnCalendarOpened(object sender, RoutedEventArgs e)
        {
            Task.Run(() => _dataAnalyticsHandler.SaveSingleDataAnalytics("Autotracker", "Calendar Select", "Calendar > Open > Select Date"));
        }

        /// <summary>
        /// Only a left-button press starts a resize. The press position becomes the reference for
        /// the first OnMouseMove delta.
        /// </summary>
        private void TablesSeparator_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e is not { ChangedButton: MouseButton.Left, ButtonState: MouseButtonState.Pressed })
            {
                return;
            }

            _isGroupTableResizing = true;
            _groupTableInitialMousePosition = e.GetPosition(this);
        }
    }
}
