/*
 * Base view model for modal dialogs that yield a result of type TModalResult. The constructor sets
 * default button text, visibility and layout, then loads title bar brushes and button styles from
 * application resources through overridable keys. The OK and Cancel commands each pass an
 * overridable gate, complete ResultCompletionSource with a DialogResult, then invoke
 * CLoseModalWindow on the application dispatcher. Derived types supply the OK result and its
 * enablement, and ThemeChanged reloads the themed values.
 */
using RenraNix.Commands;
using RenraNix.Helpers;
using RenraNix.View.Modals.Base;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace RenraNix.ViewModels.Base;

public abstract partial class ModalViewModelBase<TModalResult> : ViewModelBase, RenraNix.ViewModels.Interfaces.IThemeAware
{
    protected ModalViewModelBase()
    {
        CancelButtonText = RenraNix.Localization.LocalizationStrings.Cancel;
        OkButtonText = RenraNix.Localization.LocalizationStrings.Save;
        // This calls the virtual resource-key properties from the base constructor, so overrides
        // are used but run before the derived constructor body.
        UpdateThemedProperties();
        BottomPartHeight = 80;
        Title = "Garlelio";
        CancelButtonVisible = true;
        CloseButtonTitleBarVisible = true;
    }

    /// <summary>
    /// The commands only call this delegate; it is set from outside.
    /// </summary>
    public Action CLoseModalWindow;
    /// <summary>
    /// Results are set with TrySetResult, so only the first OK or Cancel result is kept and later
    /// attempts are ignored.
    /// </summary>
    public readonly TaskCompletionSource<DialogResult<TModalResult>> ResultCompletionSource = new TaskCompletionSource<DialogResult<TModalResult>>();
    private ICommand _cancelCommand;
    private ICommand _okCommand;

    [ObservableProperty]
    private string _cancelButtonText;

    [ObservableProperty]
    private bool _cancelButtonVisible;

    [ObservableProperty]
    private bool _closeButtonTitleBarVisible;

    [ObservableProperty]
    private bool _isDraggingBehaviorEnabled;

    [ObservableProperty]
    private bool _okButtonVisible = true;

    [ObservableProperty]
    private string _okButtonText;

    [ObservableProperty]
    private string _okButtonToolTip;

    [ObservableProperty]
    private Brush _titleBarBackgroundColor;

    [ObservableProperty]
    private Brush _titleBarForegroundColor;

    [ObservableProperty]
    private bool? _useWhiteCloseButton;

    [ObservableProperty]
    private HorizontalAlignment _buttonsAlignment = HorizontalAlignment.Center;

    [ObservableProperty]
    private FlowDirection _buttonsFlowDirection;

    [ObservableProperty]
    private bool _titleBarVisible = true;

    [ObservableProperty]
    private Style _okButtonStyle;

    [ObservableProperty]
    private Style _cancelButtonStyle;

    [ObservableProperty]
    private double _bottomPartHeight;

    [ObservableProperty]
    private bool _isBottomPartVisible = true;

    [ObservableProperty]
    private double _okButtonMinWidth = 132;

    [ObservableProperty]
    private double _cancelButtonMinWidth = 132;

    protected virtual string TitleBarBackgroundColorResourceKey => "TitleBarColor";

    protected virtual string TitleBarForegroundColorResourceKey => "ForegroundColor";

    protected virtual string OkButtonStyleResourceKey => "AccentButtonStyle";

    protected virtual string CancelButtonStyleResourceKey => "DefaultButtonStyle";

    /// <summary>
    /// The command is created lazily and cached, and false marks a click on the dialog's own Cancel
    /// button.
    /// </summary>
    public ICommand CancelCommand => _cancelCommand ??= new RelayCommand(async _ => await CancelClickedAsync(false));

    /// <summary>
    /// OK enablement comes from the derived IsOkButtonEnabled.
    /// </summary>
    public ICommand OkCommand => _okCommand ??= new RelayCommand(async _ => await OkClickedAsync(), _ => IsOkButtonEnabled());

    /// <summary>
    /// The title bar close button runs the cancel path with true, so CanProceedCancelButtonClick
    /// can tell the two sources apart.
    /// </summary>
    public Func<Task> TitleBarCloseClicked => () => CancelClickedAsync(true);

    private async Task CancelClickedAsync(bool fromTitleBar)
    {
        // A false gate leaves the result unset and the window open.
        if (!await CanProceedCancelButtonClick(fromTitleBar))
            return;
        // Cancel always reports DefaultModalResult with the flag set to true.
        ResultCompletionSource.TrySetResult(new DialogResult<TModalResult>(DefaultModalResult, true));

        // The result is set before the close is dispatched.
        await App.DispatcherWrapper.InvokeAsync(Application.Current, CLoseModalWindow);
    }

    private async Task OkClickedAsync()
    {
        if (!await CanProceedOkButtonClick())
            return;
        var modalResult = await GetOkModalResult();

        ResultCompletionSource.TrySetResult(modalResult);

        await App.DispatcherWrapper.InvokeAsync(Application.Current, CLoseModalWindow);
    }

    protected abstract Task<DialogResult<TModalResult>> GetOkModalResult();

    protected abstract bool IsOkButtonEnabled();

    protected virtual Task<bool> CanProceedOkButtonClick()
    {
        return Task.FromResult(true);
    }

    protected virtual Task<bool> CanProceedCancelButtonClick(bool fromTitleBar)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// By default this is null for reference types and zero or false for value types.
    /// </summary>
    public virtual TModalResult DefaultModalResult => default;

    public virtual void ThemeChanged(string theme)
    {
        UpdateThemedProperties();
    }

    protected void UpdateThemedProperties()
    {
        // A null or empty key leaves the current value unchanged, so a derived type can opt out of
        // one themed value by overriding its key.
        if (!string.IsNullOrEmpty(TitleBarBackgroundColorResourceKey))
        {
            // Missing resources fall back to a transparent background, a white foreground and null
            // button styles.
            TitleBarBackgroundColor = ResourcesHelper.GetResource<Brush>(
                TitleBarBackgroundColorResourceKey,
                new SolidColorBrush(Colors.Transparent));
        }

        if (!string.IsNullOrEmpty(TitleBarForegroundColorResourceKey))
        {
            TitleBarForegroundColor = ResourcesHelper.GetResource<Brush>(
                TitleBarForegroundColorResourceKey,
                new SolidColorBrush(Colors.White));
        }

        if (!string.IsNullOrEmpty(OkButtonStyleResourceKey))
        {
            OkButtonStyle = ResourcesHelper.GetResource<Style>(OkButtonStyleResourceKey, null);
        }

        if (!string.IsNullOrEmpty(CancelButtonStyleResourceKey))
        {
            CancelButtonStyle = ResourcesHelper.GetResource<Style>(CancelButtonStyleResourceKey, null);
        }
    }
}
