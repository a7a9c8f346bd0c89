/*
 * Drives the feedback form modal. InitializeAsync loads the platform and category options from
 * IUserHandler and preselects one platform. The user's choices are shown as labels and mapped back
 * to localization keys when the form is posted. The OK button needs all fields filled and the app
 * online. Closing a form that differs from its starting state asks for confirmation in a nested
 * InfoModal.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RenraNix.Controls;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Helpers;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Feedback;
using Garlelio.Shared.Services;

using CommunityToolkit.Mvvm.ComponentModel;

using Localizations = RenraNix.Localization.LocalizationStrings;

namespace RenraNix.ViewModels
{
    public partial class FeedbackViewModel : ModalViewModelBase<HttpResponseData>, IOfflineAware
    {
        private readonly IUserHandler _userHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        /// <summary>
        /// Filled by InitializeAsync. GetOkModalResult reads its option lists, so initialization
        /// must finish before a submit.
        /// </summary>
        private FeedbackGetData _feedbackGetData;
        /// <summary>
        /// Starting values that CanProceedCancelButtonClick compares against to decide whether the
        /// form was edited. Nothing here assigns _defaultCategory, so the category counts as
        /// unchanged only while none is selected.
        /// </summary>
        private string _defaultPlatform;
        private string _defaultCategory;
        /// <summary>
        /// ObservableProperty generates public properties with change notification, such as
        /// Platforms and SelectedPlatform, for the view to bind.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _platforms;
        [ObservableProperty]
        private string _selectedPlatform;
        [ObservableProperty]
        private ObservableCollection<string> _categories;
        [ObservableProperty]
        private string _selectedCategory;
        [ObservableProperty]
        private bool _productResearch;

        public FeedbackViewModel(IUserHandler userHandler, IDispatcherWrapper dispatcherWrapper)
        {
            _userHandler = userHandler;
            _dispatcherWrapper = dispatcherWrapper;
        }

        /// <summary>
        /// Set from outside this class. IsOkButtonEnabled and GetOkModalResult call GetText on it
        /// directly, so it must be assigned before they run.
        /// </summary>
        public CustomRichTextBox FeedbackRichTextBox { get; set; }

        public override async Task InitializeAsync(Window window)
        {
            Title = Localizations.Feedback;
            OkButtonText = Localizations.Submit;
            ButtonsAlignment = HorizontalAlignment.Right;
            IsDraggingBehaviorEnabled = true;
            _feedbackGetData = await _userHandler.GetFeedbackDataAsync(CreateDefaultApiConfigData());
            // The lists show only labels. The matching localization keys stay in _feedbackGetData
            // and are looked up again at submit time.
            Platforms = new ObservableCollection<string>(_feedbackGetData.platformOptions.Select(x => x.label));
            Categories = new ObservableCollection<string>(_feedbackGetData.categoryOptions.Select(x => x.label));
            // Preselects the option with this localization key, or null if the server sends none.
            // Storing it as the default means that returning to it later does not count as an
            // edit.
            SelectedPlatform = _feedbackGetData.platformOptions.FirstOrDefault(x => x.localizationKey == "feedback.platform.desktop.windows.app")?.label;
            _defaultPlatform = SelectedPlatform;
        }

        public void OnOfflineChanged(bool isOffline)
        {
            OkButtonToolTip = isOffline ? Localizations.CannotSubmitInOffline : null;
            // InvalidateRequerySuggested makes WPF re-query CanExecute, so the OK button state is
            // checked again after the offline change. The call is queued at application idle, and
            // its task is not awaited.
            _ = _dispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
        }

        protected override async Task<DialogResult<HttpResponseData>> GetOkModalResult()
        {
            // Each label is mapped back to its option by an exact label match. IsOkButtonEnabled
            // requires both selections to be non-empty before OK is available. Only the feedback
            // text is trimmed before it is sent.
            FeedbackPostData feedbackPostData = new FeedbackPostData()
            {
                feedback = FeedbackRichTextBox.GetText().Trim(),
                productResearch = ProductResearch,
                categoryLocalizationKey = _feedbackGetData.categoryOptions.FirstOrDefault(x => x.label == SelectedCategory).localizationKey,
                platformLocalizationKey = _feedbackGetData.platformOptions.FirstOrDefault(x => x.label == SelectedPlatform).localizationKey
            };
            // The server response becomes the dialog result, so the caller that opened the modal
            // receives it.
            HttpResponseData httpResponseData = await _userHandler.PostFeedbackAsync(feedbackPostData, CreateDefaultApiConfigData());
            return new DialogResult<HttpResponseData>(httpResponseData);
        }

        protected override async Task<bool> CanProceedCancelButtonClick(bool fromTitleBar)
        {
            // The form closes without a prompt only when platform and category equal their
            // defaults, the trimmed text is blank, and ProductResearch is off. For example,
            // switching the platform away and back still closes silently.
            if (_defaultPlatform == SelectedPlatform && _defaultCategory == SelectedCategory)
            {
                if (string.IsNullOrWhiteSpace(FeedbackRichTextBox?.GetText()?.Trim()) && !ProductResearch)
                {
                    return true;
                }
            }
            BaseModalData baseModalData = new BaseModalData(Localizations.DiscardFeedback, Localizations.DiscardFeedbackMessage, Localizations.Discard);
            // The nested modal is owned by the feedback window so it appears over the form. Its
            // Discard button is the OK button, and InfoModalViewModel returns true for OK, which
            // lets the close go ahead.
            InfoModal infoModal = new InfoModal(new InfoModalViewModel(baseModalData)
            {
                CancelButtonText = Localizations.BackToForm,
                CancelButtonVisible = true
            })
            {
                Owner = GarlelioWindow.FeedbackModal
            };
            return (await infoModal.ShowModalAsync()).Result;
        }

        protected override bool IsOkButtonEnabled()
        {
            // The text check uses IsNullOrWhiteSpace, so text made only of spaces or line breaks
            // keeps OK disabled.
            return !_isOffline &&
                !string.IsNullOrWhiteSpace(SelectedCategory) &&
                !string.IsNullOrWhiteSpace(SelectedPlatform) &&
                !string.IsNullOrWhiteSpace(FeedbackRichTextBox.GetText());
        }
    }
}
