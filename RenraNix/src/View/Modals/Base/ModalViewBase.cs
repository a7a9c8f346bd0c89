/*
 * Base window for modal dialogs that return a typed result through their view model. The
 * view-model constructor sets the DataContext, gives the view model the window's Close, applies a
 * resource template and shared window settings. ShowDialog blocks until the window closes, and
 * closing completes the view model's result source.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using RenraNix.View.Modals;
using RenraNix.Behaviors;
using RenraNix.Controls;
using RenraNix.Extensions;
using RenraNix.ViewModels.Base;
using Garlelio.Shared.Enums;

namespace RenraNix.View.Modals.Base;

#region ModalDialogViewBase
public abstract class ModalViewBase<TModalResult> : Window
{
    protected abstract GarlelioWindowEnum RenraNixEnum { get; }

    public ModalViewModelBase<TModalResult> ViewModel => DataContext as ModalViewModelBase<TModalResult>;

    protected ModalViewBase(ModalViewModelBase<TModalResult> viewModel, string template = "ModalViewTemplate")
    {
        DataContext = viewModel;
        // Lets the view model close this window itself through CLoseModalWindow.
        viewModel.CLoseModalWindow = Close;

        // If the resource is missing or is not a ControlTemplate, Template becomes null, which
        // SetTitleBarColor checks for.
        Template = Application.Current.Resources[template] as ControlTemplate;

        BaseModalInitialization();
    }

    protected ModalViewBase()
    {
        BaseModalInitialization();
    }

    private void BaseModalInitialization()
    {
        ResizeMode = ResizeMode.NoResize;
        BorderThickness = new Thickness(0);
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        WindowStyle = WindowStyle.None;

        SetResourceReference(BackgroundProperty, "BackgroundColor");

        Interaction.GetBehaviors(this).Add(new HideTitleBarBehavior());

        // Runs once the native window exists; unless the view model enables dragging, the window
        // cannot be moved.
        SourceInitialized += (o, e) =>
        {
            if (!ViewModel.IsDraggingBehaviorEnabled)
            {
                this.DisableWindowMoving();
            }
        };
    }

    /// <summary>
    /// The view model's InitializeAsync receives this window, and any exception from it or from
    /// base initialization is swallowed.
    /// </summary>
    protected override async void OnInitialized(EventArgs e)
    {
        try
        {
            base.OnInitialized(e);
            await ViewModel.InitializeAsync(this);
        }
        catch { }
    }

    public Task<DialogResult<TModalResult>> ShowModalAsync()
    {
        // ShowDialog returns only after OnClosed has run, so the returned task is already
        // complete.
        ShowDialog();
        return ViewModel.ResultCompletionSource.Task;
    }

    public DialogResult<TModalResult> ShowModal()
    {
        ShowDialog();
        return ViewModel.ResultCompletionSource.Task.GetAwaiter().GetResult();
    }

    public void SetTitleBarColor(Color color)
    {
        if (Template != null
            && Template.FindName("customTitleBarControl", this) is CustomTitleBar customTitleBar)
        {
            customTitleBar.Background = new SolidColorBrush(color);
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // TrySetResult changes nothing if the view model completed the source earlier, so its
        // result wins; otherwise callers get DefaultModalResult with Cancelled true.
        ViewModel?.ResultCompletionSource?.TrySetResult(new DialogResult<TModalResult>(ViewModel.DefaultModalResult, true));
    }
}
#endregion

public class DialogResult<TResultObject>
{
    public DialogResult(TResultObject result, bool cancelled = false)
    {
        Result = result;
        Cancelled = cancelled;
    }

    public Exception Exception { get; set; }
    public TResultObject Result { get; }
    public bool Cancelled { get; }
    /// <summary>
    /// Example: new DialogResult&lt;bool&gt;(true) with no Exception gives true; the close fallback
    /// passes cancelled true, giving false.
    /// </summary>
    public bool IsSuccess => !Cancelled && Exception is null;
}
