/*
 * Stores authentication tokens in the Token SQLite table, with the owning user id, for
 * RepositoryBase to read, insert and delete. UpdateTableToLatestVersion adds UserId to tables
 * created without it. The reader turns that column's NULL into an empty string, and the delete
 * query then matches such a token on the two token columns only.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.Interfaces;
using Garlelio.Shared.Repositories.Queries.Base;
using Garlelio.Shared.Model.Token;
using Microsoft.Data.Sqlite;
using Garlelio.Shared.Repositories.Queries;

namespace Garlelio.Shared.Repositories;

public class TokenRepository : RepositoryBase<AuthToken>, ITokenRepository
{
    private const string ACCESS_TOKEN_COLUMN = "AccessToken";
    private const string REFRESH_TOKEN_COLUMN = "RefreshToken";
    private const string USER_ID = "UserId";
    public TokenRepository(string databasePath) : base(databasePath)
    {
    }

    public override string TableName => "Token";

    protected override DBQueryBase CreateTableQuery => new CreateTableQuery("IF NOT EXISTS",
        new QueryData(ACCESS_TOKEN_COLUMN, null, "NVARCHAR(1000)", null),
        new QueryData(REFRESH_TOKEN_COLUMN, null, "NVARCHAR(1000)", null),
        new QueryData(USER_ID, null, "NVARCHAR(1000)", null)
    );

    /// <summary>
    /// Ordinals follow the create order. Only UserId is checked for NULL, because rows written
    /// before that column was added hold NULL there.
    /// </summary>
    protected override AuthToken CreateDataFromReader(SqliteDataReader reader) => new AuthToken
    {
        token = reader.GetString(0),
        refreshToken = reader.GetString(1),
        userId = reader.IsDBNull(2) ? "" : reader.GetString(2)
    };

    /// <summary>
    /// The row is matched on all three columns, so a token stored with a different user id is left
    /// in place. An empty user id (read from a NULL column) is matched on the two token columns only.
    /// </summary>
    protected override DeleteQuery CreateDeleteQuery(AuthToken data) => string.IsNullOrEmpty(data.userId)
        ? new DeleteQuery("*",
            new QueryData(ACCESS_TOKEN_COLUMN, data.token),
            new QueryData(REFRESH_TOKEN_COLUMN, data.refreshToken))
        : new DeleteQuery("*",
            new QueryData(ACCESS_TOKEN_COLUMN, data.token),
            new QueryData(REFRESH_TOKEN_COLUMN, data.refreshToken),
            new QueryData(USER_ID, data.userId)
        );

    /// <summary>
    /// Needed because the IF NOT EXISTS create leaves an older table without UserId.
    /// </summary>
    protected override void UpdateTableToLatestVersion()
    {
        DbHelper.AddColumnIfNotExists(_databasePath, TableName, USER_ID, "NVARCHAR(1000)");
    }

    /// <summary>
    /// Writes data.userId unchanged; the empty-string handling for UserId applies only on read and
    /// delete.
    /// </summary>
    protected override InsertQuery CreateInsertQuery(AuthToken data) => new(null,
        new QueryData(ACCESS_TOKEN_COLUMN, data.token),
        new QueryData(REFRESH_TOKEN_COLUMN, data.refreshToken),
        new QueryData(USER_ID, data.userId));

    /// <summary>
    /// Calling this throws NotSupportedException, so a stored token cannot be changed through a
    /// model-based update.
    /// </summary>
    protected override UpdateQuery CreateUpdateQuery(AuthToken data) => throw new NotSupportedException();
}
