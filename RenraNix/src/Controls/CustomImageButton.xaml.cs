/*
 * A user control that shows an image next to a text block in mainGrid and switches both between a
 * normal, a hover and a disabled look. The light or dark image set is chosen by IsLightTheme.
 * OnPropertyChanged reacts to theme, text colour, base image, position and enabled changes by
 * reapplying a look or rebuilding the grid. The mouse handlers switch between the hover and normal
 * looks and run ClickedCommand on release. The three Set*State methods all write
 * buttonImage.Source and the text Foreground, so whichever ran last decides what is shown.
 */
using RenraNix.Controls.Base;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;

namespace RenraNix.Controls
{
    /// <summary>
    /// Interaction logic for CustomImageButton.xaml
    /// </summary>
    public partial class CustomImageButton : UserControl
    {
        /// <summary>
        /// Cached copy of ButtonTextColor, set only in OnPropertyChanged. The state methods
        /// overwrite buttonTextBlock.Foreground, so the normal look needs this copy to restore the
        /// caller's brush; while it is null the local Foreground is cleared instead.
        /// </summary>
        private Brush _originalTextColor;

        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(nameof(ButtonText),
        typeof(string),
        typeof(CustomImageButton));

        /// <summary>
        /// These brush defaults are single instances stored in the property metadata, so every
        /// button that never sets the property shares the same brush object.
        /// </summary>
        public static readonly DependencyProperty ButtonTextColorProperty = DependencyProperty.Register(nameof(ButtonTextColor),
            typeof(Brush),
            typeof(CustomImageButton),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty ButtonTextHoverColorProperty = DependencyProperty.Register(nameof(ButtonTextHoverColor),
            typeof(Brush),
            typeof(CustomImageButton),
            new PropertyMetadata(new SolidColorBrush(Colors.LightBlue)));

        public static readonly DependencyProperty ButtonDisabledTextColorProperty = DependencyProperty.Register(nameof(ButtonDisabledTextColor),
            typeof(Brush),
            typeof(CustomImageButton),
            new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        /// <summary>
        /// The six image sources form two sets, dark and light, each holding a normal, hover and
        /// disabled image. The hover and disabled images may be left null, and the state methods
        /// then fall back to the normal image of the same theme.
        /// </summary>
        public static readonly DependencyProperty ButtonImageDarkSourceProperty = DependencyProperty.Register(nameof(ButtonImageDarkSource),
            typeof(ImageSource),
            typeof(CustomImageButton));

        public static readonly DependencyProperty ButtonImageDarkHoverSourceProperty = DependencyProperty.Register(nameof(ButtonImageDarkHoverSource),
          typeof(ImageSource),
          typeof(CustomImageButton));

        public static readonly DependencyProperty ButtonImageDarkDisabledSourceProperty = DependencyProperty.Register(nameof(ButtonImageDarkDisabledSource),
          typeof(ImageSource),
          typeof(CustomImageButton));

        public static readonly DependencyProperty ButtonImageLightSourceProperty = DependencyProperty.Register(nameof(ButtonImageLightSource),
            typeof(ImageSource),
            typeof(CustomImageButton));

        public static readonly DependencyProperty ButtonImageLightHoverSourceProperty = DependencyProperty.Register(nameof(ButtonImageLightHoverSource),
            typeof(ImageSource),
            typeof(CustomImageButton));

        public static readonly DependencyProperty ButtonImageLightDisabledSourceProperty = DependencyProperty.Register(nameof(ButtonImageLightDisabledSource),
          typeof(ImageSource),
          typeof(CustomImageButton));

        /// <summary>
        /// Defaults to true, so the light image set is used until a caller sets it to false.
        /// </summary>
        public static readonly DependencyProperty IsLightThemeProperty = DependencyProperty.Register(nameof(IsLightTheme),
            typeof(bool),
            typeof(CustomImageButton),
            new PropertyMetadata(true));

        /// <summary>
        /// Only LEFT is tested in OnPropertyChanged; every other value places the image in column 1
        /// after the text.
        /// </summary>
        public static readonly DependencyProperty ImagePositionProperty = DependencyProperty.Register(nameof(ImagePosition),
            typeof(CustomButtonImagePosition),
            typeof(CustomImageButton),
            new PropertyMetadata(CustomButtonImagePosition.LEFT));

        /// <summary>
        /// Both image dimensions default to 12.0; no code in this class reads them, so any use of
        /// them comes from the XAML bindings.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(nameof(ImageHeight),
            typeof(double),
            typeof(CustomImageButton),
            new PropertyMetadata(12.0));

        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth),
            typeof(double),
            typeof(CustomImageButton),
            new PropertyMetadata(12.0));

