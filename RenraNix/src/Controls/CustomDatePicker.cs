/*
 * A DatePicker with extra dependency properties for display text, read-only state, popup offset
 * and time zone, which its template can bind to. It also keeps the accessibility help text of its
 * inner text box matched to the selected date. OnApplyTemplate finds that text box and sets the
 * text for the first time. After that, each SelectedDate change updates it.
 */
using Garlelio.Shared.Helpers;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenraNix.Controls;

public class CustomDatePicker : DatePicker
{
    public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(nameof(DisplayText), typeof(string), typeof(CustomDatePicker));

    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(CustomDatePicker));

    /// <summary>
    /// Offset defaults to one unit below the field.
    /// </summary>
    public static readonly DependencyProperty CalendarPopupVerticalOffsetProperty = DependencyProperty.Register(nameof(CalendarPopupVerticalOffset),
                                                                                                                typeof(double),
                                                                                                                typeof(CustomDatePicker),
                                                                                                                new PropertyMetadata(1d));

    public static readonly DependencyProperty AppTimeZoneProperty = DependencyProperty.Register(nameof(AppTimeZone), typeof(TimeZoneInfo), typeof(CustomDatePicker));

    /// <summary>
    /// Completed the first time the template is applied; TrySetResult makes later re-applications
    /// harmless instead of throwing.
    /// </summary>
    private readonly TaskCompletionSource _applyTemplateTaskCompletionSource = new();
    private DatePickerTextBox _datePickerTextBox;

    public string DisplayText
    {
        get => (string) GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool) GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public double CalendarPopupVerticalOffset
    {
        get => (double) GetValue(CalendarPopupVerticalOffsetProperty);
        set => SetValue(CalendarPopupVerticalOffsetProperty, value);
    }

    public TimeZoneInfo AppTimeZone
    {
        get => (TimeZoneInfo) GetValue(AppTimeZoneProperty);
        set => SetValue(AppTimeZoneProperty, value);
    }

    public CustomDatePicker()
    {
        // Set once as a local value from TimeZoneUtil.TimeZone; it changes later only if
        // AppTimeZone is assigned again.
        AppTimeZone = TimeZoneUtil.TimeZone;
    }

    public override void OnApplyTemplate()
    {
        try
        {
            // The as cast yields null if the template has no text box of this type under that
            // name.
            _datePickerTextBox = GetTemplateChild("PART_DatePickerTextBox") as DatePickerTextBox;
            // The date is formatted with the invariant culture, so the help text does not vary
            // with the UI language; an empty string is used when no date is selected.
            AutomationProperties.SetHelpText(_datePickerTextBox, SelectedDate.HasValue ? SelectedDate.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);

            _applyTemplateTaskCompletionSource.TrySetResult();
        }
        finally
        {
            // The finally block makes sure the base template setup still runs if finding the part
            // or setting the help text throws.
            base.OnApplyTemplate();
        }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // SelectedDate can change before the template is applied; the null check skips that case,
        // and OnApplyTemplate picks up the current value later.
        if (e.Property.Name == nameof(SelectedDate))
            if (_datePickerTextBox != null)
                AutomationProperties.SetHelpText(_datePickerTextBox, SelectedDate.HasValue ? SelectedDate.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
    }
}
