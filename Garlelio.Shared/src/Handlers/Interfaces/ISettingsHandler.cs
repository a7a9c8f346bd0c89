/*
 * Contract that exposes five settings objects and keeps them up to date. User settings load
 * asynchronously through an API call, and workspace settings load by id. Each set can be updated
 * alone or all together, and the settings can also be disabled or cleared for a user and
 * workspace.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface ISettingsHandler
   {
      GeneralSettings GeneralSettings { get; }
      TimeTrackingSettings TimeTrackingSettings { get; }
      AutoTrackerSettings AutoTrackerSettings { get; }
      LocalWorkspaceSettings LocalWorkspaceSettings { get; }
      LocalAccountSettings LocalAccountSettings { get; }
      Task SetDefaultGeneralSettingsAsync();
      /// <summary>
      /// Takes an ApiCallConfig, while LoadLocalWorkspaceSettings is synchronous and needs only the
      /// workspace id.
      /// </summary>
      Task LoadLocalUserSettingsAsync(string userId, string workspaceId, ApiCallConfig config);
      void LoadLocalWorkspaceSettings(string workspaceId);
      void UpdateAutoTrackerSettings();
      void UpdateGeneralSettings();
      void UpdateTimeTrackingSettings();
      void UpdateLocalWorkspaceSettings();
      void UpdateLocalAccountSettings();
      void UpdateAllSettings();
      void DisableAllSettings();
      void EnsureAutoTimeZoneForAggregateView(Workspace workspace);

      void ClearSettings(string userId, string workspaceId);
   }
}
