/*
 * Names four account settings: time zone, date format, time format and day start.
 */
namespace Garlelio.Shared.Enums
{
    public enum AccountSettingField
    {
        TimeZone,
        DateFormat,
        TimeFormat,
        DayStart
    }
}
