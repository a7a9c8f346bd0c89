/*
 * Gives windows a common base: the constructor applies a shared control template when the
 * application resources hold one, and the view-model constructor also makes the view model the
 * data context. OnInitialized runs InitializeAsync and then completes
 * InitializationTaskCompletionSource, so other code can await the end of initialization.
 * CloseFromTitleBarAsync sets a flag before closing through GarlelioWindow, and the closing and
 * closed hooks pass that flag to the view model; OnClosed then resets it.
 */
using RenraNix.Extensions;
using RenraNix.Helpers;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.View.Base
{
    public abstract class BaseWindow : Window
    {
        protected abstract GarlelioWindowEnum RenraNixEnum { get; }

        public IViewModelBase ViewModel { get; protected set; }

        private bool _closeFromTitleBar;
        /// <summary>
        /// Completed even when InitializeAsync throws, because the result is set in a finally
        /// block; TrySetResult does not throw if the task is already completed.
        /// </summary>
        public readonly TaskCompletionSource InitializationTaskCompletionSource = new();

        protected BaseWindow(IViewModelBase viewModel) : this()
        {
            InitializeViewModel(viewModel);
        }

        public BaseWindow()
        {
            if (Application.Current is not null && Application.Current.Resources is not null && Application.Current.Resources.Contains("WindowControlTemplate"))
            {
                if (Application.Current.Resources["WindowControlTemplate"] is ControlTemplate template)
                {
                    this.Template = template;
                }
            }
        }

        public async Task CloseFromTitleBarAsync()
        {
            // Must be set before the close call, because OnClosing and OnClosed read it while that
            // close runs.
            _closeFromTitleBar = true;

            await GarlelioWindow.CloseRenraNixSafeAsync(RenraNixEnum);
        }

        protected override async void OnInitialized(System.EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                await InitializeAsync();
            }
            finally
            {
                InitializationTaskCompletionSource.TrySetResult();
            }
        }

        protected override async void OnClosed(System.EventArgs e)
        {
            try
            {
                base.OnClosed(e);

                if (ViewModel != null)
                {
                    await ViewModel.OnClosedAsync(_closeFromTitleBar);
                }
            }
            finally
            {
                _closeFromTitleBar = false;
            }
        }

        protected override async void OnClosing(CancelEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.OnClosingAsync(_closeFromTitleBar);
            }

            base.OnClosing(e);
        }

        protected virtual Task InitializeAsync()
        {
            return ViewModel is null
                ? Task.CompletedTask
                : ViewModel.InitializeAsync(this);
        }

        protected void InitializeViewModel(IViewModelBase viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;

            // The binding resolves against DataContext, so it must follow the assignment above;
            // TwoWay lets the view model change the window state and see changes the user makes.
            this.SetBinding(WindowStateProperty, nameof(ViewModelBase.WindowState), System.Windows.Data.BindingMode.TwoWay);
        }
    }
}
