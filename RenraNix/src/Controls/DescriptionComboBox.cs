/*
 * An editable combo box that runs a caller-supplied async search once typing pauses. Each key up
 * stops _typingTimer and then handles the key. Enter, Up and Down go to delegate properties, while
 * text keys either restart the timer or clear the list. The timer callback saves the searched
 * text, awaits PerformSearchMethod on the dispatcher and opens or closes the drop-down by item
 * count. While the timer counts as running, selection changes put the typed text back and remove
 * any text selection, so the combo box's automatic item selection can't overwrite or highlight
 * what the user typed.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Timers;
using RenraNix.Controls.Base;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenraNix.Controls
{
    public class DescriptionComboBox : CustomComboBoxBase
    {
        /// <summary>
        /// Minimum Text length, default 1, before a key up starts a search; shorter text clears the
        /// list instead.
        /// </summary>
        public static readonly DependencyProperty MinCharsForSearchProperty = DependencyProperty.Register(nameof(MinCharsForSearch),
       typeof(int),
       typeof(DescriptionComboBox),
       new PropertyMetadata(1));

        public static readonly DependencyProperty PerformSearchMethodProperty = DependencyProperty.Register(nameof(PerformSearchMethod),
          typeof(Func<string, Task>),
          typeof(DescriptionComboBox));

        public static readonly DependencyProperty MoveUpMethodProperty = DependencyProperty.Register(nameof(MoveUpMethod),
          typeof(Func<Task>),
          typeof(DescriptionComboBox));

        public static readonly DependencyProperty MoveDownMethodProperty = DependencyProperty.Register(nameof(MoveDownMethod),
         typeof(Func<Task>),
         typeof(DescriptionComboBox));

        public static readonly DependencyProperty EnterMethodProperty = DependencyProperty.Register(nameof(EnterMethod),
         typeof(Func<Task>),
         typeof(DescriptionComboBox));

        public static readonly DependencyProperty AcceptReturnProperty = DependencyProperty.Register(nameof(AcceptReturn),
        typeof(bool),
        typeof(DescriptionComboBox),
        new PropertyMetadata(false));

        public static readonly DependencyProperty SelectAllTextOnClickProperty = DependencyProperty.Register(nameof(SelectAllTextOnClick),
        typeof(bool),
        typeof(DescriptionComboBox),
        new PropertyMetadata(true));

        /// <summary>
        /// Raised after each key up that reaches the text branch of OnKeyUp, with the current Text;
        /// navigation keys and keys refused by CanProceedKeyUp don't raise it.
        /// </summary>
        public event Action<string> DescriptionChanged;

        private readonly IAppTimer _typingTimer;
        /// <summary>
        /// The text passed to the last search, written back into Text when a selection change fires
        /// during a search.
        /// </summary>
        private string _lastSearchedText;

        public int MinCharsForSearch
        {
            get { return (int)GetValue(MinCharsForSearchProperty); }
            set { SetValue(MinCharsForSearchProperty, value); }
        }

        public Func<string, Task> PerformSearchMethod
        {
            get { return (Func<string, Task>)GetValue(PerformSearchMethodProperty); }
            set { SetValue(PerformSearchMethodProperty, value); }
        }

        public Func<Task> EnterMethod
        {
            get { return (Func<Task>)GetValue(EnterMethodProperty); }
            set { SetValue(EnterMethodProperty, value); }
        }

        public Func<Task> MoveDownMethod
        {
            get { return (Func<Task>)GetValue(MoveDownMethodProperty); }
            set { SetValue(MoveDownMethodProperty, value); }
        }

        public Func<Task> MoveUpMethod
        {
            get { return (Func<Task>)GetValue(MoveUpMethodProperty); }
            set { SetValue(MoveUpMethodProperty, value); }
        }

        public bool AcceptReturn
        {
            get { return (bool)GetValue(AcceptReturnProperty); }
            set { SetValue(AcceptReturnProperty, value); }
        }

        public bool SelectAllTextOnClick
        {
            get { return (bool)GetValue(SelectAllTextOnClickProperty); }
            set { SetValue(SelectAllTextOnClickProperty, value); }
        }

        /// <summary>
        /// These read the delegate properties through the base class's InvokeOnMainThread, which
        /// the timer callback also relies on.
        /// </summary>
        public bool IsMoveUpMethodNull => InvokeOnMainThread(() => MoveUpMethod == null);
        public bool IsMoveDownMethodNull => InvokeOnMainThread(() => MoveDownMethod == null);
        public bool IsEnterMethodNull => InvokeOnMainThread(() => EnterMethod == null);
        public bool IsPerformSearchMethodNull => InvokeOnMainThread(() => PerformSearchMethod == null);
        /// <summary>
        /// The tick handler stops the timer only in its finally block, after the awaited search, so
        /// this stays true for the whole search as well as the waiting delay.
        /// </summary>
        private bool IsSearchingInProgress => _typingTimer.IsRunning;

        public DescriptionComboBox()
        {
            _typingTimer = new AppTimer(TypingTickDescription);
        }

        /// <summary>
        /// When SelectAllTextOnClick is false, base focus handling is skipped entirely and the edit
        /// box is deselected instead.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (SelectAllTextOnClick)
            {
                base.OnGotKeyboardFocus(e);
            }
            else
            {
                DeselectTextBox(EditableTextBox);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBox editableTextBox = EditableTextBox;
            if (editableTextBox == null)
            {
                GarlelioLogger.AddToLog("DescriptionComboBox editable textbox is null", LogLevel.Warning);
            }
            else
            {
                // The handler is added each time a template is applied; AcceptReturn is copied
                // here because the text box may not exist when the property was set.
                editableTextBox.SelectionChanged += EditableTextBoxSelectionChanged;
                editableTextBox.AcceptsReturn = AcceptReturn;
            }
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);

            // A null Items gives a null count, which is not equal to 0, so the drop-down then
            // stays open.
            var itemCount = Items?.Count;
            if (itemCount == 0)
                IsDropDownOpen = false;
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            DeselectTextBox(EditableTextBox);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (IsSearchingInProgress)
            {
                // selection changed is called without pressing keyboard, so we have to deselect text
                // if it's not doing it, user will get the whole text selected incorrectly (i.e. Descri[ption] => Description[] forces selection of whole text in textbox)
                e.Handled = true;
                Text = _lastSearchedText;
                DeselectTextBox(EditableTextBox);
            }
            else
            {
                base.OnSelectionChanged(e);
            }
        }

        protected override async void OnKeyUp(KeyEventArgs e)
        {
            // Stopping first on every key up is what delays the search: each key press cancels the
            // pending tick, and only the last key in a burst starts a new one.
            DisposeTypingTimer();

            if (!CanProceedKeyUp(e.Key))
                return;

            switch (e.Key)
            {
                case Key.Enter:
                    if (!IsEnterMethodNull)
                        await EnterMethod();
                    return;

                case Key.Up:
                    if (!IsMoveUpMethodNull)
                        await MoveUpMethod();
                    return;

                case Key.Down:
                    if (!IsMoveDownMethodNull)
                        await MoveDownMethod();
                    return;

                case Key.Left:
                case Key.Right:
                    return;
            }

            // For example, with MinCharsForSearch 3, typing "ab" clears the list and closes the
            // drop-down, and typing "abc" starts the timer with TYPING_DELAY_MILISECONDS.
            if (!String.IsNullOrEmpty(Text) && Text.Length >= MinCharsForSearch)
            {
                _typingTimer.Start(TYPING_DELAY_MILISECONDS);
            }
            else
            {
                ((IList)ItemsSource).Clear();
                IsDropDownOpen = false;
            }

            DescriptionChanged?.Invoke(Text);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Keeps an existing edit box in step when AcceptReturn changes after the template was
            // applied.
            if (e.Property.Name == nameof(AcceptReturn) && EditableTextBox != null)
            {
                TextBox editableTextBox = EditableTextBox;
                if (editableTextBox != null)
                    editableTextBox.AcceptsReturn = AcceptReturn;
            }
        }

        private void EditableTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            // we need to allow selection while user will press move cursor event with keyboard
            TextBox editableTextBox = (TextBox)sender;
            // Only non-empty selections are removed, so a plain caret move during a search is left
            // alone.
            if (IsSearchingInProgress && editableTextBox.SelectionLength > 0)
            {
                DeselectTextBox(editableTextBox);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the lambda on the control's thread, but because the lambda is
        /// async, Invoke returns at the first await and doesn't wait for the search.
        /// </summary>
        private void TypingTickDescription(object state)
        {
            Dispatcher.Invoke(async () =>
            {
                try
                {
                    // Saved before the search so that OnSelectionChanged can restore exactly this
                    // text if the results cause a selection change.
                    _lastSearchedText = Text;
                    if (!IsPerformSearchMethodNull)
                        await PerformSearchMethod(Text);

                    var itemCount = Items?.Count;

                    if (itemCount > 0 && !IsDropDownOpen)
                        IsDropDownOpen = true;

                    if (Items == null || itemCount == 0)
                        IsDropDownOpen = false;
                }
                finally
                {
                    // Runs even if the search throws, so IsSearchingInProgress turns false and
                    // selection behaviour returns to normal.
                    DisposeTypingTimer();
                }
            });
        }

        private void DisposeTypingTimer()
        {
            _typingTimer.Stop();
        }
    }
}
