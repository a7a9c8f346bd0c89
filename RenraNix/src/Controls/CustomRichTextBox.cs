/*
 * A RichTextBox with placeholder, error and required flags, a clear command and an optional
 * character limit. When text is over the limit, the change handler cuts it back and moves the
 * caret to the end. After every text change, IsEmpty is recalculated from the trimmed text.
 * Setting IsEmpty to true clears the document and raises OnTextCleared.
 */
using RenraNix.Commands;
using RenraNix.Controls.Base;
using RenraNix.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RenraNix.Controls;

public class CustomRichTextBox : RichTextBox, IRequiredAwareControl
{
    public static readonly DependencyProperty IsEmptyProperty = DependencyProperty.Register(nameof(IsEmpty), typeof(bool), typeof(CustomRichTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(CustomRichTextBox));

    public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(CustomRichTextBox));

    public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(CustomRichTextBox));

    public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(CustomRichTextBox));

    public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(nameof(MaxLength), typeof(int?), typeof(CustomRichTextBox));
    /// <summary>
    /// Guard against re-entry: SetText inside OnTextChanged raises another text change, and the
    /// nested call returns straight away.
    /// </summary>
    private bool _isHandlingTextChanged;
    /// <summary>
    /// Refreshed on every selection change; OnTextChanged only checks that it is not null before
    /// moving the caret.
    /// </summary>
    private TextPointer _previousCaret;

    public event Action OnTextCleared;

    /// <summary>
    /// While true, text changes skip the limit check and the base handler, so no TextChanged event
    /// is raised; IsEmpty is still recalculated.
    /// </summary>
    public bool SettingTextInProgress { get; set; }

    public bool IsEmpty
    {
        get => (bool) GetValue(IsEmptyProperty);
        set => SetValue(IsEmptyProperty, value);
    }

    public bool IsRequired
    {
        get => (bool) GetValue(IsRequiredProperty);
        set => SetValue(IsRequiredProperty, value);
    }

    public string PlaceholderText
    {
        get => (string) GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public ICommand ClearCommand
    {
        get => (ICommand) GetValue(ClearCommandProperty);
        set => SetValue(ClearCommandProperty, value);
    }

    public bool HasError
    {
        get => (bool) GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    public int? MaxLength
    {
        get => (int?) GetValue(MaxLengthProperty);
        set => SetValue(MaxLengthProperty, value);
    }

    public CustomRichTextBox()
    {
        // The command ignores its parameter and always clears the document.
        ClearCommand = new RelayCommand(_ => { ClearText(); });
    }

    protected override void OnSelectionChanged(RoutedEventArgs e)
    {
        base.OnSelectionChanged(e);
        _previousCaret = CaretPosition; //save before user tries something;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        try
        {
            if (SettingTextInProgress)
                return;

            if (!MaxLength.HasValue)
            {
                base.OnTextChanged(e);
                return;
            }

            if (_isHandlingTextChanged)
                return;

            _isHandlingTextChanged = true;

            // Cuts the text back to its first MaxLength characters, so with MaxLength 5 and
            // "abcdefg" the text becomes "abcde". The caret then moves to the end, and the base
            // handler is not called for that change.
            if (this.ReachedMaxChars())
            {
                this.SetText(this.GetText().Substring(0, MaxLength.Value));
                if (_previousCaret != null)
                    CaretPosition = Document.ContentEnd.GetInsertionPosition(LogicalDirection.Forward);
            }
            else
                base.OnTextChanged(e);

            _isHandlingTextChanged = false;
        }
        finally
        {
            // Runs even on the early returns above, so IsEmpty follows the text on every path.
            CheckIsEmpty();
        }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Together with CheckIsEmpty, this means that text made only of whitespace sets IsEmpty to
        // true, which clears the whole document.
        if (e.Property.Name == nameof(IsEmpty))
            if (IsEmpty == true)
                ClearText();
    }

    private void CheckIsEmpty()
    {
        // The text is trimmed first, so whitespace alone counts as empty.
        IsEmpty = string.IsNullOrEmpty(this.GetText()?.Trim());
    }

    private void ClearText()
    {
        Document.Blocks.Clear();
        OnTextCleared?.Invoke();
    }
}
