/*
 * Modal that builds a ShortcutModel; key presses in the grid go straight to the view model.
 */
using System.Windows;
using System.Windows.Input;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

using RenraNix.Controls;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class CreateShortcutModal : ModalViewBase<ShortcutModel>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CREATE_SHORTCUT;

    public CreateShortcutModal(CreateShortcutViewModel vm)
        : base(vm)
    {
        InitializeComponent();
        // Focus goes to the grid after the XAML loads, so key presses reach the handler without a
        // click first.
        textBoxGrid.Focus();
    }

    internal CreateShortcutModal()
    {
    }

    /// <summary>
    /// Receives the raw key event; the view model decides what the keys mean.
    /// </summary>
    private void TextBoxGridOnKeyDow(object sender, KeyEventArgs e)
    {
        ((CreateShortcutViewModel)ViewModel).OnKeyDown(e);
    }
}
