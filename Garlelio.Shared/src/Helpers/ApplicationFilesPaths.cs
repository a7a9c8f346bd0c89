/*
 * Builds absolute paths for the app's data, log, settings, database, token and temporary files.
 * All of them sit in a Garlelio folder under the user's local application data, except the
 * screenshot storage folder. The fields only hold strings; nothing here creates the folders or
 * files. Static initializers run in textual order, so AppDataBaseDirectory and
 * AppDataCakeDirectory must stay declared above every field that combines them; if moved lower
 * they would still be null when read, and Path.Combine would throw.
 */
namespace Garlelio.Shared.Helpers;

using System;
using System.IO;

public static class ApplicationFilesPaths
{
  public static readonly string AppDataBaseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
  
  public static readonly string AppDataCakeDirectory = Path.Combine(AppDataBaseDirectory, "Garlelio");
  
  /// <summary>
  /// LogFile is a single Logs.txt file, while LogDirectoryPath is a separate Logs folder beside it.
  /// </summary>
  public static readonly string LogFile = Path.Combine(AppDataCakeDirectory, "Logs.txt");
  public static readonly string LogDirectoryPath = Path.Combine(AppDataCakeDirectory, "Logs");

  public static readonly string DataFile = Path.Combine(AppDataCakeDirectory, "Data.garlelio");
  //! placeholders replaced with data in ApplicationSettingsManager
  public static readonly string SettingsFile = Path.Combine(AppDataCakeDirectory, "{0}.Settings.garlelio");

  public static readonly string OldDatabasePath = Path.Combine(AppDataCakeDirectory, "GarlelioDB.db");
  public static readonly string EFDataBasePath = Path.Combine(AppDataCakeDirectory, "GarlelioDB_v2.db");

  /// <summary>
  /// Sits directly under local application data, not inside the Garlelio folder.
  /// </summary>
  public static readonly string ScreenshotAbsoluteUrl = Path.Combine(AppDataBaseDirectory, "GarlelioStorage");
  public static readonly string ErrorFile = Path.Combine(AppDataCakeDirectory, "EntryErrors.garlelio");

  // ACT token files
  public static readonly string ACTCheckToken = Path.Combine(AppDataCakeDirectory, "ACTCheck.tkn");
  public static readonly string ACTSubdomainToken = Path.Combine(AppDataCakeDirectory, "ACTSubdomain.tkn");
  public static readonly string ACTCustomToken = Path.Combine(AppDataCakeDirectory, "ACTCustom.tkn");

  public static readonly string LogoutTempFile = Path.Combine(AppDataCakeDirectory, "Logout.tmp");
  public static readonly string ShowTempFile = Path.Combine(AppDataCakeDirectory, "Show.tmp");
  public static readonly string AppSettingsFile = Path.Combine(AppDataCakeDirectory, "AppSettings.garlelio");
}
