/*
 * Code-behind for the create-task modal. The public constructor passes its view model and the
 * "ModalViewTemplate" key to the generic modal base, then loads the XAML. RenraNixEnum reports
 * CREATE_TASK.
 */
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.View;

/// <summary>
/// Interaction logic for CreateTaskView.xaml
/// </summary>
public partial class CreateTaskView : ModalViewBase<GarlelioTask>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CREATE_TASK;

    public CreateTaskView(CreateTaskViewModel viewModel)
        : base(viewModel, "ModalViewTemplate")
    {
        InitializeComponent();
    }

    internal CreateTaskView()
    {
        InitializeComponent();
    }
}
