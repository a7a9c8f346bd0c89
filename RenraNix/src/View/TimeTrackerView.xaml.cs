/*
 * Code-behind for the main time-tracking window. It positions the window from saved settings,
 * builds the workspace submenu grouped by organization, manages the tray icon and a hover tooltip
 * window, and hides the window on close unless Exit has run. The constructor starts
 * InitializeDashboardAsync without awaiting it. That method completes _initDashboardTCS in its
 * finally block, and the background task started in InitializeAsync waits on that source before
 * checking account verification and clearing the startup flags. The tooltip alternates between
 * TrayIcon_TrayMouseMove, which opens it and unsubscribes itself, and ClearTooltipWindow, which
 * closes it and resubscribes; the _tooltipTimer callback decides when to close it.
 */
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Base;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;
using H.NotifyIcon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using RenraNix.Controls.Snackbar;
using Microsoft.Win32;
using RenraNix.ViewModels.Base;
using System.Windows.Threading;
using System.Net.Http;
using RenraNix.Extensions;
using Task = System.Threading.Tasks.Task;

namespace RenraNix.View
{
    public partial class TimeTrackerView : BaseWindow
    {
        /// <summary>
        /// Set to true again at the start of InitializeAsync, and set to false only by the
        /// background task there once the dashboard has finished loading or failed.
        /// </summary>
        public bool IsLoading { get; private set; } = true;

        /// <summary>
        /// Casts the base ViewModel and yields null when the view model is of another type, which
        /// Window_StateChanged and TrayIcon_TrayMouseMove check for.
        /// </summary>
        private TimeTrackerViewModel TimeTrackerViewModel
        {
            get => ViewModel as TimeTrackerViewModel;
        }
        protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.TIME_TRACKING;

        /// <summary>
        /// Completed in the finally of InitializeDashboardAsync whether that method succeeds,
        /// throws or returns early, so the waiting task in InitializeAsync is released in each
        /// case.
        /// </summary>
        private readonly TaskCompletionSource _initDashboardTCS = new();

        private readonly IShortcutsHandler _shortcutsHandler;

        private readonly ISettingsHandler _settingsHandler;

        /// <summary>
        /// Calls ToolTipTimer_Elapsed while the tray tooltip is shown; it is started by
        /// TrayIcon_TrayMouseMove and stopped by ClearTooltipWindow.
        /// </summary>
        private readonly IAppTimer _tooltipTimer;
        private readonly ILocalDataHandler _localDataHandler;

        /// <summary>
        /// Set only by Exit; while it is false, the Closing handler cancels the close and hides the
        /// window instead.
        /// </summary>
        private bool _appExited;

        /// <summary>
        /// Cursor position recorded on the last tray mouse move; ToolTipTimer_Elapsed measures how
        /// far the cursor has drifted from it.
        /// </summary>
        private Point _currentMouse;

        /// <summary>
        /// Set while a tray tooltip window is open; TrayIcon_TrayMouseMove refuses to open another
        /// one while it is non-null.
        /// </summary>
        private TooltipView _customTooltip;

        /// <summary>
        /// Lets InitializeDashboardAsync run its loading steps only once; it is cleared only after
        /// every step succeeds, so a failed start leaves it true.
        /// </summary>
        private bool _firstTime = true;

        /// <summary>
        /// Details window that follows this window while the title bar is held with the left
        /// button; it is set on press and cleared on release.
        /// </summary>
        private DetailsView _currentActiveDetailsView;

        /// <summary>
        /// Tracks focus of the description combo box, so that Window_Deactivated saves the
        /// description only when the user left the window while editing it.
        /// </summary>
        private bool _descriptionComboBoxHasKeyboardFocus;

        public TimeTrackerView(ITimeTrackerViewModel viewModel, ISettingsHandler settingsHandler, IShortcutsHandler shortcutsHandler, ILocalDataHandler localDataHandler) : base(viewModel)
        {
            _localDataHandler = localDataHandler;
            // Binds the tooltip callback before any tray event can start the timer.
            _tooltipTimer = new AppTimer(ToolTipTimer_Elapsed, null, 100);
            _settingsHandler = settingsHandler;
            _shortcutsHandler = shortcutsHandler;

            InitializeComponent();
            // The combo box calls back into the view model's search through this delegate.
            descriptionComboBox.PerformSearchMethod = SearchForTimeEntriesAsync;

            viewModel.DurationTimePickerHandler = new DurationTimePickerHandler(TbDuration);

            // Fire-and-forget: loading runs without blocking the constructor, and completion is
            // signalled through _initDashboardTCS rather than through this task.
            _ = InitializeDashboardAsync();
        }

