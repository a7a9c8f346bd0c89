/*
 * Displays a sliding snackbar with a message, an optional action button and a dismiss button, and
 * reports how it closed. ShowSnackbar copies a SnackbarData into dependency properties used by the
 * markup, slides the bar in, and queues a dispatcher call. That call waits for the timeout, slides
 * the bar out and completes the pending result with TimedOut. DismissSnackbar cancels the queued
 * call and the wait, completes the result with Dismissed or SnackbarReplaced, and slides the bar
 * out. The two token sources and the completion source describe the one snackbar currently shown,
 * and ShowSnackbarAsync awaits that completion source.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace RenraNix.Controls.Snackbar;

/// <summary>
/// Interaction logic for CustomSnackbar.xaml
/// </summary>
public partial class CustomSnackbar
{
    /// <summary>
    /// Both slide animations last this many seconds.
    /// </summary>
    private const double SHOW_HIDE_ANIMATION_DURATION_SEC = 0.2;

    /// <summary>
    /// The 5-second default applies only to this property; ShowSnackbar waits for data.Timeout
    /// instead.
    /// </summary>
    public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register(
        nameof(Timeout),
        typeof(TimeSpan),
        typeof(CustomSnackbar),
        new PropertyMetadata(TimeSpan.FromSeconds(5)));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message),
        typeof(string),
        typeof(CustomSnackbar));

    public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
        nameof(ButtonText),
        typeof(string),
        typeof(CustomSnackbar));

    public static readonly DependencyProperty ButtonVisibleProperty = DependencyProperty.Register(
        nameof(ButtonVisible),
        typeof(bool),
        typeof(CustomSnackbar),
        new PropertyMetadata(defaultValue: true));

    public static readonly DependencyProperty CanDismissProperty = DependencyProperty.Register(
        nameof(CanDismiss),
        typeof(bool),
        typeof(CustomSnackbar),
        new PropertyMetadata(defaultValue: true));

    public static readonly DependencyProperty ButtonClickedCommandProperty = DependencyProperty.Register(
        nameof(ButtonClickedCommand),
        typeof(ICommand),
        typeof(CustomSnackbar));

    public static readonly DependencyProperty ButtonClickedCommandParameterProperty =
        DependencyProperty.Register(
            nameof(ButtonClickedCommandParameter),
            typeof(object),
            typeof(CustomSnackbar));

    /// <summary>
    /// Registered as Brush, matching the Foreground wrapper below.
    /// </summary>
    public static readonly DependencyProperty ForegroundProperty =
        DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(CustomSnackbar));

    /// <summary>
    /// Non-null while a snackbar is shown. ShowSnackbar uses it to detect a previous snackbar that
    /// must be replaced, and DismissSnackbar resets it to null.
    /// </summary>
    private CancellationTokenSource _snackbarShowCancellationTokenSource;
    private CancellationTokenSource _snackbarTimeoutCancellationTokenSource;
    /// <summary>
    /// Replaced on each show and completed with the reason the snackbar closed. TrySetResult keeps
    /// a second completion attempt from throwing.
    /// </summary>
    private TaskCompletionSource<SnackbarResultData> _snackbarClosedCompletionSource;
    private readonly DoubleAnimation _showAnimation;
    private readonly DoubleAnimation _hideAnimation;

    public TimeSpan Timeout
    {
        get => (TimeSpan)GetValue(TimeoutProperty);
        set => SetValue(TimeoutProperty, value);
    }

    public bool ButtonVisible
    {
        get => (bool)GetValue(ButtonVisibleProperty);
        set => SetValue(ButtonVisibleProperty, value);
    }

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public string ButtonText
    {
        get => (string)GetValue(ButtonTextProperty);
        set => SetValue(ButtonTextProperty, value);
    }

    public ICommand ButtonClickedCommand
    {
        get => (ICommand)GetValue(ButtonClickedCommandProperty);
        set => SetValue(ButtonClickedCommandProperty, value);
    }

    public object ButtonClickedCommandParameter
    {
        get => GetValue(ButtonClickedCommandParameterProperty);
        set => SetValue(ButtonClickedCommandParameterProperty, value);
    }

    public bool CanDismiss
    {
        get => (bool)GetValue(CanDismissProperty);
        set => SetValue(CanDismissProperty, value);
    }

    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    public CustomSnackbar()
    {
        // Both animations set only a To value, so each starts from the transform's current Y: 0 is
        // the shown position and 100 moves the bar 100 units down.
        _showAnimation = new DoubleAnimation
        {
            To = 0,
            Duration = TimeSpan.FromSeconds(SHOW_HIDE_ANIMATION_DURATION_SEC)
        };

        _hideAnimation = new DoubleAnimation
        {
            To = 100,
            Duration = TimeSpan.FromSeconds(SHOW_HIDE_ANIMATION_DURATION_SEC)
        };
        InitializeComponent();
    }

    public void ShowSnackbar(SnackbarData data)
    {
        // A snackbar still showing is closed first with this data as its replacement. Its awaiter
        // therefore gets SnackbarReplaced before the new completion source is made.
        if (_snackbarShowCancellationTokenSource != null)
            DismissSnackbar(data);

        _snackbarClosedCompletionSource = new TaskCompletionSource<SnackbarResultData>();

        Message = data.Message;
        ButtonText = data.ButtonText;
        ButtonVisible = data.ButtonVisible;
        ButtonClickedCommand = data.ButtonCommand;
        ButtonClickedCommandParameter = data.ButtonCommandParameter;
        CanDismiss = data.CanDismiss;

        // Starting an animation on YProperty replaces the hide animation that DismissSnackbar may
        // have just begun.
        SnackbarTransform.BeginAnimation(TranslateTransform.YProperty, _showAnimation);

        // This token is passed with the queued call below, so a dismissal before that call starts
        // can cancel it.
        _snackbarShowCancellationTokenSource = new CancellationTokenSource();

        App.DispatcherWrapper.InvokeAsync(
            this,
            async () =>
            {
                // The timeout source is made inside the queued call, so DismissSnackbar can cancel
                // the wait only after this call has started.
                _snackbarTimeoutCancellationTokenSource = new CancellationTokenSource();
                // When cancelled, Task.Delay throws, so the hide animation and the TimedOut result
                // below do not run. For example, with a 5 s timeout and a dismissal at 2 s, the
                // result stays Dismissed.
                await Task.Delay(data.Timeout, _snackbarTimeoutCancellationTokenSource.Token);

                SnackbarTransform.BeginAnimation(TranslateTransform.YProperty, _hideAnimation);

                _snackbarClosedCompletionSource?.TrySetResult(new SnackbarResultData(SnackbarClosedReason.TimedOut));
            },
            new DispatcherWrapper.DispatcherCallData(
                priority: DispatcherPriority.Normal,
                cancellationToken: _snackbarShowCancellationTokenSource.Token));
    }

    public async Task<SnackbarResultData> ShowSnackbarAsync(SnackbarData data)
    {
        ShowSnackbar(data);

        // The task is read after ShowSnackbar returns, so it belongs to this snackbar's completion
        // source and not to the one it replaced.
        return await _snackbarClosedCompletionSource.Task;
    }

    private void DismissSnackbarButtonClick(object sender, RoutedEventArgs e)
    {
        // Null data marks a user dismissal, which gives the Dismissed reason.
        DismissSnackbar(null);
    }

    private void DismissSnackbar(SnackbarData newSnackbarData)
    {
        SnackbarClosedReason closedReason = newSnackbarData == null
                                               ? SnackbarClosedReason.Dismissed
                                               : SnackbarClosedReason.SnackbarReplaced;

        // Cancelling before completing the result stops a pending timeout from also hiding the bar
        // and reporting TimedOut.
        _snackbarShowCancellationTokenSource?.Cancel();
        _snackbarTimeoutCancellationTokenSource?.Cancel();

        _snackbarClosedCompletionSource?.TrySetResult(new SnackbarResultData(closedReason, newSnackbarData));

        // Cleared so the next ShowSnackbar finds no snackbar to replace.
        _snackbarShowCancellationTokenSource = null;
        _snackbarTimeoutCancellationTokenSource = null;

        SnackbarTransform.BeginAnimation(TranslateTransform.YProperty, _hideAnimation);
    }
}
