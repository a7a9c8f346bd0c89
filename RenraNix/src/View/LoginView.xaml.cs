/*
 * Login window whose LoginViewModel is built from the injected handlers. It switches to English
 * and the system default theme before InitializeComponent builds the XAML. It drops the window
 * icon once the native window exists, and closing it shuts down the whole application.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Services.Interfaces;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Base;
using RenraNix.ViewModels;
using System;
using System.Windows;

namespace RenraNix.View
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : BaseWindow
    {
        protected override GarlelioWindowEnum RenraNixEnum { get => GarlelioWindowEnum.LOGIN; }

        public LoginView(IUserHandler userHandler, ITokenHandler tokensHandler, ILanguageHandler languageHandler, IBootHandler bootHandler,
            IThemeHandler themeHandler, IDomainInfoHandler domainInfoHandler, INetworkService networkService)
            : base(new LoginViewModel(userHandler, tokensHandler, bootHandler, themeHandler, domainInfoHandler, networkService))
        {
            languageHandler.ChangeLanguage(Garlelio.Shared.Enums.Language.ENG, true);
            themeHandler.SetSystemDefaultTheme();
            InitializeComponent();
            Closed += LoginView_Closed;
        }

        /// <summary>
        /// SourceInitialized is raised after the native window handle exists, which icon removal
        /// works on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Closing the login window ends the application rather than just this window.
        /// </summary>
        private void LoginView_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown(); // This will call the Exit event built-in method.
        }
    }
}
