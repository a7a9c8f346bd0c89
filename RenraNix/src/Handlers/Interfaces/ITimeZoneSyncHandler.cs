/*
 * Declares time zone syncing. It can sync to a given IANA zone with a bool result, or check the
 * active workspace's zone, with forceLocalTimeZone passed in. Both take an API call config and an
 * optional callback for offset changes. Both also name an owner window for the
 * unsubmitted-approvals modal, which defaults to DETAILS.
 */
using System;
using System.Threading.Tasks;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    public interface ITimeZoneSyncHandler : ITimeTrackerViewModelAware
    {
        Task<bool> TrySyncTimeZoneAsync (string targetZoneIana, User currentUser, string activeWorkspaceId, bool showUnsubmittedApprovalsModal, ApiCallConfig apiConfig, Func<Task> zoneOffsetChangedAsync = null, GarlelioWindowEnum unsubmitApprovalsModalOwner = GarlelioWindowEnum.DETAILS);
        Task CheckAndSyncWorkspaceTimeZoneAsync (User currentUser, Workspace activeWorkspace, bool forceLocalTimeZone, ApiCallConfig apiConfig, Func<Task> zoneOffsetChangedAsync = null, GarlelioWindowEnum unsubmitApprovalsModalOwner = GarlelioWindowEnum.DETAILS);
    }
}
