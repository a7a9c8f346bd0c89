/*
 * Kinds of query a table repository can run, with CUSTOM for anything outside the fixed set.
 */
namespace Garlelio.Shared.Repositories.Queries.Base;

public enum QueryType
{
    INSERT = 0,
    DELETE = 1,
    UPDATE = 2,
    SELECT = 3,
    CREATE_TABLE = 4,
    DROP_TABLE = 5,
    CUSTOM = 6
}
