using System;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.Interfaces
{
    /// <summary>
    /// Checks for new versions of the app, shows the release notes after an update and installs
    /// the latest one.
    /// </summary>
    public interface IAppUpdateHandler
    {
        string CurrentAppVersion { get; }

        event Action<PendingUpdateStatus> PendingUpdateStatusChanged;

        void Init ();
        void InstallUpdate ();
        AppUpdateInfo GetLatestVersionForUpdate ();
    }
}
