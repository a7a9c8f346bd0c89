/*
 * Shows one time entry in the list and forwards clicks, the three-dots menu and the continue
 * button to an ITimeEntryControlViewModel held as DataContext. A left click counts only when both
 * press and release happen on the main border. Hovering shows the continue button and swaps the
 * border's background resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Controls.TimeEntries;

/// <summary>
/// Interaction logic for TimeEntryControl.xaml
/// </summary>
public partial class TimeEntryControl
{
    private bool _isMouseDownOnMainBorder;

    public TimeEntryControl()
    {
        InitializeComponent();
    }

    public TimeEntryControl(ITimeEntryControlViewModel viewModel)
    {
        InitializeComponent();
        // The view model gets the border host and the shadow items grid so it can work with these
        // elements directly.
        viewModel.MainBorderPanelControl = mainBorderHostControl;
        viewModel.MultipleItemsPresentUIElement = shadowItemsGrid;
        DataContext = viewModel;
    }

    private void ThreeDotsButtonClick(object sender, RoutedEventArgs e)
    {
        (DataContext as ITimeEntryControlViewModel)?.OpenThreeDotsMenu(sender as UIElement);
    }

    private void MainBorderOnLeftMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Ignore mouse right up event since we want left button only
        if (!_isMouseDownOnMainBorder) return;

        _isMouseDownOnMainBorder = false;
        (DataContext as ITimeEntryControlViewModel)?.EntryControlClickedAsync(this);
    }

    private void MainBorderOnLeftMouseDown(object sender, MouseButtonEventArgs e)
    {
        _isMouseDownOnMainBorder = true;
    }

    private void Border_MouseEnter(object sender, MouseEventArgs e)
    {
        ContinueButton.Visibility = Visibility.Visible;
        // SetResourceReference ties the background to the resource key, so a changed resource
        // applies without setting it again.
        mainBorder.SetResourceReference(BackgroundProperty, nameof(Colors.TimeEntryListItemHoverBackgroundColor));
    }

    private void Border_MouseLeave(object sender, MouseEventArgs e)
    {
        ContinueButton.Visibility = Visibility.Hidden;
        mainBorder.SetResourceReference(BackgroundProperty, nameof(Colors.TimeEntryListItemBackgroundColor));
    }

    private void ContinueButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Marking the preview event handled keeps the press from reaching the button while
        // continuing is disabled.
        if (!(DataContext as ITimeEntryControlViewModel).IsContinueEnabled)
            e.Handled = true;
    }
}
