using System.Windows.Input;

namespace RenraNix.Controls.CustomDataGrid.Handlers.Base;

/// <summary>
/// Keeps the checkbox selection of a custom data grid.
/// </summary>
public interface IGridHandler<TItem>
{
  /// <summary>
  /// Called by the grid when a row's item is clicked, instead of the grid's own selection.
  /// </summary>
  void ItemSelectionChanged(TItem item, MouseButtonEventArgs args);
}
