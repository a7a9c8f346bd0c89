/*
 * Write kind: none, insert, update or delete; NONE is 0 and the default.
 */
namespace Garlelio.Shared.Enums;

public enum SaveOperation
{
    NONE,
    INSERT,
    UPDATE,
    DELETE
}
