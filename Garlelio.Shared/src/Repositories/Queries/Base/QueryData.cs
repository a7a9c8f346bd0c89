/*
 * One column condition or column definition: name, value, declared type, constraint, the
 * comparison operator and the operator that joins it to the next condition.
 */
namespace Garlelio.Shared.Repositories.Queries.Base
{
    public class QueryData
    {
        /// <summary>
        /// The operator defaults to "=" and the joiner to "AND"; Type is overwritten by
        /// RepositoryBase.PrepareDBQuery whenever the table's columns are known.
        /// </summary>
        public QueryData(string columnName, string columnValue = null, string type = null, string constraint = null, string columnNameValueOperator = "=", string nextQueryOperator = "AND")
        {
            ColumnName = columnName;
            Value = columnValue;
            Type = type;
            Constraint = constraint;
            ColumnNameValueOperator = columnNameValueOperator;
            NextQueryOperator = nextQueryOperator;
        }

        public string ColumnName { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string Constraint { get; set; }
        public string ColumnNameValueOperator { get; set; }
        public string NextQueryOperator { get; set; }
    }
}
