/*
 * Feedback modal whose result is an HttpResponseData. It gives its rich text box to the view model
 * and re-centres on the owner as its size changes.
 */
using System.Windows;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

using RenraNix.Controls;
using RenraNix.Helpers;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;
public partial class FeedbackModal : ModalViewBase<HttpResponseData>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.FEEDBACK_MODAL;

    public FeedbackModal(FeedbackViewModel vm)
        : base(vm)
    {
        InitializeComponent();
        vm.FeedbackRichTextBox = FeedbackRichTextBox;
    }

    private void FeedbackModal_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The first layout has an empty previous size, so only later size changes trigger
        // re-centring, which is not awaited.
        if (e.PreviousSize != Size.Empty)
        {
            _ = GarlelioWindow.CenterOwnerAsync(this);
        }
    }

    protected override void OnClosed(System.EventArgs e)
    {
        // Focus returns to the owner before base closing completes the result.
        Owner?.Focus();
        base.OnClosed(e);
    }
}