        /// <summary>
        /// Builds the window with no view model or handlers, and swallows any failure in
        /// InitializeComponent; the handler fields stay null on this instance.
        /// </summary>
        internal TimeTrackerView(bool testingPurposes)
        {
            try
            {
                InitializeComponent();
            } catch{}
        }

        /// <summary>
        /// Rebuilds the workspace submenu on the UI thread: one header item per organization that
        /// has workspaces, its workspaces below it, then a separator. Old items are cleared first,
        /// so a null or empty list leaves the menu empty.
        /// </summary>
        public async Task SetWorkspacesInSubmenuAsync(List<Workspace> workspaces)
        {
            await App.DispatcherWrapper.InvokeAsync(this, () =>
            {
                try
                {
                    WorkspacesMenuItem.Items?.Clear();
                    if (workspaces == null || workspaces.Count == 0)
                    {
                        return;
                    }

                    // Organizations come from the user's membership, not from the workspaces
                    // argument; that argument only decides whether the menu is built at all.
                    var cakeOrganizations = TimeTrackerViewModel.UserMembership?.cakeOrganizations;
                    if (cakeOrganizations == null || cakeOrganizations.Length == 0)
                    { 
                        return;
                    }

                    foreach (var organization in cakeOrganizations)
                    {
                        // Workspaces are matched to the organization by cakeOrganizationId, and an
                        // organization with no matches gets no header or separator.
                        var orgWorkspaces = TimeTrackerViewModel.UserMembership?.workspaceDetails.Where(
                            x => x.cakeOrganizationId == organization.cakeOrganizationId);

                        if (orgWorkspaces is null || !orgWorkspaces.Any()) continue;

                        WorkspacesMenuItem.Items?.Add(new MenuItem
                        {
                            Style = (Style)Application.Current.Resources["WorkspaceHeaderMenuItemStyle"],
                            Header = organization.cakeOrganizationName
                        });

                        foreach (var workspace in orgWorkspaces)
                        {
                            // Only workspaces whose status is ACTIVE are enabled; selecting one
                            // runs ChangeWorkspaceCommand with that workspace id.
                            var menuItem = new MenuItem
                            {
                                IsEnabled = workspace.workspaceDetail?.workspaceStatus == "ACTIVE",
                                Header = workspace.workspaceDetail.workspaceName,
                                CommandParameter = workspace?.workspaceDetail?.workspaceId,
                                Command = TimeTrackerViewModel.ChangeWorkspaceCommand,
                                Style = (Style)Application.Current.Resources["WorkspaceMenuItemStyle"]
                            };

                            // For a disabled entry, the matching workspace in the view model's
                            // list supplies the reason shown as a tooltip, when it has a non-blank
                            // one.
                            if (!menuItem.IsEnabled)
                            {
                                var myWorkspace = TimeTrackerViewModel.Workspaces?
                                    .FirstOrDefault(x => x.id == workspace.workspaceDetail?.workspaceId);
                                if (!string.IsNullOrWhiteSpace(myWorkspace?.reason))
                                {
                                    menuItem.ToolTip = myWorkspace.reason;
                                }
                            }

                            WorkspacesMenuItem.Items?.Add(menuItem);
                        }

                        WorkspacesMenuItem.Items?.Add(new Separator());
                    }
                }
                catch (Exception e)
                {
                    GarlelioLogger.AddError(e);
                }
            });

        }

