/*
 * Provides an attached ItemsCursor property that, when set on a CalendarItem, applies one cursor
 * to the calendar's navigation buttons and to its CalendarButton children once the item has
 * loaded. Setting the value subscribes a Loaded handler. That handler looks up the previous, next
 * and header buttons by their template part names and then walks the CalendarButton children
 * returned by GetChildrenOfType.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenraNix.Extensions
{
    public static class CalendarExtensions
    {
        public static readonly DependencyProperty ItemsCursorProperty = DependencyProperty.RegisterAttached("ItemsCursor", typeof(Cursor), typeof(CalendarExtensions), 
            new PropertyMetadata(Cursors.Arrow, OnItemsCursorChanged));

        public static void SetItemsCursor(UIElement element, Cursor value)
        {
            element.SetValue(ItemsCursorProperty, value);
        }

        public static Cursor GetItemsCursor(UIElement element)
        {
            return (Cursor)element.GetValue(ItemsCursorProperty);
        }

        static void OnItemsCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other element types and a null cursor have no effect, because both pattern checks
            // must match.
            if (d is CalendarItem calendarItem && e.NewValue is Cursor cursor)
            {
                // The work waits for Loaded because the template parts and child buttons exist
                // only after the template is applied. Each change adds another handler that
                // applies the cursor captured at that change.
                calendarItem.Loaded += (s, args) =>
                {
                    if (calendarItem.Template.FindName("PART_PreviousButton", calendarItem) is Button prevButton)
                        prevButton.Cursor = cursor;
                    if (calendarItem.Template.FindName("PART_NextButton", calendarItem) is Button nextButton)
                        nextButton.Cursor = cursor;
                    if (calendarItem.Template.FindName("PART_HeaderButton", calendarItem) is Button headerButton)
                        headerButton.Cursor = cursor;
                    var buttons = calendarItem.GetChildrenOfType<CalendarButton>();
                    foreach (var button in buttons)
                    {
                        button.Cursor = cursor;
                    }
                };
            }
        }
    }
}
