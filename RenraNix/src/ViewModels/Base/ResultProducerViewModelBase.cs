/*
 * Base view model that reports its result through Callback instead of a task. The OK command
 * awaits PrepareResultAsync and continues only when the tuple's second item is true. In that case
 * it sets _okButtonClicked and invokes Callback with the first item and a false flag. Closing the
 * dialog without such an OK reports a default result flagged true. Exceptions on the OK path are
 * logged and not rethrown.
 */
using RenraNix.Commands;
using Garlelio.Shared.Logger;
using RenraNix.View.Modals.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RenraNix.ViewModels.Base;

public abstract class ResultProducerViewModelBase<TInputData, TResult> : ViewModelBase, RenraNix.ViewModels.Interfaces.IResultProducerViewModel<TInputData, TResult>
{
    private bool _okButtonClicked;
    private ICommand _okButtonCommand;

    protected ResultProducerViewModelBase(TInputData inputData, Action<DialogResult<TResult>> callback)
    {
        InputData = inputData;
        Callback = callback;
    }

    public Action<DialogResult<TResult>> Callback { get; protected set; }

    public TInputData InputData { get; protected set; }

    public ICommand OkButtonCommand => _okButtonCommand ??= new RelayCommand(
        async state => await OnOkButtonClickedAsync(), IsOkButtonEnabled);

    public override Task OnClosedAsync(bool closeFromTitleBar)
    {
        // After a successful OK, this check keeps a later close from sending a second, cancelled
        // result.
        if (!_okButtonClicked)
            Callback?.Invoke(new DialogResult<TResult>(default, true));
        return base.OnClosedAsync(closeFromTitleBar);
    }

    protected async Task OnOkButtonClickedAsync()
    {
        try
        {
            var result = await PrepareResultAsync();
            if (!result.Item2)
                return;

            _okButtonClicked = true;

            Callback?.Invoke(new DialogResult<TResult>(result.Item1, false));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex, nameof(ResultProducerViewModelBase<TInputData, TResult>) + "." + nameof(OnOkButtonClickedAsync) + " failed");
        }
    }

    protected abstract bool IsOkButtonEnabled(object state);

    /// <summary>
    /// Return false as the second item to keep the dialog from reporting.
    /// </summary>
    protected abstract Task<Tuple<TResult, bool>> PrepareResultAsync();
}
