/*
 * Contract for the AuthToken lifecycle: reading the user id and active workspace from a token
 * string, obtaining, exchanging, saving and removing tokens, and running a refresh timer.
 * TokenChanged hands over the new AuthToken, while ObtainTokenFailed carries no data. The
 * workspace-switch exchange returns fresh BootData instead of a token.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using System;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
    public interface ITokenHandler
    {
        event Action ObtainTokenFailed;
        event Action<AuthToken> TokenChanged;
        bool CheckTokenAvailability(string token);

        string ReadUserId(string token);
        string ReadActiveWorkspace(string token);
        Task<CakeExchangeTokenResponse> GetCakeExchnageToken(AuthToken authToken, string workspaceId, BootData boot, string subdomain = null);
        /// <summary>
        /// The exchange methods and ObtainAuthTokenAsync share the optional subdomain, boot and
        /// offline parameters, and offline defaults to false.
        /// </summary>
        Task<ExchangeToken> GetExchangeAuthTokenAsync(ExchangeTokenRequest request, string subdomain = null, BootData boot = null, bool offline = false);
        Task<AuthToken> ExchangeAuthTokenAsync(AuthToken existingAuthToken, ExchangeTokenRequest request, string subdomain = null, BootData boot = null, bool offline = false);
        Task<BootData> ExchangeNativeTokenOnWorkspaceSwitchAsync(WorkspaceDetail switchFromWorkspace, WorkspaceDetail switchToWorkspace, AuthToken currentToken, BootData currentBoot);
        AuthToken GetToken();
        Task<AuthToken> ObtainAuthTokenAsync(AuthToken existingAuthToken, string subdomain = null, BootData boot = null, bool offline = false);
        string[] ParseTokens(string arg);
        void RemoveToken();
        /// <summary>
        /// Restarting takes a token, BootData and an optional subdomain, while
        /// StopRefreshTokenTimer takes nothing.
        /// </summary>
        void RestartRefreshTokenTimer(AuthToken authToken, BootData boot, string subdomain = null);
        void SaveToken(AuthToken authToken);
        void StopRefreshTokenTimer();
        bool TokenExists();
    }
}
