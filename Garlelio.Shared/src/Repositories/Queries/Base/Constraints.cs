/*
 * SQL column constraint keywords, written as they appear in table definitions.
 */
namespace Garlelio.Shared.Repositories.Queries.Base;

public static class Constraints
{
    #region Constants

    public const string UNIQUE = "UNIQUE";
    /// <summary>
    /// Both keys contain a space. When building SQL, these two-word keywords are inserted as
    /// written.
    /// </summary>
    public const string PRIMARY_KEY = "PRIMARY KEY";
    public const string FOREIGN_KEY = "FOREIGN KEY";
    public const string NOT_NULL = "NOT NULL";

    #endregion
}
