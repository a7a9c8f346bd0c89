/*
 * Connects a DataGrid of TrackingItem rows to the auto tracker view model. The constructor
 * registers this handler on the view model and subscribes to its item-added and search-date
 * events, and Dispose unsubscribes from both. A click landing on an element named
 * "createEntryElement" runs the view model's add-entry command instead of changing the selection.
 * The header checkbox state is set to null when an item arrives while rows are selected, and to
 * false when the search date changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlelio.Shared.Model;
using RenraNix.Controls.CustomDataGrid.Handlers.Base;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Controls.CustomDataGrid.Handlers
{
    public class AtEntriesGridHandler : GridHandlerBase<TrackingItem>
    {
        private readonly IAutoTrackerViewModel _autoTrackerViewModel;

        public AtEntriesGridHandler(IAutoTrackerViewModel autoTrackerViewModel, DataGrid dataGrid) : base(dataGrid)
        {
            _autoTrackerViewModel = autoTrackerViewModel;
            // Registering here lets the view model reach this handler.
            _autoTrackerViewModel.AtEntriesGridHandler = this;
            _autoTrackerViewModel.NewTrackingItemAdded += OnNewTrackingItemAdded;
            _autoTrackerViewModel.SearchDateChanged += OnSearchDateChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_autoTrackerViewModel != null)
            {
                _autoTrackerViewModel.NewTrackingItemAdded -= OnNewTrackingItemAdded;
                _autoTrackerViewModel.SearchDateChanged -= OnSearchDateChanged;
            }
        }

        protected override bool CanProceedItemSelectionChanged(TrackingItem item, MouseButtonEventArgs args)
        {
            // Mouse.DirectlyOver is the element under the pointer, and its Tag becomes the command
            // parameter; returning false stops the base selection logic for this click.
            if (Mouse.DirectlyOver is FrameworkElement element && element.Name == "createEntryElement")
            {
                _autoTrackerViewModel.AddEntryCommand?.Execute(element.Tag);
                return false;
            }

            return true;
        }

        private void OnNewTrackingItemAdded(TrackingItem newTrackingItem)
        {
            if (SelectedItems?.Count > 0)
            {
                HeaderCheckBoxState = null;
            }
        }

        #region Handle AutoTrackerViewModel EVents

        private void OnSearchDateChanged(DateTime newSearchDate, System.Collections.Generic.IList<TrackingItem> trackingItems)
        {
            HeaderCheckBoxState = false;
        }

        #endregion
    }
}
