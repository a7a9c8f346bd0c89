/*
 * Backs the modal shown after inactivity. It lists only the idle-handling options passed in and
 * reports the one the user picked. The heading combines the idle time in minutes with the current
 * time entry's description. Checking an option only records it; OK then returns the last recorded
 * option.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;

using Garlelio.Shared.Enums;

using CommunityToolkit.Mvvm.Input;

namespace RenraNix.ViewModels
{
    public partial class IdleViewModel : ModalViewModelBase<IdleOption>
    {
        /// <summary>
        /// The options the caller allows. The *OptionEnabled properties are read from this list,
        /// one per option.
        /// </summary>
        private readonly List<IdleOption> _enabledOptions;
        private readonly TimeSpan _currentIdleTime;
        private IdleOption _selectedOption;

        public IdleViewModel(TimeSpan currentIdleTime, ITimeTrackerViewModel timeTrackerViewModel, List<IdleOption> enabledOptions)
        {
            _currentIdleTime = currentIdleTime;
            _enabledOptions = enabledOptions;
            TimeTrackerViewModel = timeTrackerViewModel;
            TitleBarVisible = false;
            CancelButtonVisible = false;
            OkButtonVisible = true;
            OkButtonText = LocalizationStrings.ContinueWithSelected;
            Title = LocalizationStrings.YouHaveBeenInactive;
            ButtonsAlignment = HorizontalAlignment.Right;
            // DISCARD is the result if OK is pressed with nothing checked, even when DISCARD is
            // not in _enabledOptions.
            _selectedOption = IdleOption.DISCARD;
        }

        public bool AddIdleAsNewEntryOptionEnabled => _enabledOptions.Any(x => x == IdleOption.ADD_IDLE_AS_NEW_ENTRY);

        public bool DiscardAndContinueOptionEnabled => _enabledOptions.Any(x => x == IdleOption.DISCARD_CONTINUE);

        public bool DiscardOptionEnabled => _enabledOptions.Any(x => x == IdleOption.DISCARD);

        public string Heading
        {
            get
            {
                // An empty description is replaced by the localized prompt, also in quotes.
                var descriptionPart = string.IsNullOrEmpty(TimeTrackerViewModel.CurrentTimeEntry.description)
                    ? "\"" + LocalizationStrings.AddDescription + "\""
                    : "\"" + TimeTrackerViewModel.CurrentTimeEntry.description + "\"";
                // The "00.00" format pads the whole minutes to at least two digits and keeps two
                // decimals. For example, 90 seconds is 1.5 minutes and becomes "01.50", and 125.25
                // minutes stays "125.25".
                var formattedIdleTime = _currentIdleTime.TotalMinutes.ToString("00.00", CultureInfo.InvariantCulture);
                var mainText = string.Format(LocalizationStrings.IdleInactiveFor, formattedIdleTime, descriptionPart);
                
                return mainText + " " + LocalizationStrings.ChooseWhatToDoWithIdleTime;
            }
        }

        public bool KeepIdleOptionEnabled => _enabledOptions.Any(x => x == IdleOption.IGNORE);

        public ITimeTrackerViewModel TimeTrackerViewModel { get; }

        /// <summary>
        /// The default result is IGNORE, which differs from the DISCARD preselected for OK.
        /// </summary>
        public override IdleOption DefaultModalResult => IdleOption.IGNORE;

        protected override Task<DialogResult<IdleOption>> GetOkModalResult()
        {
            return Task.FromResult(new DialogResult<IdleOption>(_selectedOption));
        }

        protected override bool IsOkButtonEnabled()
        {
            return true;
        }

        /// <summary>
        /// The view passes the checked option as the command parameter. Later checks overwrite
        /// earlier ones.
        /// </summary>
        [RelayCommand]
        private void OptionChecked(IdleOption option)
        {
            _selectedOption = option;
        }
    }
}
