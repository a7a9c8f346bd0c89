/*
 * A TextBox that adds dependency properties for placeholder text, style and trimming, and for an
 * error flag and brush. It has no logic of its own. It only holds these values for styles,
 * templates or bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenraNix.Controls;

public class CustomTextBox : TextBox
{
    /// <summary>
    /// The style for the placeholder text, kept for the template to apply.
    /// </summary>
    public static readonly DependencyProperty PlaceholderStyleProperty = DependencyProperty.Register(nameof(PlaceholderStyle), typeof(Style), typeof(CustomTextBox));

    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(CustomTextBox));

    /// <summary>
    /// A plain flag that nothing in this class sets or reads; together with ErrorBrush it is there
    /// for templates to show an error state.
    /// </summary>
    public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(CustomTextBox));

    public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register(nameof(ErrorBrush), typeof(Brush), typeof(CustomTextBox));

    /// <summary>
    /// Defaults to None, so a long placeholder is not trimmed unless a trimming mode is chosen.
    /// </summary>
    public static readonly DependencyProperty PlaceholderTextTrimmingProperty = DependencyProperty.Register(nameof(PlaceholderTextTrimming),
                                                                                                            typeof(TextTrimming),
                                                                                                            typeof(CustomTextBox),
                                                                                                            new PropertyMetadata(TextTrimming.None));

    public Style PlaceholderStyle
    {
        get => (Style) GetValue(PlaceholderStyleProperty);
        set => SetValue(PlaceholderStyleProperty, value);
    }

    public string Placeholder
    {
        get => (string) GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    public bool HasError
    {
        get => (bool) GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    public Brush ErrorBrush
    {
        get => (Brush) GetValue(ErrorBrushProperty);
        set => SetValue(ErrorBrushProperty, value);
    }

    public TextTrimming PlaceholderTextTrimming
    {
        get => (TextTrimming) GetValue(PlaceholderTextTrimmingProperty);
        set => SetValue(PlaceholderTextTrimmingProperty, value);
    }
}
