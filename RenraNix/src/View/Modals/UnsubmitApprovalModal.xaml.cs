/*
 * Modal with a bool result. It gives its workspace details stack to the view model.
 */
using System.Windows;

using Garlelio.Shared.Enums;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class UnsubmitApprovalModal : ModalViewBase<bool>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.UNSUBMIT_APPROVALS_MODAL;

    public UnsubmitApprovalModal(UnsubmitApprovalModalViewModel vm)
        : base(vm)
    {
        InitializeComponent();
        // The named stack exists only after InitializeComponent, so it is handed over here.
        vm.WorkspaceDetailsStack = workspaceDetailsStack;
    }
}
