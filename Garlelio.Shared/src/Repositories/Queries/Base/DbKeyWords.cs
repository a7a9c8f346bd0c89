namespace Garlelio.Shared.Repositories.Queries.Base;

public static class DbKeyWords
{
    public const string IF_NOT_EXISTS = "IF NOT EXISTS";
}
