/*
 * Code-behind for the details window, attached to an IDetailsViewModel through the base
 * constructor. The description combo box's search is routed to the view model, and the caller
 * window becomes the Owner. After the native window exists, it tries to place itself beside that
 * owner. UpdateWindowLocation moves it only while WindowStartupLocation is Manual, so
 * SetStartupLocation switching to CenterOwner disables that placement. The drop-down handlers
 * forward to async view model methods.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.View.Base;
using RenraNix.View.Interfaces;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.View
{
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>

    public partial class DetailsView : BaseWindow
    {
        public IDetailsViewModel DetailsViewModel { get => ViewModel as IDetailsViewModel; }
        protected override GarlelioWindowEnum RenraNixEnum { get => GarlelioWindowEnum.DETAILS; }

        public DetailsView(IDetailsViewModel detailsViewModel) : base(detailsViewModel)
        {
            InitializeComponent();
            // The combo box calls this delegate with its search text; the method only forwards it
            // to the view model.
            descriptionComboBox.PerformSearchMethod = SearchForTimeEntriesAsync;
            // OnSourceInitialized uses this Owner as the reference window for placement.
            Owner = detailsViewModel.InputData.CallerWindow;
        }

        internal DetailsView()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // always use the caller Owner for locating this window
            UpdateWindowLocation(Owner);
        }

        /// <summary>
        /// Disables the combo box while favorites save so another close cannot overlap. The finally
        /// block re-enables it even if saving throws.
        /// </summary>
        private async void CbProjects_DropDownClosed(object sender, EventArgs e)
        {
            if (sender is not UIElement projectsComboBox) return;

            try
            {
                projectsComboBox.IsEnabled = false;

                await DetailsViewModel.SaveFavoriteProjectsAsync();
            }
            finally
            {
                projectsComboBox.IsEnabled = true;
            }
        }

        private async void cbTags_DropDownOpened(object sender, EventArgs e)
        {
            await DetailsViewModel.OnTagsDropDownOpenedAsync();
        }

        private async void cbTags_DropDownClosed(object sender, EventArgs e)
        {
            await DetailsViewModel.RenderSelectedTagsAsync();
        }

        private async void CbTasks_DropDownClosed(object sender, EventArgs e)
        {
            await DetailsViewModel.OnTasksDropDownClosedAsync();
        }

        private async Task SearchForTimeEntriesAsync(string searchText)
        {
            await DetailsViewModel.RefreshTimeEntrySearchAsync(searchText);
        }

        private void DetailsFocus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnSave.Focus();
        }

        /// <summary>
        /// Centers on the owner when modal or when the owner is maximized. Otherwise it leaves the
        /// current value, which UpdateWindowLocation needs to be Manual before it repositions.
        /// </summary>
        public void SetStartupLocation(bool openAsModal, Window owner)
        {
            if (openAsModal || owner.WindowState == WindowState.Maximized)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>
        /// Does nothing until the window is loaded, and works on the dispatcher using the screen
        /// that holds the owner's handle.
        /// </summary>
        public void UpdateWindowLocation(Window timeTrackerWindow, DispatcherCallData dispatcherCallData = null)
        {
            if (!IsLoaded)
            {
                return;
            }

            App.DispatcherWrapper.InvokeAsync(this, () =>
            {
                // user prefers the openDialogAsModal to be true
                if (WindowStartupLocation != WindowStartupLocation.Manual)
                {
                    return;
                }

                var owner = new System.Windows.Interop.WindowInteropHelper(timeTrackerWindow);
                var screen = System.Windows.Forms.Screen.FromHandle(owner.Handle);

                var dpiScale = VisualTreeHelper.GetDpi(this);
                var workArea = SystemParameters.WorkArea;

                double timeTrackerWindowWidth = timeTrackerWindow.GetValidWidth();
                // Scaled by the DPI factor so it can be compared with the screen bounds in pixels.
                // Example: Left 100, owner width 400, this width 350 and scale 1.5 give 1275. That
                // is under 1920, so Left becomes 498, overlapping the owner by 2.
                double overFlowWidth = (timeTrackerWindow.Left + timeTrackerWindowWidth + this.Width) * dpiScale.DpiScaleX;
                double screenRight = screen.Bounds.Right;
                this.Left = overFlowWidth < screenRight
                    ? timeTrackerWindow.Left + timeTrackerWindowWidth - 2
                    : timeTrackerWindow.Left - 358;

                // If the window fits below the owner's top, it sits 72 below it. Otherwise it
                // moves up by the overflow. Example: Top 700, Height 500 and work-area bottom 1040
                // give Top 540, limited to 2 below the work area's top.
                double timeTrackerWindowBottom = timeTrackerWindow.Top + 64 + this.Height;
                double screenBottom = workArea.Bottom;
                if (timeTrackerWindowBottom < screenBottom)
                {
                    this.Top = timeTrackerWindow.Top + 72;
                }
                else
                {
                    var bottomDif = this.Top + this.Height - screenBottom;
                    var topPosition = this.Top - bottomDif;
                    if (topPosition <= workArea.Top)
                    {
                        this.Top = workArea.Top + 2;
                    }
                    else
                    {
                        this.Top = topPosition;
                    }
                }
            }, dispatcherCallData);
        }
    }
}
