/*
 * Holds an editable copy of the auto-tracker settings for the settings window and writes it back
 * on save. The constructor copies values out of the GarlelioAutoTracker, the window feeds raw
 * seconds text into AtInput, and ValidateAtInput drives both the IsAtInvalid indicator and
 * SaveCommand's can-execute check. Save writes the values into the same settings object, hands it
 * to AutoTrackerViewModel.SaveAtSettings and closes the window. Cancel closes it without writing
 * anything.
 */
using Garlelio.Shared.Model;
using RenraNix.Commands;
using RenraNix.Helpers;
using RenraNix.View;
using RenraNix.ViewModels.Base;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
    public class AutoTrackerSettingsViewModel : ViewModelBase
    {
        private string _atInput;
        private ICommand _cancelCommand;
        private ICommand _saveCommand;
        private int _minimumSecondsToTrack;
        private bool _trackUrls;
        private bool _hideAddedItems;
        private GarlelioAutoTracker _settings;
        private readonly AutoTrackerSettingsView _autoTrackerSettingsView;

        public AutoTrackerSettingsViewModel(AutoTrackerViewModel autoTrackerViewModel,
            GarlelioAutoTracker settings,
            AutoTrackerSettingsView autoTrackerSettingsView)
        {
            _autoTrackerSettingsView = autoTrackerSettingsView;
            AutoTrackerViewModel = autoTrackerViewModel;
            Settings = settings;
            HideAddedItems = settings.HideAddedItems;
            TrackUrls = settings.TrackUrLs;
            MinimumSecondsToTrack = settings.MinSeconds;
            IsGroupViewVisible = settings.IsGroupViewVisible;
            // Stored values below 5 are raised to the minimum, so MinSeconds 0 opens the dialog
            // showing "5".
            if (MinimumSecondsToTrack < 5)
                MinimumSecondsToTrack = 5;
            AtInput = MinimumSecondsToTrack.ToString();
        }

        public string AtInput
        {
            get => _atInput; set
            {
                // Only IsAtInvalid is notified, not AtInput itself, so the error indicator updates
                // with each keystroke.
                _atInput = value;
                OnPropertyChanged(nameof(IsAtInvalid));
            }
        }
        public AutoTrackerViewModel AutoTrackerViewModel { get; set; }
        public ICommand CancelCommand => _cancelCommand ??= new RelayCommand(_ => Cancel());
        public bool HideAddedItems
        {
            get => _hideAddedItems;
            set
            {
                if (_hideAddedItems == value)
                    return;
                _hideAddedItems = value;
                OnPropertyChanged();
            }
        }
        public bool IsAtInvalid => !ValidateAtInput();
        public int MinimumSecondsToTrack
        {
            get => _minimumSecondsToTrack;
            set
            {
                if (_minimumSecondsToTrack == value)
                    return;
                _minimumSecondsToTrack = value;
                OnPropertyChanged();
            }
        }
        public ICommand SaveCommand => _saveCommand ??= new RelayCommand(_ => Save(), _ => CanSave());
        public GarlelioAutoTracker Settings
        {
            get => _settings; set
            {
                _settings = value;
                OnPropertyChanged();
            }
        }
        public bool TrackUrls
        {
            get => _trackUrls;
            set
            {
                if (_trackUrls == value)
                    return;
                _trackUrls = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// An auto-property with no change notification. The constructor copies it in and Save
        /// writes it back.
        /// </summary>
        public bool IsGroupViewVisible { get; set; }

        private void Cancel()
        {
            GarlelioWindow.CloseWindowSafe(_autoTrackerSettingsView);
        }

        private bool CanSave()
        {
            return ValidateAtInput();
        }

        /// <summary>
        /// Accepts only text that parses as an int of at least 5. For example, "4", "" and "5s"
        /// fail, while "12" passes.
        /// </summary>
        private bool ValidateAtInput()
        {
            if (string.IsNullOrEmpty(AtInput))
                return false;
            if (!int.TryParse(AtInput, out int seconds))
                return false;
            return seconds >= 5;
        }

        private void Save()
        {
            // The settings object passed to the constructor is mutated in place, so the caller's
            // instance holds the new values even before SaveAtSettings runs.
            Settings.TrackUrLs = TrackUrls;
            Settings.HideAddedItems = HideAddedItems;
            // int.Parse throws on text that ValidateAtInput rejects; SaveCommand pairs Save with
            // that validator as its can-execute check.
            MinimumSecondsToTrack = int.Parse(AtInput);
            // A zero is stored as 60; any other value passes through unchanged.
            Settings.MinSeconds = MinimumSecondsToTrack == 0 ? 60 : MinimumSecondsToTrack;
            Settings.IsGroupViewVisible = IsGroupViewVisible;
            AutoTrackerViewModel.SaveAtSettings(Settings);
            _autoTrackerSettingsView.Close();
        }
    }
}
