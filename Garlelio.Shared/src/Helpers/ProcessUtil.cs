/*
 * Wraps process and window operations: detecting a window by its title through a Win32 call,
 * ending other instances of the running executable, the current process or processes by name,
 * checking whether a process exists, and restarting the reminder executable. The kill helpers log
 * failures through GarlelioLogger instead of throwing.
 */
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Setting;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Garlelio.Shared.Helpers;

public static class ProcessUtil
{
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr FindWindow(string? lpClassName, string lpWindowName);

    public static bool IsLoginWindowActive()
    {
        try
        {
            // With a null class name, FindWindow matches any top-level window titled "LogInView".
            // A zero handle means no match. The catch also turns a failed native call into false.
            var loginWindow = FindWindow(null, "LogInView");
            return loginWindow != IntPtr.Zero;
        }
        catch
        {
            return false;
        }
    }

    public static void KillRemainingProccesses()
    {
        var process = Process.GetCurrentProcess();
        if (process is null) { return; }

        // Collects every other process with this process's name, leaving itself out by id.
        var runningProcesses = Process.GetProcessesByName(process.ProcessName)
                                      .Where(p => p.Id != process.Id)
                                      .ToArray();

        if (runningProcesses is { Length: > 0 })
        {
            foreach (var runningProcess in runningProcesses)
            {
                // Each kill has its own try, so one failure is logged and the loop goes on.
                // WaitForExit has no timeout here, so this blocks until each process has ended.
                try
                {
                    runningProcess.Kill();
                    runningProcess.WaitForExit();
                }
                catch (Exception ex)
                {
                    GarlelioLogger.AddError(ex);
                }
            }
        }
    }

    public static void KillCurrentProcess()
    {
        try
        {
            var processCurrent = Process.GetCurrentProcess();
            processCurrent.Kill();
            bool exited = processCurrent.WaitForExit(3000);
            if (!exited)
            {
                GarlelioLogger.AddWarning($"KillCurrentProcess - process with name {processCurrent.ProcessName} failed to terminate.");
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    public static void KillProcessByName(params string[] processNames)
    {
        try
        {
            // One try wraps the whole loop, so the first exception stops every process and name
            // still left.
            foreach (var processName in processNames)
            {
                var processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    // The name is compared ignoring case.
                    if (process.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                        bool exited = process.WaitForExit(3000);
                        if (!exited)
                        {
                            GarlelioLogger.AddWarning($"KillProcessByName - Process with name {process.ProcessName} failed to terminate.");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    public static bool ProcessExists(string processName)
    {
        var processes = Process.GetProcessesByName(processName);

        return processes is { Length: > 0 };
    }

    public static bool TryStartReminderService(TimeTrackingSettings timeTrackingSettings)
    {
        try
        {
            // Returns false without starting anything when settings are null, reminders are off,
            // or ShutDownReminderServiceForUpdate is set.
            if (timeTrackingSettings == null || timeTrackingSettings.IsReminderOn == false || (timeTrackingSettings is not null && timeTrackingSettings.ShutDownReminderServiceForUpdate)) { return false; }

            // Ends any running instance first, so only the one started below remains.
            KillProcessByName("RenleRa");

            // The using disposes only this Process object; the started program keeps running, and
            // true is returned once Start succeeds.
            using var process = Process.Start(new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = "RenleRa.exe",
                WindowStyle = ProcessWindowStyle.Hidden,
            });
            return true;
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex, "Failed to start reminder service.");
            return false;
        }
    }
}
