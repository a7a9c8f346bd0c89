/*
 * Backs the release-notes modal. The constructor fills the version, a culture-formatted
 * publication date and a heading from the update info, and hides the title bar and the bottom
 * part. The view then calls InitializeReleaseNotes with its own text block and flow document
 * viewer. This view model fills those controls directly with the localized update message and with
 * the notes converted from HTML. OK always finishes with a result holding true.
 */
using Garlelio.Shared;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace RenraNix.ViewModels
{
    public partial class ReleaseNotesViewModel : ModalViewModelBase<bool>
    {
        /// <summary>
        /// Kept so InitializeReleaseNotes can repeat the version in its bold run after the
        /// constructor has finished.
        /// </summary>
        private readonly AppUpdateInfo _updateInfo;

        [ObservableProperty]
        [NotNull]
        private string? _date;

        [ObservableProperty]
        [NotNull]
        private string? _releaseNotesTitle;

        [ObservableProperty]
        [NotNull]
        private string? _version;

        public ReleaseNotesViewModel(AppUpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
            Title = "Garlelio";
            TitleBarVisible = false;
            IsBottomPartVisible = false;
            Version = updateInfo.Version;
            // Gives the abbreviated weekday, the two-digit day, the abbreviated month and the
            // year, ending in a period. The names come from the app's current culture, not the
            // system culture.
            Date = updateInfo.PublicationDate.ToString("ddd, dd MMM, yyyy.", AppCulture.CurrentCulture);
            ReleaseNotesTitle = LocalizationStrings.YouAreUpToDate + "\n";
        }

        public void InitializeReleaseNotes(TextBlock versionInfoTextBlock, FlowDocumentScrollViewer notesFlowDocumentViewer, string releaseNotes)
        {
            // A failure while adding inlines or converting the HTML is only logged. The modal
            // still opens with whatever was added before the exception.
            try
            {
                versionInfoTextBlock.Inlines.Add(LocalizationStrings.AppUpdatedTo + " ");
                versionInfoTextBlock.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(LocalizationStrings.Version + " " + _updateInfo.Version + ".\n")));
                versionInfoTextBlock.Inlines.Add(LocalizationStrings.ThanksForUpdating);

                notesFlowDocumentViewer.Document = HtmlToFlowDocumentConverter.ConvertHtmlToFlowDocument(releaseNotes, "Segoe UI");
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        protected override Task<DialogResult<bool>> GetOkModalResult()
        {
            // Completes synchronously, with no work to await, and always carries true as the
            // result.
            return Task.FromResult(new DialogResult<bool>(true, false));
        }

        protected override bool IsOkButtonEnabled()
        {
            return true;
        }
    }
}
