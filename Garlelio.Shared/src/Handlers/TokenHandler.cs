/*
 * Manages the app's JWT auth tokens: it reads claims and expiry from token strings, keeps a single
 * stored token in the repository, and gets new tokens from the backend by refresh, by exchange, or
 * on a workspace switch. Each successful fetch ends the same way. It restarts the refresh timer,
 * raises TokenChanged, and then saves the token, so subscribers get the token before it is
 * persisted. The timer carries the token, boot data and subdomain as TimerData state. When it
 * fires, RefreshTick calls RefreshTokenAsync, which checks connectivity and then posts the refresh
 * token. That repeats the same cycle and schedules the next refresh.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Cache;
using System.Threading.Tasks;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace Garlelio.Shared.Handlers
{
    public class TokenHandler : ITokenHandler
    {
        private readonly JwtSecurityTokenHandler _handler;
        private readonly IGarlelioHttpWrapper _httpWrapper;
        private readonly INetworkService _networkService;
        /// <summary>
        /// Built once in the constructor. Each scheduled refresh reuses it through ChangeState and
        /// Start instead of creating a new timer.
        /// </summary>
        private readonly IAppTimer _refreshTimer;
        private readonly ITokenRepositoryEF _tokenRepository;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IAppConfigHandler _appConfigHandler;

        /// <summary>
        /// Raised after a successful refresh, exchange or workspace switch, before the token is
        /// written to the repository.
        /// </summary>
        public event Action<AuthToken> TokenChanged;

        /// <summary>
        /// Raised only when the shared ObtainAuthTokenAsync path throws. A non-success HTTP
        /// response returns null without raising it.
        /// </summary>
        public event Action ObtainTokenFailed;

        public TokenHandler(IGarlelioHttpWrapper httpWrapper, ITokenRepositoryEF tokenRepository,
            IUnitOfWork unitOfWork, INetworkService networkService, IAppConfigHandler appConfigHandler)
        {
            _httpWrapper = httpWrapper;
            _unitOfWork = unitOfWork;
            _appConfigHandler = appConfigHandler;

            _tokenRepository = tokenRepository;
            _networkService = networkService;
            _handler = new JwtSecurityTokenHandler();
            // The timer starts with null state and an int.MaxValue period. The real state and due
            // time are set later by RestartRefreshTokenTimer.
            _refreshTimer = new AppTimer(RefreshTick, null, int.MaxValue) { FireCallbackOnce = true };
        }

        /// <summary>
        /// Returns true while the current UTC time is at or before the token's exp. A malformed
        /// token is logged and the exception is rethrown rather than reported as false.
        /// </summary>
        public bool CheckTokenAvailability(string token)
        {
            try
            {
                var decoded = DecodeToken(token);
                return DateTime.UtcNow <= decoded;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                throw;
            }
        }

        public string ReadUserId(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return string.Empty;
            }
            try
            {
                // ReadJwtToken only parses the token and does not check its signature. A malformed
                // string throws and lands in the catch, which returns an empty string.
                var userId = _handler.ReadJwtToken(token).Subject;
                return userId;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string ReadActiveWorkspace(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return string.Empty;
            }
            try
            {
                // Looks for the "activeWs" claim. A missing claim returns null, while a blank or
                // unparseable token returns an empty string, so callers see two different "absent"
                // values.
                var activeWorkspaceClaim = _handler.ReadJwtToken(token).Claims?.FirstOrDefault(c => c.Type == "activeWs");
                return activeWorkspaceClaim?.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the token's ValidTo (its exp claim) and throws on a malformed token. Callers
        /// such as CheckTokenAvailability and RestartRefreshTokenTimer depend on that exception.
        /// </summary>
        public DateTime DecodeToken(string token)
        {
            var readableToken = _handler.ReadJwtToken(token);

            return readableToken.ValidTo;
        }

        public AuthToken GetToken()
        {
            try
            {
                // SaveToken deletes every row before adding one, so the first element is taken as
                // the current token. An empty table or a repository error gives null.
                var tokenList = _tokenRepository.GetAll();
                if (tokenList != null && tokenList.Count > 0)
                {
                    return tokenList.ElementAt(0);
                }

                return null;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return null;
            }
        }

        public async Task<CakeExchangeTokenResponse> GetCakeExchnageToken(AuthToken authToken, string workspaceId, BootData boot, string subdomain = null)
        {
            try
            {
                // The base URL comes from GetPostTokenBaseUrl, so it falls back to the "baseURL"
                // app setting when boot has no ApiUrl.
                var getTokenUrl = GetPostTokenBaseUrl(boot) + "/cake/exchange?workspaceId=" + workspaceId;

                var response = await _httpWrapper
                    .GetAsync<CakeExchangeTokenResponse>(new HttpWrapperData(getTokenUrl, authToken.token, subdomain))
                    ;
                return response.ResponseObject;
            }
            catch
            {
                // Any failure, including a null authToken or a null response, is swallowed and
                // reported as null.
                return null;
            }
        }

        public async Task<ExchangeToken> GetExchangeAuthTokenAsync(ExchangeTokenRequest request, string subdomain = null,
            BootData boot = null, bool offline = false)
        {
            if (offline)
            {
                GarlelioLogger.AddWarning("Try to get exchange auth token, but app is in offline mode.");
                return null;
            }

            // First of two steps: the one-time backend token is posted to the "authTokenExchange"
            // endpoint. A failed or missing response gives null, and the failure is logged.
            var url = _appConfigHandler.GetApiEndpoint(boot, "authTokenExchange");
            var response = await _httpWrapper.PostTokenAsync<ExchangeTokenRequest, ExchangeToken>(GetPostTokenHttpWrapperData(url, request, subdomain)).ConfigureAwait(false);
            if (response == null || !response.IsSuccess)
            {
                GarlelioLogger.AddError(null, $"GetExchangeAuthTokenAsync failed when post exchange token request");
                return null;
            }
            return response.ResponseObject;
        }

        public async Task<AuthToken> ExchangeAuthTokenAsync(AuthToken existingAuthToken, ExchangeTokenRequest request, string subdomain = null,
            BootData boot = null, bool offline = false)
        {
            if (offline)
            {
                GarlelioLogger.AddWarning("Try to exchange auth token, but app is in offline mode.");
                return null;
            }

            // Exchange one-time backend token for Auth tokens
            var exchangeToken = await GetExchangeAuthTokenAsync(request, subdomain, boot, offline).ConfigureAwait(false);

            // Exchange tokens for access and refresh token
            var postTokenUrl = _appConfigHandler.GetApiEndpoint(boot, "authExchange");
            // This calls the private generic overload, so the refresh timer, the TokenChanged
            // event and saving all apply to exchanged tokens too.
            return await ObtainAuthTokenAsync(existingAuthToken, exchangeToken, postTokenUrl, subdomain, boot, offline);
        }

        public Task<AuthToken> ObtainAuthTokenAsync(AuthToken existingAuthToken, string subdomain = null,
            BootData boot = null, bool offline = false)
        {
            var postTokenUrl = _appConfigHandler.GetApiEndpoint(boot, "authTokenRefresh");
            // A refresh sends only the stored refresh token, to the "authTokenRefresh" endpoint.
            // The returned tokens are written into the same existingAuthToken object.
            var retryPostTokenRequest = new RefreshTokenRequest() { refreshToken = existingAuthToken.refreshToken };
            return ObtainAuthTokenAsync(existingAuthToken, retryPostTokenRequest, postTokenUrl, subdomain, boot, offline);
        }

        public async Task<BootData> ExchangeNativeTokenOnWorkspaceSwitchAsync(WorkspaceDetail switchFromWorkspace, WorkspaceDetail switchToWorkspace, AuthToken currentToken, BootData currentBoot)
        {
            try
            {
                // The exchange request uses the subdomain of the workspace being left. The login
                // request below uses the target workspace's subdomain, taken from its freshly
                // fetched boot data.
                var subdomain = switchFromWorkspace.GetSubdomainName(currentBoot);
                // The "exchangeNative" endpoint is a format string whose placeholder receives the
                // target workspace id.
                var exchangeNativeUrl = string.Format(_appConfigHandler.GetApiEndpoint(currentBoot, "exchangeNative"), switchToWorkspace.workspaceId);

                var exchangeNativeResponse = await _httpWrapper.PostTokenAsync<GarlelioToken, ExchangeCakeTokenResponse>
                    (GetPostTokenHttpWrapperData(exchangeNativeUrl, new GarlelioToken { garlelioAccessToken = currentToken.token }, subdomain)).ConfigureAwait(false);

                if (exchangeNativeResponse == null || !exchangeNativeResponse.IsSuccess)
                {
                    GarlelioLogger.AddError(null, $"ExchangeNativeTokenOnWorkspaceSwitchAsync failed when post exchange token request");
                    return null;
                }

                // The target workspace's boot data is fetched with no token and no subdomain. The
                // method's return value is this boot data, so the caller can switch over to it.
                var newbootResponse = await _httpWrapper.GetAsync<BootData>(new HttpWrapperData(switchToWorkspace.workspaceUrl + "/web/boot", string.Empty, string.Empty));
                var switchToSubdomainName = switchToWorkspace.GetSubdomainName(newbootResponse.ResponseObject);
                var exchangeNativeLoginUrl = _appConfigHandler.GetApiEndpoint(newbootResponse.ResponseObject, "exchangeNativeLogin");

                // The cake exchange token from the first step is posted together with the current
                // access and refresh tokens to get tokens for the new workspace.
                var tokenResponse = await _httpWrapper.PostTokenAsync<ExchangeNativeLoginRequest, AuthToken>(new HttpWrapperData(exchangeNativeLoginUrl, string.Empty, switchToSubdomainName, string.Empty, new ExchangeNativeLoginRequest()
                {
                    cakeExchangeToken = exchangeNativeResponse.ResponseObject.cakeExchangeToken,
                    localAuthToken = currentToken.token,
                    localRefreshToken = currentToken.refreshToken
                })).ConfigureAwait(false);

                if (!tokenResponse.IsSuccess)
                    return null;

                // A new AuthToken object is built here, unlike the refresh path, which changes the
                // existing one. userId is read from the new access token.
                var authToken = new AuthToken()
                {
                    token = tokenResponse.ResponseObject?.token,
                    refreshToken = tokenResponse.ResponseObject?.refreshToken,
                    userId = ReadUserId(tokenResponse.ResponseObject?.token)
                };
                RestartRefreshTokenTimer(authToken, newbootResponse.ResponseObject, switchToSubdomainName);
                TokenChanged?.Invoke(authToken);
                SaveToken(authToken);
                return newbootResponse.ResponseObject;
            }
            catch (Exception e)
            {
                // Any exception in the switch sequence, such as a null boot response, is logged
                // and turns into a null return.
                GarlelioLogger.AddError(e);
                return null;
            }
        }

        public string[] ParseTokens(string input)
        {
            return input.Replace("garlelio://", string.Empty)
                .Replace("accessToken=", string.Empty)
                .Replace("refreshToken=", string.Empty)
                .Replace("/", string.Empty)
                .Replace("\\u0026", "&")
                .Replace("\"", string.Empty)
                .Split('&');
        }

        public void RemoveToken()
        {
            _tokenRepository.DeleteAll();
        }

        /// <summary>
        /// The timer is stopped first, so only one refresh is ever pending. Calling this again
        /// replaces the earlier schedule.
        /// </summary>
        public void RestartRefreshTokenTimer(AuthToken authToken, BootData boot, string subdomain = null)
        {
            StopRefreshTokenTimer();
            var tokenExpiresAt = DecodeToken(authToken.token);
            tokenExpiresAt = tokenExpiresAt.ToUniversalTime();
            // Refresh is set for ten minutes before expiry. Example: with expiry at 12:00 UTC and
            // the current time 11:00, the refresh falls at 11:50, due in 50 minutes.
            var refreshTokenAt = tokenExpiresAt.AddMinutes(-10);
            var dueToRefreshIn = refreshTokenAt - DateTime.UtcNow;

            // When that moment has already passed, for example with expiry at 11:05 and the
            // current time 11:00, the delay would be negative. The code falls back to a fixed 50
            // minutes instead.
            if (dueToRefreshIn <= TimeSpan.Zero)
            {
                GarlelioLogger.AddWarning($"Next token execute is less than zero, " +
                                          $"add default token minutes {60} - {10}");
                dueToRefreshIn = TimeSpan.FromMinutes(50);
            }

            // The log shows only the hours, minutes and seconds parts of the delay, so a delay of
            // a day or more loses its days.
            GarlelioLogger.AddInfo($"Next token refresh should be at {refreshTokenAt} UTC (in {dueToRefreshIn.Hours}h {dueToRefreshIn.Minutes}m {dueToRefreshIn.Seconds}s).");

            var timerData = new TimerData { Subdomain = subdomain, AuthToken = authToken, Boot = boot };
            // The state must be set before Start, so that the tick refreshes with this token, boot
            // and subdomain.
            _refreshTimer.ChangeState(timerData);
            _refreshTimer.Start(dueToRefreshIn.TotalMilliseconds);
        }

        public void SaveToken(AuthToken authToken)
        {
            if (authToken == null)
                return;

            // The delete and the add use the same dbContext inside one ExecuteInTransaction call,
            // which keeps the table to a single token row. A null token leaves the stored token
            // untouched.
            _unitOfWork.ExecuteInTransaction((dbContext) =>
            {
                _tokenRepository.DeleteAll(dbContext);
                _tokenRepository.Add(authToken, dbContext);
            });
        }

        public void StopRefreshTokenTimer()
        {
            _refreshTimer?.Stop();
        }

        public bool TokenExists()
        {
            try
            {
                return _tokenRepository.RowsCount() != 0;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return false;
            }
        }

        private async Task<AuthToken> ObtainAuthTokenAsync<TPostToken>(AuthToken existingAuthToken, TPostToken postTokenRequest, string postTokenUrl, string subdomain = null,
            BootData boot = null, bool offline = false)
        {
            try
            {
                // In offline mode the existing token is returned unchanged and the timer is not
                // restarted.
                if (offline)
                {
                    GarlelioLogger.AddWarning("Try to obtain new token but app is in offline mode.");
                    return existingAuthToken;
                }

                var httpWrapperData = GetPostTokenHttpWrapperData(postTokenUrl, postTokenRequest, subdomain);
                var response = await _httpWrapper.PostTokenAsync<TPostToken, AuthResponse>(httpWrapperData).ConfigureAwait(false);
                // A non-success response returns null without raising ObtainTokenFailed. The log
                // records whether the previous access and refresh tokens were empty.
                if (!response.IsSuccess)
                {
                    GarlelioLogger.AddError(null, $"ObtainNewAuthTokenAsync - PostTokenAsync failed, so token is null. " +
                                                  $"Existing access token is null: {string.IsNullOrEmpty(existingAuthToken?.token)}, " +
                                                  $"Existing refresh token is null: {string.IsNullOrEmpty(existingAuthToken?.refreshToken)}");
                    return null;
                }

                // Save and return obtained token
                existingAuthToken.token = response.ResponseObject.token;
                existingAuthToken.refreshToken = response.ResponseObject.refreshToken;
                existingAuthToken.userId = ReadUserId(response.ResponseObject.token);

                // The warning fires only when the access token is empty and the refresh token is
                // present. The method still goes on to restart the timer with that token.
                if (string.IsNullOrEmpty(existingAuthToken.token) && !string.IsNullOrEmpty(existingAuthToken.refreshToken))
                {
                    GarlelioLogger.AddWarning($"New token failed to obtain. Either refresh or access token is null or empty string");
                }

                // An empty access token makes DecodeToken throw here. The catch then logs the
                // error, raises ObtainTokenFailed and returns null, and the token is not saved.
                RestartRefreshTokenTimer(existingAuthToken, boot, subdomain);
                TokenChanged?.Invoke(existingAuthToken);
                SaveToken(existingAuthToken);
                return existingAuthToken;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                ObtainTokenFailed?.Invoke();
                return null;
            }
        }

        /// <summary>
        /// The timer callback is async void. Any exception stays inside RefreshTokenAsync, which
        /// catches everything and reports failure as false.
        /// </summary>
        private async void RefreshTick(object state)
        {
            if (state is TimerData data)
                await RefreshTokenAsync(data.AuthToken, data.Subdomain, data.Boot);
        }

        private async Task<bool> RefreshTokenAsync(AuthToken authToken, string subdomain, BootData boot)
        {
            try
            {
                // Online status is checked here rather than passed in, so a scheduled refresh is
                // skipped when there is no connection. Nothing in this class reschedules it.
                var isConnectedToTheInternet = await _networkService.IsConnectedAsync().ConfigureAwait(false);
                var offline = !isConnectedToTheInternet;
                if (offline)
                {
                    GarlelioLogger.AddWarning($"RefreshTokenAsync cannot take a place as there is no internet connection");
                    return false;
                }

                // A successful refresh restarts the timer inside ObtainAuthTokenAsync, which keeps
                // the refresh cycle going.
                var tokenResponse = await ObtainAuthTokenAsync(authToken, subdomain, boot, offline).ConfigureAwait(false);
                if (tokenResponse == null)
                {
                    return false;
                }

                GarlelioLogger.AddInfo("Refresh tokens happened.");
                return true;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return false;
            }
        }

        private static string GetPostTokenBaseUrl(BootData boot)
        {
            // Uses boot.ApiUrl when it is set and otherwise the "baseURL" app setting. A null boot
            // also falls back to the setting.
            return string.IsNullOrEmpty(boot?.ApiUrl) ? ConfigurationManager.AppSettings["baseURL"] : boot.ApiUrl;
        }

        private static HttpWrapperData GetPostTokenHttpWrapperData(string url, object request, string subdomain)
        {
            // Token posts send an empty bearer token and carry the request object as the body. The
            // subdomain is passed through.
            return new HttpWrapperData(url, string.Empty, subdomain, string.Empty, request);
        }
    }

    /// <summary>
    /// State object handed to the refresh timer. It bundles everything RefreshTokenAsync needs to
    /// call ObtainAuthTokenAsync.
    /// </summary>
    public class TimerData

    {
        public AuthToken AuthToken;
        public BootData Boot;
        public string Subdomain;
    }
}
