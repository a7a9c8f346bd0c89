/*
 * View model for a modal survey that asks for a primary goal, a team size and a billing model,
 * each chosen from option lists supplied in SurveyGetData. The constructor copies each list's
 * labels into bindable collections and sizes the window from the longest label. The OK button
 * stays disabled until all three selections are non-blank and the app is online; OnOfflineChanged
 * updates the tooltip and asks WPF to re-query command state. On OK, each selected label is mapped
 * back to its option's localization key, and those keys are returned as SurveyPostData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using Garlelio.Shared.Model.Survey;
using RenraNix.DispatcherWrapper;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using RenraNix.Extensions;

namespace RenraNix.ViewModels
{
    public partial class SurveyViewModel : ModalViewModelBase<SurveyPostData>, IOfflineAware
    {
        /// <summary>
        /// Source options, kept so GetOkModalResult can turn the chosen labels back into
        /// localization keys.
        /// </summary>
        private readonly SurveyGetData _surveyData;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        public string WorkspaceId { get; private set; }
        [ObservableProperty]
        private ObservableCollection<string> _primaryGoals;
        [ObservableProperty]
        private ObservableCollection<string> _sizes;
        [ObservableProperty]
        private ObservableCollection<string> _models;
        [ObservableProperty] private string _selectedGoal;
        [ObservableProperty]
        private string _selectedSize;
        [ObservableProperty]
        private string _selectedModel;
        [ObservableProperty] private double _windowWidth;

        /// <summary>
        /// Off-screen TextBlock used only to measure the longest option label.
        /// </summary>
        private readonly TextBlock _largestOptionTextBlock = new();
        public SurveyViewModel(SurveyGetData surveyData,string workspaceId,IDispatcherWrapper dispatcherWrapper)
        {
            WorkspaceId = workspaceId;
            _surveyData = surveyData;
            _dispatcherWrapper = dispatcherWrapper;
            double maxWidth;
            // A null survey or a null option list gives an empty collection rather than an
            // exception.
            PrimaryGoals = new ObservableCollection<string>(_surveyData?.primaryGoalOptions?.Select(x => x.label) ?? Enumerable.Empty<string>());
            Models = new ObservableCollection<string>(_surveyData?.billingModelOptions?.Select(x => x.label) ?? Enumerable.Empty<string>());
            Sizes = new ObservableCollection<string>(_surveyData?.teamSizeOptions?.Select(x => x.label) ?? Enumerable.Empty<string>());
            // GetLongestOption reads the three collections, so they must be filled before this
            // line runs.
            maxWidth = _largestOptionTextBlock.MeasureString(GetLongestOption()).Width + 58;
            // The width is kept between 430 and 650. For example, a label measuring 300 gives 300
            // + 58 + 80 = 438, which is kept as is, while a label measuring 100 gives 238, which
            // is raised to 430.
            WindowWidth = Math.Clamp(maxWidth + 80, 430, 650);
        }

        public override async Task InitializeAsync(Window window)
        {
            OkButtonText = LocalizationStrings.StartUsingGarlelio;
            CloseButtonTitleBarVisible = false;
            CancelButtonVisible = false;
            // Sets the tooltip from the offline state known when the dialog opens; later changes
            // go through OnOfflineChanged.
            OkButtonToolTip = _isOffline ? LocalizationStrings.CannotSubmitInOffline : null;
        }
        public void OnOfflineChanged(bool isOffline)
        {
            OkButtonToolTip = isOffline ? LocalizationStrings.CannotSubmitInOffline : null;
            // Queued on the dispatcher so WPF command bindings re-evaluate whether they can run,
            // and the OK button picks up the new offline state.
            _dispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested,DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
        }
        protected override Task<DialogResult<SurveyPostData>> GetOkModalResult()
        {
            // Each selection is matched to its option by label text. If two options share a label,
            // the first one's key is used. A selection with no match gives a null key.
            var result = new SurveyPostData()
            {
                primaryGoalLocalizationKey = _surveyData?.primaryGoalOptions?.FirstOrDefault(x=>x.label==SelectedGoal)?.localizationKey,
                teamSizeLocalizationKey = _surveyData?.teamSizeOptions?.FirstOrDefault(x => x.label == SelectedSize)?.localizationKey,
                billingModelLocalizationKey = _surveyData?.billingModelOptions?.FirstOrDefault(x => x.label == SelectedModel)?.localizationKey
            };
            return Task.FromResult(new DialogResult<SurveyPostData>(result, false));
        }

        protected override bool IsOkButtonEnabled()
        {
            // All three selections must be non-blank, and the app must be online.
            return !_isOffline && !string.IsNullOrWhiteSpace(SelectedGoal) && !string.IsNullOrWhiteSpace(SelectedSize) &&
                   !string.IsNullOrWhiteSpace(SelectedModel);
        }

        /// <summary>
        /// Returns the longest of all option labels, taken in the order goals, models, sizes. When
        /// two labels have the same length, the first one is kept. If there are no options, or any
        /// error is thrown, such as from a null label, the result is an empty string.
        /// </summary>
        private string GetLongestOption()
        {
            int length = 0;
            string longestString = string.Empty;
            try
            {
                var totalItems = PrimaryGoals.Count + Models.Count + Sizes.Count;
                var allStrings = new List<string>(totalItems);
                // Sets the list's count up front so its backing array can be filled through a span
                // without calling Add for each item.
                CollectionsMarshal.SetCount(allStrings, totalItems);
                var span = CollectionsMarshal.AsSpan(allStrings);
                int i = 0;
                foreach (var item in PrimaryGoals)
                {
                    span[i] = item;
                    i++;
                }
                foreach (var item in Models)
                {
                    span[i] = item;
                    i++;
                }
                foreach (var item in Sizes)
                {
                    span[i] = item;
                    i++;
                }
                var list = allStrings;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].Length > length)
                    {
                        length = list[j].Length;
                        longestString = list[j];
                    }
                }
                return longestString;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
