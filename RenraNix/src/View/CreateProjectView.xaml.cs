/*
 * Code-behind for the create-project modal. It passes its view model and the "ModalViewTemplate"
 * key to the modal base. It also gives the view model a reference back to this view. A mouse-down
 * on the project colour element asks the view model to open a colour picker.
 */
using System.Windows.Input;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.View;

/// <summary>
/// Interaction logic for CreateProjectView.xaml
/// </summary>
public partial class CreateProjectView : ModalViewBase<Project>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.CREATE_PROJECT;

    public CreateProjectView(CreateProjectViewModel viewModel)
        : base(viewModel, "ModalViewTemplate")
    {
        // The back-reference is set before InitializeComponent, so it already exists when the XAML
        // loads.
        viewModel.CreateProjectView = this;
        InitializeComponent();
    }

    internal CreateProjectView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast relies on the view having been built by the public constructor, which accepts only
    /// a CreateProjectViewModel.
    /// </summary>
    private void ProjectColorMouseDown(object sender, MouseButtonEventArgs e)
    {
        ((CreateProjectViewModel)ViewModel).OpenProjectColorPicker();
    }
}
