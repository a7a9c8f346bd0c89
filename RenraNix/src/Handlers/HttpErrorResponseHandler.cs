/*
 * Turns a failed HTTP response into UI reactions on the shared time tracker view-model, then
 * throws HttpWrapperException so the caller's request path stops. A no-internet exception switches
 * the app offline on a background task. Every other error is classified on the WPF dispatcher by
 * status code and server message code, which leads to a logout, a workspace-locked modal, a
 * refresh, or an info modal whose OK refreshes everything. Workspace-suspended messages go to
 * HandleWorkspaceDisabledMessage, which either disables one listed workspace or logs the user out.
 * TimeTrackerViewModel must be assigned before the first call, because both the handling and the
 * finally block use it.
 */
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Garlelio.Shared.Enums;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers
{
    public class HttpErrorResponseHandler : IHttpErrorHandler, ITimeTrackerViewModelAware
    {
        /// <summary>
        /// Set for the length of one handling pass. A call that arrives while it is set returns
        /// default(TResult) without throwing, so errors raised during handling open no further
        /// modals.
        /// </summary>
        private bool _httpErrorHandlingInProgress;
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        /// <summary>
        /// Apart from the two early returns, the method never returns normally, because both paths
        /// end in HttpWrapperException. The method is not async, so that exception is thrown by the
        /// call itself rather than stored in the returned Task.
        /// </summary>
        public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> httpResponse)
        {
            if (httpResponse == null)
                return Task.FromResult(default(TResult));
            if (_httpErrorHandlingInProgress)
                return Task.FromResult(default(TResult));

            try
            {
                _httpErrorHandlingInProgress = true;
                if (httpResponse.Data.Exception != null && httpResponse.Data.Exception.IsNoInternetException())
                {
                    // The offline switch and data reload run on the thread pool and are not
                    // awaited. The exception below is thrown before they finish, and any failure
                    // inside them is not observed here.
                    Task.Run(async () =>
                    {
                        await TimeTrackerViewModel.SetIsOfflineAsync(true,true, OfflineSetStrategy.REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE);
                        await TimeTrackerViewModel.LoadDataAsync(true);
                    });
                    throw new HttpWrapperException(httpResponse.Data);
                }
                // Invoke runs the classification synchronously on the UI thread, so every modal
                // and view-model update is issued before the throw below. The async calls inside
                // are started but not awaited.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (httpResponse.Data.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // Server code 4019 marks the account unverified and disables the app, and
                        // 4023 shows the locked-workspace modal. Any other code, or a missing
                        // message, disables the app and logs out with the token-not-valid text.
                        switch (httpResponse.Data.ServerMessage?.code)
                        {
                            case 4019:
                                {
                                    TimeTrackerViewModel.IsAccountNotVerifiedError = true;
                                    TimeTrackerViewModel.IsApplicationEnabled = false;
                                }
                                break;
                            case 4023:
                                TimeTrackerViewModel.WorkspaceLockedHandler.ShowWorkspaceLockedModal();
                                break;
                            default:
                                TimeTrackerViewModel.IsApplicationEnabled = false;
                                TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(LocalizationStrings.Logout, LocalizationStrings.TokenIsNotValid, LocalizationStrings.Ok, false));
                                break;
                        }
                    }
                    else if (httpResponse.Data.StatusCode == System.Net.HttpStatusCode.Locked)
                    {
                        TimeTrackerViewModel.WorkspaceLockedHandler.ShowWorkspaceLockedModal();
                    }
                    else if (httpResponse.Data.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
                    {
                        TimeTrackerViewModel.RefreshAllAsync(true);
                    }
                    else if (httpResponse.Data.StatusCode == System.Net.HttpStatusCode.BadRequest && httpResponse.Data.ServerMessage?.code == 501)
                    {
                        // Shows the server's own message text, or an empty string when it is
                        // absent. The full refresh runs only in the modal's result callback.
                        GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow, new BaseModalData(LocalizationStrings.Error,
                            httpResponse.Data.ServerMessage?.message ?? "", LocalizationStrings.Ok, false),
                            1000, async (infoModalResult) =>
                            {
                                await TimeTrackerViewModel.RefreshAllAsync(true);
                            });
                    }
                    else if (httpResponse.Data.ServerMessage != null && httpResponse.Data.ServerMessage.IsAccountSuspendedMessage())
                    {
                        TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(
                            LocalizationStrings.YouHaveBeenLoggedOut,
                            LocalizationStrings.LoggedOutAccountDisabled,
                            LocalizationStrings.Logout, false));
                    }
                    else if (httpResponse.Data.ServerMessage == null || !HandleWorkspaceDisabledMessage(httpResponse.Data))
                    {
                        // Fallback for every unmatched response. When
                        // HandleWorkspaceDisabledMessage returns true, it has already shown its
                        // own UI and this modal is skipped. The title adds the numeric status when
                        // present, so a 503 gives the localized error word followed by "503".
                        var errorText = httpResponse.Data.StatusCode != null ? $"{LocalizationStrings.Error} {(int)httpResponse.Data.StatusCode}" : LocalizationStrings.Error;
                        GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow, new BaseModalData(
                                errorText,
                                LocalizationStrings.ErrorOccured + " " + LocalizationStrings.AppRefreshByClickingOk + ".",
                                LocalizationStrings.Ok, false),
                            1000, async (infoModalResult) =>
                        {
                            await TimeTrackerViewModel.RefreshAllAsync(true);
                        });
                    }
                });
                // Reached after whichever dispatcher branch ran, including branches that only
                // changed flags.
                throw new HttpWrapperException(httpResponse.Data);
            }
            finally
            {
                // Cleared even while the throw propagates, so the next response is handled again.
                // The last tracked item is refreshed after every pass that got past the early
                // returns.
                _httpErrorHandlingInProgress = false;
                TimeTrackerViewModel.AtViewModel?.UpdateLastTrackedItem();
            }
        }

        /// <summary>
        /// Returns false only when the message is not a workspace-suspended message; for any
        /// suspended message it shows UI and returns true. The caller's null check ensures
        /// ServerMessage is set here.
        /// </summary>
        private bool HandleWorkspaceDisabledMessage(HttpResponseData httpResponseData)
        {
            if (!httpResponseData.ServerMessage.IsWorkspaceSuspendedMessage(out var workspaceSuspendedData))
                return false;

            Debug.WriteLine($"Workspace suspended. {workspaceSuspendedData?.workspace?.name} ({workspaceSuspendedData?.workspace?.id} on {workspaceSuspendedData?.workspace?.originalHost}");

            // This branch applies only when an active workspace exists, suspension data is
            // present, and the two refer to different workspaces. Every other combination,
            // including no active workspace, falls through to logout.
            if (ViewModelBase.ActiveWorkspace != null
                && workspaceSuspendedData != null
                && !workspaceSuspendedData.IsEqualToWorkspace(ViewModelBase.ActiveWorkspace))
            {
                // if suspended workspace is not current existing we are
                // trying to start trackign in another workspace that is disabled and ATM0032 should be displayed
                var workspace = TimeTrackerViewModel.Workspaces.FirstOrDefault(workspaceSuspendedData.IsEqualToWorkspace);
                // When no listed workspace matches, only a debug line is written, yet the method
                // still reports the message as handled.
                if (workspace != null)
                {
                    Debug.WriteLine($"Updating workspace {workspace.name} ({workspace.id} after to be disabled.");
                    // The matching workspace object is changed in place, and the submenu is
                    // rebuilt from the same list so it reflects the new access state.
                    workspace.accessEnabled = false;
                    GarlelioWindow.TimeTrackerWindow?.SetWorkspacesInSubmenu(TimeTrackerViewModel.Workspaces);
                    GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow, new BaseModalData(LocalizationStrings.WorkspaceBanned,
                    LocalizationStrings.WorkspaceBannedLoginToAnother, LocalizationStrings.Ok, false), 1000);
                }
                else
                    Debug.WriteLine($"Workspace {workspaceSuspendedData.workspace?.name} ({workspaceSuspendedData.workspace?.id} not found after to be disabled.");
                return true;
            }
            else
            {
                // if suspended workspace is in list of user workspaces we are trying to refresh
                // current workspace that was disabled and ATM0030 should be displayed
                TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(
                    LocalizationStrings.YouHaveBeenLoggedOut,
                    string.Format(LocalizationStrings.LoggedOutWorkspaceSuspended, ViewModelBase.ActiveWorkspace?.name),
                    LocalizationStrings.Logout, false));

                return true;
            }
        }
    }
}
