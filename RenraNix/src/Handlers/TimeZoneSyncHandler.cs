/*
 * Changes the user's profile time zone to a given IANA zone and keeps three copies in step: the
 * in-memory user settings, the server copy saved through UserHandler, and the process-wide zone in
 * TimeZoneUtil. TrySyncTimeZoneAsync is the one write path. It rejects invalid or unchanged input
 * and deals with pending approvals, either through an unsubmit modal on the UI dispatcher or by
 * giving up. Only then does it save, and it runs the offset callback only when the UTC offset
 * changes. CheckAndSyncWorkspaceTimeZoneAsync decides whether the device zone goes through that
 * path or whether auto time zone gets switched off. TimeTrackerViewModel is assigned from outside,
 * may be null, and has its mismatch warning refreshed at the end of both methods.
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
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;
using RenraNix.Helpers;

namespace RenraNix.Handlers;

public class TimeZoneSyncHandler : RenraNixHandlerBase, ITimeZoneSyncHandler, ITimeTrackerViewModelAware
{
    private readonly ISettingsHandler settingsHandler;
    private readonly IDispatcherWrapper dispatcherWrapper;

    public TimeZoneSyncHandler(
        IUserHandler userHandler,
        ISettingsHandler settingsHandler,
        IDispatcherWrapper dispatcherWrapper) : base(userHandler)
    {
        this.settingsHandler = settingsHandler;
        this.dispatcherWrapper = dispatcherWrapper;
    }

    public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

    /// <summary>
    /// Applies <paramref name="targetZoneIana"/> to the user profile and refreshes <see cref="TimeZoneUtil"/>.
    /// Used when manual or auto sync picks a new IANA zone.
    /// </summary>
    public async Task<bool> TrySyncTimeZoneAsync(
	    string targetZoneIana,
	    User currentUser,
	    string activeWorkspaceId,
	    bool showUnsubmittedApprovalsModal,
	    ApiCallConfig apiConfig,
	    Func<Task> zoneOffsetChangedAsync = null,
	    GarlelioWindowEnum unsubmitApprovalsModalOwner = GarlelioWindowEnum.DETAILS)
    {
        // These guard returns happen before the try, so nothing is changed, saved or refreshed.
        if (currentUser?.settings == null || string.IsNullOrWhiteSpace(targetZoneIana) || string.IsNullOrWhiteSpace(activeWorkspaceId))
        {
            return false;
        }

        var originalTimeZone = currentUser.settings.timeZone;

        // Plain string equality, so the call is a no-op only when the stored id is exactly the
        // target id.
        if (originalTimeZone == targetZoneIana)
        {
            return false;
        }

        try
        {
            var pendingApprovals = await UserHandler.GetPendingApprovals(currentUser.id, activeWorkspaceId, apiConfig);

            // A null or empty approvals list lets the change go ahead without asking anything.
            if (pendingApprovals != null && pendingApprovals.Count > 0)
            {
                // When the modal is not allowed (as in the silent auto sync), any pending approval
                // blocks the change. When it is allowed, the user must unsubmit them successfully.
                if (showUnsubmittedApprovalsModal)
                {
                    var unsubmitResult = await ShowUnsubmitApprovalModalAsync(pendingApprovals, unsubmitApprovalsModalOwner);

                    if (!unsubmitResult)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Computed before the setting is overwritten, because it needs the original zone. When
            // SameUtcOffset reports equal offsets, zoneOffsetChangedAsync is skipped.
            var offsetIsSame = TimeZoneUtil.SameUtcOffset(targetZoneIana, originalTimeZone);

            // The local setting is changed before PutUserSettings so the request carries the new
            // zone. TimeZoneUtil.TimeZone is only switched after the put returns, so a throwing
            // put leaves the global zone on the old value.
            currentUser.settings.timeZone = targetZoneIana;
            await UserHandler.PutUserSettings(currentUser, apiConfig);
            TimeZoneUtil.TimeZone = TimeZoneUtil.GetTimeZoneInfo(targetZoneIana);

            if (!offsetIsSame && zoneOffsetChangedAsync != null)
            {
                await zoneOffsetChangedAsync();
            }

            return true;
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
            // Restores the in-memory setting so the user object does not claim a zone that failed
            // to apply.
            currentUser.settings.timeZone = originalTimeZone;

            return false;
        }
        finally
        {
            // Runs on every path inside the try, including the approval early returns and the
            // catch.
            TimeTrackerViewModel?.RefreshTimeZoneMismatchErrorVisibility();
        }
    }

    /// <summary>
    /// Syncs profile time zone when auto time zone is on and the workspace matches the device zone.
    /// </summary>
    public async Task CheckAndSyncWorkspaceTimeZoneAsync(
	    User currentUser,
	    Workspace activeWorkspace,
	    bool forceLocalTimeZone,
	    ApiCallConfig apiConfig,
	    Func<Task> zoneOffsetChangedAsync = null,
	    GarlelioWindowEnum unsubmitApprovalsModalOwner = GarlelioWindowEnum.DETAILS)
    {
	    // Returns without refreshing the mismatch warning.
	    if (currentUser?.settings == null || activeWorkspace == null)
		    return;

	    var isAggregateView = activeWorkspace.IsAggregateTimeView();

	    // Runs before the settings are read, so an aggregate view can affect AutoTimeZone before
	    // it is checked.
	    settingsHandler.EnsureAutoTimeZoneForAggregateView(activeWorkspace);

	    var accountSettings = settingsHandler?.LocalAccountSettings;
	    if (accountSettings == null || !accountSettings.AutoTimeZone)
	    {
		    return;
	    }

	    var localZoneId = TimeZoneUtil.GetLocalIanaId();
	    if (localZoneId != currentUser.settings.timeZone)
	    {
		    // Forced or aggregate syncs pass false for the modal flag, so pending approvals
		    // silently abort them.
		    if (forceLocalTimeZone || isAggregateView)
		    {
			    await TrySyncTimeZoneAsync(localZoneId, currentUser, activeWorkspace.id, false, apiConfig, zoneOffsetChangedAsync, unsubmitApprovalsModalOwner);
		    }
		    else if (!isAggregateView)
		    {
			    settingsHandler.LocalAccountSettings.AutoTimeZone = false;
			    settingsHandler.UpdateLocalAccountSettings();
		    }
	    }

	    // Refreshes even when the zones already matched or the sync was refused.
	    TimeTrackerViewModel?.RefreshTimeZoneMismatchErrorVisibility();
    }

    /// <summary>
    /// Runs the modal on the application's dispatcher with the chosen window as owner. Returns true
    /// only when the modal result is non-null with both Result and IsSuccess true; cancel or
    /// failure yields false.
    /// </summary>
    private async Task<bool> ShowUnsubmitApprovalModalAsync(System.Collections.Generic.List<PendingApproval> pendingApprovals, GarlelioWindowEnum modalOwner)
    {
        return await dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, async () =>
        {
            var modalOwnerWindow = await GarlelioWindow.GetGarlelioWindowAsync(modalOwner);
            var unsubmitResult = await new View.Modals.UnsubmitApprovalModal(new UnsubmitApprovalModalViewModel(UserHandler, dispatcherWrapper, pendingApprovals))
            {
                Owner = modalOwnerWindow
            }.ShowModalAsync();

            return unsubmitResult is { Result: true, IsSuccess: true };
        });
    }
}
