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
    /// Uses the parameterless base constructor, so the view model is attached only by setting
    /// DataContext after the XAML loads.
    /// </summary>
    public AccountVerificationModal(AccountVerificationViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
