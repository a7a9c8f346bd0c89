/*
 * Draws a user avatar as an image, or as initials on a colored background when no usable image
 * exists. Changes to the image, URL, names, initials or color run UpdateAvatar, while changes to
 * size and shape run UpdateClipAndSize, which sizes the container grid, sets the corner radii and
 * picks the initials font size. UpdateAvatar either shows the image or hands off to ShowFallback,
 * which also runs if a bitmap loaded from a URL later fails to download or decode. While the
 * control is loaded it listens to the theme handler, so the initials background follows the light
 * or dark theme.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.Helpers;

namespace RenraNix.Controls
{
    public partial class AvatarControl : UserControl
    {
        public AvatarControl()
        {
            InitializeComponent();
            // Loaded and Unloaded limit the theme subscription to the time the control sits in the
            // visual tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += (s, e) => UpdateClipAndSize();
            
            // Renders once with default values before any binding applies; both calls run again on
            // Loaded, when more size information may be known.
            UpdateClipAndSize();
            UpdateAvatar();
        }

        /// <summary>
        /// ImageSource takes priority in UpdateAvatar, and ImageUrl is only read when this is null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(AvatarControl),
                new PropertyMetadata(null, OnAvatarPropertyChanged));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty ImageUrlProperty =
            DependencyProperty.Register("ImageUrl", typeof(string), typeof(AvatarControl),
                new PropertyMetadata(null, OnAvatarPropertyChanged));

        public string ImageUrl
        {
            get => (string)GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }

        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(AvatarControl),
                new PropertyMetadata(null, OnAvatarPropertyChanged));

        public string UserName
        {
            get => (string)GetValue(UserNameProperty);
            set => SetValue(UserNameProperty, value);
        }

        public static readonly DependencyProperty UserEmailProperty =
            DependencyProperty.Register("UserEmail", typeof(string), typeof(AvatarControl),
                new PropertyMetadata(null, OnAvatarPropertyChanged));

        public string UserEmail
        {
            get => (string)GetValue(UserEmailProperty);
            set => SetValue(UserEmailProperty, value);
        }

        /// <summary>
        /// Non-blank initials here override the initials derived from UserName and UserEmail.
        /// </summary>
        public static readonly DependencyProperty InitialsProperty =
            DependencyProperty.Register("Initials", typeof(string), typeof(AvatarControl),
                new PropertyMetadata(null, OnAvatarPropertyChanged));

        public string Initials
        {
            get => (string)GetValue(InitialsProperty);
            set => SetValue(InitialsProperty, value);
        }

        /// <summary>
        /// A positive value wins in GetEffectiveSize; zero or less falls back to Width, then
        /// ActualWidth, then 30.
        /// </summary>
        public static readonly DependencyProperty AvatarSizeProperty =
            DependencyProperty.Register("AvatarSize", typeof(double), typeof(AvatarControl),
                new PropertyMetadata(30.0, OnSizeOrShapePropertyChanged));

        public double AvatarSize
        {
            get => (double)GetValue(AvatarSizeProperty);
            set => SetValue(AvatarSizeProperty, value);
        }

        /// <summary>
        /// When true, CornerRadius is ignored and the radius becomes half the effective size.
        /// </summary>
        public static readonly DependencyProperty IsCircularProperty =
            DependencyProperty.Register("IsCircular", typeof(bool), typeof(AvatarControl),
                new PropertyMetadata(false, OnSizeOrShapePropertyChanged));

        public bool IsCircular
        {
            get => (bool)GetValue(IsCircularProperty);
            set => SetValue(IsCircularProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AvatarControl),
                new PropertyMetadata(new CornerRadius(4), OnSizeOrShapePropertyChanged));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Auto derives the color from the shown initials; any other value is used as given.
        /// </summary>
        public static readonly DependencyProperty AvatarColorProperty =
            DependencyProperty.Register("AvatarColor", typeof(AvatarColor), typeof(AvatarControl),
                new PropertyMetadata(AvatarColor.Auto, OnAvatarPropertyChanged));

        public AvatarColor AvatarColor
        {
            get => (AvatarColor)GetValue(AvatarColorProperty);
            set => SetValue(AvatarColorProperty, value);
        }

        /// <summary>
        /// The default of 0, or any value not above 0, makes the font size scale with the effective
        /// size.
        /// </summary>
        public static readonly DependencyProperty AvatarFontSizeProperty =
            DependencyProperty.Register("AvatarFontSize", typeof(double), typeof(AvatarControl),
                new PropertyMetadata(0.0, OnSizeOrShapePropertyChanged));

        public double AvatarFontSize
        {
            get => (double)GetValue(AvatarFontSizeProperty);
            set => SetValue(AvatarFontSizeProperty, value);
        }

        private static void OnAvatarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AvatarControl control)
            {
                control.UpdateAvatar();
            }
        }

        private static void OnSizeOrShapePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AvatarControl control)
            {
                control.UpdateClipAndSize();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no provider or no handler nothing is subscribed; removing before adding
                // keeps a repeated Loaded from attaching the handler twice, and any exception is
                // swallowed so the avatar still renders below.
                var themeService = App.ServiceProvider?.GetService<IThemeHandler>();
                if (themeService != null)
                {
                    themeService.ThemeHasChanged -= OnThemeChanged;
                    themeService.ThemeHasChanged += OnThemeChanged;
                }
            }
            catch
            {
                // Ignored
            }
            
            // Runs again here because, when AvatarSize is not positive, the size can now come from
            // Width or ActualWidth.
            UpdateClipAndSize();
            UpdateAvatar();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var themeService = App.ServiceProvider?.GetService<IThemeHandler>();
                if (themeService != null)
                {
                    // Detaching drops the handler's reference to this control, so theme changes
                    // stop re-rendering it while it is unloaded.
                    themeService.ThemeHasChanged -= OnThemeChanged;
                }
            }
            catch
            {
                // Ignored
            }
        }

        private void OnThemeChanged(string newTheme)
        {
            // Queues the refresh on the control's dispatcher instead of running it inline, because
            // UpdateAvatar changes UI elements.
            Dispatcher.InvokeAsync(() => UpdateAvatar());
        }

        /// <summary>
        /// Checks in order: positive AvatarSize, a set positive Width (NaN means unset), positive
        /// ActualWidth, then 30; e.g. AvatarSize 0, Width NaN and ActualWidth 48 give 48.
        /// </summary>
        private double GetEffectiveSize()
        {
            if (AvatarSize > 0)
                return AvatarSize;
            
            if (!double.IsNaN(Width) && Width > 0)
                return Width;
            
            if (ActualWidth > 0)
                return ActualWidth;
            
            return 30.0;
        }

        private void UpdateClipAndSize()
        {
            // Named elements may not exist yet, as when a property callback fires during
            // initialization, so nothing is sized until they do.
            if (ContainerGrid == null || InitialsBorder == null || InitialsTextBlock == null || ImageBorder == null)
                return;

            double effectiveSize = GetEffectiveSize();
            ContainerGrid.Width = effectiveSize;
            ContainerGrid.Height = effectiveSize;

            CornerRadius effectiveRadius;
            if (IsCircular)
            {
                // A size of 40 gives a radius of 20 on every corner, which makes a circle.
                double radius = effectiveSize / 2.0;
                effectiveRadius = new CornerRadius(radius);
            }
            else
            {
                effectiveRadius = CornerRadius;
            }

            // Apply appropriate corner radius to both the initials border and image border for consistency
            InitialsBorder.CornerRadius = effectiveRadius;
            ImageBorder.CornerRadius = effectiveRadius;

            // Update font size if provided explicitly, otherwise scale default font size proportionate to total size
            if (AvatarFontSize > 0)
            {
                InitialsTextBlock.FontSize = AvatarFontSize;
            }
            else
            {
                // Default scaled font size: approx 38% of the size, minimum 10
                InitialsTextBlock.FontSize = Math.Max(10.0, Math.Round(effectiveSize * 0.38));
            }
        }

        private void UpdateAvatar()
        {
            if (ImageBorder == null || InitialsBorder == null || InitialsTextBlock == null || AvatarImageBrush == null)
                return;

            bool hasImage = false;

            if (ImageSource != null)
            {
                // A BitmapImage whose URI contains NoUser.png in any letter case counts as no
                // image, so initials are shown instead.
                if (ImageSource is BitmapImage bmp && bmp.UriSource != null && bmp.UriSource.OriginalString.Contains("NoUser.png", StringComparison.OrdinalIgnoreCase))
                {
                    hasImage = false;
                }
                else
                {
                    AvatarImageBrush.ImageSource = ImageSource;
                    hasImage = true;
                }
            }
            else if (!string.IsNullOrWhiteSpace(ImageUrl))
            {
                try
                {
                    // UriSource and CreateOptions must be set between BeginInit and EndInit; the
                    // URI may be relative or absolute.
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(ImageUrl, UriKind.RelativeOrAbsolute);
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bitmap.EndInit();

                    // A remote image can finish loading after this method returns, so these
                    // handlers switch to initials once a download or decode fails.
                    bitmap.DownloadFailed += (s, e) => ShowFallback();
                    bitmap.DecodeFailed += (s, e) => ShowFallback();

                    AvatarImageBrush.ImageSource = bitmap;
                    hasImage = true;
                }
                catch
                {
                    // A malformed URL throws from the Uri constructor or from EndInit, and
                    // initials are shown instead.
                    hasImage = false;
                }
            }

            if (hasImage)
            {
                ImageBorder.Visibility = Visibility.Visible;
                InitialsBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                ShowFallback();
            }
        }

        private void ShowFallback()
        {
            // Clearing the brush keeps a previous image from staying on the brush while initials
            // are shown.
            if (AvatarImageBrush != null)
                AvatarImageBrush.ImageSource = null;
            
            if (ImageBorder != null)
                ImageBorder.Visibility = Visibility.Collapsed;
            
            if (InitialsBorder != null)
                InitialsBorder.Visibility = Visibility.Visible;

            // Blank or whitespace Initials fall back to initials built from the name and email.
            string effectiveInitials = !string.IsNullOrWhiteSpace(Initials) 
                ? Initials 
                : AvatarHelper.GetInitials(UserName, UserEmail);

            if (InitialsTextBlock != null)
                InitialsTextBlock.Text = effectiveInitials;

            // The theme is read at render time, which is why OnThemeChanged re-runs UpdateAvatar.
            bool isLight = ViewModelBase.IsLightTheme;
            AvatarColor effectiveColor = AvatarColor != AvatarColor.Auto 
                ? AvatarColor 
                : AvatarHelper.GetAvatarColorFromInitials(effectiveInitials);

            if (InitialsBorder != null)
            {
                InitialsBorder.Background = AvatarHelper.GetBackgroundBrush(effectiveColor, isLight);
            }
        }
    }
}
