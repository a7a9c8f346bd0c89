using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents custom SQL query.
/// </summary>
public class CustomQuery : DBQueryBase
{
    /// <summary>
    /// Returns <see cref="QueryType.CUSTOM"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.CUSTOM;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Garlelio.Shared.Repositories.Queries.CustomQuery" /> class.
    /// </summary>
    /// <param name="sqlCommandText">Custom sql.</param>
    public CustomQuery(string sqlCommandText) : base()
    {
        // The text is used exactly as given, so any quoting of values inside it is the caller's
        // job.
        SqlCommandText = sqlCommandText;
    }

    /// <summary>
    /// Ignores table name, extra parameter and column data and returns the stored text unchanged.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        return SqlCommandText;
    }
}
