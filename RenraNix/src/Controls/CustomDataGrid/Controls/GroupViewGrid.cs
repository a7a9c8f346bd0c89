/*
 * Grouped-item grid that sorts the column headed by the localized Use string with a custom
 * comparer on the default collection view. It leaves all other columns to the base DataGrid sort.
 */
using RenraNix.Controls.CustomDataGrid.Controls.Base;
using RenraNix.Localization;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace RenraNix.Controls.CustomDataGrid.Controls;

public class GroupViewGrid : CustomDataGridBase<Garlelio.Shared.Model.GroupedTrackingItem>
{
  protected override bool HandleSorting(DataGridSortingEventArgs eventArgs)
  {
    try
    {
      if (eventArgs.Column.Header.ToString() == LocalizationStrings.Use)
      {
        eventArgs.Handled = true;
        ListCollectionView defaultView = (ListCollectionView) CollectionViewSource.GetDefaultView(ItemsSource);
        // The comparer receives the column's direction from before the header toggle that follows;
        // a column with no direction yet passes Descending, and its header then shows Ascending.
        defaultView.CustomSort = (IComparer) new Garlelio.Shared.Comparers.GroupTrackingItemUseComparer((ListSortDirection)(((DataGridColumnEventArgs)eventArgs).Column.SortDirection ?? ListSortDirection.Descending));
        ((DataGridColumnEventArgs)eventArgs).Column.SortDirection = new ListSortDirection?(((DataGridColumnEventArgs)eventArgs).Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
        App.DispatcherWrapper.InvokeAsync(this, new Action(defaultView.Refresh));
        return true;
      }
      return false;
    }
    catch (Exception ex)
    {
      // On any exception the method returns false, so the base OnSorting runs the default DataGrid
      // sort instead.
      Console.WriteLine(ex.ToString());
      return false;
    }
  }
}
