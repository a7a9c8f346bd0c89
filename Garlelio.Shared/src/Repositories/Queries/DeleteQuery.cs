using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Delete' query. Tables that contain foreign keys with constraints (like 'CASCADE') may be
/// affected depending on 'Delete' row query.
/// </summary>
public class DeleteQuery : DBQueryBase
{
    /// <summary>
    /// Represents 'Delete' query.
    /// </summary>
    /// <param name="tableRows">Extra parameter, appended after 'Delete' text.</param>
    /// <param name="queryData">Specifies the columns that the 'Where' clause will operate on. <see cref="QueryData"/> for reference.</param>
    public DeleteQuery(string tableRows = null, params QueryData[] queryData) : base(tableRows, queryData)
    {
    }

    /// <summary>
    /// Returns <see cref="QueryType.DELETE"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.DELETE;

    /// <summary>
    /// With no column data the where clause is expected to be empty, which deletes every row in the
    /// table. The extra parameter is not written into the text.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        return "DELETE FROM " + tableName + GetWhereClause(queryData);
    }
}