        /// <summary>
        /// Applies the saved size, then the saved location; when either coordinate is missing, it
        /// centres the window on the primary work area instead. It then clamps the position into
        /// the virtual screen and shows and activates the window.
        /// </summary>
        public void SetSizeAndPositionOnStartup()
        {
            App.DispatcherWrapper.Invoke(this, () =>
            {
                try
                {
                    Height = _settingsHandler.GeneralSettings.GetValidHeight();
                    Width = _settingsHandler.GeneralSettings.GetValidWidth();

                    double x, y;
                    if (_settingsHandler.GeneralSettings.AppLocationX != null && _settingsHandler.GeneralSettings.AppLocationY != null)
                    {
                        x = _settingsHandler.GeneralSettings.AppLocationX.Value;
                        y = _settingsHandler.GeneralSettings.AppLocationY.Value;
                    }
                    else
                    {
                        var primaryMonitorArea = SystemParameters.WorkArea;
                        // Example: a work area at left 0 and 1920 wide with a window 400 wide
                        // gives x = 0 + (1920 - 400) / 2 = 760.
                        x = primaryMonitorArea.Left + (primaryMonitorArea.Width - Width) / 2;
                        y = primaryMonitorArea.Top + (primaryMonitorArea.Height - Height) / 2;
                    }

                    // With a negative VirtualScreenLeft, the upper bound equals the right edge of
                    // the virtual screen minus the window width; for example, left -1920, width
                    // 3840 and window 400 give the range -1920 to 1520.
                    Left = Math.Clamp(x, SystemParameters.VirtualScreenLeft,
                                             SystemParameters.VirtualScreenWidth - Math.Abs(SystemParameters.VirtualScreenLeft) - Width);

                    Top = Math.Clamp(y, SystemParameters.VirtualScreenTop,
                                                              SystemParameters.VirtualScreenHeight - Math.Abs(SystemParameters.VirtualScreenTop) - Height);

                    Show();
                    Activate();
                }
                catch (Exception ex) { GarlelioLogger.AddError(ex); }

            });
        }

        /// <summary>
        /// Once the cursor is more than 16 units from the position recorded on the last tray move,
        /// the tooltip close is dispatched to the UI thread.
        /// </summary>
        private void ToolTipTimer_Elapsed(object state)
        {
            var distance = Point.Subtract(MouseHelper.GetCursorPosition(), _currentMouse).Length;
            if (distance > 16)
            {
                App.DispatcherWrapper.InvokeAsync(this, ClearTooltipWindow);
            }
        }

        /// <summary>
        /// Opens the tray tooltip only while tracking is started, no tooltip or context menu is
        /// open and the timer is idle. The cursor is recorded before those checks, so it is
        /// refreshed on every move, even when no tooltip opens.
        /// </summary>
        private void TrayIcon_TrayMouseMove(object sender, RoutedEventArgs e)
        {
            if (TrayIcon?.ContextMenu == null)
            {
                return;
            }

            if (TimeTrackerViewModel == null)
            {
                return;
            }

            _currentMouse = MouseHelper.GetCursorPosition();

            if (!TimeTrackerViewModel.IsStarted || _customTooltip != null ||
                TrayIcon.ContextMenu.IsOpen || _tooltipTimer.IsRunning)
            {
                return;
            }

            _customTooltip = new TooltipView(new ToolTipViewModel(TimeTrackerViewModel, _localDataHandler));
            _customTooltip.Show();
            _tooltipTimer.Start(100);
            // Unsubscribing keeps further move events from reaching this handler until
            // ClearTooltipWindow subscribes it again.
            TrayIcon.TrayMouseMove -= TrayIcon_TrayMouseMove;
        }

        /// <summary>
        /// Removes the window icon once the native window handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Reverses TrayIcon_TrayMouseMove: closes the tooltip, stops the timer and resubscribes
        /// the move handler; it does nothing when no tooltip is open.
        /// </summary>
        private void ClearTooltipWindow()
        {
            try
            {
                if (_customTooltip == null)
                {
                    return;
                }

                _customTooltip.Close();
                _customTooltip = null;
                _tooltipTimer.Stop();

                if (TrayIcon != null)
                {
                    TrayIcon.TrayMouseMove += TrayIcon_TrayMouseMove;
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        private async Task CloseButtonClickAsync()
        {
            // Passes the editor windows together with this window to the shared close helper.
            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.AUTO_TRACKER, GarlelioWindowEnum.TASK_EDITOR, GarlelioWindowEnum.PROJECT_EDITOR, GarlelioWindowEnum.TIME_TRACKING);
        }

        private async void ComboBoxDescription_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The flag is cleared before the await, so a deactivation during the view model call
            // does not start a second description save.
            _descriptionComboBoxHasKeyboardFocus = false;
            await TimeTrackerViewModel.ComboBoxDescriptionPreviewLostKeyboardFocus(sender, e);
        }

        private void ComboBoxDescription_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _descriptionComboBoxHasKeyboardFocus = true;
        }

        private async void DetailsTextOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            await TimeTrackerViewModel.OnDetailsClickedAsync();
        }

