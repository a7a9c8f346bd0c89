/*
 * Shows a period's upper-cased title and total time. For periods flagged as not synchronized, it
 * also shows an icon whose glyph and brush come from application resources. Through IThemeAware, a
 * theme change reloads the drop shadow color from the resources.
 */
using RenraNix.Helpers;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.Interfaces;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace RenraNix.Controls.TimeEntries
{
    /// <summary>
    /// Interaction logic for PeriodTitleControl.xaml
    /// </summary>
    public partial class PeriodTitleControl : System.Windows.Controls.Border, IThemeAware
    {
        public static readonly DependencyProperty PeriodEntryProperty = DependencyProperty.Register(
            nameof(PeriodEntry), typeof(PeriodEntry), typeof(PeriodTitleControl));

        public PeriodEntry PeriodEntry
        {
            get { return (PeriodEntry)GetValue(PeriodEntryProperty); }
            set { SetValue(PeriodEntryProperty, value); }
        }

        public PeriodTitleControl()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == nameof(PeriodEntry))
            {
                titleTextBlock.Text = PeriodEntry.title?.ToUpper();
                totalTimeTextBlock.Text = PeriodEntry.DisplaySpan;

                // Only the unsynchronized case touches the icon, so otherwise it keeps whatever
                // state the XAML or an earlier assignment left it in.
                if (PeriodEntry.IsNotSynchronizedPeriod)
                {
                    iconTextBlock.Text = ResourcesHelper.GetResource<string>("NotSynchronizedGlyph")?.ToUpper();
                    iconTextBlock.Foreground = ResourcesHelper.GetResource<Brush>("FavoriteStartCheckedColor");
                    iconTextBlock.Visibility = Visibility.Visible;
                }
            }
        }

        public void ThemeChanged(string theme)
        {
            // Does nothing unless the control's Effect is a DropShadowEffect. The theme argument
            // is not read, because the color comes from whichever resources are current.
            if (Effect is not DropShadowEffect dropShadowEffect)
            {
                return;
            }

            dropShadowEffect.Color = ResourcesHelper.GetResource<Color>("DropShadowEffectColor");
        }
    }
}
