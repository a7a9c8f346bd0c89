/*
 * Lets the user choose a color three ways and keeps every view of it in step: dragging on a
 * spectrum image (which sets hue and saturation), dragging along a brightness bar, or typing RGB
 * or hex values. Two fields carry the shared state: _currentColor holds the base color before any
 * brightness is applied, and _currentBrightness holds the bar fraction. ChangeColor,
 * ChangeBrightness and ChangeColorFromHexOrRGBOnTextChanged each redraw part of the selector
 * circle, slider thumb, swatch and text boxes. Text boxes are rewritten through UpdateTextSilently
 * so that code-made edits do not re-enter their TextChanged handlers, and each swatch update
 * raises ColorChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenraNix.Extensions;
using RenraNix.Helpers;
using Garlelio.Shared.Helpers;

namespace RenraNix.Controls
{
    public partial class ColorPicker : UserControl
    {
        public static readonly DependencyProperty InitialColorProperty =
           DependencyProperty.Register(nameof(InitialColor), typeof(Color?), typeof(ColorPicker));

        public Color? InitialColor
        {
            get => (Color?)GetValue(InitialColorProperty);
            set => SetValue(InitialColorProperty, value);
        }

        public static readonly DependencyProperty ColorSpectrumSizeProperty = DependencyProperty.Register(
            nameof(ColorSpectrumSize),
            typeof(double), typeof(ColorPicker),
            new PropertyMetadata(256.0)
        );

        public double ColorSpectrumSize
        {
            get => (double)GetValue(ColorSpectrumSizeProperty);
            set => SetValue(ColorSpectrumSizeProperty, value);
        }

        public static readonly DependencyProperty DisplayColorWidthProperty = DependencyProperty.Register(
            nameof(DisplayColorWidth),
            typeof(double),
            typeof(ColorPicker),
            new PropertyMetadata(44.0)
        );

        public double DisplayColorWidth
        {
            get => (double)GetValue(DisplayColorWidthProperty);
            set => SetValue(DisplayColorWidthProperty, value);
        }

        /// <summary>
        /// Raised from UpdateColorDisplay with the displayed color, brightness included, after
        /// mouse, slider, text or InitialColor changes.
        /// </summary>
        public event Action<Color> ColorChanged;

        /// <summary>
        /// Fraction of the brightness bar, normally 0 to 1. It starts at 1, so spectrum picks show
        /// at full brightness until the bar is moved.
        /// </summary>
        private double _currentBrightness = 1;

        /// <summary>
        /// Pixel source sampled by UpdateColorFromMouse; loaded once in the constructor.
        /// </summary>
        private WriteableBitmap _spectrumBitmap;
        /// <summary>
        /// Base color before brightness. ChangeBrightness reads it but never overwrites it, so
        /// repeated drags on the bar do not darken it further.
        /// </summary>
        private Color _currentColor;

        public ColorPicker()
        {
            InitializeComponent();
            // Must run before any spectrum click, because UpdateColorFromMouse and
            // ConvertToScaledPoint read _spectrumBitmap.
            LoadSpectrumBitmap();
            Unloaded += ColorPicker_Unloaded;
        }

        /// <summary>
        /// Reads the color back from the swatch, so it includes brightness. It relies on
        /// UpdateColorDisplay having set a SolidColorBrush.
        /// </summary>
        public Color GetCurrentColor() => (SelectedColorDisplay.Background as SolidColorBrush).Color;

        protected override async void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == nameof(InitialColor))
            {
                // Waits until the brightness bar has a positive width, because thumb placement
                // multiplies by that width and it is zero before layout.
                await TaskUtil.WaitUntil(() =>
                {
                    return ColorSliderGradientBar.ActualWidth != double.NaN && ColorSliderGradientBar.ActualWidth > 0;
                }, 25, -1);

                // Seeds the bar from the initial color. Passing false tells ChangeColor not to
                // apply brightness a second time and to place the thumb at the color's own HSV
                // brightness.
                _currentBrightness = InitialColor.Value.GetBrightness();
                ChangeColor(InitialColor.Value, false);
            }
        }

        private void ColorSpectrum_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press samples at once; MouseMove keeps sampling only while the left button is
            // held.
            UpdateColorFromMouse(e.GetPosition(ColorSpectrum));
        }

        private void ColorSpectrum_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateColorFromMouse(e.GetPosition(ColorSpectrum));
            }
        }

        private void ColorSliderGradientBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pointer X over bar width gives the fraction; for example, X 75 on a 300-wide bar
            // gives 0.25, applied to the base color.
            ChangeBrightness(_currentColor, e.GetPosition(ColorSliderGradientBar).X / ColorSliderGradientBar.GetValidWidth());
        }

        private void ColorSliderGradientBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ChangeBrightness(_currentColor, e.GetPosition(ColorSliderGradientBar).X / ColorSliderGradientBar.GetValidWidth());
            }
        }

        /// <summary>
        /// Detaches the text handlers when the control leaves the tree.
        /// </summary>
        private void ColorPicker_Unloaded(object sender, RoutedEventArgs e)
        {
            if (redHueTextBox != null)
            {
                redHueTextBox.TextChanged -= redGreenBlueTextBox_TextChanged;
            }
            if (greenSaturationTextBox != null)
            {
                greenSaturationTextBox.TextChanged -= redGreenBlueTextBox_TextChanged;
            }
            if (blueValueTextBox != null)
            {
                blueValueTextBox.TextChanged -= redGreenBlueTextBox_TextChanged;
            }
            if (hexTextBox != null)
            {
                hexTextBox.TextChanged -= hexTextBox_TextChanged;
            }
        }

        private void hexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Tests the current text with the typed characters appended and blocks the input if
            // IsValidHex rejects that string.
            e.Handled = !ColorHelper.IsValidHex(hexTextBox.Text + e.Text);
        }

        private void hexTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(hexTextBox.Text))
            {
                // Assigning Text re-enters this handler; on re-entry the text starts with '#', so
                // only the parse below runs.
                hexTextBox.Text = "#";
                hexTextBox.CaretIndex = Int32.MaxValue; // Move caret to the end
            }
            else if (!hexTextBox.Text.StartsWith('#'))
            {
                hexTextBox.Text = "#" + hexTextBox.Text;
            }

            // FormatHex normalises the text before parsing, and _currentColor is passed as the
            // second argument. When the result equals _currentColor, nothing is redrawn.
            Color newColor = ColorHelper.HexToColor(ColorHelper.FormatHex(hexTextBox.Text), _currentColor);

            if (newColor != _currentColor)
            {
                // The hex box itself is left as typed so the caret is not disturbed; only the RGB
                // boxes are rewritten.
                ChangeColorFromHexOrRGBOnTextChanged(newColor);
                UpdateRGBTextSilently(newColor);
            }
        }

        private void hexTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // On leaving, the box shows the normalised hex without triggering another parse.
            UpdateTextSilently(hexTextBox, ColorHelper.FormatHex(hexTextBox.Text), hexTextBox_TextChanged);
        }

        private void hexTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            hexTextBox.CaretIndex = Int32.MaxValue; // Move caret to the end
        }

        private void redGreenBlueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(e.Text))
            {
                return;
            }

            // Only the first character of the input is tested; a non-digit is blocked.
            e.Handled = !Char.IsDigit(e.Text[0]);
        }

        private void redGreenBlueTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            string oldValue = textBox.Text;
            string formattedText = ColorHelper.FormatRGB(textBox.Text);

            // Invalid input reverts to the matching channel of the displayed color. The switch
            // matches the boxes' element names, and valid input is replaced by its formatted form.
            if (!ColorHelper.IsValidRGB(oldValue))
            {
                string valueFromColor = "";
                switch (textBox.Name)
                {
                    case nameof(redHueTextBox):
                        valueFromColor = GetCurrentColor().R.ToString();
                        break;
                    case nameof(greenSaturationTextBox):
                        valueFromColor = GetCurrentColor().G.ToString();
                        break;
                    case nameof(blueValueTextBox):
                        valueFromColor = GetCurrentColor().B.ToString();
                        break;
                }

                UpdateTextSilently(textBox, valueFromColor, redGreenBlueTextBox_TextChanged);
            }
            else
            {
                UpdateTextSilently(textBox, formattedText, redGreenBlueTextBox_TextChanged);
            }
        }

        private void redGreenBlueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips intermediate text that IsValidRGB rejects, such as an emptied box; otherwise
            // all three boxes are combined.
            if (sender is not TextBox textBox || !ColorHelper.IsValidRGB(textBox.Text))
                return;

            Color newColor = ColorHelper.ColorFromRGB(redHueTextBox.Text, greenSaturationTextBox.Text, blueValueTextBox.Text, _currentColor);

            if (newColor != _currentColor)
            {
                ChangeColorFromHexOrRGBOnTextChanged(newColor);
                // Only the hex box is rewritten, so the RGB box being edited keeps its text.
                UpdateHexTextSilently(newColor);
            }
        }

        private void UpdateColorFromMouse(Point originalPoint)
        {
            var scaledPoint = ConvertToScaledPoint(originalPoint);
            // Ignores points outside the bitmap, for example when a drag passes the image edge.
            if (scaledPoint.X < 0 || scaledPoint.Y < 0 || scaledPoint.X >= _spectrumBitmap.PixelWidth || scaledPoint.Y >= _spectrumBitmap.PixelHeight)
            {
                return;
            }

            // Reads one 4-byte pixel. Bytes are taken in blue, green, red order with the fourth
            // ignored, so index 2 is red.
            int stride = _spectrumBitmap.PixelWidth * 4;
            var pixelColor = new byte[4];
            _spectrumBitmap.CopyPixels(new Int32Rect((int)scaledPoint.X, (int)scaledPoint.Y, 1, 1), pixelColor, stride, 0);

            // True applies the current bar brightness to the newly picked hue and saturation.
            ChangeColor(Color.FromRgb(pixelColor[2], pixelColor[1], pixelColor[0]), true);
        }

        private void ChangeBrightness(Color color, double brightness)
        {
            // Only the brightness changes here, so the selector circle and the bar gradient are
            // left as they are.
            _currentBrightness = brightness;
            color = color.ApplyBrigthness(brightness);

            UpdateRGBTextSilently(color);
            UpdateHexTextSilently(color);
            UpdateBrightnessCirclePosition(brightness);
            UpdateColorDisplay(color);
        }

        private void ChangeColor(Color color, bool applyCurrentBrightness = true)
        {
            // Stores the unadjusted color; the adjusted copy is used only for display and text.
            _currentColor = color;

            if (applyCurrentBrightness)
            {
                color = color.ApplyBrigthness(_currentBrightness);
            }

            // HSV is computed from the base color, so the selector circle tracks hue and
            // saturation regardless of brightness.
            ColorHelper.ColorToHSV(_currentColor, out var hue, out var sat, out var bright);

            UpdateSelectorCirclePosition(hue, sat);
            // The gradient is built from the base color, so the bar always spans its full
            // brightness range.
            ColorSliderGradientBar.Background = _currentColor.GetBrightnessGradinetForColor(1);
            UpdateBrightnessCirclePosition(applyCurrentBrightness ? _currentBrightness : bright);
            UpdateColorDisplay(color);
            UpdateRGBTextSilently(color);
            UpdateHexTextSilently(color);
        }

        /// <summary>
        /// Unlike ChangeColor, this resets _currentBrightness to the typed color's own brightness
        /// and does not rewrite text boxes; each caller updates the other box itself.
        /// </summary>
        private void ChangeColorFromHexOrRGBOnTextChanged(Color color)
        {
            _currentColor = color;

            ColorHelper.ColorToHSV(color, out var hue, out var sat, out var bright);
            _currentBrightness = bright;

            UpdateSelectorCirclePosition(hue, sat);
            ColorSliderGradientBar.Background = color.GetBrightnessGradinetForColor(1);
            UpdateBrightnessCirclePosition(_currentBrightness);
            UpdateColorDisplay(color);
        }

        private Point ConvertToScaledPoint(Point originalPoint)
        {
            // Maps control coordinates to bitmap pixels; for example, a 512-pixel bitmap shown 256
            // wide gives scale 2, so X 100 maps to pixel 200.
            double scaleX = (double)_spectrumBitmap.PixelWidth / ColorSpectrum.GetValidWidth();
            double scaleY = (double)_spectrumBitmap.PixelHeight / ColorSpectrum.GetValidHeight();
            return new Point(originalPoint.X * scaleX, originalPoint.Y * scaleY);
        }

        private void LoadSpectrumBitmap()
        {
            // Pack URI loading the image from the application's resources.
            var spectrumBitmapImage = new BitmapImage(new Uri("pack://application:,,,/Assets/ColorSpectrum.png"));
            _spectrumBitmap = new WriteableBitmap(spectrumBitmapImage);
        }

        private double GetLeftMarginForColorSliderThumb(double value)
        {
            double colorSliderGradientBarActualWidth = ColorSliderGradientBar.GetValidWidth();
            double colorSliderThumbActualWidth = ColorSliderThumb.GetValidWidth();
            // Puts the thumb's right edge at the fraction point, clamped to the bar. For example,
            // with bar 200 and thumb 10: 0.5 gives 90, 1 gives 190, and 0 gives -10, clamped to 0.
            return Math.Clamp(colorSliderGradientBarActualWidth * value - colorSliderThumbActualWidth, 0, colorSliderGradientBarActualWidth - colorSliderThumbActualWidth);
        }

        private void UpdateRGBTextSilently(Color color)
        {
            UpdateTextSilently(redHueTextBox, color.R.ToString(), redGreenBlueTextBox_TextChanged);
            UpdateTextSilently(greenSaturationTextBox, color.G.ToString(), redGreenBlueTextBox_TextChanged);
            UpdateTextSilently(blueValueTextBox, color.B.ToString(), redGreenBlueTextBox_TextChanged);
        }

        private void UpdateHexTextSilently(Color color)
        {
            UpdateTextSilently(hexTextBox, ColorHelper.ColorToHex(color), hexTextBox_TextChanged);
        }

        private void UpdateColorDisplay(Color color)
        {
            SelectedColorDisplay.Background = new SolidColorBrush(color);
            ColorChanged?.Invoke(color);
        }

        private void UpdateSelectorCirclePosition(double hue, double saturation)
        {
            // Hue 0 to 360 runs across the spectrum width and saturation runs from 1 at the top to
            // 0 at the bottom. Half the circle size is subtracted to centre it, so hue 180 on a
            // 256-wide spectrum centres it at X 128.
            Canvas.SetLeft(SelectorCicle, (hue / 360) * ColorSpectrum.Width - SelectorCicle.Width / 2);
            Canvas.SetTop(SelectorCicle, (1 - saturation) * ColorSpectrum.Height - SelectorCicle.Height / 2);
        }

        private void UpdateBrightnessCirclePosition(double brightness)
        {
            ColorSliderThumb.Margin = new Thickness(GetLeftMarginForColorSliderThumb(brightness), 0, 0, 0);
        }

        /// <summary>
        /// Detaches the handler during the assignment so that setting Text does not re-enter it.
        /// The finally block reattaches the handler even if setting Text throws.
        /// </summary>
        private static void UpdateTextSilently(TextBox textBox, string newText, TextChangedEventHandler changedEventHandler)
        {
            try
            {
                if (changedEventHandler != null)
                {
                    textBox.TextChanged -= changedEventHandler;
                }
                textBox.Text = newText;
            }
            finally
            {
                if (changedEventHandler != null)
                {
                    textBox.TextChanged += changedEventHandler;
                }
            }
        }
    }
}
