/*
 * Code-behind for the auto-tracker settings window. It registers itself as the app's open settings
 * window, binds to an AutoTrackerSettingsViewModel, filters typed characters in the seconds box,
 * and pushes every text change to the view-model's AtInput for validation.
 */
using RenraNix.ViewModels;
using RenraNix.Helpers;
using Garlelio.Shared.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.View
{
    public partial class AutoTrackerSettingsView : Window
    {
        private readonly AutoTrackerSettingsViewModel _autoTrackerSettingsViewModel;
        /// <summary>
        /// Registers itself in GarlelioWindow.AutoTrackerSettingsView before anything else;
        /// Window_Closed clears the slot again.
        /// </summary>
        public AutoTrackerSettingsView(AutoTrackerViewModel autoTrackerViewModel, GarlelioAutoTracker settings)
        {
            GarlelioWindow.AutoTrackerSettingsView = this;
            InitializeComponent();
            _autoTrackerSettingsViewModel = new AutoTrackerSettingsViewModel(autoTrackerViewModel, settings, this);
            DataContext = _autoTrackerSettingsViewModel;
        }

        /// <summary>
        /// Creates no view-model and does not register in GarlelioWindow. TextBox_TextChanged
        /// depends on the view-model that only the public constructor sets.
        /// </summary>
        internal AutoTrackerSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Handled rejects the typed text, so a keystroke whose first character is not a
        /// digit never reaches the box.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ValidateAtInput(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            _autoTrackerSettingsViewModel.AtInput = textBox.Text;
        }

        /// <summary>
        /// Only the first character is examined, and empty text is accepted. The full check, a
        /// whole number of at least 5, is done by the view-model's validation of AtInput.
        /// </summary>
        private bool ValidateAtInput(string input)
        {
            char[] characters = input.ToCharArray();

            return characters.Length == 0 || Char.IsDigit(characters[0]);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            GarlelioWindow.AutoTrackerSettingsView = null;
        }
    }
}
