/*
 * Flags for a data load: the busy indicator and logout on exception default to on, and offline
 * entry sync defaults to off.
 */
namespace Garlelio.Shared.Model.Config
{
    public class LoadDataConfig
    {
        public LoadDataConfig(bool showBusyIndicator = true, bool logoutOnException = true, bool syncOfflineEntries = false)
        {
            ShowBusyIndicator = showBusyIndicator;
            SyncOfflineEntries = syncOfflineEntries;
            LogoutOnException = logoutOnException;
            // Always true on construction; it changes only through the setter.
            CloseOtherWindows = true;
        }

        public bool ShowBusyIndicator { get; set; }
        public bool SyncOfflineEntries { get; set; }
        public bool LogoutOnException { get; set; }
        public bool CloseOtherWindows { get; set; }
    }
}
