/*
 * Extends Button with Text and Icon strings and with brushes for the hover and disabled
 * foregrounds, and adds no logic of its own; the values only sit in dependency properties for
 * styles, templates or bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenraNix.Controls;

public class ImageButton : Button
{
    /// <summary>
    /// Text and Icon have no default, so both are null until set.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageButton));

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(string), typeof(ImageButton));

    /// <summary>
    /// Defaults are a red brush for hover and a gray one for disabled; each default instance is
    /// shared by every ImageButton that leaves the property unset.
    /// </summary>
    public static readonly DependencyProperty HoverForegroundProperty =
        DependencyProperty.Register(nameof(HoverForeground), typeof(Brush),
            typeof(ImageButton), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

    public static readonly DependencyProperty DisabledForegroundProperty =
        DependencyProperty.Register(nameof(DisabledForeground), typeof(Brush),
            typeof(ImageButton), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Brush DisabledForeground
    {
        get => (Brush)GetValue(DisabledForegroundProperty);
        set => SetValue(DisabledForegroundProperty, value);
    }

    public Brush HoverForeground
    {
        get => (Brush)GetValue(HoverForegroundProperty);
        set => SetValue(HoverForegroundProperty, value);
    }
}
