/*
 * Base DataGrid for ISelectable items that hands row clicks to an attached grid handler and lets
 * subclasses take over sorting per column. Every sort, custom or default, caches the column and
 * its resulting direction. When ItemsSource is replaced, that cached sort is replayed so the new
 * data comes up in the same order.
 */
using RenraNix.Controls.CustomDataGrid.Handlers.Base;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls.CustomDataGrid.Controls.Base;

public abstract class CustomDataGridBase<TItem> : DataGrid where TItem : Garlelio.Shared.Model.Base.ISelectable
{
  public static readonly DependencyProperty GridHandlerProperty = DependencyProperty.Register("GridHandler", typeof (IGridHandler<TItem>), typeof (CustomDataGridBase<TItem>), new FrameworkPropertyMetadata(null));
  private DataGridColumn ? _sortColumn;
  private ListSortDirection? _sortDirection;

  public IGridHandler<TItem>? GridHandler
  {
    get => (IGridHandler<TItem>) GetValue(GridHandlerProperty);
    set => SetValue(GridHandlerProperty, value);
  }

  protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
  {
    base.OnItemsSourceChanged(oldValue, newValue);

    if (_sortColumn != null)
    {
      if (_sortColumn.SortDirection != _sortDirection)
      {
        // The column is set to the opposite of the cached direction because the sort that follows
        // flips it back. For example, with Ascending cached the column is set to Descending, then
        // OnSorting toggles it to Ascending.
        _sortColumn.SortDirection = _sortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
        
        OnSorting(new DataGridSortingEventArgs(_sortColumn));
      }
    }
  }

  protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
  {
    DataGridRow? dataGridRow;
    TItem? dataContext;
    
    if (GridHandler != null)
    {
      // Only clicks inside a row bound to a TItem are taken over. The event is then marked handled
      // and the base call skipped, so selection follows the handler's checked states instead of
      // the DataGrid's own row selection.
      dataGridRow = ContainerFromElement(e.OriginalSource as DependencyObject) as DataGridRow;
      
      if (dataGridRow != null && dataGridRow.DataContext is TItem)
      {
        dataContext = (TItem) dataGridRow.DataContext;
      }
      else
      {
        base.OnPreviewMouseDown(e);
        return;
      }
    }
    else
    {
      base.OnPreviewMouseDown(e);
      return;
    }
      
    e.Handled = true;
    GridHandler.ItemSelectionChanged(dataContext, e);
  }

  protected override void OnSorting(DataGridSortingEventArgs eventArgs)
  {
    if (HandleSorting(eventArgs))
    {
      CacheSortingColumn(((DataGridColumnEventArgs)eventArgs).Column);
    }
    else
    {
      base.OnSorting(eventArgs);
      CacheSortingColumn(((DataGridColumnEventArgs)eventArgs).Column);
    }
  }

  protected virtual bool HandleSorting(DataGridSortingEventArgs eventArgs) => false;
  
  public void ClearColumnSorting()
  {
    // Forgets the cached sort, so the next ItemsSource change does not replay it.
    _sortColumn = null;
    _sortDirection = new ListSortDirection?();
  }

  private void CacheSortingColumn(DataGridColumn column)
  {
    _sortColumn = column;
    _sortDirection = column.SortDirection;
  }
}
