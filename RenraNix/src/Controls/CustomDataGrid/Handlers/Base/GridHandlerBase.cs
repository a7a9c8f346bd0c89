/*
 * Keeps checkbox-style selection for a DataGrid of ISelectable items: each item's CheckedState
 * drives it, SelectedItems mirrors the checked items, and the grid's own selection and a tri-state
 * header checkbox are derived from them. Clicks enter ItemSelectionChanged, which calls the
 * SetCheckedState methods; these set each item, sync SelectedItems through
 * AddOrRemoveFromSelectedItems, then run RefreshSelectedItems once and raise SelectionChanged
 * unless silent. The refresh sets the header state silently, and a header change to true or false
 * cascades into SetCheckedStateToAllItems. Filters go through the grid's default collection view.
 */
using Garlelio.Shared.Extensions;
using RenraNix.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RenraNix.Controls.CustomDataGrid.Handlers.Base;

public abstract class GridHandlerBase<TItem> : ObservableObject, IDisposable, IGridHandler<TItem>
  where TItem : Garlelio.Shared.Model.Base.ISelectable
{
  protected readonly DataGrid _dataGrid;

  public event Action<bool?>? HeaderCheckBoxStateChanged;

  public event Action<CustomDataGridSelectionChangedEventArgs<TItem>>? SelectionChanged;

  private bool? _headerCheckBoxState;

  public bool? HeaderCheckBoxState
  {
    get => _headerCheckBoxState;
    set => SetHeaderCheckBoxState(value);
  }

  public List<TItem> SelectedItems { get; protected set; } = new List<TItem>();

  /// <summary>
  /// Reads the live keyboard state at the moment of the call, not state carried by the mouse event.
  /// </summary>
  protected static bool CtrlKeyDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

  protected static bool ShiftKeyDown => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

  /// <summary>
  /// Counts the unfiltered ItemsSource, while FilteretItemsCount below counts the grid's Items
  /// view, which reflects the current filter.
  /// </summary>
  public int TotalItemsCount
  {
    get
    {
      if (_dataGrid != null && _dataGrid.ItemsSource != null)
        return _dataGrid.ItemsSource.ItemsCount();
      return 0;
    }
  }

  public int FilteretItemsCount
  {
    get
    {
      if (_dataGrid != null && _dataGrid.Items != null)
        return _dataGrid.Items.Count;
      return 0;
    }
  }

  public List<TItem> FilteredItems
  {
    get
    {
      if (_dataGrid != null && _dataGrid.Items != null)
        return _dataGrid.Items.Cast<TItem>().ToList();
      return new List<TItem>();
    }
  }

  public bool IsFilteringInProgress => _dataGrid.Items.Filter != null;

  /// <summary>
  /// Set while RefreshSelectedItems runs, so the header cascade it triggers cannot start a nested
  /// refresh.
  /// </summary>
  private bool _updatingSelectedItemsInProgress;

  /// <summary>
  /// Anchor for Shift ranges; it holds the default value when nothing has been clicked since the
  /// last check-all or uncheck-all.
  /// </summary>
  private TItem ? _lastSelectedItem;

  protected GridHandlerBase(DataGrid dataGrid)
  {
    _dataGrid = dataGrid;
  }

  public virtual void Dispose()
  {
  }

  public void SetFilter(Predicate<object> filter)
  {
    ICollectionView defaultView = CollectionViewSource.GetDefaultView(_dataGrid.ItemsSource);
    try
    {
      if (defaultView == null)
        return;
      defaultView.Filter = filter;
    }
    finally
    {
      // Runs even when there is no default view, so SelectedItems and the header state are still
      // resynced with what the grid now shows.
      defaultView?.Refresh();
      RefreshSelectedItems();
    }
  }

  public void ClearFilter()
  {
    ICollectionView defaultView = CollectionViewSource.GetDefaultView(_dataGrid.ItemsSource);
    try
    {
      if (defaultView == null)
        return;
      defaultView.Filter = null;
    }
    finally
    {
      defaultView?.Refresh();
      RefreshSelectedItems();
    }
  }

  protected virtual bool CanProceedItemSelectionChanged(TItem item, MouseButtonEventArgs args) => true;

  /// <summary>
  /// A click on the checkbox or with Ctrl toggles the item. Shift checks the range from
  /// GetStartEndShiftSelectionIndex and unchecks the rest. A plain click checks only this item.
  /// </summary>
  public void ItemSelectionChanged(TItem item, MouseButtonEventArgs args)
  {
    if (!CanProceedItemSelectionChanged(item, args))
      return;

    if (CtrlKeyDown || IsMouseOverCheckBox())
    {
      SetCheckedStateToSingleItem(item, !item.CheckedState.GetValueOrDefault());
    }
    else if (ShiftKeyDown)
    {
      // Range indices refer to the visible, filtered items in view order, and -1 marks a checked
      // item or anchor that is not among them.
      List<TItem> items = GetAllBy(x => true);
      TItem? lastSelectedItem = _lastSelectedItem;

      GetStartEndShiftSelectionIndex(
        items.FindIndex(x => x.CheckedState.GetValueOrDefault()),
        items.FindLastIndex(x => x.CheckedState.GetValueOrDefault()),
        items.FindIndex(x => AreItemsEqual(x, item)),
        lastSelectedItem == null ? -1 : items.FindIndex(x => AreItemsEqual(x, lastSelectedItem)),
        out int startIndex,
        out int endIndex);

      // Items outside the range are unchecked first, then the range is checked inclusively. Each
      // call refreshes and raises SelectionChanged on its own when it changes anything.
      SetCheckedStateToMultipleItems(items.Where((x, index) => index < startIndex || index > endIndex).ToList(), false);
      SetCheckedStateToMultipleItems(items.GetRange(startIndex, endIndex - startIndex + 1), true);
    }
    else
    {
      SetCheckedStateToAllItems(false);
      SetCheckedStateToSingleItem(item, true);
    }

    // Set last, because checking all or none through the header clears it.
    _lastSelectedItem = item;
  }

  /// <summary>
  /// Walks every item in ItemsSource, not only the filtered ones. Any null CheckedState returns
  /// null at once; all checked gives true, all unchecked gives false, and a mix gives null.
  /// </summary>
  protected virtual bool? GetValidHeaderCheckBoxState()
  {
    if (_dataGrid.ItemsSource == null)
      return false;
    
    int totalCheckedItemsCount = 0;
    int totalUncheckedItemsCount = 0;

    int totalItemsCount = TotalItemsCount;

    foreach (object obj in _dataGrid.ItemsSource)
    {
      if (obj is Garlelio.Shared.Model.Base.ISelectable selectable)
      {
        if (!selectable.CheckedState.HasValue)
          return null;
        
        if (selectable.CheckedState.GetValueOrDefault())
          ++totalCheckedItemsCount;
        else
          ++totalUncheckedItemsCount;
      }
    }

    if (totalCheckedItemsCount == totalItemsCount)
      return true;
    
    if (totalUncheckedItemsCount == totalItemsCount)
      return false;
    
    return null;
  }

  protected virtual bool IsMouseOverCheckBox()
  {
    // True only when the element directly under the mouse is a FrameworkElement with that name;
    // ItemSelectionChanged treats this like a Ctrl click.
    return Mouse.DirectlyOver is FrameworkElement directlyOver && directlyOver.Name == "ControlIcon";
  }

  /// <summary>
  /// Items match by id; item1 may be null, but item2 is dereferenced directly.
  /// </summary>
  public virtual bool AreItemsEqual(TItem item1, TItem item2) => (item1?.id) == item2.id;

  public bool IsItemSelected(TItem item) => SelectedItems.Any(x => AreItemsEqual(x, item));

  /// <summary>
  /// Rebuilds the grid's own selection from SelectedItems. For each visible item whose id matches
  /// an entry, the entry is replaced by the grid's instance when they are not Equal, so
  /// SelectedItems follows a reloaded source. The row is selected only if the item is checked, and
  /// entries with no visible match stay in SelectedItems.
  /// </summary>
  public virtual void RefreshSelectedItems()
  {
    if (_updatingSelectedItemsInProgress)
      return;
    
    try
    {
      _updatingSelectedItemsInProgress = true;
      _dataGrid.SelectedItems?.Clear();
      
      foreach (object obj in _dataGrid.Items)
      {
        if (obj is TItem item)
        {
          bool isSelected = false;
          int index = 0;
          while (index < SelectedItems.Count)
          {
            if (!AreItemsEqual(SelectedItems[index], item))
              ++index;
            else
            {
              if (!SelectedItems[index].Equals((object) item))
                SelectedItems[index] = item;
              isSelected = true;
              break;
            }
          }
          
          if (isSelected)
          {
            if (item.CheckedState.GetValueOrDefault())
            {
              _dataGrid.SelectedItems.Add(obj);
            }
          }
        }
      }
      
      // Runs silently, so a header change caused here updates the items without raising
      // SelectionChanged.
      SetHeaderCheckBoxState(this.GetValidHeaderCheckBoxState(), true);
    }
    finally
    {
      _updatingSelectedItemsInProgress = false;
    }
  }

  public void ScrollToItem(TItem item)
  {
    _dataGrid.ScrollIntoView(_dataGrid.Items.GetFirstItemOrNull((x =>
    {
      if (x is not TItem other)
        return false;
      
      return this.AreItemsEqual(other, item);
    })));
  }

  public int ReCheckSelectedItems(bool silently = false)
  {
    List<TItem> selectedItems = SelectedItems;
    
    if (selectedItems == null || selectedItems.Count <= 0)
      return 0;
    
    // Checks every visible item whose id is among SelectedItems and returns how many of them
    // changed state.
    return SetCheckedStateToMultipleItems(item => SelectedItems.Any(selectedItem => selectedItem.id == item.id), true, silently);
  }

  public int SetCheckedStateToAllItems(bool? checkedState, bool silently = false)
  {
    // Clears the anchor and the selection of the visible items first. The loop below then rebuilds
    // their part of SelectedItems only from items whose new state is checked.
    _lastSelectedItem = default(TItem);
    List<TItem> visibleItems = GetAllBy(item => true);
    SelectedItems.RemoveAll(selected => visibleItems.Any(item => AreItemsEqual(selected, item)));
    return SetCheckedStateToMultipleItems(visibleItems, checkedState, silently);
  }

  public int SetCheckedStateToMultipleItems(Predicate<TItem> itemsPredicate, bool? checkedState, bool silently = false) => SetCheckedStateToMultipleItems(GetAllBy(itemsPredicate), checkedState, silently);

  /// <summary>
  /// Every item gets the new state, but only the ones that actually change are collected, and the
  /// refresh and single event happen once after the loop. Example: with three items, one already
  /// true, setting true changes two items, raises one event and returns 2.
  /// </summary>
  public int SetCheckedStateToMultipleItems(List<TItem> itemsList, bool? checkedState, bool silently = false)
  {
    List<TItem> selectionChangedItems = null;

    for (int index = 0; index < itemsList.Count; ++index)
    {
      if (itemsList[index].CheckedState != checkedState)
      {
        if (selectionChangedItems == null)
          selectionChangedItems = new List<TItem>();
        
        selectionChangedItems.Add(itemsList[index]);
      }

      itemsList[index].CheckedState = checkedState;
      this.AddOrRemoveFromSelectedItems(itemsList[index]);
    }
    
    if (selectionChangedItems != null && selectionChangedItems.Count > 0)
    {
      RefreshSelectedItems();
      
      if (!silently)
        SelectionChanged?.Invoke(new CustomDataGridSelectionChangedEventArgs<TItem>(selectionChangedItems, SelectedItems, HeaderCheckBoxState));
      
      return selectionChangedItems.Count;
    }
    
    return 0;
  }
  
  /// <summary>
  /// Scrolls even when the state is unchanged; the refresh, the event and the result of 1 happen
  /// only on a real change.
  /// </summary>
  public int SetCheckedStateToSingleItem(TItem item, bool? checkedState, bool scrollToItem = false, bool silently = false)
  {
    bool? currentCheckedState = item.CheckedState;
    item.CheckedState = checkedState;
    this.AddOrRemoveFromSelectedItems(item);
    int result = 0;
   
    if (scrollToItem)
      ScrollToItem(item);
    
    if (currentCheckedState != checkedState)
    {
      RefreshSelectedItems();
      
      if (!silently)
        SelectionChanged?.Invoke(new CustomDataGridSelectionChangedEventArgs<TItem>(new List<TItem>(1) { item }, SelectedItems, HeaderCheckBoxState));
      
      result = 1;
    }
    
    return result;
  }

  public int SetCheckedStateToSingleItem(string itemId, bool? checkedState, bool scrollToItem = false, bool silently = false)
  {
    // Searches only the visible items and uses the first match, so an item hidden by the filter
    // returns 0.
    List<TItem> allBy = GetAllBy(x => x.id == itemId);

    if (allBy == null || allBy.Count <= 0)
      return 0;
    
    return SetCheckedStateToSingleItem(allBy[0], checkedState, scrollToItem, silently);
  }

  public List<TItem> GetAllBy(Predicate<TItem> predicate) => _dataGrid.Items.GetAllItems(predicate);

  /// <summary>
  /// Picks the inclusive range for a Shift click. With nothing checked the range is 0 to the
  /// clicked index; with one checked at 2 and a click at 5 it is 2..5. A click at 3 inside a
  /// checked span 1..6 gives 1..3 if the anchor is at or after 3, otherwise 3..6. A click at 0
  /// below span 2..5 gives 0..5, and a click above the span extends its end.
  /// </summary>
  internal static void GetStartEndShiftSelectionIndex(
    int indexOfFirstSelected,
    int indexOfLastSelected,
    int indexOfCurrentClicked,
    int indexOfLastClicked,
    out int startIndex,
    out int endIndex)
  {
    if (indexOfFirstSelected == -1 || indexOfLastSelected == -1)
    {
      startIndex = 0;
      endIndex = indexOfCurrentClicked;
    }
    else if (indexOfFirstSelected == indexOfLastSelected)
    {
      startIndex = Math.Min(indexOfFirstSelected, indexOfCurrentClicked);
      endIndex = Math.Max(indexOfLastSelected, indexOfCurrentClicked);
    }
    else if (indexOfCurrentClicked >= indexOfFirstSelected && indexOfCurrentClicked <= indexOfLastSelected)
    {
      startIndex = indexOfLastClicked >= indexOfCurrentClicked ? indexOfFirstSelected : indexOfCurrentClicked;
      endIndex = indexOfLastClicked >= indexOfCurrentClicked ? indexOfCurrentClicked : indexOfLastSelected;
    }
    else if (indexOfCurrentClicked < indexOfFirstSelected)
    {
      startIndex = indexOfCurrentClicked;
      endIndex = indexOfLastSelected;
    }
    else
    {
      endIndex = indexOfCurrentClicked;
      startIndex = indexOfFirstSelected;
    }
  }

  protected bool AddOrRemoveFromSelectedItems(TItem item)
  {
    if (item == null)
      return false;
    
    if (item.CheckedState.GetValueOrDefault())
    {
      if (!IsItemSelected(item))
      {
        SelectedItems.Add(item);
        return true;
      }
    }
    else
    {
      // Both false and null remove the first entry with the same id; the return value tells
      // whether SelectedItems changed.
      int firstIndexOf = SelectedItems.GetFirstIndexOf(x => x.id == item.id);
      
      if (firstIndexOf >= 0 && firstIndexOf < SelectedItems.Count)
      {
        SelectedItems.RemoveAt(firstIndexOf);
        return true;
      }
    }

    return false;
  }

  private void SetHeaderCheckBoxState(bool? state, bool silently = false)
  {
    // PropertyChanged is raised every time, but the cascade and HeaderCheckBoxStateChanged run
    // only on a real change. A true or false state is pushed to all visible items, while null only
    // reports the mixed state.
    bool? previousState = _headerCheckBoxState;
    _headerCheckBoxState = state;
    OnPropertyChanged("HeaderCheckBoxState");
    
    if (previousState != _headerCheckBoxState)
    {
      if (state.HasValue)
        SetCheckedStateToAllItems(state, silently);
      
      HeaderCheckBoxStateChanged?.Invoke(_headerCheckBoxState);
    }
  }
}
