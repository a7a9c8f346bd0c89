/*
 * Builds a header whose DataContext is a new DayHeaderControlViewModel created from the given
 * title and display span.
 */
using RenraNix.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.Controls
{
    /// <summary>
    /// Interaction logic for DayHeaderControl.xaml
    /// </summary>
    public partial class DayHeaderControl : UserControl
    {
        public DayHeaderControl(string title, string displaySpan)
        {
            InitializeComponent();
            DataContext = new DayHeaderControlViewModel(title, displaySpan);
        }
    }
}
