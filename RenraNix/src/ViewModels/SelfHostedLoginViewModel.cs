/*
 * Login view model for a host the user types in. GetBaseUrl turns that text into a lower-case
 * https base URL. CreateDomainInfo builds the domain info from that URL and the boot data, and
 * sets a subdomain only when the boot data says the server is not self-hosted. ValidateLogin
 * accepts any input. A close from the title bar shuts the whole application down, while the back
 * command returns to the main login window.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraNix.Commands;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.ViewModels.Base;
using HtmlAgilityPack;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
    public partial class SelfHostedLoginViewModel : LoginViewModelBase
    {
        [ObservableProperty]
        [NotNull]
        private string _selfHost;

        private ICommand? _backToMainScreenCommand;

        public SelfHostedLoginViewModel(
            IUserHandler userHandler,
            ITokenHandler tokensHandler,
            IBootHandler bootHandler,
            IThemeHandler themeHandler,
            IDomainInfoHandler domainInfoHandler)
            : base(userHandler, tokensHandler, bootHandler, themeHandler, domainInfoHandler)
        {
        }

        protected override string LoginMethod => "Custom domain login";

        /// <summary>
        /// The base close handling runs first. Only a close from the title bar goes on to shut the
        /// application down.
        /// </summary>
        public override async Task OnClosedAsync(bool closeFromTitleBar)
        {
            await base.OnClosedAsync(closeFromTitleBar);

            if (closeFromTitleBar == true)
            {
                Application.Current.Shutdown();
            }
        }

        protected override DomainInfo CreateDomainInfo(string baseUrl, BootData boot)
        {
            // The stored base URL is lower-cased. When boot.selfHosted is true, SubdomainName
            // stays null instead of being extracted from the URL.
            return new DomainInfo
            {
                BaseUrl = baseUrl.ToLower(),
                SubdomainName = boot.selfHosted ? null : UrlUtil.ExtractSubdomainFromUrl(baseUrl, boot)
            };
        }

        protected override bool ValidateLogin()
        {
            return true;
        }

        protected override string GetBaseUrl()
        {
            string host = SelfHost.Replace("https://", string.Empty).Replace("http://", string.Empty).Replace("/tracker#", string.Empty).Replace("/tracker", string.Empty);
            // Only one trailing slash is removed, so "Foo//" keeps one slash.
            if (host.EndsWith('/'))
                host = host.Substring(0, host.Length - 1);

            return $"https://{host.ToLower()}";
        }

        /// <summary>
        /// Created on first access and then cached in the field, so bindings always get the same
        /// command instance.
        /// </summary>
        public ICommand BackToMainScreenCommand => _backToMainScreenCommand ??= new RelayCommand(async _ => await GarlelioWindow.SelfHostedLoginWindow.BackToMainLoginWindowAsync());
    }
}
