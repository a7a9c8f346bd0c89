/*
 * Code-behind for a modal editor window whose result is a Client, passing its view model to the
 * base before the XAML loads.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.EntityEditors;

namespace RenraNix.View.EntityEditors;
public partial class ClientEditorView : ModalViewBase<Client>
{
    /// <summary>
    /// Tells the base which window this is.
    /// </summary>
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CLIENT_EDITOR;

    public ClientEditorView(ClientEditorViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Parameterless constructor loads the XAML but sets no DataContext.
    /// </summary>
    internal ClientEditorView()
    {
        InitializeComponent();
    }
}
