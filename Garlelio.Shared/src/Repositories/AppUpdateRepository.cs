/*
 * Persists update records as rows of one SQLite table, using the base repository's GetAll and
 * IsTableEmpty for reads. Writes go through CreateInsertQuery, which turns the date, flag and size
 * into strings. Reads go through CreateDataFromReader, which parses them back by column position,
 * so the two formats and the column order in CreateTableQuery must stay in step. Rows can only be
 * added, not deleted or changed, and the version queries load every row and sort it in memory.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries;
using Garlelio.Shared.Repositories.Queries.Base;
using Microsoft.Data.Sqlite;
using System.Globalization;

namespace Garlelio.Shared.Repositories;

/// <summary>
/// Stores update records in SQLite; the reader takes columns by position, so their order must match
/// the table definition.
/// </summary>
public class AppUpdateRepository : RepositoryBase<AppUpdateInfo>, IAppUpdateRepository
{
    /// <summary>
    /// Column names shared by the create and insert queries; the reader does not use them, so
    /// renaming one here changes the SQL but not which position is read.
    /// </summary>
    private const string APP_NAME = "AppName";
    private const string APP_VERSION_INSTALLED = "AppVersionInstalled";
    private const string TITLE = "Title";
    private const string VERSION = "Version";
    private const string SHORT_VERSION = "ShortVersion";
    private const string RELEASE_NOTES_LINK = "ReleaseNotesLink";
    private const string RELEASE_NOTES_SIGNATURE = "ReleaseNotesSignature";
    private const string DESCRIPTION = "Description";
    private const string DOWNLOAD_LINK = "DownloadLink";
    private const string DOWNLOAD_PATH = "DownloadLocalPath";
    private const string DOWNLOAD_SIGNATURE = "DownloadSignature";
    private const string PUBLICATION_DATE = "PublicationDate";
    private const string IS_CRITICAL = "IsCriticalUpdate";
    private const string UPDATE_SIZE = "UpdateSize";
    private const string OPERATING_SYSTEM_STRING = "OperatingSystemString";
    private const string MIME_TYPE = "MIMEType";
    private const string RELEASE_NOTES_HTML = "ReleaseNotesHtml";

    public AppUpdateRepository(string databasePath)
        : base(databasePath)
    {

    }

    /// <summary>
    /// IF NOT EXISTS leaves an existing table unchanged, so added or reordered columns never reach
    /// an older database.
    /// </summary>
    public override string TableName => "AppUpdateInfo";

    /// <summary>
    /// PublicationDate is TEXT because it holds the formatted string from CreateInsertQuery; SQLite
    /// does not enforce the NVARCHAR lengths, so longer text is stored as is.
    /// </summary>
    protected override DBQueryBase CreateTableQuery =>
        new CreateTableQuery("IF NOT EXISTS", new[] {
            new QueryData(APP_NAME, null, "NVARCHAR(3000)"),
            new QueryData(APP_VERSION_INSTALLED, null, "NVARCHAR(3000)"),
            new QueryData(TITLE, null, "NVARCHAR(3000)"),
            new QueryData(VERSION, null, "NVARCHAR(3000)"),
            new QueryData(SHORT_VERSION, null, "NVARCHAR(3000)"),
            new QueryData(RELEASE_NOTES_LINK, null, "NVARCHAR(3000)"),
            new QueryData(RELEASE_NOTES_SIGNATURE, null, "NVARCHAR(3000)"),
            new QueryData(DESCRIPTION, null, "NVARCHAR(3000)"),
            new QueryData(DOWNLOAD_LINK, null, "NVARCHAR(3000)"),
            new QueryData(DOWNLOAD_PATH, null, "NVARCHAR(3000)"),
            new QueryData(DOWNLOAD_SIGNATURE, null, "NVARCHAR(3000)"),
            new QueryData(PUBLICATION_DATE, null, "TEXT"),
            new QueryData(IS_CRITICAL, null, "BIT"),
            new QueryData(UPDATE_SIZE, null, "INT"),
            new QueryData(OPERATING_SYSTEM_STRING, null, "NVARCHAR(3000)"),
            new QueryData(MIME_TYPE, null, "NVARCHAR(3000)"),
            new QueryData(RELEASE_NOTES_HTML, null, "NVARCHAR(10000)"),
        });
    /// <summary>
    /// Column indexes follow the CreateTableQuery order exactly; any NULL column makes GetString
    /// throw and the row cannot be read.
    /// </summary>
    protected override AppUpdateInfo CreateDataFromReader(SqliteDataReader reader)
    {
        // Date parsing must use the same format as CreateInsertQuery; since that format has no
        // seconds, a time of 14:07:59 is written and read back as 14:07, and a value in any other
        // layout makes ParseExact throw.
        return new AppUpdateInfo()
        {
            AppName = reader.GetString(0),
            AppVersionInstalled = reader.GetString(1),
            Title = reader.GetString(2),
            Version = reader.GetString(3),
            ShortVersion = reader.GetString(4),
            ReleaseNotesLink = reader.GetString(5),
            ReleaseNotesSignature = reader.GetString(6),
            Description = reader.GetString(7),
            DownloadLink = reader.GetString(8),
            DownloadLocalPath = reader.GetString(9),
            DownloadSignature = reader.GetString(10),
            PublicationDate = DateTime.ParseExact(reader.GetString(11), "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture),
            IsCriticalUpdate = reader.GetBoolean(12),
            UpdateSize = reader.GetInt32(13),
            OperatingSystemString = reader.GetString(14),
            MIMEType = reader.GetString(15),
            ReleaseNotesHtml = reader.GetString(16),
        };
    }

    /// <summary>
    /// The flag is written as "1" or "0" and the size as its decimal text; SQLite's numeric
    /// affinity on the BIT and INT columns stores these as integers, which GetBoolean and GetInt32
    /// then read.
    /// </summary>
    protected override InsertQuery CreateInsertQuery(AppUpdateInfo data)
    {
        return new InsertQuery(null, new[] {
            new QueryData(APP_NAME, data.AppName),
            new QueryData(APP_VERSION_INSTALLED, data.AppVersionInstalled),
            new QueryData(TITLE, data.Title),
            new QueryData(VERSION, data.Version),
            new QueryData(SHORT_VERSION, data.ShortVersion),
            new QueryData(RELEASE_NOTES_LINK, data.ReleaseNotesLink),
            new QueryData(RELEASE_NOTES_SIGNATURE, data.ReleaseNotesSignature),
            new QueryData(DESCRIPTION, data.Description),
            new QueryData(DOWNLOAD_LINK, data.DownloadLink),
            new QueryData(DOWNLOAD_PATH, data.DownloadLocalPath),
            new QueryData(DOWNLOAD_SIGNATURE, data.DownloadSignature),
            new QueryData(PUBLICATION_DATE, data.PublicationDate.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture)),
            new QueryData(IS_CRITICAL, data.IsCriticalUpdate ? "1" : "0"),
            new QueryData(UPDATE_SIZE, data.UpdateSize.ToString()),
            new QueryData(OPERATING_SYSTEM_STRING, data.OperatingSystemString),
            new QueryData(MIME_TYPE, data.MIMEType),
            new QueryData(RELEASE_NOTES_HTML, data.ReleaseNotesHtml),
        });
    }

    /// <summary>
    /// Records cannot be removed through this repository; any path that asks for a delete query
    /// throws NotSupportedException.
    /// </summary>
    protected override DeleteQuery CreateDeleteQuery(AppUpdateInfo data) => throw new NotSupportedException();

    /// <summary>
    /// Records are not edited in place either; a request for an update query throws
    /// NotSupportedException.
    /// </summary>
    protected override UpdateQuery CreateUpdateQuery(AppUpdateInfo data) => throw new NotSupportedException();

    public List<AppUpdateInfo> GetAllOrderedByVersion()
    {
        // Returns an empty list when the table has no rows, so callers never get null.
        if (IsTableEmpty())
            return new List<AppUpdateInfo>();

        // Version is compared by its numeric parts, so "10.0" sorts above "9.0"; unparsable versions sort last.
        return GetAll().OrderByDescending(x => ParseVersion(x.Version)).ThenByDescending(x => x.Version).ToList();
    }

    /// <summary>
    /// Version.TryParse needs at least major and minor parts, so "2.1.4" parses but "5", "v2.0" or
    /// null become 0.0 and sort together with a real 0.0 version, where the raw string then decides
    /// their order.
    /// </summary>
    private static Version ParseVersion(string? version)
    {
        return Version.TryParse(version, out var parsed) ? parsed : new Version(0, 0);
    }

    public AppUpdateInfo? GetLatestVersion()
    {
        // Each call reads and sorts the whole table, so fetching both the latest and the oldest
        // record costs two full reads.
        var versions = GetAllOrderedByVersion();
        if (versions == null || versions.Count == 0)
            return null;

        // First is the highest by that order and Last the lowest.
        return versions.First();
    }

    public AppUpdateInfo? GetOldestVersion()
    {
        var versions = GetAllOrderedByVersion();
        if (versions == null || versions.Count == 0)
            return null;

        // Because unparsable versions sort last, this can return such a record rather than the
        // lowest parsable version.
        return versions.Last();
    }
}
