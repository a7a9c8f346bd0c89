/*
 * Persists two kinds of settings on disk. The first is a flat string name/value collection, stored
 * as Base64-encoded JSON. The second is a per-user settings file in plain JSON that holds general
 * preferences plus a list of per-workspace entries. GetSettings and SaveSettings convert between
 * the flat GarlelioSettings view that callers use and the GarlelioUserSettings file shape, and
 * they rely on GarlelioUserSettings.GetSettings and UpdateSettings for the workspace part.
 * GetSettings also migrates a legacy per-workspace file the first time the new file is missing.
 * Every public method logs and swallows exceptions instead of throwing.
 */
using AutoMapper;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Garlelio.Shared.Managers
{
    public static class SettingsManager
    {
        /// <summary>
        /// Taken only by GetSettings and SaveSettings, so reads and writes of the user settings
        /// file from threads in this process do not interleave. The app-settings methods never take
        /// it, and a static lock does not coordinate separate processes.
        /// </summary>
        private static readonly object _lockObject = new object();
        public static void SaveAppSettings(NameValueCollection appSettings)
        {
            try
            {
                // The dictionary is serialized compactly and then Base64-encoded from its UTF-8
                // bytes, so GetAppSettings must undo both steps in reverse order.
                string json = JsonConvert.SerializeObject(appSettings.ToNameValueDictionary(), Newtonsoft.Json.Formatting.None);
                string base64Json = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                File.WriteAllText(ApplicationFilesPaths.AppSettingsFile, base64Json);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
            }
        }

        public static NameValueCollection GetAppSettings()
        {
            try
            {
                if (!File.Exists(ApplicationFilesPaths.AppSettingsFile))
                {
                    // A missing file is not an error, and callers get an empty collection.
                    return new NameValueCollection();
                }
                // Undoes SaveAppSettings by decoding Base64, then UTF-8, then parsing JSON into a
                // string dictionary. Content that is not valid Base64 or JSON lands in the catch
                // and yields an empty collection.
                byte[] base64Json = Convert.FromBase64String(File.ReadAllText(ApplicationFilesPaths.AppSettingsFile));
                string json = Encoding.UTF8.GetString(base64Json);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(json).ToNameValueCollection();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
            }
            return new NameValueCollection();
        }

        public static GarlelioSettings GetSettings(string path, string workspaceId)
        {
            try
            {
                if (File.Exists(path))
                {
                    lock (_lockObject)
                    {
                        var jsonString = File.ReadAllText(path);
                        GarlelioUserSettings settings = System.Text.Json.JsonSerializer.Deserialize<GarlelioUserSettings>(jsonString);
                        // If the file holds the JSON literal null, settings is null and the method
                        // returns null rather than a default object.
                        return settings?.GetSettings(workspaceId);
                    }
                }

                // With no new-format file yet, the method starts from an empty
                // GarlelioUserSettings and folds in any legacy file. It then writes the result, so
                // the next call takes the branch above.
                var newSettings = new GarlelioUserSettings();
                // The doubled braces keep {workspace} literal in the interpolated string, and
                // Replace then inserts the id. For example, workspace "ab" gives
                // <CommonApplicationData>\Garlelio\ab.Settings.garlelio.
                string oldSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\Garlelio\\{{workspace}}.Settings.garlelio".Replace("{workspace}", workspaceId);
                if (File.Exists(oldSettingsPath))
                {
                    lock (_lockObject)
                    {
                        var oldSettingsString = File.ReadAllText(oldSettingsPath);
                        var oldSettings = System.Text.Json.JsonSerializer.Deserialize<GarlelioSettings>(oldSettingsString);
                        if (oldSettings != null)
                        {
                            newSettings.UpdateSettings(oldSettings, workspaceId);
                        }
                    }
                    // The legacy file is deleted only after a successful read and merge. If
                    // deserialization throws, control jumps to the catch and the file stays in
                    // place.
                    File.Delete(oldSettingsPath);
                }

                lock (_lockObject)
                {
                    var newSettingsJson = System.Text.Json.JsonSerializer.Serialize(newSettings);
                    File.WriteAllText(path, newSettingsJson);
                }
                return newSettings.GetSettings(workspaceId);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
            }
            // Reached only after an exception was logged, so the caller gets a default-constructed
            // object.
            return new GarlelioSettings();
        }

        public static void SaveSettings(string path, GarlelioSettings settings, string workspaceId)
        {
            try
            {
                GarlelioUserSettings fileSetting;
                if (File.Exists(path))
                {
                    lock (_lockObject)
                    {
                        var fileSettingString = File.ReadAllText(path);
                        // A corrupt existing file is logged and replaced by an empty object. The
                        // write below then overwrites it, and the workspace entries it held are
                        // gone.
                        try
                        {
                            fileSetting = System.Text.Json.JsonSerializer.Deserialize<GarlelioUserSettings>(fileSettingString);
                        }
                        catch (Exception ex)
                        {
                            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
                            fileSetting = new GarlelioUserSettings();
                        }
                    }
                }
                else
                {
                    fileSetting = new GarlelioUserSettings();
                }

                var mapper = new Mapper(new MapperConfiguration(cfg => cfg.CreateMap<GarlelioSettings, GarlelioUserSettings>()));
                // The workspace entries are copied out first, because Map builds a brand-new
                // GarlelioUserSettings and would otherwise drop them.
                var templistwpspace = new List<GarlelioWorkspaceSettings>();
                if (fileSetting.WorkspaceSettings != null)
                {
                    templistwpspace.AddRange(fileSetting.WorkspaceSettings);
                }
                // Every general preference now comes from the passed-in settings, and whatever the
                // file held for them is overwritten.
                fileSetting = mapper.Map<GarlelioUserSettings>(settings);
                fileSetting.WorkspaceSettings = templistwpspace;
                // Inserts or replaces only this workspace's entry, while the other workspaces'
                // entries carried over above stay as they were.
                fileSetting.UpdateSettings(settings, workspaceId);

                lock (_lockObject)
                {
                    var updatedUserSettingJson = System.Text.Json.JsonSerializer.Serialize(fileSetting);
                    File.WriteAllText(path, updatedUserSettingJson);
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
            }
        }
    }
}
