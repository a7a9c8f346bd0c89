/*
 * Code-behind for the create-tag modal. The public constructor passes its view model and the
 * "ModalViewTemplate" key to the generic modal base, then loads the XAML. RenraNixEnum reports
 * CREATE_TAG.
 */
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.View;

/// <summary>
/// Interaction logic for CreateTagView.xaml
/// </summary>
public partial class CreateTagView : ModalViewBase<GarlelioTag>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CREATE_TAG;

    public CreateTagView(CreateTagViewModel viewModel)
        : base(viewModel, "ModalViewTemplate")
    {
        InitializeComponent();
    }

    internal CreateTagView()
    {
        InitializeComponent();
    }
}
