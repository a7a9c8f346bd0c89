/*
 * A combo box whose item list can be filtered by an asynchronous search and whose selected item,
 * empty element and favorites duplicates are hidden from the drop-down. A key release in the
 * editable text waits out a typing delay, calls SearchMethod with the text of that moment and
 * stores the results; opening or refreshing the drop-down then runs RefreshVisibilityAsync. That
 * method gives each item container either zero height or SingleItemHeight through
 * HandleItemVisibility, collapses groups and switches the placeholder texts. While a search runs,
 * the text box handlers put back the typed text and caret, and selection changes are swallowed.
 * Losing focus clears all search state and restores the last selected text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using RenraNix.Controls.Base;
using RenraNix.Extensions;
using RenraNix.Localization;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Base;
using Microsoft.Extensions.Logging;

namespace RenraNix.Controls
{
    /// <summary>
    /// Interaction logic for CustomComboBox.xaml
    /// </summary>
    public partial class CustomComboBox : CustomComboBoxBase
    {
        /// <summary>
        /// Static, so it is shared by every instance of the control: at most one
        /// RefreshVisibilityAsync runs at a time across all of them. That refresh awaits the item
        /// panel, so without this lock two refreshes could interleave their height changes.
        /// </summary>
        private static readonly SemaphoreSlim _refreshVisibilitySemaphore = new SemaphoreSlim(1, 1);

        #region Dependency Properties
        /// <summary>
        /// When true, the selected item gets zero height each time the list is refreshed other than
        /// from a search. It also makes the Down key use the custom navigation even when there is
        /// no search method.
        /// </summary>
        public static readonly DependencyProperty HideSelectedItemProperty = DependencyProperty.Register("HideSelectedItem", typeof(bool), typeof(CustomComboBox), new PropertyMetadata(true));

        public bool HideSelectedItem
        {
            get { return (bool)GetValue(HideSelectedItemProperty); }
            set { SetValue(HideSelectedItemProperty, value); }
        }

        /// <summary>
        /// When true, an item whose BaseModel reports IsEmptyElement is collapsed while
        /// SelectedItem is null.
        /// </summary>
        public static readonly DependencyProperty HideEmptyElementIfNothingIsSelectedProperty = DependencyProperty.Register(nameof(HideEmptyElementIfNothingIsSelected), typeof(bool), typeof(CustomComboBox), new PropertyMetadata(true));

        public bool HideEmptyElementIfNothingIsSelected
        {
            get { return (bool)GetValue(HideEmptyElementIfNothingIsSelectedProperty); }
            set { SetValue(HideEmptyElementIfNothingIsSelectedProperty, value); }
        }

        /// <summary>
        /// Receives the typed text with the bullet removed and returns the items to show. While it
        /// is null, ItemsSource changes go to the base class and key releases start no search.
        /// </summary>
        public static readonly DependencyProperty SearchMethodProperty = DependencyProperty.Register("SearchMethod", typeof(Func<string, Task<IEnumerable<object>>>), typeof(CustomComboBox), new PropertyMetadata(null));

        public Func<string, Task<IEnumerable<object>>> SearchMethod
        {
            get { return (Func<string, Task<IEnumerable<object>>>)GetValue(SearchMethodProperty); }
            set { SetValue(SearchMethodProperty, value); }
        }

        /// <summary>
        /// When set, each committed selection replaces Text with this result, and that text is what
        /// gets restored on focus loss.
        /// </summary>
        public static readonly DependencyProperty FormatSelectedItemTextMethodProperty = DependencyProperty.Register("FormatSelectedItemTextMethod", typeof(Func<object, string>), typeof(CustomComboBox), new PropertyMetadata(null));

        public Func<object, string> FormatSelectedItemTextMethod
        {
            get { return (Func<object, string>)GetValue(FormatSelectedItemTextMethodProperty); }
            set { SetValue(FormatSelectedItemTextMethodProperty, value); }
        }

        /// <summary>
        /// When true, an item in the favorites group is a copy of one elsewhere: selecting the copy
        /// moves the selection to the other item with the same id, and the favorites group is
        /// collapsed while search results are shown.
        /// </summary>
        public static readonly DependencyProperty FavoriteGroupContainsDuplicatesProperty = DependencyProperty.Register(nameof(FavoriteGroupContainsDuplicates), typeof(bool), typeof(CustomComboBox), new PropertyMetadata(false));

        public bool FavoriteGroupContainsDuplicates
        {
            get { return (bool)GetValue(FavoriteGroupContainsDuplicatesProperty); }
            set { SetValue(FavoriteGroupContainsDuplicatesProperty, value); }
        }

        /// <summary>
        /// Compared case-insensitively with IGroupable.GroupName and with the CollectionViewGroup
        /// name.
        /// </summary>
        public static readonly DependencyProperty FavoriteGroupNameProperty = DependencyProperty.Register(nameof(FavoriteGroupName), typeof(string), typeof(CustomComboBox), new PropertyMetadata(LocalizationStrings.Favorites));

        public string FavoriteGroupName
        {
            get { return (string)GetValue(FavoriteGroupNameProperty); }
            set { SetValue(FavoriteGroupNameProperty, value); }
        }

        /// <summary>
        /// When false, an opening drop-down whose refresh hides every item is closed again instead
        /// of showing NoSearchResultText.
        /// </summary>
        public static readonly DependencyProperty ShowNoSearchResultTextProperty = DependencyProperty.Register(nameof(ShowNoSearchResultText), typeof(bool), typeof(CustomComboBox), new PropertyMetadata(true));

        public bool ShowNoSearchResultText
        {
            get { return (bool)GetValue(ShowNoSearchResultTextProperty); }
            set { SetValue(ShowNoSearchResultTextProperty, value); }
        }

        public static readonly DependencyProperty NoSearchResultTextProperty = DependencyProperty.Register(nameof(NoSearchResultText), typeof(string), typeof(CustomComboBox), new PropertyMetadata("No search results"));

        public string NoSearchResultText
        {
            get { return (string)GetValue(NoSearchResultTextProperty); }
            set { SetValue(NoSearchResultTextProperty, value); }
        }

        public static readonly DependencyProperty NoElementsTextProperty = DependencyProperty.Register(nameof(NoElementsText), typeof(string), typeof(CustomComboBox), new PropertyMetadata("No elements yet"));

        public string NoElementsText
        {
            get { return (string)GetValue(NoElementsTextProperty); }
            set { SetValue(NoElementsTextProperty, value); }
        }

        /// <summary>
        /// Written only by SetEmptyElementVisibility in this class, after each refresh.
        /// </summary>
        public static readonly DependencyProperty NoSearchResultTextVisiblityProperty = DependencyProperty.Register(nameof(NoSearchResultTextVisiblity), typeof(Visibility), typeof(CustomComboBox), new PropertyMetadata(Visibility.Collapsed));

        public Visibility NoSearchResultTextVisiblity
        {
            get { return (Visibility)GetValue(NoSearchResultTextVisiblityProperty); }
            set { SetValue(NoSearchResultTextVisiblityProperty, value); }
        }

        public static readonly DependencyProperty NoElementsTextVisiblityProperty = DependencyProperty.Register(nameof(NoElementsTextVisiblity), typeof(Visibility), typeof(CustomComboBox), new PropertyMetadata(Visibility.Collapsed));

        public Visibility NoElementsTextVisiblity
        {
            get { return (Visibility)GetValue(NoElementsTextVisiblityProperty); }
            set { SetValue(NoElementsTextVisiblityProperty, value); }
        }

        /// <summary>
        /// Visible item containers get this height and hidden ones get 0. Items are hidden by
        /// height rather than Visibility, which is why IsElementVisible checks ActualHeight.
        /// </summary>
        public static readonly DependencyProperty SingleItemHeightProperty = DependencyProperty.Register("SingleItemHeight", typeof(double), typeof(CustomComboBox), new PropertyMetadata(32.62));

        public double SingleItemHeight
        {
            get { return (double)GetValue(SingleItemHeightProperty); }
            set { SetValue(SingleItemHeightProperty, value); }
        }

        /// <summary>
        /// An extra per-item filter. With search results, it is applied to the matching result
        /// object; without results, it alone decides whether an item shows.
        /// </summary>
        public static readonly DependencyProperty ShowItemCustomMethodProperty = DependencyProperty.Register("ShowItemCustomMethod", typeof(Func<object, bool>), typeof(CustomComboBox), new PropertyMetadata(null));

        public Func<object, bool> ShowItemCustomMethod
        {
            get { return (Func<object, bool>)GetValue(ShowItemCustomMethodProperty); }
            set { SetValue(ShowItemCustomMethodProperty, value); }
        }

        #endregion

        /// <summary>
        /// These checks read dependency properties, which WPF only allows on the dispatcher thread
        /// that owns the control, so they go through the base class's InvokeOnMainThread helper.
        /// </summary>
        public bool IsSearchMethodNull => InvokeOnMainThread(() => SearchMethod == null, true);

        public bool IsFormatSelectedItemTextMethodNull => InvokeOnMainThread(() => FormatSelectedItemTextMethod == null, true);

        public bool IsShowItemCustomMethodNull => InvokeOnMainThread(() => ShowItemCustomMethod == null, true);

        /// <summary>
        /// _searchTask is non-null from the start of the typing delay until the search finishes. It
        /// is also cleared by focus loss or emptied text.
        /// </summary>
        public bool IsSearchingInProgress => _searchTask != null;
        /// <summary>
        /// A null value means no search filter. It is cleared on a new items source outside a
        /// search, on focus loss, on short or empty text, and on a user-opened drop-down whose text
        /// still equals the last selection.
        /// </summary>
        private IEnumerable<object> _searchResults;
        /// <summary>
        /// Set just before a search opens the drop-down, so OnDropDownOpened refreshes with
        /// fromSearch and keeps the results. OnDropDownOpened resets it in its finally block.
        /// </summary>
        private bool _dropDownIsOpennedFromSearch;
        private string _lastSelectedText = string.Empty;
        /// <summary>
        /// The text captured when the search call starts, put back if the box text changes during
        /// the search. A null value means there is nothing to restore.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Holds the identity of the current delay task, so a search whose task was cleared or
        /// replaced during the delay is abandoned.
        /// </summary>
        private Task _searchTask;
        /// <summary>
        /// A value of -1 means no caret position is captured; the text box handlers act only while
        /// it is set.
        /// </summary>
        private int _lastCarretIndexForEditTextBox = -1;

        public CustomComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hooks the editable text box once the template supplies it. Without it, a warning is
        /// logged and text restoring and open-on-focus do not work.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var textBox = EditableTextBox;
            if (textBox == null)
            {
                GarlelioLogger.AddToLog("CustomComboBox editable textbox is null", LogLevel.Warning);
                return;
            }

            textBox.SelectionChanged += EditableTextBoxSelectionChanged;
            textBox.TextChanged += EditableTextBoxTextChanged;
            textBox.GotKeyboardFocus += EditableTextBoxGotKeyboardFocus;
        }

        // MAKING SURE THAT ClicOnce OPENS THE COMOVO
        private void EditableTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsDropDownOpen)
            {
                return;
            }

            IsDropDownOpen = true;
        }

        private void EditableTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            // While a search runs, any selection that appears in the text box is removed and the
            // caret goes back to where it was when the search began, so the typed text is not left
            // highlighted.
            var textBox = (TextBox)sender;
            if (IsSearchingInProgress && _lastCarretIndexForEditTextBox != -1 && !IsSearchMethodNull && textBox.SelectionLength > 0)
            {
                textBox.SelectionLength = 0;
                textBox.CaretIndex = _lastCarretIndexForEditTextBox;
            }
        }

        private void EditableTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Likewise, text replaced by the combo box during a search is restored to what was
            // typed, as long as there is captured search text to restore (a key the user presses
            // during the search drops it).
            if (IsSearchingInProgress && _lastCarretIndexForEditTextBox != -1 && !IsSearchMethodNull && !string.IsNullOrEmpty(_searchText) && Text != _searchText)
            {
                // Text is set before the caret because assigning TextBox.Text moves the caret to
                // the start.
                textBox.Text = _searchText;
                textBox.SelectionLength = 0;
                textBox.CaretIndex = _lastCarretIndexForEditTextBox;
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // With no search method this is a plain combo box.
            if (IsSearchMethodNull)
            {
                base.OnItemsSourceChanged(oldValue, newValue);
                return;
            }
            // During a search, results the running search stores are kept; otherwise a new source
            // drops the filter so all new items show.
            if (!IsSearchingInProgress)
                _searchResults = null;
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // Clears the selection left in the text box once the list closes.
            DeselectTextBox(EditableTextBox);
        }

        protected override async void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            try
            {
            // When the user opens the list and the text still equals the last selection, stale
            // search results are dropped so the full list shows. If the user has typed something
            // else, the filter stays.
            if (!_dropDownIsOpennedFromSearch)
            {
                if (_lastSelectedText == Text)
                {
                    _searchResults = null;
                }
            }
            // The refresh returns true when it hid every item.
            var hideDropDown = await RefreshVisibilityAsync(_dropDownIsOpennedFromSearch);
            if (!ShowNoSearchResultText && hideDropDown)
            {
                IsDropDownOpen = false;
                return;
            }
            await ScrollToTheTopAsync();
            }
            finally
            {
                // Runs even on the early close or on an exception, so the next user-opened
                // drop-down is not treated as coming from a search.
                _dropDownIsOpennedFromSearch = false;
            }
        }
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // While a search runs, selection changes from the changing item list are swallowed;
            // OnKeyUp also restores the prior SelectedItem when it finishes.
            if (IsSearchingInProgress)
            {
                e.Handled = true;
                return;
            }

            // Example: an item with id 7 sits in Favorites and in another group. Picking the
            // Favorites copy sets SelectedItem to the other copy, which raises this method again
            // and takes the normal path below. If no other copy exists, the base class is not
            // called and Text is not formatted.
            if (SelectedItem is BaseModel baseModelSelected
                && SelectedItem is IGroupable groupable
                && FavoriteGroupContainsDuplicates
                && !string.IsNullOrWhiteSpace(groupable.GroupName)
                && groupable.GroupName.Equals(FavoriteGroupName, StringComparison.OrdinalIgnoreCase))
            {
                e.Handled = true;
                var itemToSelect = Items.GetFirstItemOrNull(
                    x => x != SelectedItem && x is BaseModel baseModelOther && baseModelOther.id == baseModelSelected.id);
                if (itemToSelect != null)
                {
                    SelectedItem = itemToSelect;
                }
                return;
            }

            base.OnSelectionChanged(e);

            // The formatted text is remembered so focus loss and drop-down opening can compare
            // against it.
            if (!IsFormatSelectedItemTextMethodNull)
                Text = FormatSelectedItemTextMethod.Invoke(SelectedItem);
            _lastSelectedText = Text;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Clears every piece of search state. With _searchTask set to null, an OnKeyUp still
            // in its delay sees a different task and abandons its search.
            _searchResults = null;
            _dropDownIsOpennedFromSearch = false;

            if (_searchTask != null)
            {
                _searchTask = null;
            }
            _searchText = null;
            _lastCarretIndexForEditTextBox = -1;

            // Partly typed text is discarded: Text becomes the last selected text, or empty when
            // nothing is selected or the empty element is selected.
            bool clearText = SelectedItem is BaseModel baseModel && baseModel.IsEmptyElement();
            if (clearText)
            {
                _lastSelectedText = string.Empty;
            }

            Text = (SelectedItem == null || clearText) ? string.Empty : _lastSelectedText;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Up is always handled here; Down only when items may be hidden. The custom navigation
            // skips containers that have zero height or are not visible.
            if (e.Key == Key.Up || (e.Key == Key.Down && (!IsSearchMethodNull || HideSelectedItem)))
            {
                SelectNextValidItem(e.Key == Key.Up);
                e.Handled = true;
                return;
            }
            // Any other key during a search is the user editing the text, so the captured search
            // text is dropped and no longer put back over what is typed.
            if (IsSearchingInProgress)
                _searchText = null;
            base.OnPreviewKeyDown(e);
        }

        protected override async void OnKeyUp(KeyEventArgs e)
        {
            // Arrow, Enter and Ctrl releases never start a search. Neither does any key while
            // there is no search method.
            if (!CanProceedKeyUp(e.Key)
                || e.Key is Key.Enter or Key.Left or Key.Up or Key.Right or Key.Down or Key.LeftCtrl or Key.RightCtrl
                || IsSearchMethodNull)
                return;

            // Emptied text clears the selection and all search state, and refreshes an open list
            // so every item shows again.
            if (string.IsNullOrEmpty(Text))
            {
                SelectedIndex = -1;
                _searchResults = null;
                _searchTask = null;
                _searchText = null;
                _lastCarretIndexForEditTextBox = -1;
                _dropDownIsOpennedFromSearch = false;

                if (IsDropDownOpen)
                {
                    await RefreshVisibilityAsync(false);
                }
                return;
            }
            
            // The bullet is removed before the length check, so at least two characters must
            // remain.
            var searchText = StringUtil.RemoveBulletFromProjectSearchText(Text);

            if (searchText?.Length >= 2)
            {
                // Key releases during the delay return here. The search therefore uses the text as
                // it stands after the delay: typing "a", "b", "c" quickly starts the delay on "ab"
                // and searches for "abc".
                if (IsSearchingInProgress)
                    return;

                var delayTask = Task.Delay(TYPING_DELAY_MILISECONDS);
                _searchTask = delayTask;
                await delayTask;
                // A different task here means focus loss, emptied text or a newer search replaced
                // or cleared this one during the delay.
                if (_searchTask != delayTask)
                    return;
                _searchText = Text;
                _lastCarretIndexForEditTextBox = EditableTextBox.CaretIndex;
                // The items change under the search, so the selection is captured here and put
                // back in the finally block.
                var selectedItemBeforeSearch = SelectedItem;

                try
                {
                    _searchResults = await SearchMethod.Invoke(StringUtil.RemoveBulletFromProjectSearchText(_searchText));
                    // Set before opening so OnDropDownOpened treats this open as coming from a
                    // search. If the list is already open, it is refreshed directly with
                    // fromSearch true.
                    _dropDownIsOpennedFromSearch = true;
                    if (!IsDropDownOpen) 
                    {
                        IsDropDownOpen = true;
                    }
                    else await RefreshVisibilityAsync(true);
                }
                finally
                {
                    // Runs even when SearchMethod throws, so the selection and the search flags
                    // are always restored.
                    if (selectedItemBeforeSearch != SelectedItem)
                        SelectedItem = selectedItemBeforeSearch;

                    _searchTask = null;
                    _searchText = null;
                    _lastCarretIndexForEditTextBox = -1;
                }
            }
            else
            {
                // A single remaining character drops the filter and refreshes an open list to show
                // everything; a closed list is left alone.
                if (!IsDropDownOpen) return;
                _searchResults = null;
                await RefreshVisibilityAsync(false);
            }
        }

        private void SelectNextValidItem(bool up)
        {
            // SelectedIndex stays unchanged when no valid item lies in that direction.
            if (GetNextItemIndex(up, CanItemBeSelected, out int itemIndex))
                SelectedIndex = itemIndex;
        }

        private bool GetNextItemIndex(bool up, Func<int, bool> isItemValid, out int index)
        {
            index = -1;
            // Moving past the first or last index is refused at once.
            if (isItemValid == null ||
                (up && SelectedIndex == 0)
                || (!up && SelectedIndex == Items.Count - 1))
                return false;

            var reachedEdge = false;
            var itemIndex = SelectedIndex;
            while (!reachedEdge)
            {
                // With nothing selected, the search always steps forward, whatever the direction.
                // Example: five items, SelectedIndex 1, Down pressed, item 2 has zero height and
                // item 3 is visible: the result is 3.
                itemIndex = SelectedIndex == -1 || !up ? itemIndex + 1 : itemIndex - 1;
                // Once the index leaves the range, this pass is the last. CanItemBeSelected then
                // yields false for it, and the method returns false.
                if (itemIndex < 0 || itemIndex > Items.Count - 1)
                    reachedEdge = true;

                if (isItemValid(itemIndex))
                {
                    index = itemIndex;
                    return true;
                }
            }
            return false;
        }

        private bool CanItemBeSelected(int itemIndex)
        {
            try
            {
                // Any failure while reading the container counts as not selectable.
                return IsElementVisible(ItemContainerGenerator.ContainerFromIndex(itemIndex) as FrameworkElement);
            }
            catch { return false; }
        }

        private async Task<bool> RefreshVisibilityAsync(bool fromSearch)
        {
            try
            {
                await _refreshVisibilitySemaphore.WaitAsync();
                // With no selected-item hiding and no search method, nothing is ever hidden, so
                // the refresh reports false and leaves the items untouched.
                if (!HideSelectedItem && IsSearchMethodNull)
                    return false;

                bool areAllItemsHidden = true;
                var stackPanel = await GetItemsStackAsync();
                for (int i = 0; i < stackPanel.Children.Count; i++)
                {
                    // Grouped lists hold one GroupItem per group, so each item's container is
                    // found from the item itself.
                    if (IsGrouping)
                    {
                        if (stackPanel.Children[i] is GroupItem groupItem
                            && groupItem.Content is CollectionViewGroup collection)
                        {
                            var hiddenItemsCount = 0;
                            foreach (var groupItemToHandle in collection.Items)
                            {
                                var itemUIForGroupItem = ItemContainerGenerator.ContainerFromItem(groupItemToHandle) as FrameworkElement;
                                HandleItemVisibilityInternally(groupItemToHandle, itemUIForGroupItem, fromSearch, out bool isHidden);
                                if (isHidden)
                                    hiddenItemsCount++;
                            }

                            // hideGroup is passed to SetGroupVisibility as its visible argument. A
                            // group is collapsed when all its items are hidden, or when it is the
                            // favorites group holding duplicates during search results. Example: a
                            // search leaves one of two Favorites items visible and none of three
                            // Other items visible: both groups collapse and the method returns
                            // true.
                            var favorites = collection.Name != null && collection.Name.ToString().Equals(FavoriteGroupName, StringComparison.OrdinalIgnoreCase);
                            var allItemsHidden = hiddenItemsCount == collection.Items.Count;
                            var hideGroup = true;
                            if (allItemsHidden)
                                hideGroup = false;
                            else if (FavoriteGroupContainsDuplicates && favorites && fromSearch)
                                hideGroup = false;

                            // Only groups that stay shown mean that some item is visible.
                            if (hideGroup) 
                            { 
                                areAllItemsHidden = false; 
                            }

                            SetGroupVisibility(groupItem, hideGroup);
                        }
                    }
                    else
                    {
                        var itemUIControl = stackPanel.Children[i] as FrameworkElement;
                        if (itemUIControl != null)
                        {
                            // Child i is paired with Items[i], so the panel's children are taken
                            // to follow the item order.
                            HandleItemVisibilityInternally(Items[i], itemUIControl, fromSearch, out bool isHidden);
                            if (!isHidden)
                                areAllItemsHidden = false;
                        }
                    }
                }
                // True means every item is hidden; OnDropDownOpened may close the list on it.
                SetEmptyElementVisibility(areAllItemsHidden);
                return areAllItemsHidden;
            }
            finally
            {
                _refreshVisibilitySemaphore.Release();
            }
        }

        private void HandleItemVisibilityInternally(object itemToHandle, FrameworkElement itemUI, bool fromSearch, out bool isItemHidden)
        {
            // Search results are passed only when there is a search method, and the custom
            // predicate only when it is set.
            HandleItemVisibility(itemToHandle, SelectedItem, HideSelectedItem, !IsSearchMethodNull ? _searchResults : null
                , !IsShowItemCustomMethodNull ? ShowItemCustomMethod : null
                , itemUI, fromSearch, HideEmptyElementIfNothingIsSelected
                , SingleItemHeight, out isItemHidden);
        }

        private void SetEmptyElementVisibility(bool areAllItemsHidden)
        {
            // The list counts as having real items when it holds more than one item, or one item
            // that is not an empty-element BaseModel. Example: Items holding only the empty
            // element shows NoElementsText instead of NoSearchResultText.
            if (Items != null && Items.Count != 0 && (Items.Count > 1 || !(Items[0] is BaseModel baseModel) || !baseModel.IsEmptyElement()))
            {
                NoSearchResultTextVisiblity = ShowNoSearchResultText && areAllItemsHidden ? Visibility.Visible : Visibility.Collapsed;
                NoElementsTextVisiblity = Visibility.Collapsed;
                return;
            }

            NoSearchResultTextVisiblity = Visibility.Collapsed;
            NoElementsTextVisiblity = Visibility.Visible;
        }

        internal static void HandleItemVisibility(object itemToHandle, object currentlySelectedItem, bool hideSelectedItem, IEnumerable<object> filterResults
            , Func<object, bool> showItemCustomMethod, FrameworkElement itemUIControl, bool fromSearch, bool hideEmptyElementIfNothingIsSelected, double originalItemHeight, out bool isItemHidden)
        {
            // Rules run in order and the first match decides. A missing container is counted as
            // hidden and left unchanged.
            isItemHidden = true;
            if (itemUIControl == null)
                return;

            if (hideEmptyElementIfNothingIsSelected && itemToHandle is BaseModel baseModel && baseModel.IsEmptyElement() && currentlySelectedItem == null)
            {
                itemUIControl.Height = 0;
                isItemHidden = true;
                return;
            }

            // Outside a search, the selected item is hidden even if it appears in the results.
            // After a search, it shows when it is among the results.
            if (hideSelectedItem && !fromSearch && AreEqual(currentlySelectedItem, itemToHandle))
            {
                itemUIControl.Height = 0;
                isItemHidden = true;
                return;
            }

            if (filterResults != null)
            {
                // The custom predicate is given the result object, not the list item; the two may
                // be different instances with the same id.
                bool shouldShow = showItemCustomMethod == null
                    ? filterResults.Any(x => AreEqual(x, itemToHandle))
                    : filterResults.Any(x => AreEqual(x, itemToHandle) && showItemCustomMethod.Invoke(x));

                itemUIControl.Height = shouldShow ? originalItemHeight : 0;
                isItemHidden = !shouldShow;
                return;
            }

            // Without search results, the custom predicate alone decides visibility.
            if (showItemCustomMethod != null)
            {
                isItemHidden = !showItemCustomMethod.Invoke(itemToHandle);
                itemUIControl.Height = isItemHidden ? 0 : originalItemHeight;
                return;
            }

            itemUIControl.Height = originalItemHeight;
            isItemHidden = false;
        }

        // Each class should have overrided Equals method -> But sometimes it's not possible (it would consume to much processing power)
        // This method will compare base model -> Should be enough
        internal static bool AreEqual(object item1, object item2)
        {
            // Two nulls, or the same instance, are equal. Distinct objects that are not both
            // BaseModel are never equal, even if their Equals would say so.
            if (item1 == item2)
                return true;

            if (item1 is BaseModel bm1 && item2 is BaseModel bm2)
                return bm1.id == bm2.id;

            return false;
        }

        private static bool IsElementVisible(FrameworkElement frameworkElement) 
            => frameworkElement != null && frameworkElement.ActualHeight > 0 && frameworkElement.IsVisible;

        private static void SetGroupVisibility(FrameworkElement groupUIControl, bool visible)
        {
            // A null group container is ignored. Collapsed is used so a hidden group takes no
            // space.
            if (groupUIControl == null)
                return;
            groupUIControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
