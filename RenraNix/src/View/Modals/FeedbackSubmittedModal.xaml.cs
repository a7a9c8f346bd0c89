/*
 * Modal returning a bool that only attaches its view model and loads its XAML.
 */
using System.Windows;

using Garlelio.Shared.Enums;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class FeedbackSubmittedModal : ModalViewBase<bool>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.FEEDBACK_SUBMITTED_MODAL;

    public FeedbackSubmittedModal(FeedbackSubmittedViewModel vm) 
        : base(vm)
    {
        InitializeComponent();
    }

}
