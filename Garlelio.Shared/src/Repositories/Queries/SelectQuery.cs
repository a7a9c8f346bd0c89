using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Select' query.
/// </summary>
public class SelectQuery : DBQueryBase
{
    /// <summary>
    /// Represents 'Select' query.
    /// </summary>
    /// <param name="extraParam">Extra parameter, appended after 'Select' text.</param>
    /// <param name="queryData">Specifies the columns that the 'Where' clause will operate on. <see cref="QueryData"/> for reference.</param>
    public SelectQuery(string extraParam = null, params QueryData[] queryData) : base(extraParam, queryData)
    {
    }

    /// <summary>
    /// Returns <see cref="QueryType.SELECT"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.SELECT;

    /// <summary>
    /// The extra parameter sits between SELECT and FROM, e.g. "*" gives "SELECT * FROM T ...";
    /// FormatExtraParam supplies the surrounding spaces.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        return "SELECT" + FormatExtraParam(extraParam)
                        + $"FROM {tableName}{GetWhereClause(queryData)}";
    }
}
