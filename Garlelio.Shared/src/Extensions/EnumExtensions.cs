/*
 * Enum helpers that map application enums to strings and to one another: description texts,
 * language codes, time entry type names, timer and tracking modes, update banner visibility,
 * decimal duration formats and short log level tags. Each method is a stand-alone lookup with no
 * shared state.
 */
using System.ComponentModel;
using System.Globalization;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Extensions;

public static class EnumExtensions
{
    public static List<string> GetDescriptions(this Type type)
    {
        try
        {
            // Any failure, such as passing a type that is not an enum, returns an empty list.
            var names = Enum.GetNames(type);
            if (names is null)
            {
                return [];
            }

            var result = new List<string>();
            foreach (var name in names)
            {
                // Names without a DescriptionAttribute add nothing, so the list can be shorter
                // than the enum and its entries may not line up with the enum's values.
                var atts = type.GetField(name)
                    .GetCustomAttributes(typeof(DescriptionAttribute), true);

                foreach (DescriptionAttribute attr in atts)
                {
                    result.Add(attr.Description);
                }
            }

            return result;
        }
        catch
        {
            return [];
        }
    }

    public static string? GetLanguageCode(this Language language)
    {
        // AUTO takes the OS UI language when the dictionary lists it as a code; otherwise it uses
        // the English code.
        if (language == Language.AUTO)
        {
            var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return !ApplicationConstants.LanguageTwoLetterNameDictionary.ContainsValue(code) ? ApplicationConstants.LanguageTwoLetterNameDictionary[Language.ENG] : code;
        }

        // Values outside the enum also fall back to the English code.
        return Enum.IsDefined(typeof(Language), language)
                ? ApplicationConstants.LanguageTwoLetterNameDictionary[language]
                : ApplicationConstants.LanguageTwoLetterNameDictionary[Language.ENG];
    }

    public static string GetTimeEntryTypeByTimerType(this TimerType timerType, bool isBreakModeEnabled)
    {
        // Break timers give the "BREAK" type only when break mode is on; every other case is
        // recorded as "REGULAR".
        return timerType switch
        {
            TimerType.REGULAR => "REGULAR",
            TimerType.BREAK => isBreakModeEnabled ? "BREAK" : "REGULAR",
            TimerType.POMODORO_BREAK => isBreakModeEnabled ? "BREAK" : "REGULAR",
            _ => "REGULAR"
        };
    }

    public static TimerType GetTimerType(this TimeTrackingMode trackingMode)
    {
        return trackingMode switch
        {
            TimeTrackingMode.BREAK => TimerType.BREAK,
            _ => TimerType.REGULAR
        };
    }

    public static TimeTrackingMode GetTrackingMode(this TimerType timerType, bool isBreakModeEnabled)
    {
        // Non-regular timers become BREAK tracking only when break mode is on. In a round trip,
        // POMODORO_BREAK with break mode gives BREAK here, and GetTimerType then turns that into
        // TimerType.BREAK, not POMODORO_BREAK.
        return timerType switch
        {
            TimerType.REGULAR => TimeTrackingMode.TIMER,
            _ when isBreakModeEnabled => TimeTrackingMode.BREAK,
            _ => TimeTrackingMode.TIMER
        };
    }

    public static bool ShouldShowNewVersionAvailableBanner(this PendingUpdateStatus status)
    {
        // Returns true for every status except no updates and a download in progress.
        return status != PendingUpdateStatus.NO_UPDATES
            && status != PendingUpdateStatus.DOWNLOADING_IN_PROGRESS;
    }

    public static bool IsDecimal(this DurationFormat durationFormat)
    {
        return durationFormat == DurationFormat.DECIMAL_TRIMMED || durationFormat == DurationFormat.DECIMAL;
    }

    public static string GetLogLevelAbbreviation(this LogLevel logLevel)
    {
        // Critical is shown as "FTL", and values outside the enum fall back to "INF".
        return logLevel switch
        {
            LogLevel.Trace       => "TRC",
            LogLevel.Debug       => "DBG",
            LogLevel.Information => "INF",
            LogLevel.Warning     => "WRN",
            LogLevel.Error       => "ERR",
            LogLevel.Critical    => "FTL",
            LogLevel.None        => "NON",
            _                    => "INF",
        };
    }
}
