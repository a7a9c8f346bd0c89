/*
 * Builds WPF image sources for the tray icon and for paths passed in by callers. It also keeps
 * per-user Windows Run registry entries in line with the settings. RefreshStartupApps decides
 * which of two executables should launch at login and passes each decision to
 * StartExeWhenPcStartup, which adds or removes a value named after the executable's file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Setting;

namespace RenraNix.Helpers
{
    public static class Accessories
    {
        public static ImageSource GetIconTray(bool started)
        {
            // The started flag picks between two icons embedded under the application's Assets
            // folder.
            var icon = started ? "GarlelioActive.ico" : "GarlelioInactive.ico";

            var logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("pack://application:,,,/Assets/" + icon);
            logo.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            logo.EndInit();

            return logo;
        }

        public static ImageSource GetImageSourceFromResources(string path)
        {
            var logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            logo.EndInit();

            return logo;
        }

        public static void StartExeWhenPcStartup(bool enable, string exePath)
        {
            try
            {
                var appName = Path.GetFileNameWithoutExtension(exePath);
                // Writable handle under HKEY_CURRENT_USER, so no elevation is needed; it is
                // disposed when the try block ends.
                using var registryValue = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                if (registryValue == null)
                {
                    GarlelioLogger.AddWarning($"Try to {(enable ? "enable" : "disable")} the app {appName} when PC starts, but registry is null!");
                    return;
                }

                if (enable)
                {
                    // Quoted so a path containing spaces is read as a single command.
                    string executablePath = "\"" + exePath + "\"";
                    registryValue.SetValue(appName, executablePath);
                }
                else
                {
                    // Disabling an entry that was never added does nothing instead of throwing.
                    registryValue.DeleteValue(appName, throwOnMissingValue: false);
                }
            }
            catch (Exception ex)
            {
                // Every failure, such as denied registry access, is logged and swallowed, so
                // callers never see it.
                GarlelioLogger.AddError(ex);
            }
        }

        public static void RefreshStartupApps(GeneralSettings generalSettings, TimeTrackingSettings timeTrackingSettings)
        {
            var exePath = Process.GetCurrentProcess().MainModule?.FileName?.Replace(".dll", ".exe");
            StartExeWhenPcStartup(generalSettings != null && generalSettings.StartGarlelioWhenPCStarts, exePath);

            var remindersExePath = Path.GetFullPath("RenleRa.exe");
            // The reminder app is registered only when reminders are on and the main app is not
            // set to start itself; otherwise its entry is removed. For example, with both settings
            // true the main app is added and the reminder entry is deleted.
            StartExeWhenPcStartup(timeTrackingSettings != null && timeTrackingSettings.IsReminderOn &&
                                generalSettings is not { StartGarlelioWhenPCStarts: true },
                remindersExePath);
        }
    }
}
