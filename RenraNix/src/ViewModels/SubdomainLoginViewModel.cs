/*
 * Login view model for a subdomain name. ValidateLogin rejects an empty name, a name with special
 * characters, and a name longer than 30 characters. At most one error message is shown at a time.
 * The lower-cased name produces both the base URL and the stored domain info. Both errors are
 * hidden on construction, after a name passes validation, and whenever the name becomes blank. A
 * close from the title bar shuts the app down, and the back command returns to the main login
 * window.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraNix.Commands;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
    public partial class SubdomainLoginViewModel : LoginViewModelBase
    {
        #region Fields
        private ICommand? _backToMainScreenCommand;

        /// <summary>
        /// Built once in the constructor from a localized template, with the 30-character limit
        /// filled in.
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string _nameTooLongErrorText;

        [ObservableProperty]
        private Visibility _nameTooLongErrorVisibility;

        [ObservableProperty]
        private Visibility _specialCharsErrorVisibility;

        [ObservableProperty]
        [NotNull]
        private string _subdomainName;
        #endregion

        #region Public properties
        public SubdomainLoginViewModel(IUserHandler userHandler,
            ITokenHandler tokensHandler,
            IBootHandler bootHandler,
            IThemeHandler themeHandler,
            IDomainInfoHandler domainInfoHandler) : base(userHandler, tokensHandler, bootHandler, themeHandler, domainInfoHandler)
        {
            SetErrorTextBlocksVisibility(false, false);
            // The value 30 must stay equal to the length limit in ValidateLogin, or the message
            // and the check will disagree.
            NameTooLongErrorText = string.Format(LocalizationStrings.SubdomainNameTooLong, 30);
        }

        protected override string LoginMethod => "Subdomain login";

        public ICommand BackToMainScreenCommand => _backToMainScreenCommand ??= new RelayCommand(async _ => await GarlelioWindow.SubDomainLoginWindow.BackToMainLoginWindowAsync());
        #endregion

        #region Public methods
        /// <summary>
        /// The base close handling runs first. Only a close from the title bar shuts the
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
            return new DomainInfo
            {
                SubdomainName = SubdomainName.ToLower(),
                BaseUrl = baseUrl,
            };
        }

        protected override string GetBaseUrl()
        {
            return UrlUtil.GetSubdomainUrl(SubdomainName.ToLower());
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. A name longer than 30 characters
        /// that also has special characters shows only the special-characters error.
        /// </summary>
        protected override bool ValidateLogin()
        {
            // An empty name is rejected here; it fails validation.
            if (string.IsNullOrEmpty(SubdomainName))
                return false;

            if (StringUtil.HasSpecialCharacters(SubdomainName))
            {
                SetErrorTextBlocksVisibility(true, false);
                return false;
            }
            else if (SubdomainName.Length > 30)
            {
                SetErrorTextBlocksVisibility(false, true);
                return false;
            }

            SetErrorTextBlocksVisibility(false, false);
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Parameter order is special characters first, then name too long. Passing false for both
        /// hides every error.
        /// </summary>
        private void SetErrorTextBlocksVisibility(bool specialCharsErrorVisible, bool nameTooLongErrorVisible)
        {
            NameTooLongErrorVisibility = nameTooLongErrorVisible ? Visibility.Visible : Visibility.Collapsed;
            SpecialCharsErrorVisibility = specialCharsErrorVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs after each change to SubdomainName. A blank or whitespace-only name clears both
        /// errors. Any other edit leaves the current errors in place until the next validation.
        /// </summary>
        partial void OnSubdomainNameChanged(string oldValue, string newValue)
        {
            if (!string.IsNullOrWhiteSpace(SubdomainName))
                return;

            SetErrorTextBlocksVisibility(false, false);
        }
        #endregion
    }
}
