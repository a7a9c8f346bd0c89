using System.IO;
using Garlelio.Shared.Logger;

namespace RenraNix.Helpers
{
    public static class ShortcutHelper
    {
        /// <summary>
        /// Shortcuts to the app pinned to the taskbar, in the start menu and on the desktop that
        /// point at the program file in another folder, e.g. after an update moved it, lose their
        /// icon. They are pointed at the program that runs now.
        /// </summary>
        public static void EnsureShortcuts()
        {
            var exePath = Environment.ProcessPath;
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (string.IsNullOrEmpty(exePath) || shellType is null)
            {
                return;
            }

            var shortcutFolders = new (string Folder, SearchOption SearchOption)[]
            {
                (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar"), SearchOption.TopDirectoryOnly),
                (Environment.GetFolderPath(Environment.SpecialFolder.Programs), SearchOption.AllDirectories),
                (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), SearchOption.TopDirectoryOnly)
            };

            try
            {
                dynamic shell = Activator.CreateInstance(shellType);
                foreach (var (folder, searchOption) in shortcutFolders)
                {
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }

                    foreach (var shortcutPath in Directory.EnumerateFiles(folder, "*.lnk", searchOption))
                    {
                        dynamic shortcut = shell.CreateShortcut(shortcutPath);
                        string targetPath = shortcut.TargetPath;
                        if (!string.Equals(Path.GetFileName(targetPath), Path.GetFileName(exePath), StringComparison.OrdinalIgnoreCase)
                            || string.Equals(targetPath, exePath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        shortcut.TargetPath = exePath;
                        shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                        shortcut.IconLocation = exePath + ",0";
                        shortcut.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // The app starts without the shortcuts mended.
                GarlelioLogger.AddError(ex, "The app's shortcuts could not be checked");
            }
        }
    }
}
