using System.Windows;

using Garlelio.Shared.Enums;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class AccountVerificationModal : ModalViewBase<bool>
{
    /// <summary>
    /// Results are bools; the base reports the view model's default result, marked cancelled, when
    /// the window closes without one.
    /// </summary>
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.ACCOUNT_VERIFICATION_MODAL;

    /// <summary>
    /// Passes the view model to the base constructor, so it is attached before the XAML loads.
    /// </summary>
    public AccountVerificationModal(AccountVerificationViewModel vm) : base(vm)
    {
        InitializeComponent();
    }
}