        /// <summary>
        /// Runs on mouse release together with ClickedCommandParameter; a null command makes the
        /// click do nothing.
        /// </summary>
        public static readonly DependencyProperty ClickedCommandProperty = DependencyProperty.Register(nameof(ClickedCommand),
            typeof(ICommand),
            typeof(CustomImageButton));

        public static readonly DependencyProperty ClickedCommandParameterProperty = DependencyProperty.Register(nameof(ClickedCommandParameter),
           typeof(object),
           typeof(CustomImageButton));

        /// <summary>
        /// Defaults to true; changing it toggles mainGrid.IsEnabled and swaps between the normal
        /// and disabled looks.
        /// </summary>
        public static readonly DependencyProperty ButtonEnabledProperty =
            DependencyProperty.Register(nameof(ButtonEnabled), typeof(bool), typeof(CustomImageButton), new PropertyMetadata(true));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public Brush ButtonTextColor
        {
            get { return (Brush)GetValue(ButtonTextColorProperty); }
            set { SetValue(ButtonTextColorProperty, value); }
        }

        public Brush ButtonTextHoverColor
        {
            get { return (Brush)GetValue(ButtonTextHoverColorProperty); }
            set { SetValue(ButtonTextHoverColorProperty, value); }
        }

        public ImageSource ButtonImageDarkSource
        {
            get { return (ImageSource)GetValue(ButtonImageDarkSourceProperty); }
            set { SetValue(ButtonImageDarkSourceProperty, value); }
        }

        public ImageSource ButtonImageDarkHoverSource
        {
            get { return (ImageSource)GetValue(ButtonImageDarkHoverSourceProperty); }
            set { SetValue(ButtonImageDarkHoverSourceProperty, value); }
        }

        public ImageSource ButtonImageDarkDisabledSource
        {
            get { return (ImageSource)GetValue(ButtonImageDarkDisabledSourceProperty); }
            set { SetValue(ButtonImageDarkDisabledSourceProperty, value); }
        }

        public ImageSource ButtonImageLightSource
        {
            get { return (ImageSource)GetValue(ButtonImageLightSourceProperty); }
            set { SetValue(ButtonImageLightSourceProperty, value); }
        }

        public ImageSource ButtonImageLightHoverSource
        {
            get { return (ImageSource)GetValue(ButtonImageLightHoverSourceProperty); }
            set { SetValue(ButtonImageLightHoverSourceProperty, value); }
        }

        public ImageSource ButtonImageLightDisabledSource
        {
            get { return (ImageSource)GetValue(ButtonImageLightDisabledSourceProperty); }
            set { SetValue(ButtonImageLightDisabledSourceProperty, value); }
        }

        public bool IsLightTheme
        {
            get { return (bool)GetValue(IsLightThemeProperty); }
            set { SetValue(IsLightThemeProperty, value); }
        }

