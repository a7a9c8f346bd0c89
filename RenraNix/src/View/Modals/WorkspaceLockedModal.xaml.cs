/*
 * Modal with a bool result. It builds its own view model from the time tracker view model it
 * receives.
 */
using Garlelio.Shared.Enums;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.View.Modals;

public partial class WorkspaceLockedModal : ModalViewBase<bool>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.WORKSPACE_LOCKED_MODAL;

    public WorkspaceLockedModal(ITimeTrackerViewModel timeTrackerViewModel)
        : base(new WorkspaceLockedViewModel(timeTrackerViewModel))
    {
        InitializeComponent();
    }
}
