/*
 * Connects a DataGrid of GroupedTrackingItem rows to the auto tracker view model. Rows are
 * identified by a grouping key that is recomputed from the settings handler's current auto tracker
 * settings, so equality and lookup follow those settings. The constructor registers this handler
 * on the view model and subscribes to two of its events, which Dispose removes again. A group's
 * checkbox can be derived from how many of its items are checked, then applied through the base
 * class. The header checkbox state is set to null when an item arrives while rows are selected,
 * and to false when the search date changes.
 */
using System;
using System.Windows.Controls;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Controls.CustomDataGrid.Handlers.Base;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Controls.CustomDataGrid.Handlers
{
    public class GroupViewGridHandler : GridHandlerBase<GroupedTrackingItem>
    {
        private readonly ISettingsHandler _settingsHandler;

        public GroupViewGridHandler(IAutoTrackerViewModel autoTrackerViewModel, DataGrid dataGrid, ISettingsHandler settingsHandler) : base(dataGrid)
        {
            AutoTrackerViewModel = autoTrackerViewModel;
            _settingsHandler = settingsHandler;

            AutoTrackerViewModel.GroupViewGridHandler = this;
            AutoTrackerViewModel.NewTrackingItemAdded += OnNewTrackingItemAdded;
            AutoTrackerViewModel.SearchDateChanged += OnSearchDateChanged;
        }

        public IAutoTrackerViewModel AutoTrackerViewModel { get; }
        /// <summary>
        ///     Sets the checked state of the group with the given key, depending on <paramref name="numberOfCheckedAtItemsByName" />
        /// </summary>
        /// <returns>0 if the group item cannot be found. Otherwise, the result of setting the checked state</returns>
        public int SetValidCheckedStateForGroupKey(string gorupKey, int numberOfCheckedAtItemsByName, bool silently = false)
        {
            var group = GetGroupedItemByKey(gorupKey);

            if (group == null)
            {
                // No group carries this key, so nothing is changed.
                return 0;
            }

            // With TotalNumberOfItems 5, a count of 5 gives true, 1 to 4 give null, and 0 gives
            // false; a count above 5 or below 0 also gives false.
            var checkedState = group.TotalNumberOfItems == numberOfCheckedAtItemsByName
                ? true
                : (numberOfCheckedAtItemsByName < group.TotalNumberOfItems && numberOfCheckedAtItemsByName > 0)
                    ? null as bool?
                    : false;

            // The silently flag is passed through unchanged.
            return SetCheckedStateToSingleItem(group, checkedState, false, silently);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Without a view model there are no subscriptions to remove.
            if (AutoTrackerViewModel == null)
            {
                return;
            }

            AutoTrackerViewModel.NewTrackingItemAdded -= OnNewTrackingItemAdded;
            AutoTrackerViewModel.SearchDateChanged -= OnSearchDateChanged;
        }

        public override bool AreItemsEqual(GroupedTrackingItem item1, GroupedTrackingItem item2)
        {
            // Keys are computed on every comparison, so changing the settings changes which rows
            // count as equal.
            var key1 = item1.GetGroupingKey(_settingsHandler.AutoTrackerSettings);
            var key2 = item2.GetGroupingKey(_settingsHandler.AutoTrackerSettings);
            return key1 == key2;
        }

        private GroupedTrackingItem GetGroupedItemByKey(string groupKey)
        {
            // Only the first match is used; no match yields null.
            var result = GetAllBy(x => StringUtil.AreEqual(x.GetGroupingKey(_settingsHandler.AutoTrackerSettings), groupKey));
            if (result == null || result.Count <= 0)
            {
                return null;
            }

            return result[0];
        }

        private void OnNewTrackingItemAdded(TrackingItem newTrackingItem)
        {
            if (SelectedItems?.Count > 0)
            {
                HeaderCheckBoxState = null;
            }
        }

        private void OnSearchDateChanged(DateTime newSearchDate, System.Collections.Generic.IList<TrackingItem> trackingItems)
        {
            HeaderCheckBoxState = false;
        }
    }
}
