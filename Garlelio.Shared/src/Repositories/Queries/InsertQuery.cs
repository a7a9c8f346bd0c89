using System;
using System.Text;
using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Insert' query.
/// </summary>
public class InsertQuery : DBQueryBase
{
    /// <summary>
    /// Represents 'Insert' query.
    /// </summary>
    /// <param name="extraParam">Extra parameter, appended after 'Insert' text.</param>
    /// <param name="queryData">Specifies the columns that the 'Insert' query will operate on and the individual values for each column.
    /// <see cref="QueryData.Value"/> represent the values. <see cref="QueryData"/> for reference.</param>
    public InsertQuery(string extraParam = null, params QueryData[] queryData) : base(extraParam, queryData)
    {
    }

    /// <summary>
    /// Returns <see cref="QueryType.INSERT"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.INSERT;

    /// <summary>
    /// Builds e.g. "INSERT INTO T (A,B) VALUES('x','y')"; at least one column is required, else it
    /// throws.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        if (queryData == null || queryData.Length == 0)
        {
            throw new ArgumentException(nameof(queryData));
        }
        string columnNames = GetColumnNames(queryData);
        string columnValues = GetColumnValues(queryData);
        return $"INSERT INTO {tableName} ({columnNames}) VALUES({columnValues})";
    }

    /// <summary>
    /// Column names in the order given, comma-separated, with no spaces.
    /// </summary>
    private static string GetColumnNames(params QueryData[] queryData)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < queryData.Length; i++)
        {
            sb.Append(queryData[i].ColumnName);
            if (i != queryData.Length - 1)
            {
                sb.Append(',');
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Values in the same order as the names, so the two lists line up position for position.
    /// </summary>
    private static string GetColumnValues(params QueryData[] queryData)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < queryData.Length; i++)
        {
            sb.Append($"{FormatQueryDataValue(queryData[i])}");
            if (i != queryData.Length - 1)
            {
                sb.Append(',');
            }
        }

        return sb.ToString();
    }
}
