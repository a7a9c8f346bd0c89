/*
 * Defines a ThumbCursor attached property that applies a cursor to the thumb inside a Slider's
 * track.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenraNix.Extensions;

public static class SliderExtensions
{
    public static void SetThumbCursor(UIElement element, Cursor value)
    {
        element.SetValue(ThumbCursorProperty, value);
    }
    public static Cursor GetThumbCursor(UIElement element)
    {
        return (Cursor)element.GetValue(ThumbCursorProperty);
    }
    /// <summary>
    /// The thumb is looked up through the PART_Track template part only when the Slider raises
    /// Loaded, after its template has been applied. Non-Slider targets and non-Cursor values are
    /// ignored. Each change adds another Loaded handler, and the handlers run in the order they
    /// were added.
    /// </summary>
    private static void OnThumbCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Slider slider)
        {
            if (e.NewValue is Cursor cursor)
            {
                slider.Loaded += new RoutedEventHandler((s, args) =>
                {
                    var track = slider.Template.FindName("PART_Track", slider) as Track;
                    if (track is not null && track.Thumb is not null)
                    {
                        track.Thumb.Cursor = cursor;
                    }
                });
            }
        }
    }
    public static readonly DependencyProperty ThumbCursorProperty =
        DependencyProperty.RegisterAttached(
            "ThumbCursor",
            typeof(Cursor),
            typeof(SliderExtensions),
            new PropertyMetadata(null, OnThumbCursorChanged));
}
