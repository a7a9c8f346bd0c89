/*
 * Popup content for choosing either one of nine predefined colors, shown as radio buttons, or a
 * custom color from ColorPicker. A chosen color is converted to hex, passed to
 * ColorSelectedCommand, and the hosting popup is closed. The constructor checks the button whose
 * color matches the initial hex string, searching LightProjectColors and then DarkProjectColors.
 * If neither matches, it selects the custom option and seeds the picker with the parsed color.
 */
using RenraNix.Helpers;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.Controls
{
    public partial class ProjectColorPickerControl : UserControl
    {
        public static readonly DependencyProperty ColorSelectedCommandProperty =
            DependencyProperty.Register("ColorSelectedCommand", typeof(ICommand), typeof(ProjectColorPickerControl));

        public ICommand ColorSelectedCommand
        {
            get { return (ICommand)GetValue(ColorSelectedCommandProperty); }
            set { SetValue(ColorSelectedCommandProperty, value); }
        }

        /// <summary>
        /// Null unless the control is the direct child of a Popup. In that case ApplyColor does
        /// nothing and the close button has no effect.
        /// </summary>
        public Popup PopupParent => Parent as Popup;

        public ProjectColorPickerControl(string initialColor)
        {
            InitializeComponent();
            // Checking a button here raises Checked, but the control has no parent yet.
            // PopupParent is therefore null and ApplyColor returns without running the command or
            // closing anything.
            SetInitialColor(initialColor);
        }

        private void ColorRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (sender is not RadioButton button) return;
            // The custom option only reveals the picker, seeded with white if it has no color yet.
            // Predefined buttons apply the color of their SolidColorBrush background immediately.
            if (button.Name == nameof(customColor))
            {
                ColorPickerHoldControl.Visibility = Visibility.Visible;
                if (!ColorPicker.InitialColor.HasValue)
                    ColorPicker.InitialColor = Colors.White;
            }
            else
                ApplyColor(((SolidColorBrush)button.Background).Color);
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyColor(ColorPicker.GetCurrentColor());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (PopupParent != null)
                PopupParent.IsOpen = false;
        }

        private void SetInitialColor(string initialColor)
        {
            // Matching ignores case. A match in either palette maps to the same button position,
            // so both palettes share the nine buttons.
            var index = ApplicationConstants.LightProjectColors.GetFirstIndexOf(x => x.Equals(initialColor, StringComparison.OrdinalIgnoreCase));
            if (index == -1)
                index = ApplicationConstants.DarkProjectColors.GetFirstIndexOf(x => x.Equals(initialColor, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                CheckPredefinedColor(index);
            else
            {
                CheckCustomColor();
                ColorPicker.InitialColor = ColorHelper.HexToColor(initialColor, default);
            }
        }

        private void CheckPredefinedColor(int index)
        {
            // A negative index falls back to the custom option.
            if (index < 0)
            {
                CheckCustomColor();
                return;
            }
            GetColorRadioButton(index).IsChecked = true;
        }

        private void CheckCustomColor()
        {
            customColor.IsChecked = true;
        }

        private RadioButton GetColorRadioButton(int index)
        {
            // Any index above 8 falls back to the first button.
            return index switch
            {
                0 => color1,
                1 => color2,
                2 => color3,
                3 => color4,
                4 => color5,
                5 => color6,
                6 => color7,
                7 => color8,
                8 => color9,
                _ => color1
            };
        }

        private void ApplyColor(Color color)
        {
            if (PopupParent == null) return;
            var hexColor = ColorHelper.ColorToHex(color);
            if (ColorSelectedCommand != null && ColorSelectedCommand.CanExecute(hexColor))
                ColorSelectedCommand.Execute(hexColor);
            // The popup closes even when the command is missing or cannot execute.
            PopupParent.IsOpen = false;
        }
    }
}
