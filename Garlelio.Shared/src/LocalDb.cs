/*
 * Reads and writes application data and error time entries as JSON files at caller-supplied paths.
 * Failures are logged and never thrown. Reads fall back to an empty or caller-supplied container.
 * Every read and write runs under one shared lock, so file access from different threads in this
 * process is serialized. Saving an empty error list deletes its file instead of writing it, so a
 * later read of that path returns an empty list.
 */
using System.IO;
using Garlelio.Shared.Logger;
using System.Text.Json;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared;

public static class LocalDb
{
    /// <summary>
    /// Shared by all four file methods, so a save of the data file and a save of the error file
    /// also wait on each other.
    /// </summary>
    private static readonly object _lockObject = new object();

    /// <summary>
    /// Returns an empty container when the file is missing or cannot be read or parsed. It returns
    /// input, when not null, only if the outer existence check itself throws.
    /// </summary>
    public static GarlelioContainer GetData (string path, GarlelioContainer input)
    {
        try
        {
            // Checked outside the lock, so the file can still change between this check and the
            // read.
            if (!File.Exists(path))
            {
                return GetEmptyData();
            }
        
            try
            {
                lock (_lockObject)
                {
                    string jsonString = File.ReadAllText(path);
                    return JsonSerializer.Deserialize<GarlelioContainer>(jsonString);
                }
            }
            catch (Exception ex)
            {
                // Read and parse errors end here, so input is not used in this case, even when the
                // file is corrupt.
                GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
                return GetEmptyData();
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");

            if (input != null)
            {
                return input;
            }
            
            return GetEmptyData();
        }
    }

    /// <summary>
    /// Returns an empty list when the file is missing or any read or parse error occurs.
    /// </summary>
    public static List<TimeEntry> GetErrorEntries (string path)
    {
        try
        {
            if (!File.Exists(path))
            {
                return new List<TimeEntry>();
            }
        
            lock (_lockObject)
            {
                string jsonString = File.ReadAllText(path);
                return JsonSerializer.Deserialize<List<TimeEntry>>(jsonString);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");

            return new List<TimeEntry>();
        }
    }

    /// <summary>
    /// Overwrites the whole file with the serialized container. Errors are logged and not rethrown,
    /// so callers cannot tell whether the save worked.
    /// </summary>
    public static void SaveData(string path, GarlelioContainer data)
    {
        try
        {
            lock(_lockObject)
            {
                string jsonString = JsonSerializer.Serialize(data);
                File.WriteAllText(path, jsonString);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
        }
    }

    public static void SaveErrorEntries (string path, List<TimeEntry> data)
    {
        try
        {
            lock (_lockObject)
            {
                // An empty list removes the file, so there is no empty error file to read later.
                // File.Delete does not throw when the file is already absent. A null list throws
                // here and is only logged.
                if (data.Count > 0)
                {
                    string jsonString = JsonSerializer.Serialize(data);
                    File.WriteAllText(path, jsonString);

                    return;
                }

                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
        }
    }

    /// <summary>
    /// Builds a new instance on each call with every collection set and not null, so callers can
    /// add items without null checks.
    /// </summary>
    private static GarlelioContainer GetEmptyData ()
    {
        return new GarlelioContainer
        {
            Clients = new List<Client>(),
            Data = new TimeEntriesBulk
            {
                timeEntriesList = new List<TimeEntry>(),
                durationMap = new Dictionary<string, string>(),
                weekStatusMap = new Dictionary<string, Period>()
            },
            Permissions = new List<Permission>(),
            Projects = new List<Project>(),
            Tags = new List<GarlelioTag>(),
            User = new User(),
            Workspaces = new List<Workspace>(),
            CustomFields = new List<CustomField>()
        };
    }
}
