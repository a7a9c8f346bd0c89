using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garlelio.Shared.Repositories.Queries.Base;

namespace Garlelio.Shared.Repositories.Queries;

/// <summary>
/// Represents 'Update' query.
/// </summary>
public class UpdateQuery : DBQueryBase
{
    /// <summary>
    /// Kept apart because the SET and WHERE parts of the text are built from different lists.
    /// </summary>
    private readonly IList<QueryData> _setQueries;
    private readonly IList<QueryData> _whereQueries;

    /// <summary>
    /// Returns <see cref="QueryType.UPDATE"/>.
    /// </summary>
    public override QueryType QueryType => QueryType.UPDATE;

    /// <summary>
    /// Represents 'Update' query.
    /// </summary>
    /// <param name="setQueries">Specifies the columns that the 'Set' clause will operate on, along with
    /// their individual values. <see cref="QueryData.Value"/> represent the column value. <see cref="QueryData"/> for reference.</param>
    /// <param name="whereQueries">Specifies the columns that the 'Where' clause will operate on, along with
    /// their individual values. <see cref="QueryData.Value"/> represent the column value. <see cref="QueryData"/> for reference.</param>
    public UpdateQuery(IList<QueryData> setQueries, IList<QueryData> whereQueries) : base()
    {
        // QueryDataList holds the set entries followed by the where entries; it stays unset when
        // both lists are null.
        _setQueries = setQueries;
        _whereQueries = whereQueries;

        if (setQueries != null)
        {
            if (whereQueries != null)
            {
                QueryDataList = setQueries.Concat(whereQueries).ToArray();
            }
            else
            {
                QueryDataList = setQueries.ToArray();
            }
        }
        else if (whereQueries != null)
        {
            QueryDataList = whereQueries.ToArray();
        }
    }

    /// <summary>
    /// Builds e.g. "UPDATE T SET A = '1',B = '2' WHERE ..."; with null or empty where entries every
    /// row is updated.
    /// </summary>
    protected override string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData)
    {
        return "UPDATE " + tableName + GetSetQueriesText() + GetWhereClause(_whereQueries?.ToArray());
    }

    /// <summary>
    /// Returns an empty string for a null or empty list, which leaves no SET clause in the
    /// statement.
    /// </summary>
    private string GetSetQueriesText()
    {
        if (_setQueries == null || _setQueries.Count == 0)
        {
            return string.Empty;
        }
        StringBuilder sb = new StringBuilder();
        sb.Append(" SET ");
        for (int i = 0; i < _setQueries.Count; i++)
        {
            sb.Append(_setQueries[i].ColumnName);
            sb.Append(' ');
            sb.Append(DBOperators.EQUAL);
            sb.Append(' ');
            sb.Append(FormatQueryDataValue(_setQueries[i]));
            if (i != _setQueries.Count - 1)
            {
                sb.Append(',');
            }
        }
        return sb.ToString();
    }
}
