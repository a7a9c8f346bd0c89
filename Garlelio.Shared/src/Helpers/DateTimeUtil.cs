/*
 * Static helpers for calendar dates, clock times and durations: parsing and checking time strings,
 * comparing DateTimes at a chosen precision, computing approval periods, summing and formatting
 * tracked durations, and moving local times out of time-zone gaps. Time strings are checked by
 * IsValidDateTimeString and the raw-string strippers. TryParseTime hands the text to a parser from
 * DateTimeParserFactory, and its hour, minute and second strings then go through
 * TryParseExactTimeSpan. Durations flow from GetTotalTimeFromTrackingItems into FormatTimeSpan.
 * The class holds no mutable state; its only outside resources are the NTP query in
 * GetNetworkUtcTime and the logger used on failures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Garlelio.Shared.DateTimeParser.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Helpers;

/// <summary>
/// DateTime helper class.
/// </summary>
public static class DateTimeUtil
{
	/// <summary>
	/// AM constant.
	/// </summary>
	public const string AM = "AM";

	/// <summary>
	/// PM constant.
	/// </summary>
	public const string PM = "PM";

	/// <summary>
	/// Gets the current UTC time.
	/// </summary>
	public static DateTime CurrentUtcTime => DateTime.UtcNow;

	/// <summary>
	/// Parses DateTime from string.
	/// </summary>
	/// <param name="dateTimeString">String.</param>
	/// <returns>Parsed DateTime.</returns>
	public static DateTime ParseAtDateTime(string dateTimeString)
	{
		// Null or empty input maps to DateTime.MinValue; any other text goes to DateTime.Parse
		// with the invariant culture, so unparseable text throws a FormatException rather than
		// returning a default.
		var result = string.IsNullOrEmpty(dateTimeString)
			? DateTime.MinValue
			: DateTime.Parse(dateTimeString, CultureInfo.InvariantCulture);

		return result;
	}

	/// <summary>
	/// Determines if two DateTimes are equal by days, months and years.
	/// Hours and Minutes are ignored.
	/// </summary>
	/// <param name="first">First DateTime.</param>
	/// <param name="second">Second DateTime.</param>
	/// <returns>True or false.</returns>
	public static bool DatesShortEqual(DateTime first, DateTime second)
	{
		// Compares only the calendar parts; time of day and DateTime.Kind are not considered, so a
		// UTC and a local value on the same date count as equal.
		return first.Year == second.Year && first.Month == second.Month && first.Day == second.Day;
	}

	/// <summary>
	/// Compares date and time without minutes.
	/// </summary>
	/// <param name="date1">First date.</param>
	/// <param name="date2">Second date.</param>
	/// <returns>True or false.</returns>
	public static bool EqualsByHourAndMinutes(this DateTime date1, DateTime date2)
	{
		// Comparing .Date strips the time of day; with the hour and minute checks below, seconds,
		// milliseconds and Kind are ignored. Example: 10:15:59 and 10:15:00 on the same day are
		// equal.
		if (date1.Date != date2.Date)
		{
			return false;
		}

		if (date1.Hour != date2.Hour)
		{
			return false;
		}

		if (date1.Minute != date2.Minute)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Compares date and time with second granularity.
	/// </summary>
	/// <param name="date1">First date.</param>
	/// <param name="date2">Second date.</param>
	/// <returns>True or false.</returns>
	public static bool EqualsByHourMinutesAndSeconds(DateTime? date1, DateTime? date2)
	{
		// Two nulls count as equal and exactly one null as unequal; after these three checks both
		// values are present, so the .Value reads below cannot throw.
		if (date1 == null && date2 == null)
		{
			return true;
		}

		if (date1 != null && date2 == null)
		{
			return false;
		}

		if (date1 == null && date2 != null)
		{
			return false;
		}

		if (date1.Value.Date != date2.Value.Date)
		{
			return false;
		}

		if (date1.Value.Hour != date2.Value.Hour)
		{
			return false;
		}

		if (date1.Value.Minute != date2.Value.Minute)
		{
			return false;
		}

		// Milliseconds are not compared, so 10:15:30.100 and 10:15:30.900 are equal.
		if (date1.Value.Second != date2.Value.Second)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Converts string to TimeSpan.
	/// </summary>
	/// <param name="hours">String.</param>
	/// <param name="minutes">String.</param>
	/// <param name="seconds">String.</param>
	/// <returns>TimeSpan.</returns>
	public static TimeSpan ConvertStringToTimeSpan(string hours, string minutes, string seconds)
	{
		try
		{
			// All three strings must parse as integers or the result stays zero; one bad part,
			// such as an empty seconds field, discards the other two.
			var hoursValid = int.TryParse(hours, out var hoursParsed);
			var minutesValid = int.TryParse(minutes, out var minutesParsed);
			var secondsValid = int.TryParse(seconds, out var secondsParsed);

			var result = TimeSpan.Zero;

			if (hoursValid && minutesValid && secondsValid)
			{
				// The constructor normalizes overflowing parts: hours "1", minutes "90", seconds
				// "0" gives 02:30:00. Negative parts are accepted; only a total outside the
				// TimeSpan range throws, which the catch turns into zero.
				result = new TimeSpan(hoursParsed, minutesParsed, secondsParsed);
			}

			return result;
		}
		catch
		{
			return TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Gets today total time span.
	/// </summary>
	/// <param name="timeEntries">List of time entries.</param>
	/// <param name="now">Now.</param>
	/// <param name="includeRunningEntry">Include running entry.</param>
	/// <returns>Total time spent.</returns>
	public static TimeSpan GetTodayTotalTimeSpan(
		List<TimeEntry> timeEntries,
		DateTime now,
		bool includeRunningEntry = false)
	{
		var todayTotal = TimeSpan.Zero;

		IEnumerable<TimeEntry> todayFinishedEntries = null;

		// When true, entries with no end are counted as well. Both queries match entries only by
		// the calendar date of their start, so an entry that began yesterday and ran past midnight
		// does not count toward today.
		if (includeRunningEntry)
		{
			todayFinishedEntries =
				from entry in timeEntries
				where entry.timeInterval != null && entry.timeInterval.start.Date == now.Date
				select entry;
		}
		else
		{
			todayFinishedEntries =
				from entry in timeEntries
				where entry.timeInterval != null && entry.timeInterval.end != null
				                                 && entry.timeInterval.start.Date == now.Date
				select entry;
		}

		// The query is deferred and runs here; a null timeEntries list throws
		// ArgumentNullException at this point.
		foreach (var entry in todayFinishedEntries)
		{
			todayTotal += entry.GetDuration();
		}

		return todayTotal;
	}

	/// <summary>
	/// Parses DateTime from string with specified format.
	/// </summary>
	/// <param name="dateTimeString">String to parse.</param>
	/// <param name="dateFormat">Format of the DateTime.</param>
	/// <returns>DateTime.</returns>
	public static DateTime? ParseDateTime(string dateTimeString, string dateFormat = "yyyy-MM-dd")
	{
		DateTime? parsedDateTime;

		if (string.IsNullOrWhiteSpace(dateTimeString))
		{
			return null;
		}
		
		try
		{
			// A null format provider makes ParseExact use the current culture, and the text must
			// match dateFormat exactly; a FormatException or any other error yields null.
			parsedDateTime = DateTime.ParseExact(dateTimeString, dateFormat, null);
		}
		catch
		{
			parsedDateTime = null;
		}
		
		return parsedDateTime;
	}
	
	/// <summary>
	/// Maps DayOfWeek to a Monday-first numbering: Monday is 1 through Saturday 6, and Sunday,
	/// which is 0 in DayOfWeek, becomes 7. The weekly approval period compares days by these
	/// numbers.
	/// </summary>
	public static int GetDayOfTheWeekOrdinal(DayOfWeek dayOfWeek)
	{
		if ((int)dayOfWeek == 0)
		{
			return 7;
		}
		else
		{
			return (int)dayOfWeek;
		}
	}

	/// <summary>
	/// Matches the input case-insensitively against the English DayOfWeek names, so "friday" gives
	/// Friday; blank or unmatched text, including numeric strings, falls back to Monday.
	/// </summary>
	public static DayOfWeek GetDayOfTheWeekFromString(string dayOfTheWeekAsString)
	{
		if (string.IsNullOrWhiteSpace(dayOfTheWeekAsString))
		{
			return DayOfWeek.Monday;  // In .Net 1 represents Monday
		}
		
		foreach (var day in Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>())
		{
			if (day.ToString().Equals(dayOfTheWeekAsString, StringComparison.OrdinalIgnoreCase))
			{
				return day;
			}
		}
		
		return DayOfWeek.Monday;  // In .Net DayOfWeek.Monday represents Monday
	}

	/// <summary>
	/// Returns seven days starting at startDay and wrapping from Saturday to Sunday. Example:
	/// Friday gives Friday, Saturday, Sunday, Monday, Tuesday, Wednesday, Thursday.
	/// </summary>
	public static List<DayOfWeek> GetListOfWeekDays(DayOfWeek startDay)
	{
		var weekDaysList = new List<DayOfWeek>();
		
		weekDaysList.Add(startDay);

		var currentWeekDayOrdinal = (int)startDay;
		
		for (var i = 0; i < 6; i++)
		{
			// After Saturday (6) the counter is set to -1, so the pre-increment below yields 0,
			// which is Sunday.
			if (currentWeekDayOrdinal + 1 > 6)
			{
				currentWeekDayOrdinal = -1;
			}

			weekDaysList.Add((DayOfWeek)(++currentWeekDayOrdinal));
		}
		
		return weekDaysList;
	}
    
	/// <summary>
	/// Gets the start and end date of the period for which the approval will be made. Modifies periodStart and periodEnd.
	/// </summary>
	/// <param name="entryStartDate">DateTime of the entry start date.</param>
	/// <param name="approvalPeriod">Approval period.</param>
	/// <param name="user">Current user.</param>
	/// <param name="periodStart">Start of period.</param>
	/// <param name="periodEnd">End of period.</param>
	public static void GetPeriodStartAndEndDate(DateTime entryStartDate, 
		ApprovalPeriod approvalPeriod, User user, out DateTime periodStart, out DateTime periodEnd)
	{
		switch (approvalPeriod)
		{
			case ApprovalPeriod.WEEKLY:
			{
				// .Net start week on Sunday and ends on Saturday
				// Get the days ordinal numbers and use them to calculate the distance from current date to weekStart.

				var currentDayOrdinal = 1;  // Monday

				// The weekStart string is lower-cased and passed through FirstLetterToUpper before
				// Enum.TryParse, which is case-sensitive in this overload; a missing user or
				// settings, or text that does not parse, keeps Monday.
				if (user != null && user.settings != null && Enum.TryParse(typeof(DayOfWeek),
						user.settings.weekStart.ToLower().FirstLetterToUpper(),
						out var currentDayParsed))
				{
					if (currentDayParsed is DayOfWeek currentDay)
					{
						currentDayOrdinal = GetDayOfTheWeekOrdinal(currentDay);
					}
				}

				// DayOfWeek == Sunday - ordinal number 0 (7 for us)
				// DayOfWeek == Monday - ordinal number 1 (same as in .Net)
				// DayOfWeek == Tuesday - ordinal number 2 (same as in .Net)
				// DayOfWeek == Wednesday - ordinal number 3 (same as in .Net)
				// DayOfWeek == Thursday - ordinal number 4 (same as in .Net)
				// DayOfWeek == Friday - ordinal number 5 (same as in .Net
				// DayOfWeek == Saturday - ordinal number 6 (same as in .Net)

				var entryStartDateTypeDayOrdinal = GetDayOfTheWeekOrdinal(entryStartDate.DayOfWeek);
				
				// The period start is placed on or before the entry day. With a Monday start (1),
				// a Wednesday entry (3) moves back 2 days to Monday. With a Sunday start (7), a
				// Wednesday entry moves forward 4 days and back 7, landing on the preceding
				// Sunday.
				DateTime periodStartDate;

				// Get the date of the period start.
				if (currentDayOrdinal == entryStartDateTypeDayOrdinal)
				{
					periodStartDate = entryStartDate;
				}
				else if (currentDayOrdinal < entryStartDateTypeDayOrdinal)
				{
					periodStartDate = entryStartDate.AddDays(-(entryStartDateTypeDayOrdinal - currentDayOrdinal));
				}
				else
				{
					periodStartDate = entryStartDate.AddDays(currentDayOrdinal - entryStartDateTypeDayOrdinal).AddDays(-7);
				}

				// The end is taken from the start plus seven days minus one second and then set to
				// 23:59:59 of that day; the start is truncated to midnight below, dropping the
				// entry's time of day.
				var periodEndDate = periodStartDate.AddDays(7).AddSeconds(-1);

				periodStart = new DateTime(periodStartDate.Year, periodStartDate.Month, periodStartDate.Day, 0, 0, 0);
				periodEnd = new DateTime(periodEndDate.Year, periodEndDate.Month, periodEndDate.Day, 23, 59, 59);
				
				break;
			}
			case ApprovalPeriod.SEMI_MONTHLY:
			{
				// 01-15 or 16-end of the month
				
				if (entryStartDate.Day <= 15)
				{
					// 1 - 15
					periodStart = new DateTime(entryStartDate.Year, entryStartDate.Month, 1, 0, 0, 0);
					// Days 1 to 15 form the first half whatever the month's length.
					periodEnd = new DateTime(entryStartDate.Year, entryStartDate.Month, 15, 23, 59, 59);
				}
				else
				{
					// 16 - end of the month.
					periodStart = new DateTime(entryStartDate.Year, entryStartDate.Month, 16, 0, 0, 0);
					// The second half runs to the month's last day from DaysInMonth, for example
					// the 16th to the 28th in a 28-day February.
					periodEnd = new DateTime(entryStartDate.Year, entryStartDate.Month,
						DateTime.DaysInMonth(entryStartDate.Year, entryStartDate.Month), 23, 59, 59);
				}

				break;
			}
			// Any value other than WEEKLY and SEMI_MONTHLY uses the whole calendar month.
			default:
			{
				// From the first to the last day of the month.
				
				periodStart = new DateTime(entryStartDate.Year, entryStartDate.Month, 1, 0, 0, 0);
				periodEnd = new DateTime(entryStartDate.Year, entryStartDate.Month,
					DateTime.DaysInMonth(entryStartDate.Year, entryStartDate.Month), 23, 59, 59);
				
				break;
			}
		}
	}

	/// <summary>
	/// Gets total time duration from tracking items in formatted string.
	/// Note: the DurationFormat instance is as a source of the format, no other values from it are taken into consideration.
	/// </summary>
	/// <param name="trackingItems">List of tracking items.</param>
	/// <param name="durationFormat">Duration format.</param>
	/// <param name="numberFormat">Number format string.</param>
	/// <param name="minuteAbbreviation">Minute abbreviation.</param>
	/// <param name="secondAbbreviation">Second abbreviation.</param>
	/// <param name="zeroTimeString">Zero time string.</param>
	/// <returns>Time duration as formatted string.</returns>
	public static string GetDayTotalForTrackingItemsAsFormattedString(this IList<TrackingItem> trackingItems, 
		DurationFormat durationFormat, string numberFormat, string minuteAbbreviation, string secondAbbreviation, string zeroTimeString = "-")
	{
		try
		{
			var totalTimeSpan = GetTotalTimeFromTrackingItems(trackingItems);
			
			// A null zeroTimeString turns off this shortcut, so a zero total is formatted like any
			// other value.
			if (zeroTimeString != null && totalTimeSpan == TimeSpan.Zero)
			{
				return zeroTimeString;
			}
			
			var trimmedFormat = durationFormat.ConvertToTrimmedFormat();
			
			// A space delimiter, "h" for hours and showZeroTime false are fixed here, so zero
			// leading parts are left out of the result.
			var formatted = FormatTimeSpan(totalTimeSpan, trimmedFormat, 
				numberFormat, " ", "h", minuteAbbreviation, secondAbbreviation, false);

			return formatted;
		}
		catch (System.Exception exception)
		{
			// Any failure is logged and the zero string returned, which is null when the caller
			// passed null.
			GarlelioLogger.AddError(exception, null);
			return zeroTimeString;
		}
	}

	/// <summary>
	/// Gets total time from tracking items.
	/// </summary>
	/// <param name="trackingItems">Tracking items.</param>
	/// <returns>Total time as TimeSpan object.</returns>
	public static TimeSpan GetTotalTimeFromTrackingItems(IEnumerable<TrackingItem> trackingItems)
	{
		// Seconds are summed as doubles; a null collection gives a null sum, which becomes zero
		// below, and an empty one gives zero directly.
		var totalTime = trackingItems?.Sum(i => i.TotalTime.TotalSeconds);
		
		return TimeSpan.FromSeconds(totalTime ?? 0);
	}
	
	/// <summary>
	/// Formats TimeSpan object to string.
	/// </summary>
	/// <param name="timeSpan">TimeSpan object.</param>
	/// <param name="format">DurationFormat object.</param>
	/// <param name="numberFormat">Number format</param>
	/// <param name="delimiter">Delimiter.</param>
	/// <param name="hourAbbreviation">Hour abbreviation.</param>
	/// <param name="minuteAbbreviation">Minute abbreviation.</param>
	/// <param name="secondAbbreviation">Second abbreviation.</param>
	/// <returns>Formatted TimeSpan in a string.</returns>
	public static string FormatTimeSpan
		(
			this TimeSpan timeSpan, DurationFormat format, 
			string numberFormat, string delimiter = ":", 
			string hourAbbreviation = "", string minuteAbbreviation = "", string secondAbbreviation = "",
			bool showZeroTime = true)
	{
		// Compact formats show no seconds, so leftover seconds round the minutes up. Example:
		// 0:59:10 becomes new TimeSpan(0, 60, 10), which the constructor normalizes to 1:00:10,
		// shown as 1:00 with a colon delimiter.
		if (format == DurationFormat.COMPACT || format == DurationFormat.COMPACT_TRIMMED)
		{
			if (timeSpan.Seconds > 0)
			{
				timeSpan = new TimeSpan((int)timeSpan.TotalHours, timeSpan.Minutes + 1, timeSpan.Seconds);
			}
		}
		
		// TotalHours cast to int keeps whole days as hours, so 1 day 2 hours shows as 26; it is
		// read after the rounding above so a carry into the next hour is included.
		var hours = (int)timeSpan.TotalHours;
		var formatted = string.Empty;

		switch (format)
		{
			case DurationFormat.FULL:
			{
				// With showZeroTime false, seconds are always shown and minutes and hours are
				// prepended only when nonzero. Example: 0:03:07 with a colon delimiter and no
				// abbreviations gives 03:07.
				if (showZeroTime)
				{
					formatted = $"{hours:D2}{hourAbbreviation}{delimiter}{timeSpan.Minutes:D2}{minuteAbbreviation}{delimiter}{timeSpan.Seconds:D2}{secondAbbreviation}";
				}
				else
				{
					formatted = $"{timeSpan.Seconds:D2}{secondAbbreviation}";
					
					if (timeSpan.Minutes > 0)
					{
						formatted = formatted.Insert(0, $"{timeSpan.Minutes:D2}{minuteAbbreviation}{delimiter}");
					}
					
					if (hours > 0)
					{
						formatted = formatted.Insert(0, $"{hours:D2}{hourAbbreviation}{delimiter}");
					}
				}

				break;
			}
			case DurationFormat.FULL_TRIMMED:
			{
				if (showZeroTime)
				{
					// D1 sets a minimum of one digit, so parts carry no leading zeros: 1:05:07
					// shows as 1:5:7.
					formatted = $"{hours:D1}{hourAbbreviation}{delimiter}{timeSpan.Minutes:D1}{minuteAbbreviation}{delimiter}{timeSpan.Seconds:D1}{secondAbbreviation}";
				}
				else
				{
					formatted = $"{timeSpan.Seconds:D1}{secondAbbreviation}";
					
					if (timeSpan.Minutes > 0)
					{
						formatted = formatted.Insert(0, $"{timeSpan.Minutes:D1}{minuteAbbreviation}{delimiter}");
					}
					
					if (hours > 0)
					{
						formatted = formatted.Insert(0, $"{hours:D1}{hourAbbreviation}{delimiter}");
					}
				}

				break;
			}
			case DurationFormat.COMPACT:
			{
				if (showZeroTime)
				{
					// Hours use D1 and minutes D2, so 1:05:00 shows as 1:05.
					formatted = $"{hours:D1}{hourAbbreviation}{delimiter}{timeSpan.Minutes:D2}{minuteAbbreviation}";
				}
				else
				{
					formatted = $"{timeSpan.Minutes:D2}{minuteAbbreviation}";

					if (hours > 0)
					{
						formatted = formatted.Insert(0, $"{hours:D1}{hourAbbreviation}{delimiter}");
					}
				}
				
				break;
			}
			case DurationFormat.COMPACT_TRIMMED:
			{
				if (showZeroTime)
				{
					formatted = $"{hours:D1}{hourAbbreviation}{delimiter}{timeSpan.Minutes:D1}{minuteAbbreviation}";
				}
				else
				{
					formatted = $"{timeSpan.Minutes:D1}{minuteAbbreviation}";

					if (hours > 0)
					{
						formatted = formatted.Insert(0, $"{hours:D1}{hourAbbreviation}{delimiter}");
					}
				}
				
				break;
			}
			case DurationFormat.DECIMAL:
			{
				// Total hours are rounded to two decimals, written with the current culture's N2
				// pattern and then handed to FormatNumber with numberFormat; 1:30:00 starts as 1.5
				// hours.
				formatted = Math.Round(timeSpan.TotalHours, 2).ToString("N2").FormatNumber(numberFormat, 2) + hourAbbreviation;
				break;
			}
			case DurationFormat.DECIMAL_TRIMMED:
			{
				// Same as DECIMAL with one decimal place: 1:20:00 is 1.333 hours, rounded to 1.3.
				formatted = Math.Round(timeSpan.TotalHours, 1).ToString("N1").FormatNumber(numberFormat, 1) + hourAbbreviation;
				break;
			}
		}

		// A format value not handled by the switch returns an empty string.
		return formatted;
	}
	
	/// <summary>
	/// Structural check before parsing: the last character must be a digit or one of the listed
	/// markers, dots and commas may not be mixed, each separator may appear at most twice, and
	/// without a colon at most one dot or comma is allowed. After GetRawDateTimeString strips
	/// separators and markers, every remaining character must be a digit. Example: "1:30 PM"
	/// reduces to "130" and passes; "1.5.3" fails the separator rule.
	/// </summary>
	public static bool IsValidDateTimeString(string dateTimeAsString)
	{
		if (string.IsNullOrWhiteSpace(dateTimeAsString))
		{
			return false;
		}
		
		// Suffix checks ignore case, so lowercase markers such as "pm" or "h" also pass.
		if (!dateTimeAsString.EndsWith(AM, StringComparison.OrdinalIgnoreCase) 
		    && !dateTimeAsString.EndsWith(PM, StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("P", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("A", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("H", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("min", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("m", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("sec", StringComparison.OrdinalIgnoreCase)
		    && !dateTimeAsString.EndsWith("s", StringComparison.OrdinalIgnoreCase)
		    && !char.IsDigit(dateTimeAsString[dateTimeAsString.Length - 1]))
		{
			return false;
		}

		var countDots = dateTimeAsString.Count(x => x == '.');
		var countCommas = dateTimeAsString.Count(x => x == ',');
		var countColons = dateTimeAsString.Count(x => x == ':');

		if (countDots > 0 && countCommas > 0)
		{
			return false;
		}
		
		if (countDots > 2 || countCommas > 2 || countColons > 2)
		{
			return false;
		}
		
		if (countColons == 0 && countCommas + countDots > 1)
		{
			return false;
		}

		var rawDateTimeAsString = GetRawDateTimeString(dateTimeAsString);
		
		// Input made only of markers, such as "h" or "PM", strips to empty and is rejected.
		if (string.IsNullOrWhiteSpace(rawDateTimeAsString))
		{
			return false;
		}

		foreach (var stringCharacter in rawDateTimeAsString)
		{
			// Each remaining character is parsed on its own, so a letter not stripped above, such
			// as the "x" in "1x2", fails.
			if (!int.TryParse(stringCharacter.ToString(), out _))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns AM or PM for a string that passes IsValidDateTimeString, else null. The AM test runs
	/// first and matches an 'A' anywhere in the text, ignoring case; PM is tested only when no 'A'
	/// is present.
	/// </summary>
	public static string GetAmPm(string dateTimeAsString)
	{
		if (!IsValidDateTimeString(dateTimeAsString))
		{
			return null;
		}

		if (dateTimeAsString.Contains(AM, StringComparison.InvariantCultureIgnoreCase)
		    || dateTimeAsString.Contains('A', StringComparison.InvariantCultureIgnoreCase))
		{
			return AM;
		}
		
		if (dateTimeAsString.Contains(PM, StringComparison.InvariantCultureIgnoreCase)
				 || dateTimeAsString.Contains('P', StringComparison.InvariantCultureIgnoreCase))
		{
			return PM;
		}

		return null;
	}
	
	/// <summary>
	/// Removes separators, spaces, apostrophes and the hour, minute, second and AM/PM markers,
	/// leaving the digits. Example: "1h 30min" gives "130".
	/// </summary>
	public static string GetRawDateTimeString(string dateTimeAsString)
	{
		if (string.IsNullOrWhiteSpace(dateTimeAsString))
		{
			return null;
		}

		// Order matters: "min" and "sec" are removed before the single letters "m" and "s",
		// otherwise "in" and "ec" would be left behind.
		var result = dateTimeAsString
			.Replace(":", string.Empty)
			.Replace(" ", string.Empty)
			.Replace(".", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace(",", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("'", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace(AM, string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace(PM, string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("H", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("A", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("P", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("h", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("min", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("m", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("sec", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("s", string.Empty, StringComparison.InvariantCultureIgnoreCase);

		return result;
	}

	/// <summary>
	/// Same stripping as GetRawDateTimeString except that colons, dots, commas and apostrophes are
	/// kept, so "1:30 PM" gives "1:30".
	/// </summary>
	public static string GetRawStringIncludingSeparators(string dateTimeAsString)
	{
		if (string.IsNullOrWhiteSpace(dateTimeAsString))
		{
			return null;
		}

		var result = dateTimeAsString
			.Replace(" ", string.Empty)
			.Replace(AM, string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace(PM, string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("H", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("A", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("P", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("h", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("min", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("m", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("sec", string.Empty, StringComparison.InvariantCultureIgnoreCase)
			.Replace("s", string.Empty, StringComparison.InvariantCultureIgnoreCase);

		return result;
	}
	
	/// <summary>
	/// Returns true for any string that fails IsValidDateTimeString and for valid strings whose
	/// digits are all zero, such as "0:00"; the first nonzero digit returns false.
	/// </summary>
	public static bool IsZeroOrInvalidTime(string dateTimeAsString)
	{
		if (!IsValidDateTimeString(dateTimeAsString))
		{
			return true;
		}
		
		for (var i = 0; i < dateTimeAsString.Length; i++)
		{
			if (int.TryParse((dateTimeAsString[i]) + "", out var parsed) && parsed != 0)
			{
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Picks a parser for the input kind through DateTimeParserFactory and returns its result. The
	/// out strings are set to "00" first so they hold that value when no parser exists, and reset
	/// in the catch so an exception leaves them at "00" too.
	/// </summary>
	public static bool TryParseTime(string dateTimeAsString, TimePickerInput input, 
		DurationFormat durationFormat, out string hours, out string minutes, out string seconds)
	{
		try
		{
			hours = "00";
			minutes = "00";
			seconds = "00";
			
			var parser = DateTimeParserFactory.GetParser(input);
			if (parser == null)
			{
				return false;
			}
			
			return parser.TryParse(dateTimeAsString, durationFormat, out hours, out minutes, out seconds);
		}
		catch
		{
			hours = "00";
			minutes = "00";
			seconds = "00";
			
			return false;
		}
	}

	/// <summary>
	/// Two-stage parse: the string overload splits the text into hour, minute and second strings,
	/// then TryParseExactTimeSpan builds the TimeSpan. parsedTime stays zero whenever either stage
	/// fails.
	/// </summary>
	public static bool TryParseTime(string dateTimeAsString, TimePickerInput input, 
		DurationFormat durationFormat, out TimeSpan parsedTime)
	{
		parsedTime = TimeSpan.Zero;
			
		if (!TryParseTime(dateTimeAsString, input, durationFormat, out var hours, out var minutes, out var seconds))
		{
			return false;
		}
			
		if (!TryParseExactTimeSpan(hours, minutes, seconds, out parsedTime))
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Builds a clock time from parts. Each part must be a nonnegative integer; parts are padded to
	/// two digits to fit the two-letter specifiers, and hour "24" becomes "00" for midnight. With
	/// amPm present the 12-hour format with tt is used, so "7", "5", "0", "PM" parses as 19:05:00.
	/// Out-of-range parts, such as minute 75, make TryParseExact return false.
	/// </summary>
	public static bool TryParseExactDateTime(string hour, string minute, string second, string amPm, out DateTime dateTime)
	{
		dateTime = DateTime.MinValue;
		
		if (!int.TryParse(hour, out var hourParsed) || !int.TryParse(minute, out var minuteParsed) || !int.TryParse(second, out var secondParsed))
		{
			return false;
		}

		if (hourParsed < 0 || minuteParsed < 0 || secondParsed < 0)
		{
			return false;
		}

		hour = AddLeadingZero(hour);

		if (hour == "24")
		{
			hour = "00";
		}

		minute = AddLeadingZero(minute);
		second = AddLeadingZero(second);

		var format = string.IsNullOrWhiteSpace(amPm) ? "HH:mm:ss" : "hh:mm:ss tt";

		return DateTime.TryParseExact(
			string.IsNullOrWhiteSpace(amPm) ? $"{hour}:{minute}:{second}" : $"{hour}:{minute}:{second} {amPm}",
			format,
			CultureInfo.InvariantCulture,
			DateTimeStyles.None,
			out dateTime
		);
	}

	/// <summary>
	/// Unlike TryParseExactDateTime there is no upper limit per part: the constructor normalizes
	/// overflow, so minutes "90" give 1:30:00. Negative parts are rejected, and a total too large
	/// for TimeSpan throws and returns false.
	/// </summary>
	public static bool TryParseExactTimeSpan(string hour, string minute, string second, out TimeSpan timeSpan)
	{
		timeSpan = TimeSpan.Zero;

		try
		{
			if (!int.TryParse(hour, out var hourParsed)
			    || !int.TryParse(minute, out var minuteParsed)
			    || !int.TryParse(second, out var secondParsed))
			{
				return false;
			}
			
			if (hourParsed < 0 || minuteParsed < 0 || secondParsed < 0)
			{
				return false;
			}

			timeSpan = new TimeSpan(hourParsed, minuteParsed, secondParsed);

			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Pads a single character to two with a leading zero; blank input becomes "00" and longer
	/// strings come back unchanged, so "123" stays "123".
	/// </summary>
	public static string AddLeadingZero(string time)
	{
		if (string.IsNullOrWhiteSpace(time))
		{
			return "00";
		}
		
		if (time.Length == 1)
		{
			return "0" + time;
		}

		return time;
	}
	
	/// <summary>
	/// Lower-cases the pattern and then turns every 'm' into 'M', so each m means month:
	/// "DD/mm/YYYY" becomes "dd/MM/yyyy". Hour letters are lower-cased too, giving the 12-hour 'h'.
	/// Blank formats fall back to the default ToString; both paths use the current culture.
	/// </summary>
	public static string FormatDate(DateTime date, string format)
    {
        if (string.IsNullOrWhiteSpace(format))
        {
            return date.ToString();
        }

        format = format.ToLower().Replace('m', 'M');

        return date.ToString(format);
    }

    /// <summary>
    /// AddDays(1).Date is the start of the following day, and the result is the gap to it. Example:
    /// 23:59:30 gives 30000; exactly 00:00:00 gives a full day, 86400000.
    /// </summary>
    public static double CalculateMillisecondsUntilMidnight(DateTime date)
    {
        var nextDay = date.AddDays(1);
        var dateTimeMidnightTime = nextDay.Date;
        var millisecondsUntilMidnight = (dateTimeMidnightTime - date).TotalMilliseconds;
        
        return millisecondsUntilMidnight;
    }
    
    /// <summary>
    /// Rebuilds from days, hours, minutes and seconds, dropping milliseconds and any finer ticks.
    /// </summary>
    public static TimeSpan GetTimeIgnoreMilliseconds(this TimeSpan timeSpan)
    {
	    return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    /// <summary>
    /// Drops seconds and everything finer while keeping Kind.
    /// </summary>
    public static DateTime GetDateIgnoreSeconds(this DateTime date)
    {
	    return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Kind);
    }

    /// <summary>
    /// Drops milliseconds and finer ticks while keeping Kind.
    /// </summary>
    public static DateTime GetDateIgnoreMiliseconds(this DateTime date)
    {
	    return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, 0, date.Kind);
    }
    
    /// <summary>
    /// Returns the UTC time of day at which local midnight falls, using the zone's offset at the
    /// current instant. Example: +02:00 gives one day minus two hours, 22:00; -05:00 gives 29
    /// hours, whose Hours part is 5, so 05:00.
    /// </summary>
    public static TimeSpan GetUtcMidnightTime(TimeZoneInfo timeZone)
    {
	    var offset = (TimeSpan.FromDays(1) - timeZone.GetUtcOffset(DateTime.UtcNow));

	    return new TimeSpan(offset.Hours, offset.Minutes, 0);
    }
    
    /// <summary>
    /// Lower-cases only 'Y' and 'D', so "DD.MM.YYYY" becomes "dd.MM.yyyy" and month letters keep
    /// their case; blank input gives "d", the standard short date pattern.
    /// </summary>
    public static string GetValidDateFormat(this string format)
    {
	    if (string.IsNullOrWhiteSpace(format))
	    {
		    return "d";
	    }
	    
	    var reorganizedFormat = format
		    .Replace("Y", "y")
		    .Replace("D", "d");

	    return reorganizedFormat;
    }

    /// <summary>
    /// Queries the NTP server named below over UDP port 123 and turns the reply's transmit
    /// timestamp into a UTC DateTime. Any failure, including a DNS error or no reply within the
    /// three-second receive timeout, is logged and the local DateTime.UtcNow is returned.
    /// </summary>
    public static DateTime GetNetworkUtcTime()
    {
	    try
	    {
		    const byte leapVersionMode = 0x1b; // NTP request header
		    var ntpData = new byte[48];
		    ntpData[0] = leapVersionMode;

		    var addr = Dns.GetHostEntry("time.windows.com").AddressList[0];
		    var ept = new IPEndPoint(addr, 123);

		    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		    socket.Connect(ept);
		    socket.ReceiveTimeout = 3000;
		    socket.Send(ntpData);
		    socket.Receive(ntpData);
		    socket.Close();
		    
		    // Bytes 40 to 47 of the 48-byte reply hold the transmit timestamp: whole seconds, then
		    // a 32-bit binary fraction of a second, both big-endian.
		    ulong intPart = BitConverter.ToUInt32(ntpData, 40);
		    ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

		    // Swap endianness for both parts
		    intPart = SwapEndianness(intPart);
		    fractPart = SwapEndianness(fractPart);

		    // Combine both parts
		    var milliseconds = (intPart * 1000) + (fractPart * 1000 / 0x100000000L);

		    // The millisecond count is added to the NTP epoch built here; the fraction was scaled
		    // from units of 1/2^32 second, so a fraction of 0x80000000 adds 500 ms.
		    var networkDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		    networkDateTime = networkDateTime.AddMilliseconds((long)milliseconds);

		    return networkDateTime;
	    }
	    catch (Exception exception)
	    {
		    GarlelioLogger.AddError(exception, "GetNetworkUtcTime failed.");

		    return DateTime.UtcNow;
	    }
    }
    
    /// <summary>
    /// Parses an XML schema duration such as "PT1H30M" into 1:30:00 with XmlConvert.ToTimeSpan;
    /// blank or malformed text returns false with a null result.
    /// </summary>
    public static bool TryParseTimeSpanFromXmlString(string xmlString, out TimeSpan? parsedTimeSpan)
    {
	    parsedTimeSpan = null;

	    if (string.IsNullOrWhiteSpace(xmlString))
	    {
		    return false;
	    }

	    try
	    {
		    var timeSpan = System.Xml.XmlConvert.ToTimeSpan(xmlString);
		    parsedTimeSpan = timeSpan;
		    
		    return true;
	    }
	    catch
	    {
		    return false;
	    }
    }
    
    /// <summary>
    /// Formats an offset as sign, hours and minutes: -5:30 gives "-05:30" and zero gives "+00:00".
    /// Duration() removes the sign, and only the Hours part is printed, so whole days would be
    /// dropped.
    /// </summary>
    public static string ToUtcOffsetString(TimeSpan offset)
    {
	    var sign = offset >= TimeSpan.Zero ? "+" : "-";
	    var absOffset = offset.Duration();

	    return $"{sign}{absOffset.Hours:D2}:{absOffset.Minutes:D2}";
    }
    
    /// <summary>
    /// Combines a date with a time span.
    /// </summary>
    /// <param name="date">Date.</param>
    /// <param name="timeSpan">Time span.</param>
    /// <param name="includeSeconds">Include seconds.</param>
    /// <returns>Date and time.</returns>
    public static DateTime CombineDateAndTimeSpan(this DateTime date, TimeSpan timeSpan, bool includeSeconds = false)
    {
	    // Only the span's Hours, Minutes and optionally Seconds are used, so a span of 1 day 2
	    // hours yields 02:00; milliseconds are zero and the date's Kind is kept.
	    return new DateTime(
		    date.Year, 
		    date.Month, 
		    date.Day, 
		    timeSpan.Hours, 
		    timeSpan.Minutes, 
		    includeSeconds ? timeSpan.Seconds : 0, 
		    0, 
		    date.Kind);
    }
    
    /// <summary>
    /// Adds half a second in ticks and truncates by integer division: 10:00:00.5 becomes 10:00:01
    /// and 10:00:00.499 becomes 10:00:00.
    /// </summary>
    public static DateTime RoundToNearestSecond(DateTime dateTime)
    {
	    return new DateTime((dateTime.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, dateTime.Kind);
    }
    
    /// <summary>
    /// For a local time inside a skipped interval, such as a daylight-saving gap, steps forward one
    /// minute at a time for up to a day until a valid time is found; 02:30 in a 02:00 to 03:00 gap
    /// moves to 03:00, keeping its seconds. If no valid minute turns up, the time a day later is
    /// returned.
    /// </summary>
    public static DateTime GetEarliestValidTime(DateTime localDateTime, TimeZoneInfo timeZone)
	{
		if (!IsInvalidLocalTime(localDateTime, timeZone))
		{
			return localDateTime;
		}

		var earliestValidTime = localDateTime;

		for (var i = 0; i < 24 * 60; i++)
		{
			earliestValidTime = earliestValidTime.AddMinutes(1);

			if (!IsInvalidLocalTime(earliestValidTime, timeZone))
			{
				break;
			}
		}

		return earliestValidTime;
	}

	/// <summary>
	/// Mirror of GetEarliestValidTime that steps backward, so 02:30 in a 02:00 to 03:00 gap becomes
	/// 01:59.
	/// </summary>
	public static DateTime GetLatestValidTime(DateTime localDateTime, TimeZoneInfo timeZone)
	{
		if (!IsInvalidLocalTime(localDateTime, timeZone))
		{
			return localDateTime;
		}

		var latestValidTime = localDateTime;

		for (var i = 0; i < 24 * 60; i++)
		{
			latestValidTime = latestValidTime.AddMinutes(-1);

			if (!IsInvalidLocalTime(latestValidTime, timeZone))
			{
				break;
			}
		}

		return latestValidTime;
	}

	/// <summary>
	/// TimeZoneInfo.IsInvalidTime is used when the zone has adjustment rules; a null zone or one
	/// without rules goes to TimeZoneUtil.IsInvalidLocalTime.
	/// </summary>
	private static bool IsInvalidLocalTime(DateTime localDateTime, TimeZoneInfo timeZone)
	{
		return timeZone != null && timeZone.GetAdjustmentRules().Length > 0
			? timeZone.IsInvalidTime(localDateTime)
			: TimeZoneUtil.IsInvalidLocalTime(localDateTime, timeZone);
	}
	
    /// <summary>
    /// Reverses the order of the four low bytes, so 0x11223344 becomes 0x44332211, turning the
    /// big-endian NTP fields read by BitConverter into numbers on a little-endian host; higher bits
    /// are masked off.
    /// </summary>
    private static uint SwapEndianness(ulong x)
    {
	    return (uint)(((x & 0x000000ff) << 24) +
	                  ((x & 0x0000ff00) << 8) +
	                  ((x & 0x00ff0000) >> 8) +
	                  ((x & 0xff000000) >> 24));
    }
}
