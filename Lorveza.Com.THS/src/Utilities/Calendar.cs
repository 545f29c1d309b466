/*
 * Converts dates between the Gregorian calendar and the Ethiopian calendar and formats them with
 * Amharic or Oromo names, which it picks from AppStrings.AppLanguage. ToJulian first picks the
 * Gregorian date on which the current Ethiopian year began, either 11 or 12 September. It counts
 * the days since that date and splits them into 30-day months, with any extra days going to a
 * thirteenth month. FromJulian does the reverse: it adds (month - 1) * 30 + (day - 1) days to the
 * same kind of start date. The methods in the region below choose between the two calendars from
 * AppSettings and AppStrings, and all parsing uses the shared en-GB culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Extensions;
using Lorveza.Com.THS.Custom;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Data;
using Lorveza.Com.THS.Settings;
using System.Globalization;

namespace Lorveza.Com.THS.Utilities
{
    public static class Calendar
    {
        /// <summary>
        /// en-GB reads "dd/MM/yyyy" strings, so the start dates built below, such as "11/09/2020",
        /// parse as 11 September and not as 9 November.
        /// </summary>
        static CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");

        /// <summary>
        /// Kept in order so ToJulian can look up a month by its zero-based position: index 4 gives
        /// the fifth month. FromJulian reads the number after '=' to turn a month name back into a
        /// number from 1 to 13.
        /// </summary>
        readonly static OrderedDictionary<string, string> amMonthVsMonthNumber = new OrderedDictionary<string, string>()
        {
            { "መስከረም", "መስከረም=1" },
            { "ጥቅምት", "ጥቅምት=2" },
            { "ሕዳር", "ሕዳር=3" },
            { "ታህሳስ", "ታህሳስ=4" },
            { "ጥር", "ጥር=5" },
            { "የካቲት", "የካቲት=6" },
            { "መጋቢት", "መጋቢት=7" },
            { "ሚያዝያ", "ሚያዝያ=8" },
            { "ግንቦት", "ግንቦት=9" },
            { "ሰኔ", "ሰኔ=10" },
            { "ሐምሌ", "ሐምሌ=11" },
            { "ነሐሴ", "ነሐሴ=12" },
            { "ጳጉሜ", "ጳጉሜ=13" },
        };

        /// <summary>
        /// Same order as the Amharic table. Only ToJulian reads it, by position. FromJulian never
        /// uses these names.
        /// </summary>
        readonly static OrderedDictionary<string, string> omMonthVsMonthNumber = new OrderedDictionary<string, string>()
        {
            { "Fuulbana", "Fuulbana=1" },   //September
            { "Onkololeessa", "Onkololeessa=2" }, //October
            { "Sadaasa", "Sadaasa=3" }, //November
            { "Muddee", "Muddee=4" },   //December
            { "Amajjii", "Amajjii=5" }, //January
            { "Guraandhala", "Guraandhala=6" }, //February
            { "Bitooteessa", "Bitooteessa=7" }, //March
            { "Elba", "Elba=8" }, //April
            { "Caamsa", "Caamsa=9" }, //May
            { "Waxabbajjii", "Waxabbajjii=10" },    //June
            { "Adooleessa", "Adooleessa=11" },  //July
            { "Hagayya", "Hagayya=12" },    //August
            { "Qaammee", "Qaammee=13" },    //5 or 6 days
        };

        /// <summary>
        /// Parses the text with en-GB, so "20/01/2021" is read as 20 January. Text that doesn't
        /// parse gives an empty string and nothing is thrown.
        /// </summary>
        public static string ToJulian(string gDate, string dateTimeFormat = "short")
        {
            if (DateTime.TryParse(gDate, culture, DateTimeStyles.None, out var gregDate))
            {
                return ToJulian(gregDate, dateTimeFormat, false);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The result depends on timeDateFormat. "short" gives numeric day/month/year. "long" gives
        /// weekday, month name and day/year. "longWithTime" gives the "long" form plus the time.
        /// Any other value gives the form with two spaces before the year.
        /// </summary>
        public static string ToJulian(DateTime gregDate, string timeDateFormat = "short", bool isTimeOfDay = false)
        {
            var dateOnly = gregDate.Date;

            var year = dateOnly.Year;
            var month = dateOnly.Month;
            var day = dateOnly.Day;

            var dow = dateOnly.DayOfWeek;

            // weekDay holds the Amharic name. weekDayName holds the Oromo name, which is
            // abbreviated unless the format starts with "long", so both "long" and "longWithTime"
            // get the full name.
            string weekDay;
            string weekDayName;
            switch (dow)
            {
                case DayOfWeek.Monday:
                    weekDay = "ሰኞ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Wiixata" : "Wii";
                    break;
                case DayOfWeek.Tuesday:
                    weekDay = "ማክሰኞ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Qibxata" : "Qib";
                    break;
                case DayOfWeek.Wednesday:
                    weekDay = "ረቡዕ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Roobii" : "Roo";
                    break;
                case DayOfWeek.Thursday:
                    weekDay = "ሐሙስ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Kamiisa" : "Kam";
                    break;
                case DayOfWeek.Friday:
                    weekDay = "ዐርብ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Jimaata" : "Jim";
                    break;
                case DayOfWeek.Saturday:
                    weekDay = "ቅዳሜ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Sanbata" : "San";
                    break;
                default:
                    weekDay = "እሑድ";
                    weekDayName = timeDateFormat.StartsWith("long") ? "Dilbata" : "Dil";
                    break;
            }

            string gregFortnightDate;
            var yearAdjustment = 0;
            string compareDate, shortJulian;
            string longJulian = shortJulian = string.Empty;

            // The code treats a Gregorian year with year % 4 == 3 as the one before a leap year;
            // in that year the Ethiopian year starts on 12 September instead of 11.
            if (month > 9)
            { //September or later
                if (year % 4 == 3)
                { //If next year is a leap year
                    gregFortnightDate = string.Format("12/09/{0}", year); //12/09/2020
                }
                else
                {
                    gregFortnightDate = string.Format("11/09/{0}", year); //11/09/2020
                }
            }
            else if (month < 9)
            { //Earlier months in the new Gregorian year
                // January to August belong to the Ethiopian year that began the September before,
                // so the start date uses year - 1 and yearAdjustment takes one more year off
                // below.
                gregFortnightDate = string.Format("11/09/{0}", year - 1); //Take previous years FN dates
                if ((year - 1) % 4 == 3)
                { //If the Ethiopian year goes Sep 12 to Sep 11
                    gregFortnightDate = string.Format("12/09/{0}", year - 1); //Take the 12/09 for this previous last year
                }
                yearAdjustment = 1;
            }
            else
            { //September 1 to 12 have two Julian years corresponding to
                // The days of September before the start date still belong to the previous
                // Ethiopian year. For example, 5 Sep 2021 fails the first three tests (2021 % 4 ==
                // 1 and 2020 % 4 == 0), takes the day < 11 branch, and ends up in Ethiopian year
                // 2021 - 7 - 1 = 2013.
                if (year % 4 == 3 && day < 12)
                {
                    gregFortnightDate = string.Format("11/09/{0}", year - 1);
                    yearAdjustment = 1;
                }
                else if (year % 4 == 3 && day >= 12)
                {
                    gregFortnightDate = string.Format("12/09/{0}", year);
                }
                else if ((year - 1) % 4 == 3 && day < 11)
                {
                    gregFortnightDate = string.Format("12/09/{0}", year - 1);
                    yearAdjustment = 1;
                }
                else if (day < 11)
                {
                    gregFortnightDate = string.Format("11/09/{0}", year - 1);
                    yearAdjustment = 1;
                }
                else
                {
                    gregFortnightDate = string.Format("11/09/{0}", year);
                }
            }

            if (DateTime.TryParse(gregFortnightDate, culture, DateTimeStyles.None, out var gregFortnightParsedDate))
            {
                // Both dates are at midnight, so the difference is a whole number of days. julDay
                // is a double, but it always holds a whole number and prints without decimals.
                var daysDiff = (dateOnly - gregFortnightParsedDate).TotalDays;

                var julYear = year - 7 - yearAdjustment;
                // Trace for 20 Jan 2021: the start date is 11/09/2020 and daysDiff is 131. 131 /
                // 30 gives index 4, so month 5, and 131 % 30 + 1 gives day 12. The year is 2021 -
                // 7 - 1 = 2013.
                var julMonth = (int) (daysDiff / 30); //270 / 30 = 9 then month is 9 + 1
                var julDay = (daysDiff % 30) + 1;

                // Numbers are not zero-padded, for example "12/5/2013". This is the "short" result
                // and the form that FromJulian accepts when the text has three parts.
                compareDate = string.Format("{0}/{1}/{2}", julDay, julMonth + 1, julYear);
                // isTimeOfDay forces the Amharic names whatever the language. When the language is
                // neither "am" nor "om", both named forms stay empty.
                if (isTimeOfDay || AppStrings.AppLanguage == "am")
                {
                    // The short form "weekday month day/year" is the two-part text that FromJulian
                    // parses back. The long form puts two spaces where the slash would be.
                    shortJulian = string.Format("{0} {1} {2}/{3}", weekDay, amMonthVsMonthNumber[julMonth].Key, julDay, julYear);
                    longJulian = string.Format("{0} {1} {2}  {3}", weekDay, amMonthVsMonthNumber[julMonth].Key, julDay, julYear);
                }
                else if (AppStrings.AppLanguage == "om")
                {
                    shortJulian = string.Format("{0} {1} {2}/{3}", weekDayName, omMonthVsMonthNumber[julMonth].Key, julDay, julYear);
                    longJulian = string.Format("{0} {1} {2}  {3}", weekDayName, omMonthVsMonthNumber[julMonth].Key, julDay, julYear);
                }
            }
            else
            {
                compareDate = string.Empty;
            }

            // The time comes from gregDate and not from dateOnly, so the clock time of the input
            // is kept, in 24-hour form.
            if (timeDateFormat == "longWithTime")
            {
                return shortJulian + " @ " + gregDate.ToString("HH:mm");
            }
            if (timeDateFormat == "long")
            {
                return shortJulian;
            }
            else if (timeDateFormat == "short")
            {
                return compareDate;
            }
            else
            {
                return longJulian;
            }
        }

        /// <summary>
        /// Returns a Gregorian date as "dd/MM/yyyy", or "dd MMM yyyy" when isLongDate is true. It
        /// returns an empty string for any malformed or out-of-range input. It returns null only
        /// for day 6 of month 13 in a year the code does not treat as a leap year.
        /// </summary>
        public static string FromJulian(string julianDate, bool isLongDate = false)
        {
            if (!julianDate.Contains("/"))
            {
                return string.Empty;
            }

            // Spaces are removed before the split. The named form "weekday month 12/2013"
            // therefore splits into two parts, and parts[1] is the year.
            var parts = julianDate.Trim().Replace(" ", "").Split('/');
            int jYear, jMonth, jDay, dayDiff;

            if (parts.Length == 2)
            {
                // The month name (Ethiopic letters) and the day are read from the original spaced
                // text. The match needs whitespace before the name and a four-digit year at the
                // very end.
                Match match = Regex.Match(julianDate, @"\s([\u1200-\u138f]+)\s+(\d{1,2})/\d{4}$");
                if (!match.Success)
                {
                    return string.Empty;
                }

                var monthText = match.Groups[1].Value;
                if (!amMonthVsMonthNumber.ContainsKey(monthText))
                {
                    return string.Empty;
                }

                jDay = Convert.ToInt32(match.Groups[2].Value);
                // A month name that is not in the Amharic table was already rejected above, so the
                // lookup here always finds an entry.
                jMonth = Convert.ToInt32(amMonthVsMonthNumber[monthText].Split('=')[1]);
                jYear = Convert.ToInt32(parts[1]);
            }
            else if (parts.Length == 3)
            {
                //10/10/2021
                //22/01/2012
                if (parts[2].Length != 4)
                {
                    return string.Empty;
                }
                if (!Regex.IsMatch(parts[2], @"^\d{4}$"))
                {
                    return string.Empty;
                }
                if (!Regex.IsMatch(parts[1], @"^\d{1,2}$"))
                {
                    return string.Empty;
                }
                if (!Regex.IsMatch(parts[0], @"^\d{1,2}$"))
                {
                    return string.Empty;
                }

                // For example, "22/01/2012" gives day 22, month 1 and year 2012. Leading zeros are
                // accepted because each part is checked as one or two digits.
                jYear = Convert.ToInt32(parts[2]);
                jMonth = Convert.ToInt32(parts[1]);
                jDay = Convert.ToInt32(parts[0]);
            }
            else
            {
                return string.Empty;
            }

            // A named date and a numeric one take the same month and day ranges.
            // Treats jYear % 4 == 3 as the year whose thirteenth month has 6 days.
            var isLeapYear = jYear % 4 == 3;

            if (jMonth < 1 || jMonth > 13)
            {
                return string.Empty;
            }

            if (jDay < 1)
            {
                return string.Empty;
            }

            if (jMonth <= 12 && jDay > 30)
            {
                return string.Empty;
            }

            if (jMonth == 13 && jDay > 6)
            {
                return string.Empty;
            }

            // This case returns null, not an empty string, so IsValidDate can tell it apart from
            // other failures and report null as the date.
            if (jMonth == 13 && jDay > 5 && !isLeapYear)
            {
                return null;
            }

            // Trace for "12/5/2013": 2013 % 4 == 1, so the start date is 11/09/2020. dayDiff is 4
            // * 30 + 11 = 131, which gives 20/01/2021, the input of ToJulian's example.
            var gdCheck = jYear % 4 == 0 ? string.Format("12/09/{0}", jYear + 7) : string.Format("11/09/{0}", jYear + 7);
            dayDiff = ((jMonth - 1) * 30) + (jDay - 1);

            if (DateTime.TryParse(gdCheck, culture, DateTimeStyles.None, out var parsedDate))
            {
                var modifiedDate = parsedDate.AddDays(dayDiff);

                if (!isLongDate)
                {
                    return modifiedDate.ToString("dd/MM/yyyy");
                }

                return modifiedDate.ToString("dd MMM yyyy");
            }

            return string.Empty;
        }

        #region used by MyCovidJourney App
        /// <summary>
        /// With the Julian setting on, this returns ToJulian's "short" form, for example
        /// "12/5/2013".
        /// </summary>
        public static string GetShortDate(DateTime date)
        {
            if (AppSettings.IsDateJulianCalendar)
            {
                return ToJulian(date);
            }
            else
            {
                return date.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// On the Julian path the date is turned into Gregorian and then back through ToJulian
        /// "long" to get the named weekday and month. A failed FromJulian becomes an empty string,
        /// because ToJulian(string) can't parse its result. A Gregorian date that can't be parsed
        /// returns null.
        /// </summary>
        public static string GetLongDate(string shortDate, bool isJulian = false)
        {
            if (isJulian)
            {
                return ToJulian(FromJulian(shortDate, false), "long");
            }
            else if (DateTime.TryParse(shortDate, culture, DateTimeStyles.None, out var parsedDate))
            {
                return parsedDate.ToString("dddd MMMM dd/yyyy");
            }

            return null;
        }

        /// <summary>
        /// The first item says whether the date is valid. The second is the Gregorian date from
        /// FromJulian (null in its null case), or the input unchanged for Gregorian text. The third
        /// item is an empty string on every path.
        /// </summary>
        public static (bool, string, string) IsValidDate(string dateString, bool isJulian = false)
        {
            if (string.IsNullOrEmpty(dateString))
            {
                return (false, string.Empty, string.Empty);
            }

            string gregDateString;

            if (isJulian)
            {
                gregDateString = Calendar.FromJulian(dateString);
                if (gregDateString is null)
                {
                    return (false, null, string.Empty);
                }

                return (gregDateString.Length > 0, gregDateString, string.Empty);
            }
            else
            {
                if (DateTime.TryParse(dateString, culture, DateTimeStyles.None, out var parsedDate))
                {
                    return (true, dateString, string.Empty);
                }

                return (false, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Every branch turns the value into local time before formatting. "om" and "en" use .NET
        /// culture formatting. "am" goes through ToJulian's "longWithTime" form, which gives
        /// Amharic names followed by " @ HH:mm".
        /// </summary>
        public static string DateTimeString(DateTime dateTime)
        {
            string dateString;

            switch (AppStrings.AppLanguage)
            {
                case "om":
                    {
                        var omCulture = CultureInfo.CreateSpecificCulture("om-ET");
                        dateString = dateTime.ToLocalTime().ToString("dddd MMMM d  yyyy @ HH:mm", omCulture);

                        break;
                    }
                case "am":
                    {
                        dateString = Calendar.ToJulian(dateTime.ToLocalTime(), "longWithTime", false);
                        break;
                    }
                case "en":
                default:
                    {
                        var enCulture = CultureInfo.CreateSpecificCulture("en");
                        dateString = dateTime.ToLocalTime().ToString("dddd MMMM d  yyyy @ HH:mm", enCulture);
                        break;
                    }
            }

            return dateString;
        }

        #endregion
    }
}
