using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Drop table' query. Tables that contain foreign keys with constraints (like 'CASCADE') may be 
/// affected depending on 'Delete' row query.
/// </summary>
public class DropTableQuery : DBQueryBase
{
    /// <summary>
    /// Represents 'Drop table' query.
    /// </summary>
    /// <param name="extraParam">Extra parameter, not used by 'Drop table' text.</param>
    /// <param name="queryData">Query data, not used by 'Drop table' text. <see cref="QueryData"/> for reference.</param>
    public DropTableQuery(string extraParam = null, params QueryData[] queryData) : base(extraParam, queryData)
    {
    }

    /// <summary>
    /// Returns <see cref="QueryType.DROP_TABLE"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.DROP_TABLE;

    /// <summary>
    /// Both the extra parameter and the column data are ignored.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        return "DROP TABLE " + tableName;
    }
}
