/*
 * Shows the preferences window over a PreferencesViewModel and lets callers open it on a chosen
 * tab, either at construction or later. While the auto-logging panel is shown, the window keeps
 * both auto-logging choices from being off at once. On close, it clears the shortcuts handler's
 * list and gives focus back to the owning tracker window.
 */
using System;
using System.Windows;
using Garlelio.Shared.Enums;
using RenraNix.View.Base;
using RenraNix.ViewModels;

namespace RenraNix.View
{
    public partial class PreferencesView : BaseWindow
    {
        protected override GarlelioWindowEnum RenraNixEnum => GarlelioWindowEnum.PREFERENCES;

        public PreferencesView(PreferencesViewModel preferencesViewModel, bool openAutoTrackerTab) : base(preferencesViewModel)
        {
            InitializeComponent();

            if (openAutoTrackerTab)
            {
                SelectAutoTrackerTab();
            }
        }

        /// <summary>
        /// Builds the window without a view model, so PreferencesViewModel is null here; the
        /// null-conditional calls in Window_Closed tolerate that.
        /// </summary>
        internal PreferencesView()
        {
            InitializeComponent();
        }

        private PreferencesViewModel PreferencesViewModel => ViewModel as PreferencesViewModel;

        public void SelectAutoTrackerTab()
        {
            // The index is zero-based, so this selects the third tab; both tab methods depend on
            // the tab order declared for TabSettingsControl.
            TabSettingsControl.SelectedIndex = 2;
        }

        public void SelectAccountSettingsTab()
        {
            TabSettingsControl.SelectedIndex = 3;
        }

        private void AutoLoggingStackPanelOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the panel becomes visible: if neither specific hours nor
            // start-with-app is set, start-with-app is switched on.
            if (e.NewValue is true && !PreferencesViewModel.SetSpecificAutoLoggingHours && !PreferencesViewModel.StartAutoTrackerWithGarlelio)
            {
                PreferencesViewModel.StartAutoTrackerWithGarlelio = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            PreferencesViewModel?.ShortcutsHandler?.ClearTemplList();

            if (Owner is TimeTrackerView timeTrackerView)
            {
                timeTrackerView.Focus();
            }
            else if (Owner is AutoTrackerView autoTrackerView)
            {
                autoTrackerView.Focus();
            }
        }
    }
}
