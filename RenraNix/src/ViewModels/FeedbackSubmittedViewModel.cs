/*
 * A modal with the Feedback title and a button relabelled Close, with OK hidden, that also offers
 * a command to open a fixed web page through NetworkService.
 */
using System.Threading.Tasks;
using System.Windows;

using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;

using Garlelio.Shared.Services;

using CommunityToolkit.Mvvm.Input;

namespace RenraNix.ViewModels
{
    public partial class FeedbackSubmittedViewModel : ModalViewModelBase<bool>
    {
        public FeedbackSubmittedViewModel()
        {
            Title = LocalizationStrings.Feedback;
            // OK is hidden, so the relabelled Cancel button is the visible way to leave this
            // modal.
            OkButtonVisible = false;
            CancelButtonText = LocalizationStrings.Close;
        }

        protected override Task<DialogResult<bool>> GetOkModalResult()
        {
            return Task.FromResult(new DialogResult<bool>(true, false));
        }

        protected override bool IsOkButtonEnabled()
        {
            return true;
        }

        /// <summary>
        /// RelayCommand generates a CheckForNewestUpdatesCommand property for the view to bind to.
        /// </summary>
        [RelayCommand]
        private void CheckForNewestUpdates()
        {
            NetworkService.OpenUrl("https://garlelio.me/roadmap");
        }
    }
}