        public CustomButtonImagePosition ImagePosition
        {
            get { return (CustomButtonImagePosition)GetValue(ImagePositionProperty); }
            set { SetValue(ImagePositionProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public ICommand ClickedCommand
        {
            get { return (ICommand)GetValue(ClickedCommandProperty); }
            set { SetValue(ClickedCommandProperty, value); }
        }

        public object ClickedCommandParameter
        {
            get { return GetValue(ClickedCommandParameterProperty); }
            set { SetValue(ClickedCommandParameterProperty, value); }
        }

        public bool ButtonEnabled
        {
            get { return (bool)GetValue(ButtonEnabledProperty); }
            set { SetValue(ButtonEnabledProperty, value); }
        }

        public Brush ButtonDisabledTextColor
        {
            get { return (Brush)GetValue(ButtonDisabledTextColorProperty); }
            set { SetValue(ButtonDisabledTextColorProperty, value); }
        }

        public CustomImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The property is matched by its Name string, and each branch returns, so one change
        /// triggers at most one reaction. Properties not listed here, such as the hover and
        /// disabled brushes or images, are only read the next time a state method runs.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A theme switch picks the other image set at once by reapplying the normal look.
            if (e.Property.Name == nameof(IsLightTheme))
            {
                SetOriginalState();
                return;
            }
            // Until ButtonTextColor is assigned, _originalTextColor stays null, so the normal look
            // shows whatever Foreground the style or inheritance supplies rather than the black
            // metadata default.
            if (e.Property.Name == nameof(ButtonTextColor))
            {
                // because we change foreground in some states (mouse enter & mouse leave) we have to store original text color passed
                _originalTextColor = ButtonTextColor;
                SetOriginalState();
                return;
            }

            // Only the two normal images trigger an immediate refresh, because they are what the
            // normal look displays.
            if (e.Property.Name == nameof(ButtonImageLightSource) || e.Property.Name == nameof(ButtonImageDarkSource))
            {
                SetOriginalState();
                return;
            }

            // The grid is rebuilt to hold exactly these two elements, so anything else placed in
            // mainGrid is dropped on a position change.
            if (e.Property.Name == nameof(ImagePosition))
            {
                mainGrid.Children.Clear();
                mainGrid.Children.Add(buttonImage);
                mainGrid.Children.Add(buttonTextBlock);
                // For LEFT the image takes column 0 and the text column 1; for any other value the
                // columns swap.
                Grid.SetColumn(buttonImage, ImagePosition == CustomButtonImagePosition.LEFT ? 0 : 1);
                Grid.SetColumn(buttonTextBlock, ImagePosition == CustomButtonImagePosition.LEFT ? 1 : 0);
                // For LEFT the image gets a 15 unit right margin that separates it from the text
                // that follows; otherwise it keeps only the 5 unit left margin that separates it
                // from the text before it.
                buttonImage.Margin = ImagePosition == CustomButtonImagePosition.LEFT ? new Thickness(5, 0, 15, 0) : new Thickness(5, 0, 0, 0);
                return;
            }

            if (e.Property.Name == nameof(ButtonEnabled))
            {
                // Disabling the grid also stops WPF mouse input from reaching it and its children.
                mainGrid.IsEnabled = ButtonEnabled;
                if (ButtonEnabled)
                {
                    SetOriginalState();
                    return;
                }

                // Reached only when ButtonEnabled has just become false.
                SetDisabledState();
            }
        }

        private void MainGridMouseEnter(object sender, MouseEventArgs e)
        {
            SetHoverState();
        }

        /// <summary>
        /// Leaving always restores the normal look, which also discards the hover brush set by
        /// SetHoverState.
        /// </summary>
        private void MainGridMouseLeave(object sender, MouseEventArgs e)
        {
            SetOriginalState();
        }

        /// <summary>
        /// Any released mouse button triggers this, since e.ChangedButton is not checked.
        /// </summary>
        private void MainGridMouseUp(object sender, MouseButtonEventArgs e)
        {
            // CanExecute is asked with the same parameter that Execute then receives, so a command
            // that refuses the parameter is skipped without error.
            if (ClickedCommand != null && ClickedCommand.CanExecute(ClickedCommandParameter))
                ClickedCommand.Execute(ClickedCommandParameter);
        }

        /// <summary>
        /// Builds the resting look: the normal image of the current theme, and either the cached
        /// text brush or a cleared local Foreground.
        /// </summary>
        private void SetOriginalState()
        {
            buttonImage.Source = IsLightTheme ? ButtonImageLightSource : ButtonImageDarkSource;
            // ClearValue removes the local value rather than assigning null, so the text falls
            // back to the style or inherited brush.
            if (_originalTextColor == null)
                buttonTextBlock.ClearValue(TextBlock.ForegroundProperty);
            else
                buttonTextBlock.Foreground = _originalTextColor;
        }

        private void SetHoverState()
        {
            var hoverSource = IsLightTheme ? ButtonImageLightHoverSource : ButtonImageDarkHoverSource;
            // For example, with IsLightTheme true and ButtonImageLightHoverSource null, the image
            // stays ButtonImageLightSource while only the text colour changes.
            if (hoverSource == null)
            {
                buttonImage.Source = IsLightTheme ? ButtonImageLightSource : ButtonImageDarkSource;
            }
            else
            {
                buttonImage.Source = hoverSource;
            }

            // The hover brush replaces the text colour unconditionally; SetOriginalState later
            // restores it from _originalTextColor.
            buttonTextBlock.Foreground = ButtonTextHoverColor;
        }

        private void SetDisabledState()
        {
            var disabledSource = IsLightTheme ? ButtonImageLightDisabledSource : ButtonImageDarkDisabledSource;
            // Same fallback as hover: with no disabled image for the current theme, the normal
            // image stays and only the text turns ButtonDisabledTextColor.
            if (disabledSource == null)
            {
                buttonImage.Source = IsLightTheme
                    ? ButtonImageLightSource
                    : ButtonImageDarkSource;
            }
            else
            {
                buttonImage.Source = disabledSource;
            }

            buttonTextBlock.Foreground = ButtonDisabledTextColor;
        }
    }
}
