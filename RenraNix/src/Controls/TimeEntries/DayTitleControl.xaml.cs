/*
 * Shows a day's title in upper case and its total time in two text blocks, refreshing both
 * whenever the DayEntry dependency property is assigned.
 */
using Garlelio.Shared.Model;

using System.Windows;
using System.Windows.Controls;

namespace RenraNix.Controls.TimeEntries
{
    /// <summary>
    /// Interaction logic for DayTitleControl.xaml
    /// </summary>
    public partial class DayTitleControl : System.Windows.Controls.Border
    {
        /// <summary>
        /// Registered without metadata, so the default is null and changes are handled in the
        /// OnPropertyChanged override rather than in a callback.
        /// </summary>
        public static readonly DependencyProperty DayEntryProperty = DependencyProperty.Register(
            nameof(DayEntry), typeof(DayEntry), typeof(DayTitleControl));

        public DayEntry DayEntry
        {
            get { return (DayEntry)GetValue(DayEntryProperty); }
            set { SetValue(DayEntryProperty, value); }
        }

        public DayTitleControl()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == nameof(DayEntry))
            {
                // A null Title clears the text block, and ToUpper without arguments uses the
                // current culture.
                titleTextBlock.Text = DayEntry.Title?.ToUpper();
                totalTimeTextBlock.Text = DayEntry.DisplaySpan;
            }
        }
    }
}
