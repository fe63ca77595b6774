/*
 * Holds the settings that decide which NOTAMs NotamManager keeps and maps: a UTC date window, VFR
 * and IFR flags, a maximum radius and the time of the last hide. Each setter calls
 * NotifyPropertyChanged only when the value actually changes. The date methods wrap their updates
 * in BeginChanges and EndChanges of the base class. The window can be set to today, today plus
 * tomorrow, a number of hours ahead, or explicit dates, and each method records whether the dates
 * were set manually.
 */
using System;

namespace Garvelix.Aviation.Managers
{
    public class NotamMappingOptions : BufferedOptions
    {
        private bool ifr;
        private bool datesSetManually;

        public NotamMappingOptions()
        {
            // A new instance starts with the today-and-tomorrow window.
            SetTodayTomorrowPlanningDates();
        }

        public DateTime LastNotamHideDate
        {
            get { return lastNotamHideDate; }
            set { lastNotamHideDate = value; }
        }

        public bool ShowSwipeRightHint
        {
            // True once the last hide is more than 28 days old, and always true while the date is
            // still MinValue; a hide 10 days ago gives false.
            get { return lastNotamHideDate.AddDays(28) < DateTime.UtcNow; }
        }

        /// <summary>
        /// Manual dates are allowed only when the journey has no takeoff time.
        /// </summary>
        public static bool ShouldAllowManualDates(Journey journey)
        {
            if (journey.TakeoffTime == DateTime.MinValue) return true;
            return false;
        }

        public void SetTodayPlanningDates()
        {
            BeginChanges();
            // The window starts at the current UTC hour and ends one minute before the next
            // midnight: at 14:37 UTC on day D it runs from 14:00 D to 23:59 D. The
            // today-and-tomorrow variant below ends at 23:59 on D+1.
            SetMinDate(DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0), DateTimeKind.Utc));
            SetMaxDate(DateTime.UtcNow.Date.AddDays(1).AddMinutes(-1));
            this.datesSetManually = false;
            EndChanges();
        }

        public void SetTodayTomorrowPlanningDates()
        {
            BeginChanges();
            SetMinDate(DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0), DateTimeKind.Utc));
            SetMaxDate(DateTime.UtcNow.Date.AddDays(2).AddMinutes(-1));
            this.datesSetManually = false;
            EndChanges();
        }

        public void SetGeneralDates(int hoursAhead, bool datesSetManually)
        {
            BeginChanges();

            DateTime now = DateTime.SpecifyKind(new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month,
                                                             DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0),
                                                             DateTimeKind.Utc);

            SetMinDate(now);
            // With hoursAhead 6 at 14:37 UTC the window is 14:00 to 19:59.
            SetMaxDate(now.AddHours(hoursAhead).AddMinutes(-1));
            this.datesSetManually = datesSetManually;
            EndChanges();
        }

        public void SetSpecificDates(DateTime start, DateTime finish, bool datesSetManually)
        {
            BeginChanges();
            SetMinDate(start);
            SetMaxDate(finish);
            this.datesSetManually = datesSetManually;
            EndChanges();
        }

        public bool DatesSetManually
        {
            get { return datesSetManually; }
        }

        /// <summary>
        /// In nautical miles, judging by the setter comment; NotamManager compares it with a
        /// NOTAM's radius in its size filter.
        /// </summary>
        private double maximumRadius = 15;

        public double MaximumRadius
        {
            get { return maximumRadius; }
            set
            {
                // A value below 10 is raised to 10, so setting 5 stores 10.
                value = Math.Max(value, 10); // Radius lower than 10nm can make the fastest machine slow down on update, fx Valencia, Spain

                if (value != maximumRadius)
                {
                    maximumRadius = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public void SetFlightRules(JourneyFlightRules flightRules)
        {
            // Mixed turns on both flags, Vfr and Ifr turn on one each, and any other value turns
            // both off.
            Vfr = flightRules == JourneyFlightRules.Vfr || flightRules == JourneyFlightRules.Mixed;
            Ifr = flightRules == JourneyFlightRules.Ifr || flightRules == JourneyFlightRules.Mixed;
        }

        /// <summary>
        /// VFR starts on and IFR starts off.
        /// </summary>
        private bool vfr = true;
        public bool Vfr
        {
            get { return vfr; }
            private set
            {
                if (value != vfr)
                {
                    vfr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Ifr
        {
            get { return ifr; }
            private set
            {
                if (value != ifr)
                {
                    ifr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        DateTime minDate;
        public DateTime MinDate { get { return minDate; } }
        /// <summary>
        /// Private, so the window changes only through the date methods above.
        /// </summary>
        private void SetMinDate(DateTime value)
        {
            if (value != minDate)
            {
                minDate = value;
                NotifyPropertyChanged();
            }
        }

        DateTime maxDate;
        public DateTime MaxDate { get { return maxDate; } }
        private void SetMaxDate(DateTime value)
        {
            if (value != maxDate)
            {
                maxDate = value;
                NotifyPropertyChanged();
            }
        }

        private DateTime lastNotamHideDate = DateTime.MinValue;
    }
}
