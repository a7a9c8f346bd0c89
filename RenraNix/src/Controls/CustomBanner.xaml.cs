/*
 * A WPF banner with a coloured background, a type icon, a message or custom view, and a close
 * button, which can also hide itself after a delay. Every reaction runs through OnPropertyChanged.
 * A change of type or theme looks up the brush and icon again. Setting a custom view rebuilds the
 * three-column grid. Changes to visibility or delay start or stop a one-shot timer. Both the timer
 * and the close button end in HideBanner, the only place this class sets ShowBanner to false. It
 * stops the timer and sets the flag through the app dispatcher wrapper.
 */
using RenraNix.Helpers;
using Garlelio.Shared.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.Controls;

public partial class CustomBanner : Border
{
    /// <summary>
    /// One-shot timer made in the constructor and shared by every auto-close path. It is started
    /// with CloseBannerAfter as its duration, and stopped when the banner hides or the delay
    /// becomes non-positive.
    /// </summary>
    private readonly AppTimer _closeBannerTimer;

    /// <summary>
    /// Defaults to true and binds two-way by default. When HideBanner sets it to false, a plain
    /// binding in markup passes that value back to its source without declaring Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty ShowBannerProperty = DependencyProperty.Register(nameof(ShowBanner),
                                                                                               typeof(bool),
                                                                                               typeof(CustomBanner),
                                                                                               new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty BannerTextProperty = DependencyProperty.Register(nameof(BannerText),
                                                                                               typeof(string),
                                                                                               typeof(CustomBanner),
                                                                                               new PropertyMetadata(null));

