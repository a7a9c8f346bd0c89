/*
 * Reacts to failed HTTP responses for the time tracker by scheduling one UI-thread reaction and
 * then throwing HttpWrapperException. The reaction is chosen by exception type first and status
 * code second: offline mode, logout, workspace suspension, account or lock flags, a rate-limit
 * flag, or an error modal followed by a full refresh. A flag guards the whole sequence, so only
 * one error is handled at a time, and responses arriving meanwhile return default without
 * throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;

namespace RenraNix.Handlers.HttpErrorHandlers;

public class HttpErrorResponseHandler : IHttpErrorHandler, ITimeTrackerViewModelAware
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IWorkspaceHandler _workspaceHandler;
    /// <summary>
    /// True from the moment an error is accepted until its dispatched handling finishes.
    /// </summary>
    private bool _httpErrorHandlingInProgress;

    public HttpErrorResponseHandler(IDispatcherWrapper dispatcherWrapper, IWorkspaceHandler workspaceHandler)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _workspaceHandler = workspaceHandler;
    }

    /// <summary>
    /// Supplied through ITimeTrackerViewModelAware and dereferenced without null checks in the
    /// dispatched work, so it must be set before the first error arrives.
    /// </summary>
    public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }
    public HttpResponseData LastErrorReponseData { get; set; }

    public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> httpResponse)
    {
        // A null response, or one arriving while another is being handled, yields a completed task
        // with the default result and no exception, so its caller carries on with default.
        if (httpResponse == null || _httpErrorHandlingInProgress)
        {
            return Task.FromResult<TResult>(default);
        }

        _httpErrorHandlingInProgress = true;
        // The dispatched work is not awaited. Control reaches the final throw at once, while the
        // UI reaction runs later on the application's dispatcher.
        _dispatcherWrapper.InvokeAsync(
                Application.Current,
                async () =>
                {
                    try
                    {
                        // Exception checks run before status checks, so a no-internet failure
                        // switches to offline mode and reloads data whatever its status code was.
                        if (httpResponse.Data?.Exception?.IsNoInternetException() == true)
                        {
                            await TimeTrackerViewModel.SetIsOfflineAsync(true, true);
                            await TimeTrackerViewModel.LoadDataAsync(
                                new LoadDataConfig(true, true));
                        }
                        else if (httpResponse.Data?.Exception is UserBannedException)
                        {
                            await TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(
                                    LocalizationStrings.YouHaveBeenLoggedOut,
                                    LocalizationStrings.LoggedOutAccountDisabled,
                                    LocalizationStrings.Logout,
                                    ResourcesApp.GarlelioLogo)
                                    { ContainsHyperlinks = true },
                                nameof(HandleErrorResponseAsync));
                        }
                        else if (httpResponse.Data?.Exception is WorkspaceSuspendedException wse)
                        {
                            await HandleWorkspaceDisabledMessageAsync(wse.SuspendedData);
                        }
                        else if (httpResponse.Data.StatusCode is HttpStatusCode.Unauthorized)
                        {
                            // Every 401 first disables the application, and the server's message
                            // code then picks the follow-up. For example, code 4019 only flags an
                            // unverified account, and 4023 shows the locked-workspace modal and
                            // sets its flag. Any other code, including a missing message (null),
                            // logs the user out with the invalid-token modal.
                            TimeTrackerViewModel.IsApplicationEnabled = false;
                            var unauthorizedServerMessageCode = httpResponse.Data.ServerMessage?.code;
                            switch (unauthorizedServerMessageCode)
                            {
                                case 4019:
                                    TimeTrackerViewModel.IsAccountNotVerifiedError = true;
                                    break;
                                case 4023:
                                    await _workspaceHandler.ShowWorkspaceLockedModalAsync();
                                    TimeTrackerViewModel.IsWorkspaceLockedError = true;
                                    break;
                                default:
                                    await TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(
                                            LocalizationStrings.Logout,
                                            LocalizationStrings.TokenIsNotValid,
                                            LocalizationStrings.Ok,
                                            ResourcesApp.GarlelioLogo),
                                        nameof(HandleErrorResponseAsync));
                                    break;
                            }
                        }
                        else if (httpResponse.Data.StatusCode is HttpStatusCode.Locked)
                        {
                            // A 423 status gets the same treatment as a 401 with code 4023.
                            await _workspaceHandler.ShowWorkspaceLockedModalAsync();
                            TimeTrackerViewModel.IsWorkspaceLockedError = true;
                        }
                        else if (httpResponse.Data.StatusCode is HttpStatusCode.TooManyRequests)
                        {
                            // Rate limiting only raises a flag; no modal or refresh follows.
                            TimeTrackerViewModel.IsTooManyRequestsError = true;
                        }
                        else if (
                            httpResponse.Data.StatusCode is HttpStatusCode.BadRequest &&
                            httpResponse.Data.ServerMessage != null &&
                            httpResponse.Data.ServerMessage?.code is 501)
                        {
                            // Only a 400 carrying server code 501 lands here. The server's text is
                            // shown, or an empty message when it is absent, before a full refresh.
                            await GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow,
                                new BaseModalData(
                                    LocalizationStrings.Error,
                                    httpResponse.Data.ServerMessage?.message ?? "",
                                    LocalizationStrings.Ok,
                                    ResourcesApp.GarlelioLogo), 1000);

                            await TimeTrackerViewModel.RefreshAllAsync(new LoadDataConfig(true, true));
                        }
                        else
                        {
                            // Blank or whitespace server text falls back to the localized generic
                            // error plus the refresh hint, ending with a period. Otherwise the
                            // server text is shown verbatim before the refresh.
                            var errrorMsg = string.IsNullOrWhiteSpace(httpResponse.Data?.ServerMessage?.message)
                                ? $"{LocalizationStrings.ErrorOccured} {LocalizationStrings.AppRefreshByClickingOk}."
                                : httpResponse.Data?.ServerMessage?.message;
                            await GarlelioWindow.OpenNewInfoModalSafeAsync(GarlelioWindow.TimeTrackerWindow,
                                new BaseModalData(
                                    LocalizationStrings.Error,
                                    errrorMsg,
                                    LocalizationStrings.Ok,
                                    ResourcesApp.GarlelioLogo), 1000);

                            await TimeTrackerViewModel.RefreshAllAsync(new LoadDataConfig(true, true));
                        }
                    }
                    finally
                    {
                        // This runs even if a branch throws, so the guard is released and later
                        // errors are handled again. The last tracked item is then updated when
                        // AtViewModel exists.
                        _httpErrorHandlingInProgress = false;
                        TimeTrackerViewModel.AtViewModel?.UpdateLastTrackedItem();
                    }
                },
                DispatcherCallData.DefaultForceInvokeDispatcherCallData);

        // The method is not async, so this exception is thrown directly from the call rather than
        // through the returned task. It carries the response data.
        throw new HttpWrapperException(httpResponse.Data);
    }

    private async Task HandleWorkspaceDisabledMessageAsync(WorkspaceSuspendedData suspendedWsData)
    {
        var suspendedWs = suspendedWsData;
        // A suspension of a workspace other than the active one only disables that workspace in
        // the list. A suspension of the active workspace, or missing active or suspended data,
        // logs the user out.
        if (ViewModelBase.ActiveWorkspace != null && suspendedWs != null &&
            suspendedWs.IsEqualToWorkspace(ViewModelBase.ActiveWorkspace) == false)
        {
            // Let's check if the banned workspace is still in the list of workspaces (it could be removed)
            var bannedWs = TimeTrackerViewModel.Workspaces.FirstOrDefault(suspendedWs.IsEqualToWorkspace);
            if (bannedWs != null)
            {
                bannedWs.accessEnabled = false;
                // When the tracker window is absent, this awaits a completed task, so the modal
                // still opens.
                await (GarlelioWindow.TimeTrackerWindow?.SetWorkspacesInSubmenuAsync(TimeTrackerViewModel
                    .Workspaces) ??
                       Task.CompletedTask);
                await GarlelioWindow.OpenNewInfoModalSafeAsync(
                    GarlelioWindow.TimeTrackerWindow,
                    new BaseModalData(
                        LocalizationStrings.WorkspaceBanned,
                        LocalizationStrings.WorkspaceBannedLoginToAnother,
                        LocalizationStrings.Ok,
                        ResourcesApp.GarlelioLogo),
                    1000);
            }
        }
        else
        {
            // The message names the active workspace; with no active workspace the name is null,
            // which string.Format renders as empty.
            await TimeTrackerViewModel.LogoutUserAsync(new BaseModalData(
                    LocalizationStrings.YouHaveBeenLoggedOut,
                    string.Format(
                        LocalizationStrings.LoggedOutWorkspaceSuspended,
                        ViewModelBase.ActiveWorkspace?.name),
                    LocalizationStrings.Logout,
                    ResourcesApp.GarlelioLogo)
                    { ContainsHyperlinks = true },
                nameof(HandleWorkspaceDisabledMessageAsync));
        }
    }
}
