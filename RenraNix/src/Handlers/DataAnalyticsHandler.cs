/*
 * Records usage events as local rows and uploads them as one batch. SaveSingleDataAnalytics builds
 * a record from the static session state on ViewModelBase (token, user, active workspace) plus
 * details of the machine, and stores it; any failure is logged instead of thrown.
 * SendDataAnalyticsToServer reads every stored row, posts them through the user handler, and
 * clears the store only after the post succeeds, so rows stay stored through offline or failed
 * attempts.
 */
using System.Reflection;
using System.Windows.Forms;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services.Interfaces;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;

namespace RenraNix.Handlers;

public class DataAnalyticsHandler : IDataAnalyticsHandler
{
    #region Private Variables

    private readonly IDataAnalyticsRepositoryEF dataAnalyticsRepository;
    private readonly IUserHandler               userHandler;
    private readonly INetworkService            networkService;

    #endregion

    public DataAnalyticsHandler(IDataAnalyticsRepositoryEF dataAnalyticsRepository, IUserHandler userHandler, INetworkService networkService)
    {
        this.dataAnalyticsRepository = dataAnalyticsRepository;
        this.userHandler             = userHandler;
        this.networkService          = networkService;
    }

    public Task DeleteAllDataAnalyticsAsync() => dataAnalyticsRepository.DeleteAllAsync();

    public void SaveSingleDataAnalytics(string moduleName, string featureName, string eventName)
    {
        try
        {
            var dataAnalytics = new DataAnalytics
            {
                id                 = IdUtil.GenerateId(),
                platform           = "Desktop",
                moduleName         = moduleName,
                featureName        = featureName,
                @event             = eventName,
                sessionId          = ViewModelBase.Jwt.token,
                userId             = ViewModelBase.CurrentUser.id,
                workspaceId        = ViewModelBase.ActiveWorkspace.id,
                eventTimeStamp     = DateTime.UtcNow.ToString(),
                appVersion         = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3),
                osType             = Environment.OSVersion.Platform.ToString(),
                osVersion          = Environment.OSVersion.Version.ToString(),
                location           = string.Empty,
                screenResolution   = Screen.PrimaryScreen.Bounds.Size.ToString(),
                networkType        = networkService.GetNetworkType(),
                wsUsers            = ViewModelBase.ActiveWorkspace.memberships?.Count,
                wsUsersActivated   = ViewModelBase.ActiveWorkspace.memberships?.Count(m => m?.membershipStatus == "ACTIVE"),
                wsUsersDeactivated = ViewModelBase.ActiveWorkspace.memberships?.Count(m => m?.membershipStatus == "INACTIVE"),
                wsUsersInvited     = ViewModelBase.ActiveWorkspace.memberships?.Count(m => m?.membershipStatus == "PENDING"),
            };

            dataAnalyticsRepository.Add(dataAnalytics);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    public async Task SendDataAnalyticsToServer()
    {
        var dataAnalyticsList = await dataAnalyticsRepository.GetAllAsync();

        // When offline, the rows are left in place for a later call.
        if (dataAnalyticsList.Count == 0 || ViewModelBase._isOffline)
        {
            return;
        }

        var posted = await userHandler.PostDataAnalytics(dataAnalyticsList, ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CreateDefaultApiConfigData());

        // A false result keeps the rows, so the next call sends them again with any new ones.
        if (posted)
        {
            await DeleteAllDataAnalyticsAsync();
        }
    }
}
