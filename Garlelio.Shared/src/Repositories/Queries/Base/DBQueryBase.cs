/*
 * Base for SQL statement builders. A query carries an optional extra parameter and a list of
 * column conditions, and CreateSqlCommandText asks the subclass to render the text for a
 * repository's table. The static helpers render a WHERE clause from the conditions and format each
 * value, quoting it by column type and doubling single quotes.
 */
using System;
using System.Text;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Queries.Base
{
    public abstract class DBQueryBase
    {
        protected readonly string extraQueryParam;

        /// <summary>
        /// Thanks to params, callers can list conditions directly; with none, QueryDataList is an
        /// empty array, unless null is passed explicitly.
        /// </summary>
        protected DBQueryBase(string extraParam = null,
            params QueryData[] queryData)
        {
            extraQueryParam = extraParam;
            QueryDataList = queryData;
        }
        
        public string SqlCommandText { get; protected set; }
        public QueryData[] QueryDataList { get; protected set; }
        public abstract QueryType QueryType { get; }

        /// <summary>
        /// This must run before SqlCommandText is read; RepositoryBase.PrepareDBQuery calls it
        /// after setting column types.
        /// </summary>
        public void CreateSqlCommandText<T>(IOldRepository<T> repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            
            SqlCommandText = CreateSqlCommandText(repository.TableName, extraQueryParam, QueryDataList);
        }
        
        protected abstract string CreateSqlCommandText(string tableName, string extraParam, params QueryData[] queryData);

        public static string FormatExtraParam(string extraParam)
        {
            // For example, "*" becomes " * ", and null or whitespace becomes a single space, so
            // the result can sit between keywords without further spacing checks.
            return !string.IsNullOrWhiteSpace(extraParam)
                ? $" {extraParam} "
                : " ";
        }
        
        /// <summary>
        /// For example, (name, "x", text type) followed by (age, "3", integer type, "&gt;") gives "
        /// WHERE name = 'x' AND age &gt; 3"; no conditions give an empty string.
        /// </summary>
        public static string GetWhereClause(params QueryData[] queryData)
        {
            if (queryData == null || queryData.Length == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.Append(" WHERE ");
            for (var i = 0; i < queryData.Length; i++)
            {
                sb.Append(queryData[i].ColumnName);
                sb.Append(' ');
                // A blank comparison operator falls back to "=".
                sb.Append(string.IsNullOrWhiteSpace(queryData[i].ColumnNameValueOperator) ? "=" : queryData[i].ColumnNameValueOperator);
                sb.Append(' ');
                sb.Append(FormatQueryDataValue(queryData[i]));
                if (i != queryData.Length - 1)
                {
                    // A blank joiner falls back to AND, and the last condition's joiner is never
                    // used.
                    var operand = string.IsNullOrEmpty(queryData[i].NextQueryOperator) ? "AND" : queryData[i].NextQueryOperator;
                    sb.Append($" {operand} ");
                }
            }

            return sb.ToString();
        }
        
        public static string FormatQueryDataValue(QueryData queryData)
        {
            if (queryData == null)
            {
                return string.Empty;
            }
            
            // Quoting is skipped for IN, BETWEEN and NOT BETWEEN, whose value already holds the
            // list or range. Other values are quoted when the type is unknown or contains char,
            // date, time or text (e.g. VARCHAR, DATETIME, TEXT) but not for INTEGER or REAL.
            var isMarkNeeded = queryData.ColumnNameValueOperator != "IN" &&
                               queryData.ColumnNameValueOperator != "BETWEEN" &&
                               queryData.ColumnNameValueOperator != "NOT BETWEEN" && 
                               (string.IsNullOrEmpty(queryData.Type) || 
                               queryData.Type.Contains("char", StringComparison.OrdinalIgnoreCase) || 
                               queryData.Type.Contains("date", StringComparison.OrdinalIgnoreCase) || 
                               queryData.Type.Contains("time", StringComparison.OrdinalIgnoreCase) ||
                               queryData.Type.Contains("text", StringComparison.OrdinalIgnoreCase));
            var valueSb = new StringBuilder();
            // A null or empty value gives '' when quoting applies and an empty string otherwise.
            if (!string.IsNullOrEmpty(queryData.Value) && queryData.Value != null)
            {
                for (var i = 0; i < queryData.Value.Length; i++)
                {
                    valueSb.Append(queryData.Value[i]);
                    // Each single quote is doubled, e.g. it's becomes it''s; this is not done for
                    // IN, whose value carries its own quoted items.
                    if (queryData.Value[i] == '\'' && queryData.ColumnNameValueOperator != "IN")
                    {
                        valueSb.Append('\'');
                    }
                }
            }
            return isMarkNeeded 
                ? $"'{valueSb}'" 
                : valueSb.ToString();
        }
    }
}
