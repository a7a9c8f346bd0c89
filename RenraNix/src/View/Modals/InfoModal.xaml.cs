using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class InfoModal : ModalViewBase<bool>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.INFO_MODAL;

    public InfoModal(InfoModalViewModel vm) : base(vm)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the view model from plain strings; the title defaults to "Garlelio" and a cancel
    /// button is shown unless turned off.
    /// </summary>
    public InfoModal(string subtitle, string message, string okButtonText, string title = "Garlelio", bool showCancelButton = true)
        : this(new BaseModalData(subtitle, message, okButtonText, title, showCancelButton))
    {
    }

    /// <summary>
    /// Both the string overload and this one create their own InfoModalViewModel instead of taking
    /// one injected.
    /// </summary>
    public InfoModal(BaseModalData modalData) : base(new InfoModalViewModel(modalData))
    {
        InitializeComponent();
    }

    /// <summary>
    /// Parameterless constructor leaves DataContext unset and skips InitializeComponent.
    /// </summary>
    internal InfoModal()
    {
    }
}
