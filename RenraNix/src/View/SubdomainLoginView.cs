/*
 * Shows the subdomain login window without a title-bar icon and, like the self-hosted login
 * window, can close itself and bring the first open LoginView back to the front.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Garlelio.Shared.Enums;
using RenraNix.Helpers;
using RenraNix.View.Base;
using RenraNix.ViewModels;

namespace RenraNix.View
{
    public partial class SubdomainLoginView : BaseWindow
    {
        protected override GarlelioWindowEnum RenraNixEnum =>
            GarlelioWindowEnum.SUBDOMAIN_LOGIN;

        public SubdomainLoginView(SubdomainLoginViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // OnSourceInitialized runs once the native window handle exists, so the icon is
            // removed before the window is first drawn.
            IconHelper.RemoveIcon(this);
        }

        public Task BackToMainLoginWindowAsync()
        {
            return App.DispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                try
                {
                    // Closing comes first, so this window is gone even when no LoginView is found
                    // and the method returns early.
                    Close();

                    var loginView = Application.Current.Windows.OfType<LoginView>().FirstOrDefault();
                    if (loginView is null)
                    {
                        return;
                    }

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
