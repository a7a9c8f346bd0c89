using System;
using System.Text;
using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Create table' query. Example:
/// <code>CREATE TABLE table_name (column1 data_type, column2 data_type);</code>
/// </summary>
public class CreateTableQuery : DBQueryBase
{
    /// <summary>
    /// Represents 'Create table' query. Example:
    /// <code>CREATE TABLE table_name (column1 data_type, column2 data_type);</code>
    /// </summary>
    /// <param name="extraParam">Extra parameter, appended after 'Create table' text.</param>
    /// <param name="queryData">Specifies the columns that the 'Create table' query will operate on and they associated types.
    /// <see cref="QueryData"/> for reference.</param>
    public CreateTableQuery(string extraParam = null, params QueryData[] queryData) : base(extraParam, queryData)
    {
    }

    /// <summary>
    /// Returns <see cref="QueryType.CREATE_TABLE"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.CREATE_TABLE;

    /// <summary>
    /// Builds e.g. "CREATE TABLE IF NOT EXISTS T (Id INTEGER PRIMARY KEY,Name NVARCHAR(50))"; at
    /// least one column is required.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] columnData)
    {
        if (columnData == null || columnData.Length == 0)
        {
            throw new ArgumentException(nameof(columnData));
        }
        return $"CREATE TABLE{FormatExtraParam(extraParam)}{tableName} ({GetColumnNamesAndTypes(columnData)})";
    }

    /// <summary>
    /// Joins each column as "name type [constraint]" with commas; a constraint is written only when
    /// non-empty.
    /// </summary>
    private static string GetColumnNamesAndTypes(params QueryData[] columnData)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < columnData.Length; i++)
        {
            sb.Append(columnData[i].ColumnName);
            sb.Append($" {columnData[i].Type}");
            if (string.IsNullOrEmpty(columnData[i].Constraint) == false)
            {
                sb.Append($" {columnData[i].Constraint}");
            }
            if (i != columnData.Length - 1)
            {
                sb.Append(',');
            }
        }

        return sb.ToString();
    }
}
