/*
 * Declares handling an activated toast notification and two toast button actions: add a missing
 * timer, and start a timer.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System.Threading.Tasks;

namespace RenraNix.Handlers.Interfaces
{
    public interface IToastNotificationHandler
    {
        Task HandleToastNotificationAsync (ToastNotificationActivatedEventArgsCompat args);
        Task AddMissingTimerToastButtonAsync ();
        Task StartTimerToastButtonAsync ();
    }
}
