/*
 * Tracking-item grid that takes over sorting only for the column whose header text equals the
 * localized Idle string. It sorts that column with a custom comparer on the default collection
 * view; every other column, or any failure, falls back to the base DataGrid sort.
 */
using Garlelio.Shared.Comparers;
using RenraNix.Controls.CustomDataGrid.Controls.Base;
using RenraNix.Localization;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;


namespace RenraNix.Controls.CustomDataGrid.Controls;

public class ATEntriesGrid : CustomDataGridBase<Garlelio.Shared.Model.TrackingItem>
{
  protected override bool HandleSorting(DataGridSortingEventArgs eventArgs)
  {
    try
    {
      if (eventArgs.Column.Header.ToString() == LocalizationStrings.Idle)
      {
        eventArgs.Handled = true;
        ListCollectionView defaultView = (ListCollectionView) CollectionViewSource.GetDefaultView(ItemsSource);
        // The comparer gets the direction held before the header is toggled on the next line, so a
        // never-sorted column (null) passes Descending.
        defaultView.CustomSort = (IComparer) new TrackingItemIdleComparer((ListSortDirection)(((DataGridColumnEventArgs)eventArgs).Column.SortDirection ?? ListSortDirection.Descending));
        ((DataGridColumnEventArgs)eventArgs).Column.SortDirection = new ListSortDirection?(((DataGridColumnEventArgs)eventArgs).Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
        // The refresh is queued on the dispatcher rather than run inside the sorting event.
        App.DispatcherWrapper.InvokeAsync(this, new Action(defaultView.Refresh));
        return true;
      }
      return false;
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex.ToString());
      return false;
    }
  }
}
