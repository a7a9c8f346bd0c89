/*
 * Keeps screenshot records in the Screenshot SQLite table and gives RepositoryBase its layout, its
 * reader mapping and its insert and delete queries. Three public methods look rows up by entry or
 * by workspace, or move rows from a temporary entry id to a real one. Model-based updates are not
 * supported.
 */
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries.Base;
using Garlelio.Shared.Model;
using Microsoft.Data.Sqlite;
using Garlelio.Shared.Repositories.Queries;

namespace Garlelio.Shared.Repositories;

public class ScreenshotsRepository : RepositoryBase<ScreenshotModel>, IScreenshotsRepository
{
    public ScreenshotsRepository(string databasePath) : base(databasePath)
    {
    }

    public override string TableName => "Screenshot";

    /// <summary>
    /// Id is INTEGER PRIMARY KEY, which SQLite treats as the row id and fills in on insert, so the
    /// insert query leaves it out.
    /// </summary>
    protected override DBQueryBase CreateTableQuery => new CreateTableQuery("IF NOT EXISTS",
        new QueryData("Id", null, "INTEGER", "PRIMARY KEY"),
        new QueryData("Name", null, "NVARCHAR(50)", null),
        new QueryData("WorkspaceId", null, "NVARCHAR(50)", null),
        new QueryData("EntryId", null, "NVARCHAR(50)", null),
        new QueryData("CreatedDate", null, "NVARCHAR(50)", null),
        new QueryData("AbsoluteUrl", null, "NVARCHAR(150)", null),
        new QueryData("Signature", null, "NVARCHAR(10000)", null),
        new QueryData("RandomString", null, "NVARCHAR(20)", null),
        new QueryData("Resolution", null, "NVARCHAR(30)", null),
        new QueryData("GroupingByDate", null, "BOOLEAN", null)
        );

    public List<ScreenshotModel> GetAllScreenshotsFromDatabaseForCurrentEntry(string entryId)
    {
        // Passes "*" as the select list and filters on EntryId through the query data.
        return Get(new SelectQuery("*", new QueryData("EntryId", entryId)));
    }

    public List<ScreenshotModel> GetScreenshotsForCurrentWorkspace(string workspaceId)
    {
        // Doubles each single quote so the id stays a single SQL string literal; for example, a'b
        // becomes 'a''b'. A null id yields the empty literal ''.
        return Get(new CustomQuery($"SELECT * FROM {TableName} WHERE (WorkspaceId {DBOperators.EQUAL} '{workspaceId?.Replace("'", "''")}')"));
    }

    public void ReplaceTemporaryEntryIdWithRealOne(string temporaryEntryId, string realEntryId)
    {
        // Rewrites every row whose EntryId is the temporary id, with the same quote doubling
        // applied to both ids.
        Update(new CustomQuery($"UPDATE {TableName} SET EntryId = '{realEntryId?.Replace("'", "''")}' WHERE EntryId = '{temporaryEntryId?.Replace("'", "''")}'"));
    }

    /// <summary>
    /// Starts at ordinal 1, so the Id column is skipped and the mapping leaves it unset.
    /// </summary>
    protected override ScreenshotModel CreateDataFromReader(SqliteDataReader reader) =>
        new ScreenshotModel
        {
            name = reader.GetString(1),
            workspaceId = reader.GetString(2),
            entryId = reader.GetString(3),
            dateCreated = reader.GetString(4),
            absoluteUrl = reader.GetString(5),
            signature = reader.GetString(6),
            randomString = reader.GetString(7),
            resolution = reader.GetString(8),
            groupingByDate = reader.GetDouble(9)
        };

    /// <summary>
    /// Deletes by Name, so every row sharing that name is removed.
    /// </summary>
    protected override DeleteQuery CreateDeleteQuery(ScreenshotModel data) => new DeleteQuery(
        null,
        new QueryData("Name", data.name)
    );
    
    protected override InsertQuery CreateInsertQuery(ScreenshotModel data) => new InsertQuery(null,
        new QueryData("Name", data.name),
        new QueryData("WorkspaceId", data.workspaceId),
        new QueryData("EntryId", data.entryId),
        new QueryData("CreatedDate", data.dateCreated),
        new QueryData("AbsoluteUrl", data.absoluteUrl),
        new QueryData("Signature", data.signature),
        new QueryData("RandomString", data.randomString),
        new QueryData("Resolution", data.resolution),
        new QueryData("GroupingByDate", data.groupingByDate.ToString())
    );

    /// <summary>
    /// Calling this throws NotSupportedException, so a screenshot row cannot be changed through a
    /// model-based update.
    /// </summary>
    protected override UpdateQuery CreateUpdateQuery(ScreenshotModel data) => throw new NotSupportedException();
}
