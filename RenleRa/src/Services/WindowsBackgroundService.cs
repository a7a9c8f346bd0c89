/*
 * Hosted service that turns clicks on reminder toasts into launches of RenraNix.exe and starts the
 * reminder timer when the host runs.
 */
using Garlelio.Shared.Logger;
using Garlelio.Shared.Services.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Diagnostics;

namespace RenleRa.Services
{
    public class WindowsBackgroundService : BackgroundService
    {
        private readonly IReminderService _reminderService;
        public WindowsBackgroundService(IReminderService reminderService)
        {
            _reminderService = reminderService;
        }

        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            // The activation handler is attached before base.StartAsync, which calls ExecuteAsync.
            // An argument of exactly action=startTimer passes startTimer to the app, and any other
            // argument passes addMissingTime.
            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                var startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = "RenraNix.exe",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = toastArgs.Argument.Equals("action=startTimer") ? "startTimer" : "addMissingTime"
                };
                try
                {
                    using var exeProcess = Process.Start(startInfo);
                    // Waits for the launched app to exit, so the activation callback is held until
                    // then.
                    exeProcess?.WaitForExit();
                }
                catch (Exception ex)
                {
                    GarlelioLogger.AddError(ex, $"[RenleRa] ");
                }
            };
            await base.StartAsync(cancellationToken);
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Returns a completed task right after starting the timer, so host startup is not held
            // up.
            _reminderService.StartReminderTimer();
            return Task.CompletedTask;
        }
    }
}
