/*
 * Runs the main login window for a fixed hosted address and keeps a HasInternetConnection flag
 * that the view can bind to. On each operating-system network event, the network service first
 * gets the quick local status. A fuller check then runs on the UI dispatcher, passed through a
 * four-second debouncer. While the flag is false, a sixty-second timer keeps re-checking and sets
 * it to true once a connection is found. Both checks take the same static semaphore, and a flag
 * change starts or stops that timer. Commands open the signup page or swap this window for the
 * subdomain or self-hosted login window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenraNix.Commands;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View;
using RenraNix.ViewModels.Base;
using Garlelio.Shared;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Services;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Networking.Connectivity;
using WK.Libraries.WTL;

namespace RenraNix.ViewModels
{
    public partial class LoginViewModel : LoginViewModelBase
    {
        /// <summary>
        /// Static, so every instance shares it; its single permit stops the debounced network check
        /// and the recovery check from running at the same time.
        /// </summary>
        private static readonly SemaphoreSlim _networkChangeSemaphore = new(1, 1);
        /// <summary>
        /// Used as both the first delay and the repeat period whenever the timer is restarted.
        /// </summary>
        private const double ConnectionRecoveryIntervalMs = 60_000;
        private readonly IAppTimer _connectionRecoveryTimer;

        protected override string LoginMethod => "Global login";

        private readonly INetworkService _networkService;
        private readonly Debouncer _networkChangeDebouncer = new Debouncer(TimeSpan.FromSeconds(4));

        [ObservableProperty]
        private bool _hasInternetConnection = true;

        private ICommand _createAccountCommand;
        private ICommand _selfHostedLoginCommand;
        private ICommand _subdomainLoginCommand;

        public LoginViewModel(
            IUserHandler userHandler,
            ITokenHandler tokensHandler,
            IBootHandler bootHandler,
            IThemeHandler themeHandler,
            IDomainInfoHandler domainInfoHandler,
            INetworkService networkService)
            : base(userHandler, tokensHandler, bootHandler, themeHandler, domainInfoHandler)
        {
            _networkService = networkService;
            // OnHasInternetConnectionChanged restarts and stops this timer, and each tick goes to
            // ConnectionRecoveryTimer_Tick.
            _connectionRecoveryTimer = new AppTimer(ConnectionRecoveryTimer_Tick, null, ConnectionRecoveryIntervalMs);
            ThemeListener.ThemeSettingsChanged += OnThemeSettingsChanged;
            NetworkInformation.NetworkStatusChanged += OnNetworkStatusChanged;
        }

        protected override DomainInfo CreateDomainInfo(string baseUrl, BootData boot)
        {
            return new DomainInfo
            {
                BaseUrl = baseUrl
            };
        }

        protected override string GetBaseUrl()
        {
            return "https://app.garlelio.me";
        }

        /// <summary>
        /// The local check gives the network service an answer at once, but only the debounced
        /// block below writes HasInternetConnection, and it does so from IsConnectedAsync.
        /// </summary>
        protected void OnNetworkStatusChanged(object sender)
        {
            if (_networkService.IsInternetAccessAvailableLocally())
            {
                _networkService.NotifyConnectionRestored();
            }
            else
            {
                _networkService.NotifyConnectionLost();
            }

            _networkChangeDebouncer.Run(() =>
            {
                return App.DispatcherWrapper.InvokeAsync(Application.Current, async () =>
                {
                    // Waits while a recovery tick holds the permit, so the two checks never write
                    // the flag at once.
                    await _networkChangeSemaphore.WaitAsync();
                    try
                    {
                        var hasInternetConnection = await _networkService.IsConnectedAsync(2, 800);
                        // Setting the flag calls OnHasInternetConnectionChanged, which starts or
                        // stops the recovery timer.
                        HasInternetConnection = hasInternetConnection;
                        if (HasInternetConnection)
                        {
                            _networkService.NotifyConnectionRestored();
                        }
                        else
                        {
                            _networkService.NotifyConnectionLost();
                        }
                        GarlelioLogger.AddInfo($"Login window network status changed detected. Has internet connection: {HasInternetConnection}");
                    }
                    finally
                    {
                        _networkChangeSemaphore.ReleaseSafe();
                    }
                });
            });
        }

        /// <summary>
        /// Turns the banner on at once and starts the recovery timer. After two seconds on the
        /// dispatcher, it resets the flag from the local check alone, so the banner clears if the
        /// machine still reports access.
        /// </summary>
        public void ShowNoInternetBanner()
        {
            HasInternetConnection = false;
            _ = App.DispatcherWrapper.InvokeAsync(Application.Current, async () =>
            {
                await Task.Delay(2000);
                HasInternetConnection = _networkService.IsInternetAccessAvailableLocally();
            });
        }

        private void ConnectionRecoveryTimer_Tick(object state)
        {
            // A tick that finds the flag already true stops the timer, so no further checks run
            // while online.
            if (HasInternetConnection)
            {
                _connectionRecoveryTimer.Stop();
                return;
            }

            _ = App.DispatcherWrapper.InvokeAsync(Application.Current, async () =>
            {
                await _networkChangeSemaphore.WaitAsync();
                try
                {
                    // Checked again after the permit is taken, because a network event may have
                    // set the flag while this tick waited.
                    if (HasInternetConnection)
                    {
                        return;
                    }

                    var hasInternetConnection = await _networkService.IsConnectedAsync(1, 800);
                    // Still offline: the flag stays false and the timer goes on ticking.
                    if (!hasInternetConnection)
                    {
                        return;
                    }

                    GarlelioLogger.AddInfo("Login window connection recovery check: internet is reachable again.");
                    _networkService.NotifyConnectionRestored();
                    HasInternetConnection = true;
                }
                catch (Exception ex)
                {
                    // The error is logged and the permit is released below, so one failed check
                    // does not block later checks or the debounced handler.
                    GarlelioLogger.AddError(ex);
                }
                finally
                {
                    _networkChangeSemaphore.ReleaseSafe();
                }
            });
        }

        protected void OnThemeSettingsChanged(object sender, ThemeListener.ThemeSettingsChangedEventArgs e)
        {
            _themeHandler.HandleTheme();
        }

        protected override bool ValidateLogin()
        {
            return true;
        }

        private static void GoToCreateAccount()
        {
            NetworkService.OpenUrl("https://app.garlelio.me/signup");
        }

        private void GoToSelfHostedLogIn()
        {
            // The new window gets this view model's handlers, and the main login window is hidden
            // rather than closed.
            var logIn = new SelfHostedLoginView(new SelfHostedLoginViewModel(_userHandler, _tokensHandler, _bootHandler, _themeHandler, _domainInfoHandler));
            logIn.Show();
            GarlelioWindow.LoginWindow.Hide();
        }

        private void GoToSubdomainLogIn()
        {
            var logIn = new SubdomainLoginView(new SubdomainLoginViewModel(_userHandler,_tokensHandler, _bootHandler, _themeHandler, _domainInfoHandler));
            logIn.Show();
            GarlelioWindow.LoginWindow.Hide();
        }

        public ICommand CreateAccountCommand
        {
            get
            {
                // Built on first read and cached, so every binding gets the same command instance.
                return _createAccountCommand ?? (_createAccountCommand = new RelayCommand(_ => GoToCreateAccount()));
            }
        }

        public ICommand SelfHostedLoginCommand
        {
            get
            {
                return _selfHostedLoginCommand ?? (_selfHostedLoginCommand = new RelayCommand(_ => GoToSelfHostedLogIn()));
            }
        }

        public ICommand SubdomainLoginCommand
        {
            get
            {
                return _subdomainLoginCommand ?? (_subdomainLoginCommand = new RelayCommand(_ => GoToSubdomainLogIn()));
            }
        }

        partial void OnHasInternetConnectionChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                // Back online: the periodic recovery check is no longer needed.
                _connectionRecoveryTimer.Stop();
            }
            else
            {
                // With 60,000 ms as both delay and period, the first recovery check comes one
                // minute after going offline, then one each minute after that.
                _connectionRecoveryTimer.Restart(ConnectionRecoveryIntervalMs, ConnectionRecoveryIntervalMs);
                var subDomainLogin = GarlelioWindow.SubDomainLoginWindow;
                var selfHostedLogin = GarlelioWindow.SelfHostedLoginWindow;
                // At most one window is sent back, and the subdomain one wins if both exist. The
                // returned task is discarded, so its outcome is not observed here.
                if (subDomainLogin != null)
                {
                    _ = subDomainLogin.BackToMainLoginWindowAsync();
                }
                else if (selfHostedLogin != null)
                {
                    _ = selfHostedLogin.BackToMainLoginWindowAsync();
                }
            }
        }
    }
}
