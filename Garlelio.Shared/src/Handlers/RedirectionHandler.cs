/*
 * Opens pages in the system's default URL handler with an exchange token obtained from the token
 * handler and placed in the link. One path fills a configured URL template. The other builds a
 * product-redirect URL on the boot data's account web URL. Both methods log every exception and
 * swallow it, so callers always get a completed task.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers
{
    public class RedirectionHandler : IRedirectionHandler
    {
        #region Fields
        private ITokenHandler _tokenHandler;
        private IAppConfigHandler _appConfigHandler;
        #endregion

        #region Constructors
        public RedirectionHandler(ITokenHandler tokenHandler, IAppConfigHandler appConfigHandler)
        {
            this._tokenHandler = tokenHandler;
            this._appConfigHandler = appConfigHandler;
        }
        #endregion

        #region Public methods
        public async Task RedirectToGarlelioAsync(string url, AuthToken authToken, BootData boot, string subdomain = null)
        {
            try
            {
                // The exchange request carries only the refresh token, with an empty userId. The
                // configured "redirectToUrl" template is appended to boot.Frontend, and then its
                // {exchangeToken} and {value} placeholders are replaced with the token and the
                // given url.
                ExchangeToken exchangeToken = await _tokenHandler.GetExchangeAuthTokenAsync(new ExchangeTokenRequest { refreshToken = authToken.refreshToken, userId = string.Empty }, subdomain, boot);
                //Add exchange token to url.
                string fullUrl = (boot.Frontend + _appConfigHandler.GetConfiguration("redirectToUrl")).Replace("{exchangeToken}", exchangeToken.exchangeToken).Replace("{value}", url);

                // With UseShellExecute set, the URL is opened by the operating system's registered
                // handler instead of being run as a program file.
                Process.Start(new ProcessStartInfo { FileName = fullUrl, UseShellExecute = true });
            }
            catch(Exception ex)
            {
                // Any failure, such as a null token response or missing configuration, is only
                // logged and never reaches the caller.
                GarlelioLogger.AddError(ex);
            }
        }

        public Task RedirectToGarlelioUrlKeyAsync(string urlKey, AuthToken authToken, BootData boot, string subdomain = null)
        {
            // urlKey names a configuration entry, and the value it resolves to becomes the {value}
            // part of the redirect URL.
            return RedirectToGarlelioAsync(_appConfigHandler.GetConfiguration(urlKey), authToken, boot, subdomain);
        }

        public async Task RedirectToCakeAsync(string feature, string organizationId, string workspaceId, AuthToken authToken, BootData boot, string subdomain = null)
        {
            try
            {
                CakeExchangeTokenResponse cakeExchangeToken = await _tokenHandler.GetCakeExchnageToken(authToken, workspaceId, boot, subdomain);

                // The organization id, feature and token are inserted into the query string
                // exactly as given.
                string url = boot.cakeAccountWebUrl + $"/product-redirect?orgId={organizationId}&feature={feature}&token={cakeExchangeToken.token}";

                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, the same as in RedirectToGarlelioAsync.
                GarlelioLogger.AddError(ex);
            }
        }
        #endregion
    }
}
