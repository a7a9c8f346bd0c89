/*
 * Tooltip window for the tray icon: it binds to a ToolTipViewModel, places itself above and left
 * of the cursor once loaded, and disposes the view model when closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using RenraNix.Helpers;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Interop;

namespace RenraNix.View
{
    /// <summary>
    /// Interaction logic for TooltipView.xaml
    /// </summary>
    public partial class TooltipView : Window
    {
        private readonly ToolTipViewModel _viewModel;

        public TooltipView(ToolTipViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();

            _viewModel = viewModel;
        }

        /// <summary>
        /// Converts the cursor position to window units by the scale percentage, then places the
        /// window 10 units left of and 15 units above the cursor, shifting it up if it would pass
        /// the work area bottom.
        /// </summary>
        private void SetWindowLocation()
        {
            var dpiXvalue = (int)Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "LogPixels", 96); // Gets the dpiX parameter from the registry
            var presentationSource = PresentationSource.FromVisual(this);
            var dpiX = dpiXvalue * presentationSource.CompositionTarget.TransformToDevice.M11; // Gets the current dpiX parameter from the system. 120 if the scale is 125%.
            var dpiY = dpiXvalue * presentationSource.CompositionTarget.TransformToDevice.M22;
            // With LogPixels 96 and a 1.25 transform, dpiX is 120 and the scale is 120 * 100 / 96
            // = 125; at or below the registry value, it stays 100.
            double toolTipScaleX = dpiX > dpiXvalue ? dpiX * 100.0 / dpiXvalue : 100;
            double toolTipScaleY = dpiY > dpiXvalue ? dpiY * 100.0 / dpiXvalue : 100;
            var mousePosition = MouseHelper.GetCursorPosition();

            Left = mousePosition.X * 100 / toolTipScaleX - Width - 10;

            var top = mousePosition.Y * 100 / toolTipScaleY - Height - 15;
            var primaryMonitorArea = SystemParameters.WorkArea;

            // Example: a work area bottom of 1040 with top + Height + 15 = 1060 lifts top by 20.
            if (top + Height + 15 > primaryMonitorArea.Bottom)
            {
                var diff = top + Height + 15 - primaryMonitorArea.Bottom;
                top -= diff;
            }

            Top = top;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _viewModel.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
        }
    }
}
