/*
 * Draws a WPF title bar with minimize, maximize and close buttons, exposing its look and behavior
 * as dependency properties and acting on the window held in its Window property. Setting Window
 * gives that window to a shared dragging behavior and subscribes to StateChanged, so the maximize
 * glyph and its automation help text follow the window state. Each button click either awaits a
 * delegate supplied by the caller or falls back to changing or closing the window itself. The
 * dragging behavior is attached to or detached from mainGrid whenever DraggingBehaviorEnabled
 * changes. A binding to the data context's CurrentTheme recolors the three button glyphs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using RenraNix.Behaviors;
using RenraNix.Extensions;
using RenraNix.Helpers;
using RenraNix.View.Base;

namespace RenraNix.Controls;

public partial class CustomTitleBar : UserControl
{
    public bool DraggingBehaviorEnabled
    {
        get => (bool)GetValue(DraggingBehaviorEnabledProperty);
        set => SetValue(DraggingBehaviorEnabledProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public Thickness TitleMargin
    {
        get => (Thickness)GetValue(TitleMarginProperty);
        set => SetValue(TitleMarginProperty, value);
    }

    public Brush TitleColor
    {
        get => (Brush)GetValue(TitleColorProperty);
        set => SetValue(TitleColorProperty, value);
    }

    public bool CloseButtonVisible
    {
        get => (bool)GetValue(CloseButtonVisibleProperty);
        set => SetValue(CloseButtonVisibleProperty, value);
    }

    public bool MaximizeButtonVisible
    {
        get => (bool)GetValue(MaximizeButtonVisibleProperty);
        set => SetValue(MaximizeButtonVisibleProperty, value);
    }

    public bool MinimizeButtonVisible
    {
        get => (bool)GetValue(MinimizeButtonVisibleProperty);
        set => SetValue(MinimizeButtonVisibleProperty, value);
    }

    public string CloseButtonToolTip
    {
        get => (string)GetValue(CloseButtonToolTipProperty);
        set => SetValue(CloseButtonToolTipProperty, value);
    }

    public string MinimizeButtonToolTip
    {
        get => (string)GetValue(MinimizeButtonToolTipProperty);
        set => SetValue(MinimizeButtonToolTipProperty, value);
    }

    public string MaximizeButtonToolTip
    {
        get => (string)GetValue(MaximizeButtonToolTipProperty);
        set => SetValue(MaximizeButtonToolTipProperty, value);
    }

    /// <summary>
    /// The window the buttons act on; the default minimize, maximize and close actions and the
    /// dragging behavior all go through it.
    /// </summary>
    public Window? Window
    {
        get => (Window?)GetValue(WindowProperty);
        set => SetValue(WindowProperty, value);
    }

    public Style MinimizeButtonStyle
    {
        get => (Style)GetValue(MinimizeButtonStyleProperty);
        set => SetValue(MinimizeButtonStyleProperty, value);
    }

    public Style MaximizeButtonStyle
    {
        get => (Style)GetValue(MaximizeButtonStyleProperty);
        set => SetValue(MaximizeButtonStyleProperty, value);
    }

    /// <summary>
    /// Bound in the constructor to the data context's CurrentTheme; this class never reads the
    /// value, and a change only triggers reapplying ButtonsForeground to the glyphs.
    /// </summary>
    public string CurrentTheme
    {
        get => (string)GetValue(CurrentThemeProperty);
        set => SetValue(CurrentThemeProperty, value);
    }

    /// <summary>
    /// When non-null, the close click awaits this delegate and skips the built-in close path
    /// entirely.
    /// </summary>
    public Func<Task>? CloseMethodOverrideAsync
    {
        get => (Func<Task>?)GetValue(CloseMethodOverrideAsyncProperty);
        set => SetValue(CloseMethodOverrideAsyncProperty, value);
    }

    /// <summary>
    /// When non-null, it is awaited instead of setting WindowState to Minimized.
    /// </summary>
    public Func<Task>? MinimizeMethodOverrideAsync
    {
        get => (Func<Task>?)GetValue(MinimizeMethodOverrideAsyncProperty);
        set => SetValue(MinimizeMethodOverrideAsyncProperty, value);
    }

    /// <summary>
    /// When non-null, it is awaited instead of the built-in Normal/Maximized toggle.
    /// </summary>
    public Func<Task>? MaximizeMethodOverrideAsync
    {
        get => (Func<Task>?)GetValue(MaximizeMethodOverrideAsyncProperty);
        set => SetValue(MaximizeMethodOverrideAsyncProperty, value);
    }

    public Brush ButtonsForeground
    {
        get => (Brush)GetValue(ButtonsForegroundProperty);
        set => SetValue(ButtonsForegroundProperty, value);
    }

    public Brush ButtonsHoverBackground
    {
        get => (Brush)GetValue(ButtonsHoverBackgroundProperty);
        set => SetValue(ButtonsHoverBackgroundProperty, value);
    }

    public bool GarlelioIconVisible
    {
        get => (bool)GetValue(GarlelioIconVisibleProperty);
        set => SetValue(GarlelioIconVisibleProperty, value);
    }

    /// <summary>
    /// One behavior instance lives as long as the control, so the Remove in HandleDraggingEnabled
    /// finds the same object that an earlier Add attached; it also receives the window each time
    /// Window is set.
    /// </summary>
    private readonly TitleBarDraggingBehavior _titleBarDraggingBehavior = new();

    public CustomTitleBar()
    {
        // Must run first, because HandleDraggingEnabled reads mainGrid, and that field is only
        // assigned once the XAML has loaded.
        InitializeComponent();
        // The string path resolves against the DataContext, so a change to the data context's
        // CurrentTheme raises OnPropertyChanged here.
        SetBinding(CurrentThemeProperty, "CurrentTheme");
        // DraggingBehaviorEnabled defaults to true, and an unchanged default raises no property
        // change, so this call is what attaches the behavior when a title bar keeps the default.
        HandleDraggingEnabled();
        Unloaded += CustomTitleBar_Unloaded;
    }

    private void CustomTitleBar_Unloaded(object sender, RoutedEventArgs e)
    {
        // When the control unloads, ClearValueSafe is called on the three override delegates and
        // on the window reference.
        this.ClearValueSafe(MaximizeMethodOverrideAsyncProperty);
        this.ClearValueSafe(MinimizeMethodOverrideAsyncProperty);
        this.ClearValueSafe(CloseMethodOverrideAsyncProperty);
        this.ClearValueSafe(WindowProperty);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Dispatches on the property name; a property that matches no branch only reaches the base
        // implementation.
        if (e.Property.Name == nameof(DraggingBehaviorEnabled))
        {
            HandleDraggingEnabled();
        }
        else if (e.Property.Name == nameof(Window) && Window is not null)
        {
            // Gives the dragging behavior the same window that the buttons control.
            _titleBarDraggingBehavior.Window = Window;
            Window.StateChanged += WindowStateChanged;
            // Reached only with a non-null Window, which this helper needs because it reads
            // Window.WindowState directly.
            SetMaximizeRestoreButtonHelpText();
        }
        else if (e.Property.Name == nameof(MaximizeButtonStyle))
        {
            // Assigned directly rather than bound, so maximizeButton keeps its XAML style until a
            // value is set, and setting null removes the explicit style.
            maximizeButton.Style = MaximizeButtonStyle;
        }
        else if (e.Property.Name == nameof(MinimizeButtonStyle))
        {
            minimizeButton.Style = MinimizeButtonStyle;
        }
        else if (e.Property.Name == nameof(CurrentTheme))
        {
            // Reapplies ButtonsForeground to all three glyphs, which also replaces the white the
            // close glyph gets on hover; ButtonsForeground has no default, so before it is set
            // this assigns null.
            MaximizeButtonTextBlock.Foreground = ButtonsForeground;
            MinimizeButtonTextBlock.Foreground = ButtonsForeground;
            CloseButtonTextBlock.Foreground = ButtonsForeground;
        }
    }

    private void CloseButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // Hover paints the close glyph white whatever ButtonsForeground holds.
        CloseButtonTextBlock.Foreground = new SolidColorBrush(Colors.White);
    }   

    private void CloseButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // Restores the current ButtonsForeground, which may differ from the brush shown before the
        // hover if the theme changed meanwhile.
        CloseButtonTextBlock.Foreground = ButtonsForeground;
    }

    /// <summary>
    /// Swaps the glyph between restore and maximize resource strings and updates the automation
    /// help text to match. It does nothing once Window has been cleared, since the subscription
    /// can outlive the window reference.
    /// </summary>
    private void WindowStateChanged(object? sender, EventArgs e)
    {
        if (Window is null) return;
        // Only Maximized shows the restore glyph; Normal and Minimized both show the maximize
        // glyph.
        if (Window.WindowState == WindowState.Maximized)
        {
            MaximizeButtonTextBlock.Text = ResourcesHelper.GetResource<string>("RestoreWindowGlyph", null);
        }
        else
        {
            MaximizeButtonTextBlock.Text = ResourcesHelper.GetResource<string>("MaximizeGlyph", null);
        }
        SetMaximizeRestoreButtonHelpText();
    }

    /// <summary>
    /// Awaits the override when one is set; otherwise it minimizes Window through
    /// App.DispatcherWrapper on the application dispatcher, and does nothing when there is no
    /// window.
    /// </summary>
    private async void MinimizeButtonMouseClick(object sender, RoutedEventArgs e)
    {
        if (MinimizeMethodOverrideAsync is not null)
        {
            await MinimizeMethodOverrideAsync();
        }
        else
        {
            if (Window is null) return;
            await App.DispatcherWrapper.InvokeAsync(Application.Current, () => Window.WindowState = WindowState.Minimized, DispatcherWrapper.DispatcherCallData.DefaultForceInvokeDispatcherCallData);
        }
    }

    private async void MaximizeButtonMouseClick(object sender, RoutedEventArgs e)
    {
        if (MaximizeMethodOverrideAsync is not null)
        {
            await MaximizeMethodOverrideAsync();
        }
        else
        {
            // Clicks are ignored while the window is minimized; otherwise the lambda toggles the
            // state, so Normal becomes Maximized and Maximized becomes Normal.
            if (Window is null || Window.WindowState == WindowState.Minimized) return;
            await App.DispatcherWrapper.InvokeAsync(Application.Current, () => Window.WindowState = Window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal, DispatcherWrapper.DispatcherCallData.DefaultForceInvokeDispatcherCallData);
        }
    }

    /// <summary>
    /// Close falls through three levels: a supplied delegate wins, then a BaseWindow closes itself
    /// through CloseFromTitleBarAsync, and any other Window, including null, is passed to
    /// GarlelioWindow.CloseWindowSafeAsync.
    /// </summary>
    private async void CloseButtonMouseClick(object sender, RoutedEventArgs e)
    {
        if (CloseMethodOverrideAsync is not null)
        {
            await CloseMethodOverrideAsync();
        }
        else if (Window is BaseWindow baseWindow)
        {
            await baseWindow.CloseFromTitleBarAsync();
        }
        else
        {
            await GarlelioWindow.CloseWindowSafeAsync(Window, null);
        }
    }

    /// <summary>
    /// Runs from the constructor and on every DraggingBehaviorEnabled change, adding the shared
    /// behavior to mainGrid's behavior collection or removing it.
    /// </summary>
    private void HandleDraggingEnabled()
    {
        if (DraggingBehaviorEnabled)
        {
            Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(mainGrid).Add(_titleBarDraggingBehavior);
        }
        else
        {
            Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(mainGrid).Remove(_titleBarDraggingBehavior);
        }
    }

    private void SetMaximizeRestoreButtonHelpText()
    {
        // Requires a non-null Window, which both callers check beforehand; the help text is a
        // fixed English word, while the glyph comes from resources.
        AutomationProperties.SetHelpText(maximizeButton, Window.WindowState == WindowState.Maximized ? "Restore" : "Maximize");
    }

    #region Dependency properties

    /// <summary>
    /// Defaults to true, which is why the constructor's call attaches the behavior without waiting
    /// for a change.
    /// </summary>
    public static readonly DependencyProperty DraggingBehaviorEnabledProperty =
        DependencyProperty.Register(nameof(DraggingBehaviorEnabled), typeof(bool),
            typeof(CustomTitleBar), new PropertyMetadata(true));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(CustomTitleBar),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// The default is 12 on the left and -2 on top, which lifts the title slightly, with no right
    /// or bottom margin.
    /// </summary>
    public static readonly DependencyProperty TitleMarginProperty =
        DependencyProperty.Register(nameof(TitleMargin), typeof(Thickness),
            typeof(CustomTitleBar), new PropertyMetadata(new Thickness(12, -2, 0, 0)));

    /// <summary>
    /// This default brush is a single instance shared by every title bar that leaves TitleColor
    /// unset.
    /// </summary>
    public static readonly DependencyProperty TitleColorProperty =
        DependencyProperty.Register(nameof(TitleColor), typeof(Brush), typeof(CustomTitleBar),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

    public static readonly DependencyProperty CloseButtonVisibleProperty =
        DependencyProperty.Register(nameof(CloseButtonVisible), typeof(bool), typeof(CustomTitleBar),
            new PropertyMetadata(true));

    public static readonly DependencyProperty CloseButtonToolTipProperty =
        DependencyProperty.Register(nameof(CloseButtonToolTip), typeof(string), typeof(CustomTitleBar),
            new PropertyMetadata(null));

    /// <summary>
    /// Of the three buttons, only close is visible by default; maximize and minimize start hidden.
    /// </summary>
    public static readonly DependencyProperty MaximizeButtonVisibleProperty =
        DependencyProperty.Register(nameof(MaximizeButtonVisible), typeof(bool), typeof(CustomTitleBar),
            new PropertyMetadata(false));

    public static readonly DependencyProperty MaximizeButtonToolTipProperty =
        DependencyProperty.Register(nameof(MaximizeButtonToolTip), typeof(string), typeof(CustomTitleBar),
            new PropertyMetadata(null));

    public static readonly DependencyProperty MinimizeButtonVisibleProperty =
        DependencyProperty.Register(nameof(MinimizeButtonVisible), typeof(bool), typeof(CustomTitleBar),
            new PropertyMetadata(false));

    public static readonly DependencyProperty MinimizeButtonToolTipProperty =
        DependencyProperty.Register(nameof(MinimizeButtonToolTip), typeof(string), typeof(CustomTitleBar),
            new PropertyMetadata(null));

    public static readonly DependencyProperty WindowProperty =
        DependencyProperty.Register(nameof(Window), typeof(Window), typeof(CustomTitleBar),
            new PropertyMetadata(null));

    /// <summary>
    /// Registered without metadata, so the value is null until the constructor's binding supplies
    /// one.
    /// </summary>
    public static readonly DependencyProperty CurrentThemeProperty =
        DependencyProperty.Register(nameof(CurrentTheme), typeof(string), typeof(CustomTitleBar));

    public static readonly DependencyProperty MaximizeButtonStyleProperty =
        DependencyProperty.Register(nameof(MaximizeButtonStyle), typeof(Style),
            typeof(CustomTitleBar), new PropertyMetadata(null));

    public static readonly DependencyProperty MinimizeButtonStyleProperty =
        DependencyProperty.Register(nameof(MinimizeButtonStyle), typeof(Style),
            typeof(CustomTitleBar), new PropertyMetadata(null));

    public static readonly DependencyProperty CloseMethodOverrideAsyncProperty =
        DependencyProperty.Register(nameof(CloseMethodOverrideAsync), typeof(Func<Task>),
            typeof(CustomTitleBar), new PropertyMetadata(null));

    public static readonly DependencyProperty MinimizeMethodOverrideAsyncProperty =
        DependencyProperty.Register(nameof(MinimizeMethodOverrideAsync), typeof(Func<Task>),
            typeof(CustomTitleBar), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximizeMethodOverrideAsyncProperty =
        DependencyProperty.Register(nameof(MaximizeMethodOverrideAsync), typeof(Func<Task>),
            typeof(CustomTitleBar), new PropertyMetadata(null));

    /// <summary>
    /// Has no default, so it stays null until a style or caller sets it; the theme branch and
    /// mouse-leave copy it as is.
    /// </summary>
    public static readonly DependencyProperty ButtonsForegroundProperty =
        DependencyProperty.Register(nameof(ButtonsForeground), typeof(Brush), typeof(CustomTitleBar));

    public static readonly DependencyProperty ButtonsHoverBackgroundProperty =
        DependencyProperty.Register(nameof(ButtonsHoverBackground), typeof(Brush), typeof(CustomTitleBar));

    public static readonly DependencyProperty GarlelioIconVisibleProperty =
        DependencyProperty.Register(nameof(GarlelioIconVisible), typeof(bool), typeof(CustomTitleBar),
            new PropertyMetadata(true));

    #endregion
}
