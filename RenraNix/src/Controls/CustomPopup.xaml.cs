/*
 * A Popup defined in XAML that exposes a Title and a Text dependency property for its markup to
 * bind to.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RenraNix.Controls;

/// <summary>
/// Class that contains main configuration for popup
/// </summary>
public partial class CustomPopup : Popup
{
    /// <summary>
    /// Plain storage for the markup; nothing here reacts to changes.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(CustomPopup));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(CustomPopup));

    public string Title
    {
        get => (string) GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Text
    {
        get => (string) GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public CustomPopup()
    {
        InitializeComponent();
    }
}
