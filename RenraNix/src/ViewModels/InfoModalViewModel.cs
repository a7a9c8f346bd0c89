/*
 * A general message modal built from BaseModalData, with a fixed title-bar color and an OK button
 * that always returns true. Other view models reuse it, for example FeedbackViewModel for its
 * discard confirmation.
 */
using System.Threading.Tasks;

using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;

using Garlelio.Shared.Model;

using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraNix.ViewModels
{
    public partial class InfoModalViewModel : ModalViewModelBase<bool>
    {
        [ObservableProperty]
        private string _message;
        [ObservableProperty]
        private string _subtitle;
        [ObservableProperty]
        private string _linkableMessage;

        public InfoModalViewModel(BaseModalData modalData)
        {
            Title = modalData.Title;
            Subtitle = modalData.Subtitle;
            // The message goes into exactly one of two properties, so the view can show hyperlink
            // text differently from plain text. The other property stays null.
            if (modalData.ContainsHyperlinks)
            {
                LinkableMessage = modalData.Message;
            }
            else
            {
                Message = modalData.Message;
            }
            OkButtonText = modalData.OkButtonText;
            CancelButtonVisible = modalData.ShowCancelButton;
        }

        /// <summary>
        /// A resource key that the base class resolves for the title bar color.
        /// </summary>
        protected override string TitleBarBackgroundColorResourceKey => "InfoModalTitleBarColor";

        protected override Task<DialogResult<bool>> GetOkModalResult()
        {
            // OK always returns true. Callers such as the feedback discard prompt treat true as
            // confirmation.
            return Task.FromResult(new DialogResult<bool>(true));
        }

        protected override bool IsOkButtonEnabled()
        {
            return true;
        }
    }
}
