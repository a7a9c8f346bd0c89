/*
 * Shows a grouped time-entry item with the same click, menu, hover and continue-button handling as
 * TimeEntryControl, driven by an ITimeEntryControlViewModel in DataContext. Unlike that control,
 * it hands no elements to the view model. Hover changes the control's own background rather than
 * an inner border's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Controls.TimeEntries;

/// <summary>
/// Interaction logic for TimeEntryGroupedItemControl.xaml
/// </summary>
public partial class TimeEntryGroupedItemControl
{
    private bool _isMouseDownOnBorder;

    public TimeEntryGroupedItemControl()
    {
        InitializeComponent();
    }

    public TimeEntryGroupedItemControl(ITimeEntryControlViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void ThreeDotsButtonClick(object sender, RoutedEventArgs e)
    {
        (DataContext as ITimeEntryControlViewModel)?.OpenThreeDotsMenu(sender as UIElement);
    }

    private void BorderOnLeftMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Ignore mouse right up event since we want left button only
        if (!_isMouseDownOnBorder) return;

        _isMouseDownOnBorder = false;
        (DataContext as ITimeEntryControlViewModel)?.EntryControlClickedAsync(this);
    }

    private void BorderOnLeftMouseDown(object sender, MouseButtonEventArgs e)
    {
        _isMouseDownOnBorder = true;
    }

    private void Border_MouseEnter(object sender, MouseEventArgs e)
    {
        ContinueButton.Visibility = Visibility.Visible;
        // The background is bound by resource key on the whole control, so a changed resource
        // applies at once.
        SetResourceReference(BackgroundProperty, nameof(Colors.TimeEntryListItemHoverBackgroundColor));
    }

    private void Border_MouseLeave(object sender, MouseEventArgs e)
    {
        ContinueButton.Visibility = Visibility.Hidden;
        SetResourceReference(BackgroundProperty, nameof(Colors.TimeEntryListItemBackgroundColor));
    }

    private void ContinueButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Handling the preview event keeps the button from receiving the press while continuing is
        // disabled.
        if (!(DataContext as ITimeEntryControlViewModel).IsContinueEnabled)
            e.Handled = true;
    }
}
