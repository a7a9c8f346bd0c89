/*
 * Shared column-name constants for table queries.
 */
namespace Garlelio.Shared.Repositories.Base;

public static class TableColumnNames
{
    public const string ID_COLUMN = "Id";
}
