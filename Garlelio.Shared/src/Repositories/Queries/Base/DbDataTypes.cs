namespace Garlelio.Shared.Repositories.Queries.Base;

/// <summary>
/// Column types of the older SQLite tables, written into CREATE TABLE and ALTER TABLE as they are.
/// </summary>
public static class DbDataTypes
{
    public const string BOOLEAN = "BOOLEAN";
    public const string DATETIME = "DATETIME";
    public const string INTEGER = "INTEGER";
    public const string NVARCHAR50 = "NVARCHAR(50)";
    public const string NVARCHAR70 = "NVARCHAR(70)";
    public const string NVARCHAR100 = "NVARCHAR(100)";
    public const string NVARCHAR150 = "NVARCHAR(150)";
}
