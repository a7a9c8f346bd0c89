/*
 * Base for login screens: a cached command validates input, fetches boot data from a base URL
 * supplied by the subclass, stores it with the derived domain info, then opens the browser login
 * page. Subclasses provide the validation, the base URL, how domain info is built and a
 * login-method label used in log messages. Failures are logged rather than rethrown, and the wait
 * cursor set during the attempt is reset in the finally block.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Services;
using RenraNix.Commands;
using RenraNix.Handlers.Interfaces;
using RenraNix.Handlers.HttpErrorHandlers;
using RenraNix.Helpers;

namespace RenraNix.ViewModels.Base
{
    public abstract class LoginViewModelBase : ViewModelBase
    {
        protected readonly IUserHandler _userHandler;
        protected readonly ITokenHandler _tokensHandler;
        protected readonly IBootHandler _bootHandler;
        protected readonly IThemeHandler _themeHandler;
        protected readonly IDomainInfoHandler _domainInfoHandler;

        protected LoginViewModelBase(IUserHandler userHandler, ITokenHandler tokensHandler, IBootHandler bootHandler, 
            IThemeHandler themeHandler, IDomainInfoHandler domainInfoHandler)
        {
            _userHandler = userHandler;
            _bootHandler = bootHandler;
            _themeHandler = themeHandler;
            _tokensHandler = tokensHandler;
            _domainInfoHandler = domainInfoHandler;
        }

        /// <summary>
        /// Created lazily on first access and reused afterwards; exceptions from the async lambda
        /// are handled inside PerformLoginAsync.
        /// </summary>
        public ICommand LogInCommand => _logInCommand ??= new RelayCommand(async _ => await PerformLoginAsync());

        private ICommand _logInCommand;

        protected async Task PerformLoginAsync()
        {
            try
            {
                if (!ValidateLogin())
                {
                    return;
                }

                // The wait cursor is set on the UI thread through the dispatcher; nothing happens
                // if the wrapper is null.
                App.DispatcherWrapper?.Invoke(System.Windows.Application.Current, () =>
                {
                    var waitCursor = System.Windows.Input.Cursors.Wait;

                    System.Windows.Input.Mouse.OverrideCursor = waitCursor;
                    return waitCursor;
                });

                // The stored token is removed before the boot request, so a login that fails after
                // this point leaves no token behind.
                _tokensHandler.RemoveToken();
                // Build the GarlelioAdminUrl string based in user's data:
                var baseUrl = GetBaseUrl();

                // Despite its name, this holds the request URL: the base URL with "/web/boot"
                // appended.
                var bootResponse = baseUrl + "/web/boot";
                // Set by the LoginHttpErrorHandler callback when the request fails for lack of a
                // connection, and checked once the await completes.
                bool noInternet = false;
                var boot = await _userHandler.GetBoot(bootResponse, null,
                    new LoginHttpErrorHandler(() => noInternet = true));
                // Returns without saving boot or domain info; the finally block still resets the
                // cursor.
                if (noInternet)
                {
                    GarlelioLogger.AddWarning($"Login ({LoginMethod}) boot request failed as there is no internet connection.");
                    (GarlelioWindow.LoginWindow?.ViewModel as LoginViewModel)?.ShowNoInternetBanner();

                    return;
                }

                // Creates a domain info with the data that can be saved
                var domainInfo = CreateDomainInfo(baseUrl, boot);
                GarlelioLogger.AddInfo($"User clicked login with the login method {LoginMethod}. Base url:{domainInfo.BaseUrl};Subdomain:{domainInfo.SubdomainName}");

                // Boot data is saved and the domain info replaced only when boot is non-null and
                // has a SocketUrl. In every other case an exception is thrown and then logged by
                // the catch below.
                if (boot != null)
                {
                    if (string.IsNullOrEmpty(boot.SocketUrl))
                    {
                        // This exception is thrown to diagnose a problem
                        string appsWindowsSocketEndpoint = boot.synchronization?.websockets?.apps?.windows?.endpoint;
                        string socketEndpoint = boot.synchronization?.websockets?.endpoint;
                        throw new Exception($"Something went wrong with boot file. SocketUrl cannot be empty. " +
                                            $"(Endpoint: {boot.endpoint}, FrontendURL: {boot.frontendUrl}, SelfHosted: {boot.selfHosted}, Apps-windows-socket-endpoint: {appsWindowsSocketEndpoint}," +
                                            $"socket-endpoint: {socketEndpoint}");
                    }

                    _bootHandler.SaveBoot(boot);
                    _domainInfoHandler.ReplaceDomainInfo(domainInfo);
                }
                else
                {
                    throw new Exception("(Boot) There was a problem connecting to remote URL: " + bootResponse);
                }
                GarlelioLogger.AddInfo("Boot successfully fetched! Openning login url on the default browser...");
                // Opens the default browser at the domain's base URL plus a fixed redirect path;
                // the login itself finishes outside this method.
                NetworkService.OpenUrl(domainInfo.BaseUrl + "/redirect/8");
            }
            catch (Exception ex)
            {
                // Every exception ends here and is not rethrown, so the command's caller never
                // sees a failure.
                GarlelioLogger.AddError(ex);
            }
            finally
            {
                // Clearing OverrideCursor restores normal cursor handling. This runs even after
                // the early returns, where no wait cursor was set.
                _ = App.DispatcherWrapper?.Invoke<System.Windows.Input.Cursor>(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;

                    return null;
                });
            }
        }

        /// <summary>
        /// boot may be null at the point this is called, because the null check follows it.
        /// </summary>
        protected abstract DomainInfo CreateDomainInfo(string baseUrl, BootData boot);
        
        protected abstract bool ValidateLogin();
        
        protected abstract string GetBaseUrl();
        
        /// <summary>
        /// Used only to label log messages.
        /// </summary>
        protected abstract string LoginMethod { get; }
    }
}
