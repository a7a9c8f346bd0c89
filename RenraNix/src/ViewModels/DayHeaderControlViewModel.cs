/*
 * Immutable display data for a day header: the day's title and its formatted time span.
 */
namespace RenraNix.ViewModels
{
    public class DayHeaderControlViewModel
    {
        public DayHeaderControlViewModel(string title, string displaySpan)
        {
            Day = title;
            DayTimeSpan = displaySpan;
        }

        public string Day { get; }
        public string DayTimeSpan { get; }
    }
}