    /// <summary>
    /// Default values raise no property change, so the initial INFO look is applied in the
    /// constructor rather than in OnPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty BannerTypeProperty = DependencyProperty.Register(nameof(BannerType),
                                                                                               typeof(BannerType),
                                                                                               typeof(CustomBanner),
                                                                                               new PropertyMetadata(BannerType.INFO));

    public static readonly DependencyProperty CanCloseBannerProperty = DependencyProperty.Register(nameof(CanCloseBanner),
                                                                                                   typeof(bool),
                                                                                                   typeof(CustomBanner),
                                                                                                   new PropertyMetadata(true));

    /// <summary>
    /// When set to a non-null element, this replaces the message text block in the middle grid
    /// column; setting it back to null leaves the current layout as it is.
    /// </summary>
    public static readonly DependencyProperty BannerViewProperty = DependencyProperty.Register(nameof(BannerView),
                                                                                               typeof(FrameworkElement),
                                                                                               typeof(CustomBanner),
                                                                                               new PropertyMetadata(null));

    /// <summary>
    /// When set, this takes the close button's place in the right-hand column; without it the close
    /// button stays there.
    /// </summary>
    public static readonly DependencyProperty BannerSecondaryViewProperty = DependencyProperty.Register(nameof(BannerSecondaryView),
                                                                                                        typeof(FrameworkElement),
                                                                                                        typeof(CustomBanner),
                                                                                                        new PropertyMetadata(null));

    /// <summary>
    /// Optional. When null, the close button hides the banner directly; when set, its CanExecute
    /// decides whether the banner closes at all.
    /// </summary>
    public static readonly DependencyProperty CloseBannerCommandProperty = DependencyProperty.Register(nameof(CloseBannerCommand),
                                                                                                      typeof(ICommand),
                                                                                                      typeof(CustomBanner),
                                                                                                      new PropertyMetadata(null));

    public static readonly DependencyProperty CloseBannerCommandParameterProperty = DependencyProperty.Register(nameof(CloseBannerCommandParameter),
                                                                                                                typeof(object),
                                                                                                                typeof(CustomBanner),
                                                                                                                new PropertyMetadata(null));

    /// <summary>
    /// Delay handed as is to the close timer's Start; the default -1, or any value of zero or
    /// below, turns auto-close off.
    /// </summary>
    public static readonly DependencyProperty CloseBannerAfterProperty = DependencyProperty.Register(nameof(CloseBannerAfter),
                                                                                                     typeof(int),
                                                                                                     typeof(CustomBanner),
                                                                                                     new PropertyMetadata(-1));

    /// <summary>
    /// Bound in the constructor to the DataContext's CurrentTheme. Its only job here is to trigger
    /// a new resource lookup when the theme changes.
    /// </summary>
    public static readonly DependencyProperty CurrentThemeProperty = DependencyProperty.Register(nameof(CurrentTheme), typeof(string), typeof(CustomBanner));

    public static readonly DependencyProperty BannerTextBlockStyleProperty = DependencyProperty.Register(nameof(BannerTextBlockStyle), typeof(Style), typeof(CustomBanner));

    public bool ShowBanner
    {
        get => (bool) GetValue(ShowBannerProperty);
        set => SetValue(ShowBannerProperty, value);
    }

    public string BannerText
    {
        get => (string) GetValue(BannerTextProperty);
        set => SetValue(BannerTextProperty, value);
    }

    public BannerType BannerType
    {
        get => (BannerType) GetValue(BannerTypeProperty);
        set => SetValue(BannerTypeProperty, value);
    }

    public bool CanCloseBanner
    {
        get => (bool) GetValue(CanCloseBannerProperty);
        set => SetValue(CanCloseBannerProperty, value);
    }

    public FrameworkElement BannerView
    {
        get => (FrameworkElement) GetValue(BannerViewProperty);
        set => SetValue(BannerViewProperty, value);
    }

    public FrameworkElement BannerSecondaryView
    {
        get => (FrameworkElement) GetValue(BannerSecondaryViewProperty);
        set => SetValue(BannerSecondaryViewProperty, value);
    }

    public ICommand CloseBannerCommand
    {
        get => (ICommand) GetValue(CloseBannerCommandProperty);
        set => SetValue(CloseBannerCommandProperty, value);
    }

    public object CloseBannerCommandParameter
    {
        get => GetValue(CloseBannerCommandParameterProperty);
        set => SetValue(CloseBannerCommandParameterProperty, value);
    }

    public int CloseBannerAfter
    {
        get => (int) GetValue(CloseBannerAfterProperty);
        set => SetValue(CloseBannerAfterProperty, value);
    }

    public string CurrentTheme
    {
        get => (string) GetValue(CurrentThemeProperty);
        set => SetValue(CurrentThemeProperty, value);
    }

    public Style BannerTextBlockStyle
    {
        get => (Style) GetValue(BannerTextBlockStyleProperty);
        set => SetValue(BannerTextBlockStyleProperty, value);
    }

    public CustomBanner()
    {
        InitializeComponent();
        // The path resolves against the inherited DataContext; each theme change raises
        // OnPropertyChanged, which reloads the brushes so colours follow the active theme.
        SetBinding(CurrentThemeProperty, "CurrentTheme");
        // This has to come after InitializeComponent, because SetupBannerIcon writes to named
        // elements from the XAML.
        Background = GetBackgroundBrushForBanner(BannerType);
        SetupBannerIcon(BannerType);

        // Covers a banner that is already visible with a positive delay before it is loaded, which
        // the Visibility branch skips because IsLoaded is still false then.
        Loaded += CustomBannerLoaded;

        // FireCallbackOnce means that when one countdown runs out, the banner hides once and the
        // timer does not repeat.
        _closeBannerTimer = new AppTimer(CloseBannerTimerCallback, null, 1) { FireCallbackOnce = true };
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Type and theme changes do the same work: each reloads both the background brush and the
        // icon for the current BannerType.
        if (e.Property.Name == nameof(BannerType))
        {
            Background = GetBackgroundBrushForBanner(BannerType);
            SetupBannerIcon(BannerType);
        }
        else if (e.Property.Name == nameof(CurrentTheme))
        {
            Background = GetBackgroundBrushForBanner(BannerType);
            SetupBannerIcon(BannerType);
        }
        else if (e.Property.Name == nameof(ShowBanner))
        {
            // Stopping here means a countdown still pending does not fire HideBanner again after
            // the banner was hidden some other way.
            if (!ShowBanner)
                _closeBannerTimer.Stop();
        }
        else if (e.Property.Name == nameof(BannerView))
        {
            if (BannerView != null)
            {
                // The grid is cleared first because an element can have only one visual parent,
                // and adding a child that is already present would throw.
                mainGrid.Children.Clear();

                // The right-hand column keeps a secondary view if one is set, and otherwise falls
                // back to the close button from the XAML.
                var bannerSecondaryView = BannerSecondaryView ?? closeBannerButton;

                mainGrid.Children.Add(bannerIconBorder);
                mainGrid.Children.Add(BannerView);
                mainGrid.Children.Add(bannerSecondaryView);

                // NaN is WPF's Auto height, so the custom view sizes to its content instead of
                // keeping a fixed height it came with.
                BannerView.Height = double.NaN;

                Grid.SetColumn(bannerIconBorder, 0);
                Grid.SetColumn(BannerView, 1);
                Grid.SetColumn(bannerSecondaryView, 2);
            }
        }
        else if (e.Property.Name == nameof(Visibility))
        {
            // The countdown starts only when all three hold: a positive delay, actually shown
            // (IsVisible also needs visible ancestors), and loaded. Becoming hidden does not stop
            // it in this branch.
            if (CloseBannerAfter <= 0 || !IsVisible || !IsLoaded)
                return;

            StartCloseBannerTimer();
        }
        else if (e.Property.Name == nameof(CloseBannerAfter))
        {
            // A new delay of zero or less cancels any countdown. A positive one restarts the timer
            // with the new value, but only if the banner is shown and loaded.
            if (CloseBannerAfter <= 0)
                _closeBannerTimer.Stop();
            else if (IsVisible && IsLoaded)
                StartCloseBannerTimer();
        }
        else if (e.Property.Name == nameof(BannerSecondaryView))
        {
            if (BannerSecondaryView != null)
            {
                mainGrid.Children.Clear();

                // This mirrors the BannerView branch, using the message text block when no custom
                // main view is set.
                var view = BannerView ?? messageTextBlock;

                mainGrid.Children.Add(bannerIconBorder);
                mainGrid.Children.Add(view);
                mainGrid.Children.Add(BannerSecondaryView);

                Grid.SetColumn(bannerIconBorder, 0);
                Grid.SetColumn(view, 1);
                Grid.SetColumn(BannerSecondaryView, 2);
            }
        }
    }

    private void CustomBannerLoaded(object sender, RoutedEventArgs e)
    {
        // The IsRunning check keeps a countdown that has already begun from being reset when
        // Loaded fires.
        if (CloseBannerAfter > 0 && !_closeBannerTimer.IsRunning && IsVisible)
            StartCloseBannerTimer();
    }

    private void CloseBannerTimerCallback(object state)
    {
        // The callback does not assign ShowBanner itself; HideBanner routes that through the
        // dispatcher wrapper.
        HideBanner();
    }

    private void CloseBannerButtonClick(object sender, RoutedEventArgs e)
    {
        if (CloseBannerCommand == null)
        {
            HideBanner();
            return;
        }

        // If CanExecute returns false, the banner stays open and the command does not run. If it
        // returns true, the banner is hidden before Execute runs.
        if (CloseBannerCommand.CanExecute(CloseBannerCommandParameter))
        {
            HideBanner();
            CloseBannerCommand.Execute(CloseBannerCommandParameter);
        }
    }

    private void HideBanner()
    {
        // Stopping first means a manual close also cancels a pending auto-close.
        _closeBannerTimer.Stop();

        // The flag goes through App.DispatcherWrapper instead of being set directly, since this
        // method is reached from the timer callback as well as from the button click.
        App.DispatcherWrapper.InvokeAsync(this, () => { ShowBanner = false; });
    }

    private void StartCloseBannerTimer()
    {
        // CloseBannerAfter is read when the timer starts, so a later change only takes effect
        // through the CloseBannerAfter branch, which restarts the timer.
        _closeBannerTimer.Start(CloseBannerAfter);
    }

    private void SetupBannerIcon(BannerType bannerType)
    {
        // Each type maps to an icon background brush and a glyph string from the resources; any
        // value not listed leaves the icon as it was.
        switch (bannerType)
        {
            case BannerType.INFO:
                bannerIconBorder.Background = ResourcesHelper.GetResource<SolidColorBrush>("InfoIconBackgroundColor");
                bannerIconTextBlock.Text = ResourcesHelper.GetResource<string>("InfoGlyph");
                break;
            case BannerType.ERROR:
                bannerIconBorder.Background = ResourcesHelper.GetResource<SolidColorBrush>("ErrorIconBackgroundColor");
                bannerIconTextBlock.Text = ResourcesHelper.GetResource<string>("XGlyph");
                break;
            case BannerType.WARNING:
                bannerIconBorder.Background = ResourcesHelper.GetResource<SolidColorBrush>("WarningIconBackgroundColor");
                bannerIconTextBlock.Text = ResourcesHelper.GetResource<string>("ExclamationMarkGlyph");
                break;
            case BannerType.SUCCESS:
                bannerIconBorder.Background = ResourcesHelper.GetResource<SolidColorBrush>("CheckMarkIconBackgroundColor");
                bannerIconTextBlock.Text = ResourcesHelper.GetResource<string>("CheckMarkOnlyGlyph");
                break;
        }
    }

    private static SolidColorBrush GetBackgroundBrushForBanner(BannerType bannerType)
    {
        // Any type not listed falls back to the info colour. The lookup runs on every call, so
        // after a theme switch it returns the new theme's brush.
        return bannerType switch
               {
                   BannerType.INFO => ResourcesHelper.GetResource<SolidColorBrush>("InfoBannerColor"),
                   BannerType.ERROR => ResourcesHelper.GetResource<SolidColorBrush>("ErrorBannerColor"),
                   BannerType.WARNING => ResourcesHelper.GetResource<SolidColorBrush>("WarningBannerColor"),
                   BannerType.SUCCESS => ResourcesHelper.GetResource<SolidColorBrush>("SuccessBannerColor"),
                   _ => ResourcesHelper.GetResource<SolidColorBrush>("InfoBannerColor")
               };
    }
}
