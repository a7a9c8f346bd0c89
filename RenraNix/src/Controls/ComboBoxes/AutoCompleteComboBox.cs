/*
 * Turns an editable combo box into a search-as-you-type box whose drop-down shows results from a
 * caller-supplied search delegate. Ordinary key presses restart a typing timer, and its tick runs
 * the search on the dispatcher, then opens or closes the drop-down depending on whether Items is
 * filled. Edits in the text box are copied into the two-way SearchText property, and outside
 * changes to SearchText are written back once the template is applied. Confirming an item puts its
 * text in the box, runs SelectionConfirmedCommand and closes the drop-down; OnLoaded and
 * OnUnloaded create and release the timer and the TextChanged handler.
 */
using RenraNix.Controls.Base;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Timers;
using RenraNix.Commands;
using RenraNix.Controls.ComboBoxes;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace RenraNix.Controls.ComboBoxes;

public class AutoCompleteComboBox : CustomComboBoxBase
{
    /// <summary>
    /// Awaited by each tick with the current text; the tick reads Items only after this task
    /// finishes.
    /// </summary>
    public static readonly DependencyProperty PerformSearchMethodProperty =
        DependencyProperty.Register("PerformSearchMethod",
            typeof(Func<string, Task>), typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty SearchTextProperty =
           DependencyProperty.Register("SearchText",
               typeof(string), typeof(AutoCompleteComboBox),
               new FrameworkPropertyMetadata(null,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty PopupWidthProperty =
          DependencyProperty.Register("PopupWidth",
              typeof(double), typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty EnterCommandProperty =
        DependencyProperty.Register("EnterCommand",
            typeof(ICommand),
            typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty EnableEnterCommandWhenDropDownIsClosedProperty =
        DependencyProperty.Register("EnableEnterCommandWhenDropDownIsClosed",
            typeof(bool),
            typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty SelectionConfirmedCommandProperty =
       DependencyProperty.Register("SelectionConfirmedCommand",
           typeof(ICommand),
           typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty TextClearedCommandProperty =
        DependencyProperty.Register("TextClearedCommand",
            typeof(ICommand), typeof(AutoCompleteComboBox));

    public static readonly DependencyProperty ClearTextCommandProperty =
    DependencyProperty.Register("ClearTextCommand",
        typeof(ICommand), typeof(AutoCompleteComboBox));

    /// <summary>
    /// Created in OnLoaded and disposed and set to null in OnUnloaded, so every use outside
    /// OnPreviewKeyDown goes through a null check.
    /// </summary>
    private AppTimer _typingTimer = null!;

    public Func<string, Task> PerformSearchMethod
    {
        get { return (Func<string, Task>)GetValue(PerformSearchMethodProperty); }
        set { SetValue(PerformSearchMethodProperty, value); }
    }

    public string SearchText
    {
        get { return (string)GetValue(SearchTextProperty); }
        set { SetValue(SearchTextProperty, value); }
    }

    public double PopupWidth
    {
        get { return (double)GetValue(PopupWidthProperty); }
        set { SetValue(PopupWidthProperty, value); }
    }

    public ICommand EnterCommand
    {
        get { return (ICommand)GetValue(EnterCommandProperty); }
        set { SetValue(EnterCommandProperty, value); }
    }


    public bool EnableEnterCommandWhenDropDownIsClosed
    {
        get
        {
            return (bool)GetValue(EnableEnterCommandWhenDropDownIsClosedProperty);
        }
        set
        {
            SetValue(EnableEnterCommandWhenDropDownIsClosedProperty, value);
        }
    }


    public ICommand SelectionConfirmedCommand
    {
        get { return (ICommand)GetValue(SelectionConfirmedCommandProperty); }
        set { SetValue(SelectionConfirmedCommandProperty, value); }
    }

    public ICommand TextClearedCommand
    {
        get { return (ICommand)GetValue(TextClearedCommandProperty); }
        set { SetValue(TextClearedCommandProperty, value); }
    }

    /// <summary>
    /// Reads the dependency property through the dispatcher, because dependency properties may only
    /// be read on the thread that owns the control.
    /// </summary>
    public bool IsPerformSearchMethodNull =>
        App.DispatcherWrapper.Invoke(this, () => PerformSearchMethod is null);

    public ICommand ClearTextCommand
    {
        get { return (ICommand)GetValue(ClearTextCommandProperty); }
        set { SetValue(ClearTextCommandProperty, value); }
    }

    protected override string EditableTextBoxName => "PART_AutoCompleteTextBox";

    public AutoCompleteComboBox()
    {
        // Clearing the text box and focusing it lets the user type a new search at once.
        ClearTextCommand = new RelayCommand(_ =>
        {
            SetText(string.Empty);
            EditableTextBox.Focus();
        });
    }

    /// <summary>
    /// The timer callback goes through DispatcherWrapper.InvokeAsync before it touches the text,
    /// Items or IsDropDownOpen.
    /// </summary>
    private void TypingTickDescription(object? state)
    {
        App.DispatcherWrapper.InvokeAsync(this, async () =>
        {
            // Once the text is empty there is nothing to search for, so the drop-down is closed
            // and its items cleared instead of searching.
            if (string.IsNullOrEmpty(GetText()))
            {
                CloseDropDown();
                return;
            }

            if (!IsPerformSearchMethodNull)
            {
                await PerformSearchMethod.Invoke(GetText());
            }

            // Items is read after the search has been awaited, so it holds the search's results,
            // not the previous ones.
            var items = Items;

            if (items is not null
                && items.Count > 0
                && !IsDropDownOpen)
            {
                IsDropDownOpen = true;
            }

            // A search that returned nothing closes an open drop-down and resets the selection.
            if (Items is null || Items.Count == 0)
            {
                CloseDropDown();
            }
        });
    }

    protected override async void OnPropertyChanged(
        DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // A TextChanged edit sets SearchText, which lands here again; the trimmed comparison
        // returns early in that case, so the same text is not written back into the box.
        if (e.Property.Name == nameof(SearchText))
        {
            // Waits until the template has been applied, so SetText has a text box to write into.
            await TemplateApplyTaskCompletionSource.Task;
            if ((SearchText?.Trim()).AreEqual(GetText()?.Trim()))
            {
                return;
            }

            SetText(SearchText!);
        }
    }

    protected override async Task<bool> HandleLeftMouseClickAsync(
        object? clickedItem,
        DependencyObject clickedFrameworkElement)
    {
        // Returning false reports that the click did not hit an item, so no selection is made.
        if (clickedItem is null)
        {
            return false;
        }

        await InvokeSelectionAsync(clickedItem);

        return true;
    }

    protected override void OnDropDownOpened(EventArgs e)
    {
        base.OnDropDownOpened(e);

        // An empty popup is closed right away, so the drop-down cannot stay open with no items to
        // show.
        if (Items is not null && Items.Count > 0)
        {
            return;
        }

        CloseDropDown();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Stopping the timer on every key and starting it again only for ordinary keys means the
        // search runs only after typing has paused.
        _typingTimer.Stop();
        if (!CanProceedKeyUp(e.Key))
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Enter:
                // With the drop-down closed, Enter is left unhandled unless
                // EnableEnterCommandWhenDropDownIsClosed is set.
                if (!EnableEnterCommandWhenDropDownIsClosed && !IsDropDownOpen)
                {
                    return;
                }

                // When no item is selected and an EnterCommand exists, Enter runs that command
                // instead of confirming a selection, and the key stays unhandled.
                if (SelectedIndex < 0)
                {
                    if (EnterCommand is not null)
                    {
                        EnterCommand.Execute(default);
                        return;
                    }
                }

                e.Handled = true;
                // Not awaited, so the key handler returns while the selection's delays are still
                // running.
                InvokeSelectionAsync(SelectedItem);
                break;
            case Key.Up:
                // Clamping keeps the index in range. With three items, Up from index 0 stays at 0,
                // and Up from -1 also gives 0.
                SelectedIndex = Math.Clamp(SelectedIndex - 1,
                    0,
                    Items.Count == 0 ? 0 : Items.Count - 1);
                break;
            case Key.Down:
                // With three items, Down from -1 gives 0 and Down from 2 stays at 2.
                SelectedIndex = Math.Clamp(SelectedIndex + 1,
                    0,
                    Items.Count == 0 ? 0 : Items.Count - 1);
                break;
            default:
                // The key has not reached the text box yet, so the empty-text check runs when
                // the timer ticks rather than here.
                _typingTimer.Start((double)TYPING_DELAY_MILISECONDS);
                break;
        }
    }

    protected override void CustomRichTextBoxOnTextCleared()
    {
        CloseDropDown();
    }

    protected override void OnUnloaded()
    {
        base.OnUnloaded();

        if (EditableTextBox is not null)
        {
            EditableTextBox.TextChanged -= EditableTextBox_TextChanged;
        }

        _typingTimer?.Dispose();
        _typingTimer = null!;
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();

        if (EditableTextBox is not null)
        {
            // Removing the handler before adding it keeps a repeated Loaded event from subscribing
            // it twice.
            EditableTextBox.TextChanged -= EditableTextBox_TextChanged;
            EditableTextBox.TextChanged += EditableTextBox_TextChanged;
        }

        // The timer is recreated only after OnUnloaded has disposed it and set the field to null.
        if (_typingTimer is null)
        {
            _typingTimer = new AppTimer(TypingTickDescription,
                default,
                600d)
            { FireCallbackOnce = true };
        }
    }

    private void EditableTextBox_TextChanged(object sender,
        TextChangedEventArgs e)
    {
        var text = GetText();

        // The comparison avoids setting SearchText again when it already holds the text.
        if (text != SearchText)
        {
            SearchText = text;
        }

        // Whitespace-only text counts as cleared: TextClearedCommand runs and the drop-down is
        // emptied.
        if (string.IsNullOrWhiteSpace(text))
        {
            TextClearedCommand?.Execute(default);
            CloseDropDown();
        }
    }

    private void CloseDropDown()
    {
        ((IList)ItemsSource)?.Clear();
        _typingTimer?.Stop();
        IsDropDownOpen = false;
        // A reset index sends the next Enter down the EnterCommand path.
        SelectedIndex = -1;
    }

    private async Task InvokeSelectionAsync(object? selectedItem)
    {
        switch (selectedItem)
        {
            // Items that implement IDescriptionAware show their description; any other non-null
            // item shows its ToString text, and a null item leaves SearchText unchanged.
            case IDescriptionAware descriptionAware:
                SearchText = descriptionAware.description;
                break;
            case { }:
                SearchText = selectedItem.ToString();
                break;
        }


        // Wait for the selection to be made
        // because we are going to call PositionCursorToTheEndOfTheText();
        // if there is no delay, PositionCursorToTheEndOfTheText() is called
        // too early
        await Task.Delay(50);
        // Still runs when selectedItem is null, for example after Enter with nothing selected and
        // no EnterCommand, and then receives null.
        SelectionConfirmedCommand?.Execute(selectedItem);
        PositionCursorToTheEndOfTheText();

        // This delay is necessary to keep the cursor
        // in the text box
        await Task.Delay(150);
        // Closing last also clears the results list and resets SelectedIndex to -1 after the
        // confirmed item's text is in place.
        CloseDropDown();
    }
}
