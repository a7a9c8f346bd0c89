/*
 * Finds, closes, restores, shows, hides and positions the application's WPF windows. UI work is
 * sent through App.DispatcherWrapper onto the window's or the application's dispatcher, so callers
 * on other threads can use these methods. Windows are located by type in
 * Application.Current.Windows, either directly or through a GarlelioWindowEnum-to-view mapping. A
 * window counts as modal when a private WPF field marks it as shown as a dialog, and closing a
 * window first closes the modals it owns. Info modals are queued behind a semaphore and poll until
 * loading and other modals clear, while the forced variant closes other windows instead of
 * waiting.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.View;
using RenraNix.View.EntityEditors;
using RenraNix.View.Modals;
using RenraNix.ViewModels;
using Application = System.Windows.Application;
using Task = System.Threading.Tasks.Task;

namespace RenraNix.Helpers
{
    public static class GarlelioWindow
    {
        /// <summary>
        /// Lets only one caller at a time poll in WaitWhileAnyModalIsActive; later callers wait
        /// their turn and then re-check.
        /// </summary>
        private static readonly SemaphoreSlim _activeModalSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Serializes OpenNewInfoModalSafeAsync so queued info modals open one after another; it is
        /// released in a finally even when opening fails.
        /// </summary>
        private static readonly SemaphoreSlim _newDialogWaitingSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Each of these properties queries the open windows afresh through GetWindowOfType on
        /// every read and yields null when no window of that type is open.
        /// </summary>
        public static AccountVerificationModal AccountVerificationModal
            => GetWindowOfType<AccountVerificationModal>();

        /// <summary>
        /// Set by the auto-tracker settings window while it is open.
        /// </summary>
        public static AutoTrackerSettingsView AutoTrackerSettingsView { get; set; }

        public static AutoTrackerView AutotrackerWindow
            => GetWindowOfType<AutoTrackerView>();

        public static DetailsView DetailsWindow
            => GetWindowOfType<DetailsView>();

        public static IdleView IdleDetectionWindow
            => GetWindowOfType<IdleView>();

        public static LoginView LoginWindow
            => GetWindowOfType<LoginView>();

        public static PreferencesView PreferenceWindow
            => GetWindowOfType<PreferencesView>();

        public static SelfHostedLoginView SelfHostedLoginWindow
            => GetWindowOfType<SelfHostedLoginView>();

        public static SubdomainLoginView SubDomainLoginWindow
            => GetWindowOfType<SubdomainLoginView>();

        public static TimeTrackerView TimeTrackerWindow
            => GetWindowOfType<TimeTrackerView>();

        public static WorkspaceLockedModal WorkspaceLockedModal
            => GetWindowOfType<WorkspaceLockedModal>();

        public static FeedbackModal FeedbackModal
            => GetWindowOfType<FeedbackModal>();

        public static SurveyModal SurveyModal
            => GetWindowOfType<SurveyModal>();

        /// <summary>
        /// Fire-and-forget wrapper: the returned task is discarded, so a failure while closing
        /// never reaches the caller.
        /// </summary>
        public static void CloseWindowSafe(Window window) => _ = CloseWindowSafeAsync(window);

        /// <summary>
        /// A null window completes immediately; otherwise the close, including its owned modals,
        /// runs on the window's own dispatcher.
        /// </summary>
        public static System.Threading.Tasks.Task CloseWindowSafeAsync(Window window, DispatcherCallData dispatcherData = null)
        {
            if (window == null)
            {
                return Task.CompletedTask;
            }

            return App.DispatcherWrapper.InvokeAsync(
                window,
                () => CloseWindowInternally(window),
                dispatcherData
                );
        }

        /// <summary>
        /// Closes every window that currently reports IsModal, whatever its owner; non-modal
        /// windows stay open.
        /// </summary>
        public static System.Threading.Tasks.Task CloseAllModalsAsync(DispatcherCallData dispatcherData = null)
        {
            return App.DispatcherWrapper.InvokeAsync(
                Application.Current,
                () =>
                {
                    try
                    {
                        //if an error happens means that no modals are opened, ignore exception
                        var ownerRelatedModals = Application.Current.Windows.OfType<Window>();
                        foreach (Window modalWindow in ownerRelatedModals)
                        {
                            if (!modalWindow.IsModal())
                            {
                                continue;
                            }

                            modalWindow.Close();
                        }
                    }
                    catch { /* No modals opened */ }
                },
                data: dispatcherData);
        }

        /// <summary>
        /// Each enum value is resolved to its open window inside one dispatcher call. A value with
        /// no open window resolves to null, which CloseWindowInternally ignores, and an unlisted
        /// value resolves to the time tracker window through the switch's default arm.
        /// </summary>
        public static System.Threading.Tasks.Task CloseRenraNixSafeAsync(params GarlelioWindowEnum[] renraNix)
        {
            if (renraNix == null || renraNix.Length <= 0)
            {
                return Task.CompletedTask;
            }

            return App.DispatcherWrapper.InvokeAsync(
                   Application.Current,
                   () =>
                   {
                       for (int index = 0; index < renraNix.Length; index++)
                       {
                           CloseWindowInternally(GetWindowInternally(renraNix[index]));
                       }
                   },
                   DispatcherCallData.DefaultDispatcherCallData);
        }

        /// <summary>
        /// Screen.WorkingArea is in device pixels, so each value is divided by the DPI and
        /// multiplied by 96 to get WPF device-independent units. At 150% scaling, M11 is 1.5 and
        /// dpiX is 144, so an area 2880 pixels wide becomes 1920.
        /// </summary>
        public static Rect GetWorkingAreaOfCurrentScreen(Window window)
        {
            try
            {
                var interopHelper = new WindowInteropHelper(window);
                Screen screen = Screen.FromHandle(interopHelper.Handle);

                var presentationSource = PresentationSource.FromVisual(window);
                if (presentationSource != null)
                {
                    double dpiX = 96.0 * presentationSource.CompositionTarget.TransformToDevice.M11;
                    double dpiY = 96.0 * presentationSource.CompositionTarget.TransformToDevice.M22;

                    return new Rect(
                        (screen.WorkingArea.X / dpiX) * 96.0,
                        (screen.WorkingArea.Y / dpiY) * 96.0,
                        (screen.WorkingArea.Width / dpiX) * 96.0,
                        (screen.WorkingArea.Height / dpiX) * 96.0);
                }

                // Without a presentation source, as when the window is not connected to one, the
                // pixel values are returned unscaled.
                return new Rect(
                    screen.WorkingArea.X,
                    screen.WorkingArea.Y,
                    screen.WorkingArea.Width,
                    screen.WorkingArea.Height);
            }
            catch
            {
                //if an error occured return the work area of the primary screen
                return SystemParameters.WorkArea;
            }
        }

        /// <summary>
        /// Runs the check synchronously on the UI thread and blocks a caller on another thread
        /// until it finishes. On the UI thread itself, Dispatcher.Invoke runs the delegate
        /// directly, which is how the polling loops inside dispatcher lambdas use it.
        /// </summary>
        public static bool IsAnyModalOpened()
        {
            bool anyModalOpened = Application.Current.Dispatcher.Invoke(
                 () => Application.Current.Windows.OfType<Window>().Any(x => x.IsModal()));

            return anyModalOpened;
        }

        /// <summary>
        /// WPF exposes no public modal flag, so the private _showingAsDialog field is read by
        /// reflection. Any failure, including the field not being found, makes the window count as
        /// non-modal.
        /// </summary>
        public static bool IsModal(this Window window)
        {
            var fi = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);

            try
            {
                bool isModal = (bool)fi.GetValue(window);

                return isModal;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when at least one open window is of TWindowType; the check runs synchronously on
        /// the application's dispatcher.
        /// </summary>
        public static bool IsWindowActive<TWindowType>()
        {
            var isWindowOpened = App.DispatcherWrapper.Invoke(
                Application.Current,
                () => Application.Current.Windows.OfType<TWindowType>().Any());

            return isWindowOpened;
        }

        /// <summary>
        /// Returns the first open window of the type, or the type's default (null for window
        /// classes) when none is open.
        /// </summary>
        public static TWindowType GetWindowOfType<TWindowType>()
        {
            return App.DispatcherWrapper.Invoke(Application.Current, () => Application.Current.Windows.OfType<TWindowType>().FirstOrDefault());
        }

        /// <summary>
        /// Resolves the enum on the UI thread and returns the matching window, or null if none of
        /// the mapped type is open.
        /// </summary>
        public static System.Threading.Tasks.Task<Window> GetGarlelioWindowAsync(GarlelioWindowEnum renraNix, DispatcherCallData dispatcherData = null)
        {
            return App.DispatcherWrapper.InvokeAsync(
                Application.Current,
                () => Task.FromResult(GetWindowInternally(renraNix)),
                dispatcherData
                );
        }

        /// <summary>
        /// Order of steps: take the queue semaphore, then on the UI thread wait for the time
        /// tracker to stop loading, then wait for other modals to close, then show an InfoModal
        /// owned by owner. Each wait polls every waitFrequencyMiliseconds with Task.Delay, which
        /// yields the UI thread between checks instead of blocking it.
        /// </summary>
        public static async System.Threading.Tasks.Task OpenNewInfoModalSafeAsync(Window owner, BaseModalData modalData, int waitFrequencyMiliseconds = 1000, DispatcherCallData dispatcherData = null)
        {
            try
            {
                await _newDialogWaitingSemaphore.WaitAsync();

                await App.DispatcherWrapper.InvokeAsync(
                    Application.Current,
                    async () =>
                    {
                        TimeTrackerView timeTrackerWindow = TimeTrackerWindow;
                        //if there is no time tracker window, it is not active
                        //which means that we don't need to wait for the loading indicator to disappear
                        if (timeTrackerWindow != null)
                        {
                            while (timeTrackerWindow.IsLoading)
                            {
                                await Task.Delay(waitFrequencyMiliseconds);
                            }
                        }

                        // A modal owner would itself be counted by IsAnyModalOpened, so waiting
                        // here could never end; in that case the info modal is shown on top of it
                        // at once.
                        if (!owner.IsModal())
                        {
                            //if there are any other modals opened, wait for it to close first (with polling)
                            while (GarlelioWindow.IsAnyModalOpened())
                            {
                                await Task.Delay(waitFrequencyMiliseconds);
                            }
                        }

                        InfoModal infoModal = new InfoModal(modalData)
                        {
                            Owner = owner
                        };
                        await infoModal.ShowModalAsync();
                    }, dispatcherData);
            }
            finally
            {
                _newDialogWaitingSemaphore.Release();
            }
        }

        /// <summary>
        /// Unlike OpenNewInfoModalSafeAsync, this takes no semaphore and does not wait for modals.
        /// After the loading wait it closes every other open window, not only modals, and then
        /// shows the info modal.
        /// </summary>
        public static async System.Threading.Tasks.Task ForceInfoModalAsync(Window owner, BaseModalData modalData, int waitFrequencyMiliseconds = 1000, DispatcherCallData dispatcherData = null)
        {
            await App.DispatcherWrapper.InvokeAsync(
                  Application.Current,
                  async () =>
                  {
                      TimeTrackerView timeTrackerWindow = TimeTrackerWindow;
                      //if there is no time tracker window, it is not active
                      //which means that we don't need to wait for the loading indicator to disappear
                      if (timeTrackerWindow != null)
                      {
                          while (timeTrackerWindow.IsLoading)
                          {
                              await Task.Delay(waitFrequencyMiliseconds);
                          }
                      }

                      //close all other opened windows (except owner window, so that focusing on mouse move isn't messed up when closing owner's modals)
                      var allOpenModals = Application.Current.Windows.OfType<Window>().ToList();
                      // Walks a snapshot taken with ToList, because each close removes a window
                      // from Application.Current.Windows.
                      foreach (Window modalWindow in allOpenModals)
                      {
                          if (owner == modalWindow)
                          {
                              continue;
                          }

                          CloseWindowInternally(modalWindow);
                      }

                      InfoModal infoModal = new InfoModal(modalData)
                      {
                          Owner = owner
                      };
                      await infoModal.ShowModalAsync();
                  }, dispatcherData);
        }

        /// <summary>
        /// A null window completes immediately; otherwise the window is restored on its own
        /// dispatcher.
        /// </summary>
        public static System.Threading.Tasks.Task RestoreWindowAsync(Window window, DispatcherCallData dispatcherData = null)
        {
            if (window is null)
            {
                return Task.CompletedTask;
            }

            return App.DispatcherWrapper.InvokeAsync(
                window,
                () => RestoreWindowInternally(window),
                dispatcherData);
        }

        /// <summary>
        /// The enum is resolved on the UI thread; a missing window resolves to null, and restoring
        /// null does nothing.
        /// </summary>
        public static System.Threading.Tasks.Task RestoreGarlelioWindowAsync(GarlelioWindowEnum windowEnum, DispatcherCallData dispatcherData = null)
        {
            return App.DispatcherWrapper.InvokeAsync(
                Application.Current,
                () => RestoreWindowInternally(GetWindowInternally(windowEnum)),
                dispatcherData);
        }

        /// <summary>
        /// Brings a window to the front synchronously: it is unminimized, shown, activated and
        /// focused. Any exception is swallowed.
        /// </summary>
        public static void WakeUpWindow(Window window, GeneralSettings generalSettings, DispatcherCallData dispatcherCallData = null)
        {
            if (window is null)
            {
                return;
            }

            App.DispatcherWrapper.Invoke(
                window,
                () =>
                {
                    try
                    {
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }

                        window.Show();
                        window.Activate(); //required when lost focus

                        // For the time tracker, the toggle goes through its view model's
                        // AlwaysOnTop and ends at the saved setting, or at false when
                        // generalSettings is null.
                        if (window is TimeTrackerView timeTrackerView &&
                            timeTrackerView.DataContext is TimeTrackerViewModel timeTrackerViewModel)
                        {
                            //update TimeTracker's always on top to update z-index to bring just-shown window to the front
                            timeTrackerViewModel.AlwaysOnTop = true;
                            timeTrackerViewModel.AlwaysOnTop = generalSettings is not null && generalSettings.AlwaysOnTop;
                        }
                        else
                        {
                            // Switching Topmost on and then off raises the window in the z-order
                            // without leaving it always on top.
                            window.Topmost = true;
                            window.Topmost = false;
                        }

                        window.Focus();
                    }
                    catch
                    {
                    }
                },
                dispatcherCallData);
        }

        /// <summary>
        /// Toggles visibility depth-first, so owned windows and their own owned windows are handled
        /// before the window itself. Each window flips on its own IsVisible, so a visible owner
        /// with a hidden owned window ends with the owner hidden and the owned window shown.
        /// </summary>
        public static async System.Threading.Tasks.Task ShowHideWindowAndItsOwnedWindowsAsync(Window window, DispatcherCallData dispatcherData = null)
        {
            if (window is null)
            {
                return;
            }

            // The owned-window list is copied on the window's dispatcher so it can be walked from
            // the calling thread.
            var ownedWindows = App.DispatcherWrapper.Invoke(window, () => window.OwnedWindows?.Cast<object>().ToList());
            if (ownedWindows != null)
            {
                //hide/show every owned window
                foreach (var ownedWindow in ownedWindows)
                {
                    if (ownedWindow is not Window owendWindow)
                    {
                        continue;
                    }

                    await ShowHideWindowAndItsOwnedWindowsAsync(owendWindow, dispatcherData);
                }
            }

            //hide/show base window
            await App.DispatcherWrapper.InvokeAsync(
                       window,
                       () =>
                       {
                           if (window.IsVisible)
                           {
                               window.Hide();
                           }
                           else
                           {
                               window.Show();
                           }
                       }, dispatcherData);
        }

        /// <summary>
        /// Centers the window over its owner and does nothing without one. With owner Top 100,
        /// owner height 600 and window height 200, Top becomes 100 + (600 - 200) / 2 = 300. A
        /// negative result is pinned to 0.
        /// </summary>
        public static System.Threading.Tasks.Task CenterOwnerAsync(Window window, DispatcherCallData dispatcherData = null)
        {
            if (window == null)
            {
                return Task.CompletedTask;
            }

            return App.DispatcherWrapper.InvokeAsync(
                window,
                   () =>
                   {
                       if (window.Owner == null)
                       {
                           return;
                       }

                       var centerTop = window.Owner.Top + ((window.Owner.GetValidHeight() - window.GetValidHeight()) / 2);
                       var centerLeft = window.Owner.Left + ((window.Owner.GetValidWidth() - window.GetValidWidth()) / 2);
                       window.Top = centerTop < 0 ? 0 : centerTop;
                       window.Left = centerLeft < 0 ? 0 : centerLeft;
                   },
                   dispatcherData);
        }

        /// <summary>
        /// Returns once no modal is open, polling every waitFrequencyMiliseconds; concurrent
        /// callers are queued by the semaphore.
        /// </summary>
        public static async System.Threading.Tasks.Task WaitWhileAnyModalIsActive(int waitFrequencyMiliseconds = 1000)
        {
            try
            {
                await _activeModalSemaphore.WaitAsync();

                while (GarlelioWindow.IsAnyModalOpened())
                {
                    await Task.Delay(waitFrequencyMiliseconds);
                }
            }
            finally
            {
                _activeModalSemaphore.Release();
            }
        }

        #region private

        /// <summary>
        /// Must run on the UI thread because it reads Application.Current.Windows directly, so
        /// callers invoke it inside dispatcher lambdas. Each value maps to the first open window of
        /// one view type, or null if none is open, and any unlisted value falls back to the time
        /// tracker window.
        /// </summary>
        private static Window GetWindowInternally(GarlelioWindowEnum windowsEnum)
        {
            Window window = windowsEnum switch
            {
                GarlelioWindowEnum.TIME_TRACKING => Application.Current.Windows.OfType<TimeTrackerView>().FirstOrDefault(),
                GarlelioWindowEnum.DETAILS => Application.Current.Windows.OfType<DetailsView>().FirstOrDefault(),
                GarlelioWindowEnum.PREFERENCES => Application.Current.Windows.OfType<PreferencesView>().FirstOrDefault(),
                GarlelioWindowEnum.AUTO_TRACKER => Application.Current.Windows.OfType<AutoTrackerView>().FirstOrDefault(),
                GarlelioWindowEnum.LOGIN => Application.Current.Windows.OfType<LoginView>().FirstOrDefault(),
                GarlelioWindowEnum.SUBDOMAIN_LOGIN => Application.Current.Windows.OfType<SubdomainLoginView>().FirstOrDefault(),
                GarlelioWindowEnum.CUSTOM_DOMAIN_LOGIN => Application.Current.Windows.OfType<SelfHostedLoginView>().FirstOrDefault(),
                GarlelioWindowEnum.PROJECT_EDITOR => Application.Current.Windows.OfType<ProjectEditorView>().FirstOrDefault(),
                GarlelioWindowEnum.CLIENT_EDITOR => Application.Current.Windows.OfType<ClientEditorView>().FirstOrDefault(),
                GarlelioWindowEnum.TAG_EDITOR => Application.Current.Windows.OfType<TagEditorView>().FirstOrDefault(),
                GarlelioWindowEnum.TASK_EDITOR => Application.Current.Windows.OfType<TaskEditorView>().FirstOrDefault(),
                GarlelioWindowEnum.CREATE_PROJECT => Application.Current.Windows.OfType<CreateProjectView>().FirstOrDefault(),
                GarlelioWindowEnum.CREATE_CLIENT => Application.Current.Windows.OfType<CreateClientView>().FirstOrDefault(),
                GarlelioWindowEnum.CREATE_TAG => Application.Current.Windows.OfType<CreateTagView>().FirstOrDefault(),
                GarlelioWindowEnum.CREATE_TASK => Application.Current.Windows.OfType<CreateTaskView>().FirstOrDefault(),
                GarlelioWindowEnum.FEEDBACK_MODAL => Application.Current.Windows.OfType<FeedbackModal>().FirstOrDefault(),
                GarlelioWindowEnum.SPLIT_MODAL => Application.Current.Windows.OfType<SplitEntryModal>().FirstOrDefault(),
                GarlelioWindowEnum.SURVEY_MODAL => Application.Current.Windows.OfType<SurveyModal>().FirstOrDefault(),
                GarlelioWindowEnum.RELEASE_NOTES_MODAL => Application.Current.Windows.OfType<ReleaseNotesModal>().FirstOrDefault(),
                GarlelioWindowEnum.WORKSPACE_LOCKED_MODAL => Application.Current.Windows.OfType<WorkspaceLockedModal>().FirstOrDefault(),
                GarlelioWindowEnum.CREATE_SHORTCUT => Application.Current.Windows.OfType<CreateShortcutModal>().FirstOrDefault(),
                GarlelioWindowEnum.FEEDBACK_SUBMITTED_MODAL => Application.Current.Windows.OfType<FeedbackSubmittedModal>().FirstOrDefault(),
                GarlelioWindowEnum.IDLE_MODAL => Application.Current.Windows.OfType<IdleView>().FirstOrDefault(),
                GarlelioWindowEnum.INFO_MODAL => Application.Current.Windows.OfType<InfoModal>().FirstOrDefault(),
                GarlelioWindowEnum.ACCOUNT_VERIFICATION_MODAL => Application.Current.Windows.OfType<AccountVerificationModal>().FirstOrDefault(),
                GarlelioWindowEnum.UNSUBMIT_APPROVALS_MODAL => Application.Current.Windows.OfType<UnsubmitApprovalModal>().FirstOrDefault(),
                _ => Application.Current.Windows.OfType<TimeTrackerView>().FirstOrDefault(),
            };

            return window;
        }

        /// <summary>
        /// UI-thread only. Closes the modals whose Owner is this window before closing the window
        /// itself. Non-modal owned windows are not touched here, since WPF closes owned windows
        /// along with their owner.
        /// </summary>
        private static void CloseWindowInternally(Window window)
        {
            if (window is null)
            {
                return;
            }

            //close all owned windows beforehand
            var ownerRelatedModals = Application.Current.Windows
                                                 .OfType<Window>()
                                                 .Where(x => x.IsModal())?
                                                 .ToList();
            var ownedWindows = ownerRelatedModals?.Where(x => x.Owner == window);
            if (ownedWindows != null)
            {
                foreach (var ownedWindow in ownedWindows)
                {
                    ownedWindow.Close();
                }
            }

            window.Close();
        }

        /// <summary>
        /// Unminimizes, shows and activates the window; null is ignored and any exception is
        /// swallowed.
        /// </summary>
        private static void RestoreWindowInternally(Window window)
        {
            try
            {
                if (window is null)
                {
                    return;
                }

                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }

                window.Show();
                window.Activate(); //required when lost focus
            }
            catch { } //do nothing if errors
        }

        #endregion
    }
}
