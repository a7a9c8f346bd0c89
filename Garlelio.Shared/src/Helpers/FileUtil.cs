using System;
using System.IO;
using Garlelio.Shared.Logger;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Helpers;

/// <summary>
/// File checks and deletes that log a failure instead of throwing it.
/// </summary>
public static class FileUtil
{
    public static bool FileExistsSafe(string path)
    {
        try
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex);
            return false;
        }
    }

    public static void DeleteFileIfExists(string path)
    {
        try
        {
            if (FileExistsSafe(path))
                File.Delete(path);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog($"Deleting {path} failed: {ex}", LogLevel.Warning);
        }
    }

    public static void DeleteMultipleFilesIfExist(params string[] paths)
    {
        foreach (var path in paths)
            DeleteFileIfExists(path);
    }
}
