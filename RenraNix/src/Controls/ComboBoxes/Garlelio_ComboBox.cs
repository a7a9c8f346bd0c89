using RenraNix.Controls.Base;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Timers;
using RenraNix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.Controls.ComboBoxes
{
    public class GarlelioComboBox : CustomComboBoxBase
    {
        private AppTimer _typingTimer;
        private bool _gettingSearchResultsInProgress;
        private bool _hasCustomDisplayText;

        /// <summary>
        /// Foreground brush of the bullet item
        /// </summary>
        public Brush BulletForeground
        {
            get { return (Brush)GetValue(BulletForegroundProperty); }
            set { SetValue(BulletForegroundProperty, value); }
        }

        /// <summary>
        /// Closes the dropdown when an item is selected
        /// </summary>
        public bool CloseDropDownOnSelection
        {
            get { return (bool)GetValue(CloseDropDownOnSelectionProperty); }
            set { SetValue(CloseDropDownOnSelectionProperty, value); }
        }

        public string CustomDisplayText
        {
            get { return (string)GetValue(CustomDisplayTextProperty); }
            set { SetValue(CustomDisplayTextProperty, value); }
        }

        public ICommand FavoriteClickedCommand
        {
            get { return (ICommand)GetValue(FavoriteClickedCommandProperty); }
            set { SetValue(FavoriteClickedCommandProperty, value); }
        }

        public ICommand EditClickedCommand
        {
            get { return (ICommand)GetValue(EditClickedCommandProperty); }
            set { SetValue(EditClickedCommandProperty, value); }
        }

        public string FavoriteControlName
        {
            get { return (string)GetValue(FavoriteControlNameProperty); }
            set { SetValue(FavoriteControlNameProperty, value); }
        }

        public string EditControlName
        {
            get { return (string)GetValue(EditControlNameProperty); }
            set { SetValue(EditControlNameProperty, value); }
        }

        public bool DropDownMatchComboBoxWidth
        {
            get { return (bool)GetValue(DropDownMatchComboBoxWidthProperty); }
            set { SetValue(DropDownMatchComboBoxWidthProperty, value); }
        }

        /// <summary>
        /// Dependency properties can be read only on the UI thread, so these checks go through the
        /// dispatcher and can be called from the timer callback.
        /// </summary>
        public bool IsOnUIElementClickedMethodNull => App.DispatcherWrapper.Invoke(this, () => OnUIElementClickedMethod == null);

        public bool IsSearchingInProgress
        {
            get
            {
                // With no selection, any non-blank text counts as a search; with a selection, only
                // text that differs from the displayed text (the custom display text when set,
                // otherwise the selected item's ToString()) does.
                if (IsItemNullOrEmptyElement(SelectedItemCustom))
                {
                    return !string.IsNullOrWhiteSpace(GetText());
                }
                else
                {
                    return GetText() != (_hasCustomDisplayText ? CustomDisplayText : SelectedItemCustom?.ToString());
                }
            }
        }

        public bool IsSearchMethodNull => App.DispatcherWrapper.Invoke(this, () => SearchMethod == null);

        public bool IsShouldShowItemDuringSearchNull => App.DispatcherWrapper.Invoke(this, () => ShouldShowItemDuringSearch == null);

        public bool IsShouldShowItemNull => App.DispatcherWrapper.Invoke(this, () => ShouldShowItem == null);

        /// <summary>
        /// A command that is used to inform the binding owner that we need to load more items
        /// </summary>
        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public string NoElementsText
        {
            get { return (string)GetValue(NoElementsTextProperty); }
            set { SetValue(NoElementsTextProperty, value); }
        }

        /// <summary>
        /// Visibility of text "No Elements"
        /// </summary>
        public Visibility NoElementsTextVisibility
        {
            get { return (Visibility)GetValue(NoElementsTextVisibilityProperty); }
            set { SetValue(NoElementsTextVisibilityProperty, value); }
        }

        public string NoSearchResultText
        {
            get { return (string)GetValue(NoSearchResultTextProperty); }
            set { SetValue(NoSearchResultTextProperty, value); }
        }

        /// <summary>
        /// Visibility of text "No Search result"
        /// </summary>
        public Visibility NoSearchResultTextVisibility
        {
            get { return (Visibility)GetValue(NoSearchResultTextVisibilityProperty); }
            set { SetValue(NoSearchResultTextVisibilityProperty, value); }
        }

        /// <summary>
        /// Function that is called when clicked
        /// If returns true, other default clicking logic is skipped. When it's false, a default action is executed.
        /// default action = edit/favorite/selecting (left-mouse-Click)
        /// </summary>
        public Func<object, DependencyObject, Task<bool>> OnUIElementClickedMethod
        {
            get { return (Func<object, DependencyObject, Task<bool>>)GetValue(OnUIElementClickedMethodProperty); }
            set { SetValue(OnUIElementClickedMethodProperty, value); }
        }

        /// <summary>
        /// Function, that is used for searching logic.
        /// </summary>
        public Func<string, Task<IEnumerable<object>>> SearchMethod
        {
            get { return (Func<string, Task<IEnumerable<object>>>)GetValue(SearchMethodProperty); }
            set { SetValue(SearchMethodProperty, value); }
        }

        /// <summary>
        /// Command, that is triggered before the previous item is changed to the new one
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        public ComboBoxSelectionMode SelectionMode
        {
            get { return (ComboBoxSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Decides if an item should be shown when searching
        /// </summary>
        public Func<object, bool> ShouldShowItemDuringSearch
        {
            get { return (Func<object, bool>)GetValue(ShouldShowItemDuringSearchProperty); }
            set { SetValue(ShouldShowItemDuringSearchProperty, value); }
        }

        /// <summary>
        /// Decides if the item should be shown in the dropdown
        /// 1) search not in progress
        /// 2) search in progress
        /// </summary>
        public Func<object, bool> ShouldShowItem
        {
            get { return (Func<object, bool>)GetValue(ShouldShowItemProperty); }
            set { SetValue(ShouldShowItemProperty, value); }
        }

        /// <summary>
        /// Shows or Hides bullet item. This flag needs to be updated manually.
        /// </summary>
        public bool ShowBullet
        {
            get { return (bool)GetValue(ShowBulletProperty); }
            set { SetValue(ShowBulletProperty, value); }
        }

        /// <summary>
        /// Shows selected item in the dropdown
        /// </summary>
        public bool ShowSelectedItem
        {
            get { return (bool)GetValue(ShowSelectedItemProperty); }
            set { SetValue(ShowSelectedItemProperty, value); }
        }

        /// <summary>
        /// Distance from the bottom of the list within which LoadMoreCommand is executed
        /// </summary>
        public double LoadMoreOffset
        {
            get { return (double)GetValue(LoadMoreOffsetProperty); }
            set { SetValue(LoadMoreOffsetProperty, value); }
        }

        /// <summary>
        /// A dependency property for styling the bullet that appears in the project selector
        /// </summary>
        public static readonly DependencyProperty BulletForegroundProperty = DependencyProperty.Register(
            "BulletForeground", typeof(Brush), typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property for determining whether the ComboBox dropdown needs to be closed upon a selection
        /// </summary>
        public static readonly DependencyProperty CloseDropDownOnSelectionProperty =
            DependencyProperty.Register(
                "CloseDropDownOnSelection",
                typeof(bool),
                typeof(GarlelioComboBox),
                new PropertyMetadata(true));

        /// <summary>
        /// A dependency property for a text that is displayed instead of the selected item's text
        /// </summary>
        public static readonly DependencyProperty CustomDisplayTextProperty = DependencyProperty.Register(
            "CustomDisplayText",
            typeof(string),
            typeof(GarlelioComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// A dependency property for handling a logic on when favorites is clicked
        /// </summary>
        public static readonly DependencyProperty FavoriteClickedCommandProperty = DependencyProperty.Register(
            "FavoriteClickedCommand", typeof(ICommand), typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property for handling a logic on when edit element is clicked
        /// </summary>
        public static readonly DependencyProperty EditClickedCommandProperty = DependencyProperty.Register(
            "EditClickedCommand", typeof(ICommand), typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property that represents the name of the Favorite star element in the search box
        /// </summary>
        public static readonly DependencyProperty FavoriteControlNameProperty = DependencyProperty.Register(
            "FavoriteControlName", typeof(string), typeof(GarlelioComboBox), new PropertyMetadata("favoriteStarElement"));

        /// <summary>
        /// A dependency property that represents the name of the editElement in the search box
        /// </summary>
        public static readonly DependencyProperty EditControlNameProperty = DependencyProperty.Register(
            "EditControlName", typeof(string), typeof(GarlelioComboBox), new PropertyMetadata("editElement"));

        /// <summary>
        /// Command, that is triggered when you want to load more items
        /// </summary>
        public static readonly DependencyProperty LoadMoreCommandProperty = DependencyProperty.Register(
            "LoadMoreCommand",
            typeof(ICommand),
            typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property for defining a text when shown when there are no elements in the collection
        /// </summary>
        public static readonly DependencyProperty NoElementsTextProperty = DependencyProperty.Register(
            "NoElementsText", typeof(string), typeof(GarlelioComboBox), new PropertyMetadata("No elements yet"));

        /// <summary>
        /// A dependency property for determening whether the "No Elements" text is visible or not
        /// </summary>
        public static readonly DependencyProperty NoElementsTextVisibilityProperty = DependencyProperty.Register(
            "NoElementsTextVisibility", typeof(Visibility), typeof(GarlelioComboBox), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// A dependency property for defining a text that is shown when there are no search results
        /// </summary>
        public static readonly DependencyProperty NoSearchResultTextProperty = DependencyProperty.Register(
            "NoSearchResultText", typeof(string), typeof(GarlelioComboBox), new PropertyMetadata("No search results"));

        /// <summary>
        /// A dependency property for determening whether the "No Search result" is visible or not
        /// </summary>
        public static readonly DependencyProperty NoSearchResultTextVisibilityProperty =
            DependencyProperty.Register(
                "NoSearchResultTextVisibility",
                typeof(Visibility),
                typeof(GarlelioComboBox),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// A dependency property that is called when user clicks on a specific UI element.
        /// Function is async due to prolonged process of waiting (In some situations).
        /// </summary>
        public static readonly DependencyProperty OnUIElementClickedMethodProperty = DependencyProperty.Register(
            "OnUIElementClickedMethod", typeof(Func<object, DependencyObject, Task<bool>>), typeof(GarlelioComboBox));

        public static readonly DependencyProperty SearchMethodProperty = DependencyProperty.Register(
            "SearchMethod", typeof(Func<string, Task<IEnumerable<object>>>), typeof(GarlelioComboBox));

        // A dependency property for handling a selection changed logic
        public static readonly DependencyProperty SelectionChangedCommandProperty = DependencyProperty.Register(
            "SelectionChangedCommand", typeof(ICommand), typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property for defining a selection mode
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            "SelectionMode",
            typeof(ComboBoxSelectionMode),
            typeof(GarlelioComboBox),
            new PropertyMetadata(ComboBoxSelectionMode.SINGLE));

        public static readonly DependencyProperty ShouldShowItemDuringSearchProperty = DependencyProperty.Register(
            "ShouldShowItemDuringSearch",
            typeof(Func<object, bool>),
            typeof(GarlelioComboBox));

        public static readonly DependencyProperty ShouldShowItemProperty = DependencyProperty.Register(
            "ShouldShowItem", typeof(Func<object, bool>), typeof(GarlelioComboBox));

        /// <summary>
        /// A dependency property for determining whether the bullet must be shown or not
        /// </summary>
        public static readonly DependencyProperty ShowBulletProperty = DependencyProperty.Register(
            "ShowBullet", typeof(bool), typeof(GarlelioComboBox), null);

        /// <summary>
        /// A dependency property for determining whether the already selected item needs to be shown in the dropdown as well
        /// </summary>
        public static readonly DependencyProperty ShowSelectedItemProperty = DependencyProperty.Register(
            "ShowSelectedItem",
            typeof(bool),
            typeof(GarlelioComboBox),
            null);

        /// <summary>
        /// A dependency property for determening the offset value when LoadMoreCommand is triggered
        /// </summary>
        public static readonly DependencyProperty LoadMoreOffsetProperty = DependencyProperty.Register(
            "LoadMoreOffset",
            typeof(double),
            typeof(GarlelioComboBox),
            new PropertyMetadata((double)1250));

        /// <summary>
        /// A dependency property for determing whether the dropdown should have the same width as the ComboBox
        /// </summary>
        public static readonly DependencyProperty DropDownMatchComboBoxWidthProperty = DependencyProperty.Register(
           "DropDownMatchComboBoxWidth", typeof(bool), typeof(GarlelioComboBox), new PropertyMetadata(true));

        /// <summary>
        /// Name of the editable text box the base class looks up in the control template.
        /// </summary>
        protected override string EditableTextBoxName => "PART_SearchableTextBox";

        /// <summary>
        /// Order matters: the owner's hook runs first and may consume the click, then the edit and
        /// favorite elements run their commands without changing the selection, and only other
        /// clicks select the item. Returning false for a null item leaves the click to the base
        /// handling.
        /// </summary>
        protected override async Task<bool> HandleLeftMouseClickAsync(object clickedItem, DependencyObject clickedFrameworkElement)
        {
            if (clickedItem == null)
            {
                return false;
            }

            if (!IsOnUIElementClickedMethodNull)
            {
                if (await OnUIElementClickedMethod(clickedItem, clickedFrameworkElement))
                {
                    return true;
                }
            }

            if (clickedFrameworkElement?.GetName() == EditControlName)
            {
                if (EditClickedCommand != null && EditClickedCommand.CanExecute(clickedItem))
                {
                    EditClickedCommand.Execute(clickedItem);
                }

                // The click on the edit element is consumed even if the command is missing or
                // cannot execute, so the row is never selected by it.
                return true;
            }
            else if (clickedFrameworkElement?.GetName() == FavoriteControlName)
            {
                if (FavoriteClickedCommand != null && FavoriteClickedCommand.CanExecute(clickedItem))
                {
                    FavoriteClickedCommand.Execute(clickedItem);
                }

                // The click on the favorite element is consumed even if the command is missing or
                // cannot execute, so the row is never selected by it.
                return true;
            }
            else
            {
                SetSelectedItem(clickedItem, CloseDropDownOnSelection);
            }

            return true;
        }

        protected override async void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // Resets the scroll position so the next opening starts at the top of the list.
            await ScrollToTheTopAsync();
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);

            if (!DropDownMatchComboBoxWidth)
            {
                var popup = this.GetTemplateChildOrDefault<Popup>(PopupName);
                if (popup != null)
                {
                    // NaN lets the popup size itself to its content instead of the ComboBox width.
                    popup.Width = double.NaN;
                }
            }

            RefreshNoElementsAndNoSearchResultItemsVisibility();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            LoadedLogic();
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            UnloadedLogic();
        }

        protected override async void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // On leaving the control, single mode restores the selected item's text and drops any
            // unfinished search text; other modes clear the text.
            await ConfirmSelectionAsync(SelectionMode == ComboBoxSelectionMode.SINGLE ? SelectedItemCustom : null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Every key press cancels a pending search first, so only the default branch restarts
            // the delay; Enter and the arrow keys never trigger a search.
            _typingTimer.Stop();

            if (!CanProceedKeyUp(e.Key))
            {
                return;
            }

            switch (e.Key)
            {
                // Can navigate and maintain a selected item by pressing Enter.
                case Key.Enter:
                    e.Handled = true;

                    if (IsIndexInValidRange(SelectedIndex))
                    {
                        SetSelectedItem(Items[SelectedIndex], CloseDropDownOnSelection);
                    }
                    break;

                // Can navigate on the dropdown elements with arrow keys.
                case Key.Down:
                case Key.Up:
                    e.Handled = true;
                    // Keeps navigation inside the item list: Up at index 0 stays at 0, Down on the
                    // last item stays there, and Down from -1 moves to 0. With no items the range
                    // is 0..0, so the index is set to 0.
                    SelectedIndex = Math.Clamp(
                        e.Key == Key.Up ? SelectedIndex - 1 : SelectedIndex + 1,
                        0,
                        Items.Count == 0 ? 0 : Items.Count - 1);
                    break;

                // Set a timer start delay for other keys
                default:
                    _typingTimer.Start(TYPING_DELAY_MILISECONDS);
                    break;
            }
        }

        protected override async void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == nameof(SelectedItemCustom))
            {
                // Waits for the template so the editable text box exists before the display text
                // is set.
                await TemplateApplyTaskCompletionSource.Task;

                await ConfirmSelectionAsync(SelectedItemCustom);
            }

            // A new ItemsSource gets the default filter, unless the user is mid-search.
            if (e.Property.Name == nameof(ItemsSource))
            {
                if (!IsSearchingInProgress)
                {
                    SetDefaultFilter();
                }
            }
            else if (e.Property.Name == nameof(CustomDisplayText))
            {
                await TemplateApplyTaskCompletionSource.Task;

                // Once CustomDisplayText has changed, this flag stays set, so every later display
                // text shows CustomDisplayText instead of the selected item.
                _hasCustomDisplayText = true;
                SetDisplayText(CustomDisplayText);
            }
        }

        private void LoadedLogic()
        {
            if (EditableTextBox != null)
            {
                // Remove before add: Loaded can fire more than once, and this keeps exactly one
                // subscription per handler.
                EditableTextBox.TextChanged -= new TextChangedEventHandler(EditableTextBox_TextChanged);
                EditableTextBox.TextChanged += new TextChangedEventHandler(EditableTextBox_TextChanged);

                EditableTextBox.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(EditableTextBox_GotKeyboardFocus);
                EditableTextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(EditableTextBox_GotKeyboardFocus);
            }

            if (ScrollViewerControl != null)
            {
                ScrollViewerControl.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewerControl_ScrollChanged);
                ScrollViewerControl.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerControl_ScrollChanged);
            }

            // The timer is disposed on unload, so it is recreated when the control is loaded
            // again.
            if (_typingTimer == null)
            {
                _typingTimer = new AppTimer(
                    TypingTimerCallback,
                    null,
                    600);
            }

            SetDefaultFilter();

            // A control loaded without a selection starts with no highlighted row and an empty
            // text box.
            if (IsItemNullOrEmptyElement(SelectedItemCustom))
            {
                SelectedIndex = -1;
                SetDisplayText(string.Empty);
            }
        }

        private void UnloadedLogic()
        {
            if (EditableTextBox != null)
            {
                EditableTextBox.TextChanged -= new TextChangedEventHandler(EditableTextBox_TextChanged);
                EditableTextBox.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(EditableTextBox_GotKeyboardFocus);
            }

            if (ScrollViewerControl != null)
            {
                ScrollViewerControl.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewerControl_ScrollChanged);
            }

            _typingTimer?.Dispose();
            _typingTimer = null;
        }

        private async Task ConfirmSelectionAsync(object selectedItem)
        {
            // Confirming a selection ends any search, so the full default list is restored first.
            SetDefaultFilter();

            if (IsItemNullOrEmptyElement(selectedItem))
            {
                SelectedIndex = -1;
                SetDisplayText(string.Empty);
                return;
            }

            // The highlighted row follows the selected item inside the filtered Items.
            SelectedIndex = Items.GetFirstIndexOfItem(x => AreItemsEqual(selectedItem, x));
            SetDisplayText(selectedItem.ToString());

            // The short delays let the text update settle before the caret is moved to the end.
            await Task.Delay(50);
            PositionCursorToTheEndOfTheText();
            await Task.Delay(150);
        }

        private bool DefaultFilter(object item)
        {
            if (!IsShouldShowItemNull)
            {
                if (!ShouldShowItem(item))
                {
                    return false;
                }
            }

            // Hides the current selection from the list unless ShowSelectedItem is set.
            if (!ShowSelectedItem && AreItemsEqual(SelectedItemCustom, item))
            {
                return false;
            }

            return true;
        }

        private void EditableTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsDropDownOpen)
            {
                return;
            }

            IsDropDownOpen = true;
        }

        private void EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only clearing the text removes the selection at once; non-empty text waits for
                // the typing timer to search.
                if (!string.IsNullOrWhiteSpace(GetText()))
                {
                    return;
                }

                _typingTimer.Stop();
                SetDefaultFilter();
                // Passing false keeps the dropdown open after the text is cleared.
                SetSelectedItem(null, false);
            }
            catch
            {

            }
        }

        private void RefreshNoElementsAndNoSearchResultItemsVisibility()
        {
            // Compares the unfiltered source count with the visible count to tell an empty source
            // apart from a search with no matches.
            int itemsSourceCount = ItemsSource == null ? 0 : ItemsSource.ItemsCount();
            int itemsCount = Items.Count;

            // An empty source always shows "No elements", whether or not a search is in progress.
            if (itemsSourceCount <= 0)
            {
                NoSearchResultTextVisibility = Visibility.Collapsed;
                NoElementsTextVisibility = Visibility.Visible;
            }
            else if (itemsSourceCount > 0 && itemsCount <= 0 && IsSearchingInProgress)
            {
                NoSearchResultTextVisibility = Visibility.Visible;
                NoElementsTextVisibility = Visibility.Collapsed;
            }
            else
            {
                NoSearchResultTextVisibility = Visibility.Collapsed;
                NoElementsTextVisibility = Visibility.Collapsed;
            }
        }

        private void ScrollViewerControl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ShouldProceedLoadMoreCommand(ScrollViewerControl, e) &&
                LoadMoreCommand != null &&
                LoadMoreCommand.CanExecute(this))
            {
                LoadMoreCommand.Execute(null);
            }
        }

        private void SetDefaultFilter()
        {
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view == null)
            {
                return;
            }

            try
            {
                view.Filter = DefaultFilter;
            }
            finally
            {
                view?.Refresh();
                RefreshNoElementsAndNoSearchResultItemsVisibility();
            }
        }

        private void SetDisplayText(string text)
        {
            // A custom display text, once set, takes precedence over any text passed in.
            SetText(_hasCustomDisplayText ? CustomDisplayText : text);
        }

        private void SetFilter(IEnumerable<object> searchResults)
        {
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view == null)
            {
                return;
            }

            try
            {
                // A null or empty result hides every item; since the text is non-empty this leads
                // to the "No search results" message rather than "No elements".
                if (searchResults == null || !searchResults.Any())
                {
                    view.Filter = (item) => false;
                    return;
                }

                // The ShouldShowItem and ShouldShowItemDuringSearch predicates still apply on top
                // of the search results, so the search alone cannot reveal an item they reject.
                view.Filter = (item) =>
                {
                    if (!IsShouldShowItemNull)
                    {
                        if (!ShouldShowItem(item))
                        {
                            return false;
                        }
                    }

                    if (!IsShouldShowItemDuringSearchNull)
                    {
                        if (!ShouldShowItemDuringSearch(item))
                        {
                            return false;
                        }
                    }

                    return searchResults.Any(x => AreItemsEqual(x, item));
                };
            }
            finally
            {
                view?.Refresh();
                RefreshNoElementsAndNoSearchResultItemsVisibility();
            }
        }

        private void SetSelectedItem(object item, bool closeDropDown)
        {
            // The owner is notified before anything changes and receives both the previous and new
            // item; this also happens in modes other than single, where SelectedItemCustom is left
            // unchanged.
            SelectionChangedCommand?.Execute(new ComboBoxSelectionChangedArgs(SelectedItemCustom, item));

            if (SelectionMode != ComboBoxSelectionMode.SINGLE)
            {
                return;
            }

            SelectedItemCustom = item;

            if (closeDropDown)
            {
                IsDropDownOpen = false;
            }
        }

        private bool ShouldProceedLoadMoreCommand(ScrollViewer scrollViewer, ScrollChangedEventArgs e)
        {
            if (scrollViewer == null)
            {
                return false;
            }

            // A list that fits without scrolling has nothing below it to reach.
            if (scrollViewer.ScrollableHeight <= 0)
            {
                return false;
            }

            // While a search filter is active the visible list is search results, so reaching its
            // bottom must not request further pages.
            if (IsSearchingInProgress)
            {
                return false;
            }

            // Ignore, when it scrolls to the top
            if (e.VerticalOffset <= 0)
            {
                return false;
            }

            // Fires once the unseen part below the viewport is within LoadMoreOffset. Example:
            // extent 5000, viewport 400, offset 3400 leaves 1200 below, which is <= the default
            // 1250, so more items are requested.
            return (e.ExtentHeight - e.ViewportHeight - e.VerticalOffset) <= LoadMoreOffset;
        }

        private void TypingTimerCallback(object state)
        {
            // Skips ticks while a previous search is still awaiting its results, so two searches
            // do not overwrite each other's filter.
            if (_gettingSearchResultsInProgress)
            {
                return;
            }

            // The timer callback may run off the UI thread; the filter, text and dropdown state
            // are touched only inside the dispatcher call.
            App.DispatcherWrapper.InvokeAsync(this, async () =>
            {
                try
                {
                    _gettingSearchResultsInProgress = true;

                    string textBoxText = StringUtil.RemoveBulletFromProjectSearchText(GetText());

                    // Empty or whitespace text is handled by the TextChanged handler, which
                    // restores the default filter and clears the selection, so no search is run
                    // for it.
                    if (IsSearchMethodNull || string.IsNullOrWhiteSpace(textBoxText))
                    {
                        return;
                    }

                    // The filter is applied only after the owner's search completes; its results
                    // are compared against ItemsSource items with AreItemsEqual rather than
                    // replacing the source.
                    SetFilter(await SearchMethod(textBoxText));

                    ItemCollection items = Items;
                    if (items != null)
                    {
                        // Opens the dropdown only when the search left at least one visible item.
                        if (items.Count > 0 && !IsDropDownOpen)
                        {
                            IsDropDownOpen = true;
                        }
                    }
                }
                finally
                {
                    _gettingSearchResultsInProgress = false;
                    // Stops the timer after each attempt, so one pause in typing gives at most one
                    // search until the next key press restarts it.
                    _typingTimer?.Stop();
                }
            });
        }
    }

    /// <summary>
    /// Payload for SelectionChangedCommand, carrying the selection before and after the change.
    /// </summary>
    public class ComboBoxSelectionChangedArgs
    {
        public ComboBoxSelectionChangedArgs(object previousSelectedItem, object currentSelectedItem)
        {
            PreviousSelectedItem = previousSelectedItem;
            CurrentSelectedItem = currentSelectedItem;
        }

        public object CurrentSelectedItem { get; }

        public object PreviousSelectedItem { get; }
    }
}
