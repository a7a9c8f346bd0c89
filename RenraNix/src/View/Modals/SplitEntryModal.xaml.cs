/*
 * Split modal returning SplitEventArgs. Mouse releases move focus to the slider, and Enter in the
 * number box is consumed.
 */
using System.Windows.Input;

using RenraNix.Controls;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Enums;

namespace RenraNix.View.Modals;

public partial class SplitEntryModal : ModalViewBase<SplitEventArgs>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.SPLIT_MODAL;

    public SplitEntryModal(SplitEntryModalViewModel vm)
        : base(vm)
    {
        InitializeComponent();
    }

    private void ModalViewBase_MouseUp(object sender, MouseButtonEventArgs e)
    {
        _ = valueSlider.Focus();
    }

    private void SplitAtNumberBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Enter is marked handled, and focus leaves the number box for the slider, then returns to
        // its inner text box.
        e.Handled = true;
        _ = valueSlider.Focus();
        _ = splitAtNumberBox.NumericTextBox?.Focus();

        if (!string.IsNullOrWhiteSpace(splitAtNumberBox.NumericTextBox?.Text))
        {
            // CaretIndex past the end puts the caret after the last character; empty text is
            // skipped.
            splitAtNumberBox.NumericTextBox.CaretIndex = int.MaxValue;
        }
    }
}
