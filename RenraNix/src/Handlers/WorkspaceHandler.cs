/*
 * Switches the user's active workspace and shows the workspace-locked modal, working through a
 * time-tracker view model that must be assigned before either public method runs.
 * ChangeWorkspaceAsync marks the view model busy and hands validation and the token exchange to
 * ChangeWorkspaceInternallyAsync. It closes the preferences window whatever the outcome, and only
 * on success clears the current entry, reconnects the socket and reloads data. The internal step
 * rejects a blank or unchanged target, blocks a workspace that requires MFA for a user without it,
 * and offers logout for SSO workspaces. Otherwise it exchanges the native token for a new boot
 * response and replaces the boot and domain info.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static RenraNix.ViewModels.Base.ViewModelBase;

namespace RenraNix.Handlers;

public class WorkspaceHandler : RenraNixHandlerBase, IWorkspaceHandler, ITimeTrackerViewModelAware
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ITokenHandler _tokenHandler;
    private readonly IDomainInfoHandler _domainInfoHandler;
    private readonly IBootHandler _bootHandler;

    public WorkspaceHandler(
        IUserHandler userHandler,
        IDispatcherWrapper dispatcherWrapper,
        ITokenHandler tokenHandler,
        IDomainInfoHandler domainInfoHandler,
        IBootHandler bootHandler)
        : base(userHandler)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _tokenHandler = tokenHandler;
        _domainInfoHandler = domainInfoHandler;
        _bootHandler = bootHandler;
    }

    /// <summary>
    /// Assigned from outside; every method here uses it without a null check.
    /// </summary>
    public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

    public async Task ChangeWorkspaceAsync(ChangeWorkspaceConfig config)
    {
        try
        {
            // The return leaves the try block, so finally still sets IsBusy to false.
            if (TimeTrackerViewModel.IsOffline)
                return;

            TimeTrackerViewModel.IsBusy = true;

            var success = await ChangeWorkspaceInternallyAsync(
                config,
                TimeTrackerViewModel.Workspaces,
                TimeTrackerViewModel.UserMembership);

            // Runs before the success check, so the preferences window closes even when the switch
            // is rejected.
            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.PREFERENCES);

            // The SSO path returns true after logging out, so the clean-up, socket and refresh
            // steps below also run in that case.
            if (!success)
                return;

            // Local clean-up
            TimeTrackerViewModel.ClearCurrentTimeEntryAndStopTimer();

            // Websocket
            await TimeTrackerViewModel.InitializeSocketAsync();

            // Refetch required data
            await TimeTrackerViewModel.RefreshAllAsync(new LoadDataConfig());
        }
        catch (Exception ex)
        {
            // A failure in any step is logged here, and IsBusy is still cleared.
            GarlelioLogger.AddError(ex);
        }
        finally
        {
            TimeTrackerViewModel.IsBusy = false;
        }
    }

    public async Task ShowWorkspaceLockedModalAsync()
    {
        // Disabled before dispatching; nothing in this method enables it again.
        TimeTrackerViewModel.IsApplicationEnabled = false;

        await _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
        {
            // Keeps a second call from stacking another modal on one that is already open.
            if (GarlelioWindow.WorkspaceLockedModal != null)
                return;

            var modal = new WorkspaceLockedModal(TimeTrackerViewModel)
            {
                Owner = GarlelioWindow.TimeTrackerWindow
            };

            await modal.ShowModalAsync();

            // Runs after the modal's awaited show returns, so a call that found one already open
            // leaves it open.
            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.WORKSPACE_LOCKED_MODAL);
        });
    }

    private async Task<bool> ChangeWorkspaceInternallyAsync(
        ChangeWorkspaceConfig config,
        List<Workspace> workspaces,
        UserMembership userMembership,
        bool callSwitchWorkspaceApi = true,
        bool exchangeNative = true)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(config.WorkspaceId))
                return false;

            // When the id is not in the list this is null, so the MFA check below is skipped and
            // the switch goes on using membership data alone.
            var switchToWorkspace = workspaces?.FirstOrDefault(x =>
                x.id.AreEqual(config.WorkspaceId));

            var wsSettings = switchToWorkspace?.workspaceSettings;
            // For example, a workspace with multiFactorEnabled true and a user setting of false or
            // null shows the error and returns false.
            if (wsSettings?.multiFactorEnabled == true &&
                CurrentUser?.settings?.multiFactorEnabled != true)
            {
                TimeTrackerViewModel.WSChangeErrorVisible = true;
                return false;
            }

            TimeTrackerViewModel.WSChangeErrorVisible = false;

            var currentWorkspace = userMembership?.workspaceDetails
                ?.FirstOrDefault(x => x.workspaceDetail?.workspaceId == ActiveWorkspace?.id);

            var switchToWorkspaceDetails = userMembership?.workspaceDetails
                ?.FirstOrDefault(x => x.workspaceDetail?.workspaceId == config.WorkspaceId);

            // The target must appear in the user's membership; the workspace list alone is not
            // enough.
            if (switchToWorkspaceDetails?.workspaceDetail == null)
            {
                GarlelioLogger.AddWarning($"ChangeWorkspaceInternallyAsync - switchToWorkspace or its detail is null for workspaceId: {config.WorkspaceId}");
                return false;
            }

            // Switching to the active workspace returns false, so nothing is cleared or reloaded.
            if (currentWorkspace?.workspaceDetail?.workspaceId == switchToWorkspaceDetails?.workspaceDetail?.workspaceId)
                return false;

            // Only a confirmed, non-cancelled modal logs the user out; the switch itself does not
            // happen on this path.
            if (switchToWorkspaceDetails.workspaceDetail.requireSSO)
            {
                var modalResult = await new InfoModal(
                    LocalizationStrings.SubdomainWorkspace,
                    LocalizationStrings.UseSubdomainLoginToEnterWs,
                    LocalizationStrings.Logout,
                    "Garlelio",
                    showCancelButton: true)
                {
                    Owner = GarlelioWindow.TimeTrackerWindow
                }.ShowModalAsync();

                if (modalResult.Cancelled || !modalResult.Result)
                {
                    return false;
                }

                await TimeTrackerViewModel.LogoutUserAsync();
                return true;
            }

            // Because of ConfigureAwait(false), the code after this may resume off the caller's
            // context, and the error modal below is raised through the dispatcher wrapper.
            var newBootResponse = await _tokenHandler
                .ExchangeNativeTokenOnWorkspaceSwitchAsync(
                    currentWorkspace?.workspaceDetail,
                    switchToWorkspaceDetails?.workspaceDetail,
                    Jwt,
                    Boot)
                .ConfigureAwait(false);

            if (newBootResponse is null)
            {
                GarlelioLogger.AddError(null, $"Exchange native while switching from {currentWorkspace?.workspaceDetail?.workspaceName} " +
                    $"to {switchToWorkspaceDetails?.workspaceDetail?.workspaceName} failed!");

                // Resolves to false once the user dismisses the error modal.
                return await _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
                {
                    await new InfoModal(
                        LocalizationStrings.Error,
                        StringUtil.AddPeriod(LocalizationStrings.WorkspaceCannotBeSet),
                        LocalizationStrings.Ok)
                    {
                        Owner = GarlelioWindow.TimeTrackerWindow
                    }.ShowModalAsync();

                    return false;
                });
            }
            else
            {
                // The new domain info comes from the target's workspace details together with the
                // new boot response. Both then replace the current boot and domain info through
                // the handlers.
                var newDomain = switchToWorkspaceDetails.workspaceDetail
                    .CreateDomainInfo(newBootResponse);

                ReplaceBootAndDomainInfo(
                    newBootResponse,
                    newDomain,
                    _bootHandler,
                    _domainInfoHandler,
                    UserHandler);
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any exception yields false, so ChangeWorkspaceAsync skips its clean-up and reload.
            GarlelioLogger.AddError(ex);
            return false;
        }
    }
}
