/*
 * Release notes modal with a bool result and a view model built from the update info.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels;

namespace RenraNix.View.Modals;

public partial class ReleaseNotesModal : ModalViewBase<bool>
{
    protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.RELEASE_NOTES_MODAL;

    public ReleaseNotesModal(AppUpdateInfo updateInfo, string releaseNotes)
        : base(new ReleaseNotesViewModel(updateInfo))
    {
        // The named text block and document viewer exist only after this call, so the release
        // notes text is passed to the view model afterwards.
        InitializeComponent();
        ((ReleaseNotesViewModel)DataContext).InitializeReleaseNotes(versionInfoTextBlock, FlowDocumentViewer, releaseNotes);
    }

    internal ReleaseNotesModal()
    {
    }
}