        private async void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            await TimeTrackerViewModel.RedirectionHandler.RedirectToGarlelioAsync("/tracker", ViewModelBase.Jwt, ViewModelBase.Boot, ViewModelBase.DomainInfo?.SubdomainName);
        }

        /// <summary>
        /// Opens the payment section of the subscription page through the shell, so the default
        /// handler for the address is used.
        /// </summary>
        private void PaymentClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var procStartInfo = new ProcessStartInfo
            {
                FileName = $"{ViewModelBase.Boot.Frontend}/subscription#payment",
                UseShellExecute = true
            };
            Process.Start(procStartInfo);
        }

        private async Task SearchForTimeEntriesAsync(string searchText)
        {
            await TimeTrackerViewModel.SearchForTimeEntriesAsync(searchText);
        }

        private async void SendVerificationEmail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            await TimeTrackerViewModel.AccountVerificationHandler.SendVerificationEmail();
        }

        #region Functions

        /// <summary>
        /// Posts the tray icon teardown to the UI thread, skipping it when the icon is null or
        /// already disposed. Nulling the field afterwards makes the later null checks in the tray
        /// handlers skip it.
        /// </summary>
        public void CleanTrayIcon()
        {
            try
            {
                App.DispatcherWrapper.InvokeAsync(this, () =>
                {
                    if (TrayIcon is not { IsDisposed: false })
                    {
                        return;
                    }

                    TrayIcon.Icon = null;
                    TrayIcon.IconSource = null;
                    TrayIcon.Dispose();
                    TrayIcon = null;
                });
            }
            catch (Exception exception)
            {
                GarlelioLogger.AddError(exception);
            }
        }

        /// <summary>
        /// Reads position and size on the UI thread and falls back to 400x700 at (100, 100) if
        /// reading fails. Width below 400 is raised to 400 and height below 500 to 500; for
        /// example, 350x480 becomes 400x500.
        /// </summary>
        public Tuple<System.Drawing.Size, System.Drawing.Point> GetCurrentAppSizeAndLocation()
        {
            var size = new System.Drawing.Size(400, 700);
            var location = new System.Drawing.Point(100, 100);
            App.DispatcherWrapper.Invoke(this, () =>
            {
                try
                {
                    location = new System.Drawing.Point((int) Left, (int) Top);
                    size = new System.Drawing.Size(Width > 400 ? (int) Width : 400, Height > 500 ? (int) Height : 500);
                }
                catch
                {
                    // ignored
                }
            });

            return new Tuple<System.Drawing.Size, System.Drawing.Point>(size, location);
        }

        #endregion

        #region Events

        /// <summary>
        /// Unless Exit has run, the close is cancelled and the window hidden, which keeps the app
        /// running in the tray; local-only shortcuts are disabled while it is hidden.
        /// </summary>
        public void TimeTrackerView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_appExited)
            {
                return;
            }
            _shortcutsHandler?.DisableShortcuts(ShortcutsGroup.LOCAL_ONLY);
            Hide();
            e.Cancel = true;
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Wires the view model to this window on the UI thread, then finishes startup in a
        /// background task that first waits for InitializeDashboardAsync.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            TimeTrackerViewModel.IsBusy = true;
            IsLoading = true;
            App.DispatcherWrapper.Invoke(this, () =>
            {
                TimeTrackerViewModel.EntriesStackPanel = pnlEntries;
                // The view model triggers a real shutdown through this delegate.
                TimeTrackerViewModel.ExitApplication = Exit;
                TimeTrackerViewModel.StartedChanged += StartedChanged;
                // Application exit disposes the tray icon through CleanTrayIcon.
                Application.Current.Exit += Current_Exit;
                if (TrayIcon != null)
                {
                    TrayIcon.TrayMouseMove += TrayIcon_TrayMouseMove;
                }
            });

            _ = Task.Run(async () =>
            {
                // Wait for InitializeDashboardAsync to finish executing.
                await _initDashboardTCS.Task;

                // Account verification runs only after the dashboard data has loaded or failed to
                // load.
                await TimeTrackerViewModel.AccountVerificationHandler.CheckIfAccountIsVerifiedAsync();
                if (TimeTrackerViewModel.IsAccountNotVerifiedError)
                {
                    TimeTrackerViewModel.AccountVerificationHandler.ShowAccountVerificationModal(null);
                    TimeTrackerViewModel.IsAccountNotVerifiedError = false;
                }

                GarlelioLogger.AddInfo("App started.");
                IsLoading = false;
                TimeTrackerViewModel.AppStartingUp = false;
                TimeTrackerViewModel.RefreshTimeZoneMismatchErrorVisibility();
                TimeTrackerViewModel.IsBusy = false;
                // Releases anything awaiting the end of startup, after the loading, startup and
                // busy flags have been cleared.
                TimeTrackerViewModel.AppStartingUpTCS?.TrySetResult();
            });
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            CleanTrayIcon();
        }

        /// <summary>
        /// Sets _appExited first, so that the Closing handler no longer cancels the close once
        /// shutdown begins.
        /// </summary>
        private void Exit()
        {
            _appExited = true;
            TimeTrackerViewModel.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs the view model's start, entity loading, update-handler setup and entry rendering
        /// once. On any failure it logs a critical error and logs the user out. With
        /// ConfigureAwait(false), the later steps may run off the UI thread.
        /// </summary>
        private async Task InitializeDashboardAsync()
        {
            try
            {
                if (!_firstTime)
                {
                    return;
                }

                await TimeTrackerViewModel.StartGarlelioAppAsync().ConfigureAwait(false);
                await TimeTrackerViewModel.LoadEntitiesAsync().ConfigureAwait(false);
                TimeTrackerViewModel.InitAppUpdateHandler();
                TimeTrackerViewModel?.RenderEntries();


                _firstTime = false;
            }
            catch(Exception e)
            {
                GarlelioLogger.AddCritical(e, $"Garlelio is failed to start. There is a problem of retrieving data from the server. Please contact our support team.");
                await TimeTrackerViewModel.LogoutUserAsync(null, "InitializeDashboardAsync");
            }
            finally
            {
                _initDashboardTCS.TrySetResult();
            }
        }

        #endregion

        /// <summary>
        /// Switches the tray icon image between its running and stopped forms on the UI thread
        /// whenever the view model reports a change.
        /// </summary>
        private void StartedChanged(bool isStarted)
        {

            App.DispatcherWrapper.InvokeAsync(this, () =>
           {
               if (TrayIcon == null)
               {
                   return;
               }

               TrayIcon.IconSource = Accessories.GetIconTray(isStarted);
           });
        }

        // Event handler for when the tray is left-clicked.
        private async void TrayIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
        }

        /// <summary>
        /// When clicking outside the dashboard, the focus still remains in the dashboard and this handler takes care of that.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            pnlEntries.Focus();
        }

        /// <summary>
        /// Unless the complete dashboard is shown, a click on the border moves focus to the first
        /// visible child of the action button grid, in child order.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (TimeTrackerViewModel.CompleteDashboardVisible)
            {
                return;
            }
            Focus();
            foreach (var child in actionButtonsGrid.Children)
            {
                if (child is not UIElement uiElement || !uiElement.IsVisible)
                {
                    continue;
                }
                uiElement.Focus();
                break;
            }
        }

        private async void TbDuration_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            await TimeTrackerViewModel.OnDurationKeyUpAsync(e.Key);
        }

        private void UpdateAppVersionMouseup(object sender, MouseButtonEventArgs e)
        {
            TimeTrackerViewModel.UpdateApp();
        }

        private void ChangeTimeZoneMouseUp(object sender, MouseButtonEventArgs e)
        {
            TimeTrackerViewModel.ChangeTimeZoneCommand.Execute(null);
        }

        #region Shortcuts events

        /// <summary>
        /// Enables every shortcut group when the window gains focus, undoing the local-only disable
        /// done when the window is hidden.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            _shortcutsHandler?.EnableShortcuts(ShortcutsGroup.ALL_SHORTCUTS);
        }

        /// <summary>
        /// Leaving the window while the description combo box has focus saves the pending
        /// description.
        /// </summary>
        private async void Window_Deactivated(object sender, EventArgs e)
        {
            if (!_descriptionComboBoxHasKeyboardFocus)
            {
                return;
            }
            await TimeTrackerViewModel.TryUpdateDescriptionAsync();
        }

        #endregion

        /// <summary>
        /// Moves the details window along with this window while a title-bar press is in progress.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            _currentActiveDetailsView?.UpdateWindowLocation(this, null);
        }

        private void CustomTitleBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Captured only while the left button is down, at the start of a title-bar drag.
                _currentActiveDetailsView = GarlelioWindow.DetailsWindow;
            }
        }

        private void CustomTitleBar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _currentActiveDetailsView = null;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (TimeTrackerViewModel == null)
            {
                return;
            }
            // A margin of 5 applies when the window is maximized and none otherwise.
            TimeTrackerViewModel.MainGridMargin = WindowState == WindowState.Maximized ? new Thickness(5) : new Thickness(0);
        }
    }
}
