/*
 * Modal editor for a Project. The main constructor hands this window to its view model as
 * CreateProjectView before the XAML loads, and a mouse press on the project colour element asks
 * the view model to open its colour picker.
 */
using System.Windows;
using System.Windows.Input;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.EntityEditors;

namespace RenraNix.View.EntityEditors;

public partial class ProjectEditorView : ModalViewBase<Project>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.PROJECT_EDITOR;

    public ProjectEditorView(ProjectEditorViewModel viewModel) : base(viewModel)
    {
        viewModel.CreateProjectView = this;
        InitializeComponent();
    }

    internal ProjectEditorView()
    {
        InitializeComponent();
    }

    private void ProjectColorMouseDown(object sender, MouseButtonEventArgs e)
    {
        ((ProjectEditorViewModel)ViewModel).OpenProjectColorPicker();
    }

}
