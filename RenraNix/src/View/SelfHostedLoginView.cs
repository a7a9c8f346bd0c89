/*
 * Shows the self-hosted login window for its view model and can hand control back to the main
 * login window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Garlelio.Shared.Enums;
using RenraNix.View.Base;
using RenraNix.ViewModels;

namespace RenraNix.View
{
    public partial class SelfHostedLoginView : BaseWindow
    {
        protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CUSTOM_DOMAIN_LOGIN;

        public SelfHostedLoginView(SelfHostedLoginViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        public Task BackToMainLoginWindowAsync()
        {
            // The work is posted to the application dispatcher, so callers off the UI thread can
            // await it; any exception inside is swallowed and the returned task still completes.
            return App.DispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                try
                {
                    Close();

                    var loginView = Application.Current.Windows.OfType<LoginView>().FirstOrDefault();
                    if (loginView is null)
                    {
                        return;
                    }

                    // A minimized window would stay hidden after Show, so it is restored to Normal
                    // before being shown and activated.
                    if (loginView.WindowState == WindowState.Minimized)
                    {
                        loginView.WindowState = WindowState.Normal;
                    }

                    loginView.Show();
                    loginView.Activate();
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }
}
