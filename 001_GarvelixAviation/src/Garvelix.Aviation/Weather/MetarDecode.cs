using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// Decodes the groups that weather reports (METAR and TAF) share.
    /// </summary>
    public static class MetarDecode
    {
        /// <summary>
        /// Joins American visibility groups made of a whole number and a fraction ("1 1/2SM") into a single
        /// fractional group ("3/2SM"), so that every visibility group is one token.
        /// </summary>
        /// <param name="rawBulletin">The report text.</param>
        /// <returns>The report text with the visibility groups joined.</returns>
        public static string ReplaceAmericanFractionalVisibilityGroup(string rawBulletin)
        {
            return Regex.Replace(rawBulletin, @"(?<=^|\s)([0-9]) ([0-9])/([0-9]{1,2})SM(?=\s|$)", match =>
            {
                int whole = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                int numerator = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                int denominator = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);

                return (whole * denominator + numerator).ToString(CultureInfo.InvariantCulture) + "/" + match.Groups[3].Value + "SM";
            });
        }

        /// <summary>
        /// Parses a report time given as day of month, hour and minute ("DDHHMM"). Reports carry neither month nor
        /// year, so the day is taken in the month (previous, current or next) that brings the time nearest to now.
        /// </summary>
        /// <param name="token">The day, hour and minute, e.g. "120520".</param>
        /// <returns>The UTC date/time of the report.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The token holds no valid day/time.</exception>
        public static DateTime ParseWeatherReportMonthHourMinute(string token)
        {
            int hour = int.Parse(token.Substring(2, 2), CultureInfo.InvariantCulture);
            int minute = int.Parse(token.Substring(4, 2), CultureInfo.InvariantCulture);
            if (hour > 23 || minute > 59)
                throw new ArgumentOutOfRangeException("token");

            return GetNearestDay(int.Parse(token.Substring(0, 2), CultureInfo.InvariantCulture)).AddHours(hour).AddMinutes(minute);
        }

        /// <summary>
        /// Parses a report day of month ("DD"), taken in the month (previous, current or next) that brings it nearest to now.
        /// </summary>
        /// <param name="token">The day of month, e.g. "12".</param>
        /// <returns>The UTC date (at midnight) of that day.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The token holds no valid day.</exception>
        public static DateTime ParseWeatherReportMonth(string token)
        {
            return GetNearestDay(int.Parse(token, CultureInfo.InvariantCulture));
        }

        private static DateTime GetNearestDay(int day)
        {
            DateTime now = DateTime.UtcNow;
            DateTime thisMonth = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime result = DateTime.MinValue;

            for (int i = -1; i <= 1; i++)
            {
                DateTime month = thisMonth.AddMonths(i);
                if (day < 1 || day > DateTime.DaysInMonth(month.Year, month.Month)) continue;

                DateTime candidate = month.AddDays(day - 1);
                if (result == DateTime.MinValue || Math.Abs((candidate - now).Ticks) < Math.Abs((result - now).Ticks))
                    result = candidate;
            }

            if (result == DateTime.MinValue)
                throw new ArgumentOutOfRangeException("day");

            return result;
        }
    }
}
