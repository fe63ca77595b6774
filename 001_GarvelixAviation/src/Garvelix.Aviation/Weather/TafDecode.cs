/*
 * Decodes a raw TAF bulletin into a main forecast plus a list of change periods, and answers which
 * period applies at a given time. HydrateFrom reads the whitespace-split tokens once. It keeps a
 * current target part that later wind, visibility, cloud, weather and icing groups are written
 * into: the main forecast at first, then each new TEMPO, BECMG, FM or inline period. Alongside it,
 * it keeps a pending PROB value and a flag saying that a validity group must come next. Tokens it
 * cannot place go to UndecodedTokens and malformed ones to ParsingErrors. GetPart reads the
 * FromDate, ToDate, Type and Probability values that HydrateFrom filled in, so it only gives
 * meaningful answers after hydration.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
    public class TafDecode : TafPart
    {
        /// <summary>
        /// Space-separated tokens that were recognised but not decoded, or not recognised at all;
        /// null until the first one is added.
        /// </summary>
        private string undecodedTokens;
        /// <summary>
        /// Space-separated malformed tokens; also receives the rest of the bulletin when parsing is
        /// abandoned partway.
        /// </summary>
        private string parsingErrors;
        private string remarks;
        private bool cancelled;
        /// <summary>
        /// Issue time from the DDHHMMZ group; stays DateTime.MinValue when none was parsed, and the
        /// validity branches test for that.
        /// </summary>
        private DateTime forecastDate = DateTime.MinValue;
        /// <summary>
        /// Change periods in the order they appear in the bulletin; GetPart sorts a copy, so this
        /// order is kept.
        /// </summary>
        private List<TafPart> parts;

        internal TafDecode()
            : base(TafPartType.Main)
        {
            this.parts = new List<TafPart>();
        }

        /// <summary>
        /// Returns the TAF that applies at the specified date/time, along with any secondary
        /// TAF conditions (BECMG or TEMPO), if any.
        /// </summary>
        /// <param name="time">The UTC time to check conditions for.</param>
        /// <param name="temporaryConditions">Any changes that are prevailing at the specified point in time.
        /// Only the last "TEMPO" conditions apply, and they should be used to supplement the forecast information
        /// in the returned TafPart object.
        /// </param>
        /// <returns>A TafPart object indicating the conditions that will exist at 'time'. null is returned if no
        /// conditions are met that would indicate that 'time' falls in the range of this TAF.</returns>
        public TafPart GetPart(DateTime time, out List<TafPart> temporaryConditions)
        {
            // The list is created before any early return, so callers get an empty list rather
            // than null when no period applies.
            temporaryConditions = new List<TafPart>();

            // Produce the latest report
            if (time < this.FromDate)
                if (time > this.FromDate.AddHours(-1.0)) return this;

            // With FromDate 12:00, a time of 11:30 was answered above with the main part, while
            // 10:30 or any time after ToDate falls outside this TAF and returns null here.
            if (time < this.FromDate || time > this.ToDate)
                return null;

            TafPart selectedPart = this;
            // Sorting a copy by FromDate lets the loop overwrite selectedPart in time order, so
            // the latest BECMG or FM period that has already started wins; that period's ToDate is
            // not checked.
            List<TafPart> parts = new List<TafPart>(this.Parts);
            parts.Sort((s1, s2) => s1.FromDate.CompareTo(s2.FromDate));
            foreach (TafPart part in parts)
            {
                // Only certain (probability 100) Becoming periods replace the main forecast; parts
                // default to 100, and only TEMPO and inline periods take a PROB value.
                if (part.Probability == 100)
                    if (part.Type == TafPartType.Becoming)
                        if (time >= part.FromDate)
                            selectedPart = part;

                // Every active TEMPO period is collected whatever its probability, and a time
                // equal to either bound counts as active.
                if (part.Type == TafPartType.Temporary)
                    if (time >= part.FromDate && time <= part.ToDate)
                        temporaryConditions.Add(part);
            }

            return selectedPart;
        }

        #region Properties

        public string Remarks
        {
            get { return this.remarks; }
            internal set { this.remarks = value; }
        }

        public bool Cancelled
        {
            get { return this.cancelled; }
        }

        public ICollection<TafPart> Parts
        {
            get { return this.parts; }
        }

        public DateTime ForecastDate
        {
            get { return this.forecastDate; }
        }

        public string UndecodedTokens
        {
            get { return this.undecodedTokens; }
            private set { this.undecodedTokens = value; }
        }

        public string ParsingErrors
        {
            get { return this.parsingErrors; }
            private set { this.parsingErrors = value; }
        }

        #endregion

        /// <summary>
        /// The first call sets the value, so there is no leading space; later calls append with one
        /// space.
        /// </summary>
        private void AddUndecodedToken(string part)
        {
            if (this.UndecodedTokens == null)
                this.UndecodedTokens = part;
            else
                this.UndecodedTokens += " " + part;
        }

        /// <summary>
        /// Same accumulation as AddUndecodedToken, kept separate so callers can tell malformed
        /// groups from unrecognised ones.
        /// </summary>
        private void AddParsingError(string part)
        {
            if (this.ParsingErrors == null)
                this.ParsingErrors = part;
            else
                this.ParsingErrors += " " + part;
        }

        /// <summary>
        /// Steps forward one hour at a time until the hour matches, then drops the minutes (seconds
        /// are kept). Example: day 5 10:30 with newHour 3 gives day 6 03:00, and with newHour 10 it
        /// gives day 5 10:00. newHour must be 0 to 23 for the loop to end, which is why callers map
        /// 24 to 0.
        /// </summary>
        public static DateTime GetForwardDateTime(DateTime start, int newHour)
        {
            while (start.Hour != newHour)
                start = start.AddHours(1);
            start = start.AddMinutes(-start.Minute);
            return start;
        }

        /// <summary>
        /// Steps forward hourly until both the day of the month and the hour match. Example: day 14
        /// 06:00 with newDay 15 and newHour 8 gives day 15 08:00. A month that lacks newDay is
        /// passed over into the next month that has it.
        /// </summary>
        public static DateTime GetForwardDateTime(DateTime start, int newDay, int newHour)
        {
            while (start.Hour != newHour || start.Day != newDay)
            {
                // Hour 24 never matches, so it is read as the midnight that ends newDay: with
                // newDay 15 the loop stops at day 16 00:00, because the hour before that falls on
                // day 15.
                if (newHour == 24 && start.Hour == 0)
                    if (start.AddHours(-1.0).Day == newDay) break;
                start = start.AddHours(1);
            }
            start = start.AddMinutes(-start.Minute);
            return start;
        }

        /// <summary>
        /// parent.Forecast is the reference time for FM groups and for periods read before the main
        /// validity is known.
        /// </summary>
        public void HydrateFrom(Taf parent, string rawBulletin)
        {
            // tafDecode and this are the same object; part starts as the main forecast, so groups
            // before the first change keyword describe the main forecast.
            TafDecode tafDecode = this;
            TafPart part = tafDecode;
            // A PROBnn value waits here until the next TEMPO or inline period uses it, then resets
            // to 100.
            int probability = 100;
            // Set by TEMPO and BECMG so that the very next token is read as that period's
            // validity.
            bool validDateToFollow = false;
            // Only the first four-letter token is taken as the station; later ones fall through to
            // the weather and other checks.
            bool stationSpecified = false;

            // After this every separator is a single character, which the RMK and INTER/NOSIG
            // offset sums below rely on.
            rawBulletin = rawBulletin.Replace("\r\n", "\n");
            // Done before splitting, so the tokens and the offsets computed from them both refer
            // to the rewritten text.
            rawBulletin = MetarDecode.ReplaceAmericanFractionalVisibilityGroup(rawBulletin);

            // Runs of separators produce empty entries; they are skipped below but still counted
            // in the offset sums, each standing for one separator.
            string[] parts = rawBulletin.Split(new char[] { ' ', '\n', '\r', '\t' });
            for (int i = 0; i < parts.Length; i++)
            {
                string token = parts[i];
                if (token.Length == 0) continue;

                if (validDateToFollow)
                {
                    // HHHH form gives start and end hours on the main validity. Example: main
                    // FromDate day 5 12:00 with 1418 gives day 5 14:00 to 18:00, and 2002 gives
                    // day 5 20:00 to day 6 02:00.
                    if (Regex.IsMatch(token, "^([0-9]{4})$"))
                    {
                        validDateToFollow = false;
                        int start = int.Parse(token.Substring(0, 2));
                        int end = int.Parse(token.Substring(2, 2));

                        // 24 becomes 0 because the hour-only GetForwardDateTime loops until the
                        // hour matches, and no hour reads 24.
                        if (start == 24) start = 0;
                        if (end == 24) end = 0;

                        if (start < 0 || start > 24 || end < 0 || end > 24)
                        {
                            // Drops the period and records its keyword (token i-1) with everything
                            // after it as errors; parsing stops there.
                            this.parts.Remove(part);
                            for (int j = i - 1; j < parts.Length; j++)
                                this.AddParsingError(parts[j]);

                            return;
                        }

                        part.FromDate = GetForwardDateTime(this.FromDate, start);
                        part.ToDate = GetForwardDateTime(part.FromDate, end);
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{4})/([0-9]{4})$"))
                    {
                        validDateToFollow = false;
                        // DDHH/DDHH form: start and end hold the first day and hour, dayEnd and
                        // hourEnd the second.
                        int start = int.Parse(token.Substring(0, 2));
                        int end = int.Parse(token.Substring(2, 2));
                        int dayEnd = int.Parse(token.Substring(5, 2));
                        int hourEnd = int.Parse(token.Substring(7, 2));

                        // Hour 24 becomes 00 of the next day, wrapping to day 1 past the end of
                        // the main validity's month. Example: 1524/1606 becomes day 16 00:00 to
                        // day 16 06:00, and 3024 in a 30-day month starts on day 1 00:00.
                        if (end == 24)
                        {
                            start++;
                            if (start > DateTime.DaysInMonth(this.FromDate.Year, this.FromDate.Month)) start = 1;
                            end = 0;
                        }

                        if (hourEnd == 24)
                        {
                            dayEnd++;
                            if (dayEnd > DateTime.DaysInMonth(this.FromDate.Year, this.FromDate.Month)) dayEnd = 1;
                            hourEnd = 0;
                        }

                        // Parse error
                        if (end < 0 || end > 24 || hourEnd < 0 || hourEnd > 24 || start < 1 || start > 31 || dayEnd < 1 || dayEnd > 31)
                        {
                            // An out-of-range group still leaves the period usable by giving it
                            // the whole main validity.
                            this.AddParsingError(token);
                            part.FromDate = this.FromDate;
                            part.ToDate = this.ToDate;
                        }
                        else
                        {
                            // parent.Forecast serves as the anchor while the main validity has not
                            // been parsed yet.
                            part.FromDate = GetForwardDateTime(this.FromDate != DateTime.MinValue ? this.FromDate : parent.Forecast, start, end);
                            part.ToDate = GetForwardDateTime(this.FromDate != DateTime.MinValue ? this.FromDate : parent.Forecast, dayEnd, hourEnd);
                        }
                    }
                    else
                    {
                        // Anything other than a validity group after TEMPO or BECMG abandons the
                        // parse, keeping the keyword and the rest of the bulletin as errors.
                        this.parts.Remove(part);
                        for (int j = i - 1; j < parts.Length; j++)
                            this.AddParsingError(parts[j]);

                        // The next part had a missing date that we could not parse
                        return;
                    }
                }
                else
                {
                    if (Regex.IsMatch(token, "^([0-9]{4})/([0-9]{4})$"))
                    {
                        // A validity period that is not preceded by TEMPO or BECMG.
                        if (this.Wind != null)
                        {
                            // This is a temporary condition that carries on in-line with the main TAF information,
                            // but which overrides it in certain dates.

                            // If, after doing that, other TafParts occur, they will accumulate in this temporary
                            // TafPart.
                            part = new TafPart(TafPartType.Temporary);
                            // Takes any pending PROB value, so PROB30 followed directly by a
                            // validity group gives a 30 percent temporary period.
                            part.Probability = probability;
                            probability = 100;

                            this.parts.Add(part);
                        }

                        validDateToFollow = false;
                        int start = int.Parse(token.Substring(0, 2));
                        int end = int.Parse(token.Substring(2, 2));
                        int dayEnd = int.Parse(token.Substring(5, 2));
                        int hourEnd = int.Parse(token.Substring(7, 2));

                        if (end < 0 || end > 24 || hourEnd < 0 || hourEnd > 24 || start < 1 || start > 31 || dayEnd < 1 || dayEnd > 31)
                        {
                            this.AddParsingError(token);
                            // The malformed group is recorded and parsing continues with the next
                            // token.
                            continue;
                        }

                        // The start is forwarded from midnight of the forecast day and the end
                        // from the main FromDate, which the line above has just set when part is
                        // the main forecast. Example: forecast day 5 with 0512/0606 gives day 5
                        // 12:00 to day 6 06:00.
                        part.FromDate = GetForwardDateTime(parent.Forecast.Date, start, end);
                        part.ToDate = GetForwardDateTime(this.FromDate, dayEnd, hourEnd);
                        continue;
                    }

                    if (token == "TEMPO")
                    {
                        // TEMPO uses the pending probability. Example: PROB40 TEMPO gives
                        // Probability 40 and resets the pending value to 100.
                        part = new TafPart(TafPartType.Temporary);
                        part.Probability = probability;
                        probability = 100;
                        this.parts.Add(part);
                        validDateToFollow = true;
                    }
                    else if (token == "BECMG")
                    {
                        // BECMG leaves the pending probability untouched, so its parts keep the
                        // default 100 that GetPart requires.
                        part = new TafPart(TafPartType.Becoming);
                        this.parts.Add(part);
                        validDateToFollow = true;
                    }
                    else if (Regex.IsMatch(token, "^FM([0-9]{4})([0-9]{2})?$"))
                    {
                        // Specific time this becomes effective
                        DateTime fromDate;
                        // FMHHMM has six characters; the longer match is FMDDHHMM.
                        if (token.Length == 6)
                        {
                            int hour = int.Parse(token.Substring(2, 2));
                            int minute = int.Parse(token.Substring(4, 2));
                            if (hour == 24) hour = 0;
                            // Hours above 23 mark the group invalid through the MinValue sentinel.
                            // Minutes are added after forwarding, so FM1530 with a forecast time
                            // of day 5 09:10 gives day 5 15:30.
                            fromDate = hour > 23 ? DateTime.MinValue : GetForwardDateTime(parent.Forecast, hour).AddMinutes(minute);
                        }
                        else
                        {
                            int day = int.Parse(token.Substring(2, 2));
                            int hour = int.Parse(token.Substring(4, 2));
                            int minute = int.Parse(token.Substring(6, 2));
                            // The long form passes hour 24 through to the day-and-hour overload,
                            // which reads it as the end of that day.
                            fromDate = day < 1 || day > 31 || hour > 24 ? DateTime.MinValue : GetForwardDateTime(parent.Forecast, day, hour).AddMinutes(minute);
                        }

                        if (fromDate == DateTime.MinValue)
                        {
                            // Unlike the TEMPO and BECMG case, the FM token itself (index i) is
                            // the first error recorded.
                            for (int j = i; j < parts.Length; j++)
                                this.AddParsingError(parts[j]);

                            // The from-time is out of range
                            return;
                        }

                        part = new TafPart(TafPartType.Becoming);
                        this.parts.Add(part);
                        part.FromDate = fromDate;
                        // The end is open, so in GetPart the period stays selected until a later
                        // one starts or the main ToDate is passed.
                        part.ToDate = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
                    }
                    else if (Regex.IsMatch(token, "^(PROB[0-9]{2})$"))
                    {
                        // Only stored here; it takes effect when TEMPO or an inline period
                        // follows.
                        probability = int.Parse(token.Substring(4, 2));
                    }
                    else if (token == "RMK")
                    {
                        // Sums token lengths plus one separator each to find where RMK starts in
                        // rawBulletin; +3 skips the keyword, and the loop ends after this.
                        int index = 0;
                        for (int c = 0; c < i; c++)
                            index += parts[c].Length + 1;
                        this.Remarks = rawBulletin.Substring(index + 3).Trim();
                        break;
                    }
                    else if (Regex.IsMatch(token, "INTER|NOSIG"))
                    {
                        // The unanchored pattern matches any token containing INTER or NOSIG; that
                        // token and all the text after it are kept undecoded, and parsing ends.
                        int index = 0;
                        for (int c = 0; c < i; c++)
                            index += parts[c].Length + 1;
                        this.AddUndecodedToken(rawBulletin.Substring(index));
                        break;
                    }
                    else if (Regex.IsMatch(token, "^[A-Z]{4}$", RegexOptions.IgnoreCase) && !stationSpecified)
                    {
                        // ICAO Station code
                        stationSpecified = true;
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase))
                    {
                        try
                        {
                            DateTime newDate = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
                            // A later issue-time group replaces the stored one only when it lies
                            // within three hours of it.
                            if (tafDecode.forecastDate == DateTime.MinValue || Math.Abs((newDate - tafDecode.forecastDate).TotalHours) < 3)
                                tafDecode.forecastDate = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // Out-of-range day or time values are recorded and parsing goes on.
                            this.AddParsingError(token);
                        }
                    }
                    else if (Regex.IsMatch(token, "^6([0-9]{5})$", RegexOptions.IgnoreCase))
                    {
                        // Icing layer
                        IcingLayer layer = IcingLayer.Parse(token);
                        // Icing layers go to the current part, so after TEMPO or BECMG they belong
                        // to that period.
                        part.IcingLayers.Add(layer);
                    }
                    else if (Regex.IsMatch(token, "^5([0-9]{5})$", RegexOptions.IgnoreCase))
                    {
                        // Turbulence layer
                        this.AddUndecodedToken(token);
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{2})([0-9]{2})([0-9]{2})$", RegexOptions.IgnoreCase) && (part == tafDecode || validDateToFollow))
                    {
                        // Date/time of this TAF
                        try
                        {
                            // DDHHHH form (day, from hour, to hour); when the issue time is known,
                            // its year and month are combined with the parsed day. Example: 051218
                            // gives day 5 12:00 to 18:00, and 051806 ends on day 6 at 06:00.
                            DateTime day = MetarDecode.ParseWeatherReportMonth(token.Substring(0, 2));
                            if (tafDecode.forecastDate != DateTime.MinValue)
                                day = new DateTime(tafDecode.forecastDate.Year, tafDecode.forecastDate.Month, day.Day);
                            tafDecode.FromDate = DateTime.SpecifyKind(new DateTime(day.Year, day.Month, day.Day, int.Parse(token.Substring(2, 2)), 0, 0), DateTimeKind.Utc);
                            int toHour = int.Parse(token.Substring(4));
                            if (toHour == 24) toHour = 0;
                            // An end hour over 24 leaves ToDate unchanged and records the group.
                            if (toHour > 24) this.AddParsingError(token);
                            else tafDecode.ToDate = GetForwardDateTime(tafDecode.FromDate, toHour);
                        }
                        catch
                        {
                            // Any failure, such as a day that the month does not have, records the
                            // group without stopping.
                            tafDecode.AddParsingError(token);
                        }
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{4})/([0-9]{4})$") && (part == tafDecode || validDateToFollow))
                    {
                        // Window of validity for a TAF
                        if (tafDecode.ForecastDate == DateTime.MinValue)
                            throw new Exception();

                        int start = int.Parse(token.Substring(0, 2));
                        int end = int.Parse(token.Substring(2, 2));
                        int dayEnd = int.Parse(token.Substring(5, 2));
                        int hourEnd = int.Parse(token.Substring(7, 2));

                        if (end == 24) end = 0;
                        if (hourEnd == 24) hourEnd = 0;

                        tafDecode.FromDate = GetForwardDateTime(tafDecode.ForecastDate, start, end);
                        tafDecode.ToDate = GetForwardDateTime(tafDecode.ForecastDate, dayEnd, hourEnd);
                    }
                    else if (Regex.IsMatch(token, "^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase))
                    {
                        // Vertical visibility
                        part.VerticalVisibility = VerticalVisibility.Parse(token);
                    }
                    else if (Regex.IsMatch(token, "^T(X|N)([0-9]{2})/([0-9]{2})([0-9]{2})?Z$", RegexOptions.IgnoreCase))
                    {
                        // Tx = Max temperature
                        // Tn = Min temperature
                        AddUndecodedToken(token);
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{3}|VRB)([0-9]{2,3})G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase))
                    {
                        // A later wind group replaces an earlier one on the same part; a wind on
                        // the main forecast is what makes later bare validity groups open inline
                        // periods.
                        part.Wind = WindInformation.Parse(token);
                    }
                    else if (Regex.IsMatch(token, "^([0-9]{4})(N|E|W|S|NE|NW|SE|SW|NDV)?$") ||
                             Regex.IsMatch(token, "^([0-9]{1,2})(/[0-9]{1,2})?SM$") ||
                             Regex.IsMatch(token, "^P([0-9]{1})SM$"))
                    {
                        // Once CAVOK is set on this part, visibility groups are kept undecoded.
                        if (part.CloudCoverage == CloudCoverageDescription.Cavok)
                        {
                            this.AddUndecodedToken(token);
                        }
                        else
                        {
                            VisibilityInformation visibilityInformation = VisibilityInformation.Parse(token);
                            // The first visibility without a direction becomes the prevailing one;
                            // every group, directional or not, also goes into the list.
                            if (!visibilityInformation.DirectionSpecified && part.PrevailingVisibility == null)
                                part.PrevailingVisibility = visibilityInformation;
                            part.Visibility.Add(visibilityInformation);
                        }
                    }
                    else if (Regex.IsMatch(token, "^" + CloudInformation.Regex + "$", RegexOptions.IgnoreCase))
                    {
                        // Cloud layer
                        if (CloudInformation.Parse(token) != null)
                            part.CloudLayers.Add(CloudInformation.Parse(token));
                    }
                    else if (Regex.IsMatch(token, @"^(VC|RE)?(-|\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$"))
                    {
                        // Weather data
                        foreach (WeatherInformation weatherInfo in WeatherInformation.Parse(token))
                        {
                            // One token can yield several weather entries, and all of them are
                            // added to the current part.
                            part.Weather.Add(weatherInfo);
                        }
                    }
                    else if (token == "CNL" || token == "CANCEL")
                    {
                        // Cancellation only sets a flag; the following tokens are still decoded.
                        tafDecode.cancelled = true;
                    }
                    else if (Regex.IsMatch(token, "(AMD|COR)"))
                    {
                    }
                    else if (Regex.IsMatch(token, "NSC"))
                    {
                        // Coverage is a flag set, so NSC, SKC/CLR/NCD and CAVOK can accumulate on
                        // one part.
                        part.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;
                    }
                    else if (Regex.IsMatch(token, "^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase))
                    {
                        part.CloudCoverage |= CloudCoverageDescription.SkyClear;
                    }
                    else if (Regex.IsMatch(token, "CAVOK"))
                    {
                        part.CloudCoverage |= CloudCoverageDescription.Cavok;
                    }
                    else if (token == "NSW")
                    {
                        part.NoSignificantWeather = true;
                    }
                    else if (token == "TAF")
                    {
                        // Ignore these (COR handled earlier, rarely specified)
                    }
                    else if (Regex.IsMatch(token, "^(QNH)([0-9]{3,4})(INS)$"))
                    {
                        // QNH3011INS (= 30.11"Hg)
                        string qnhString = token.Substring(3);
                        qnhString = qnhString.Substring(0, qnhString.Length - 3);
                        // The digits are hundredths of an inch of mercury; multiplying by 0.338637
                        // gives hectopascals, so QNH3011INS becomes about 1019.6.
                        part.Pressure = float.Parse(qnhString, System.Globalization.CultureInfo.InvariantCulture) * 0.338637f;
                    }
                    else
                    {
                        // Unrecognised tokens are kept for inspection rather than failing the
                        // parse.
                        this.AddUndecodedToken(token);
                    }
                }
            }
        }
    }
}
