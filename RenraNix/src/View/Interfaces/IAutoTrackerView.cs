/*
 * Declares two view calls: defining blackout days for the calendar and clearing column sorting.
 */
namespace RenraNix.View.Interfaces
{
    public interface IAutoTrackerView
    {
        void DefineBlackOutDaysForCalendar ();
        void ClearColumnSorting ();
    }
}
