/*
 * Models a cruise performance table in which each entry pairs a level with an airspeed and a fuel
 * burn. The profile keeps its entries sorted by level value and answers airspeed and fuel queries
 * for any altitude by interpolating between the nearest altitude entries. Each entry holds a
 * back-reference to its profile, which SetEntries, AddEntry and DeleteEntry set and clear. Through
 * that reference, a level edit re-sorts the list and other edits raise the profile's change
 * notification. The profile keeps at least one entry, and that entry is the fallback when no
 * altitude entry fits the query.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// One row of the table; while cruiseProfile is null the entry is detached and its edits notify
    /// nobody.
    /// </summary>
    public class CruiseProfileEntry
    {
        CruiseProfile cruiseProfile;
        VerticalPosition level;
        double airspeed;
        double fuelBurn;

        public CruiseProfileEntry(VerticalPosition level, double airspeed, double fuelBurn)
        {
            // Invalid levels are rejected here and in the Level setter, so every stored entry has
            // a level usable for sorting and lookup.
            if (level.Type == VerticalPositionType.Invalid)
                throw new ArgumentException();

            // Clamped into 10–2000 like the Airspeed setter, so 5 becomes 10 and 2500 becomes
            // 2000.
            airspeed = Math.Max(airspeed, 10);
            airspeed = Math.Min(airspeed, 2000);

            this.level = level;
            this.airspeed = airspeed;
            this.fuelBurn = fuelBurn;
        }

        public override string ToString()
        {
            return this.Level.ToString() + ", " + FormattingOptions.Default.FormatSpeed(airspeed) + ", " + fuelBurn.ToString();
        }

        public CruiseProfile CruiseProfile
        {
            get { return this.cruiseProfile; }
            // Only the owning profile assigns this, keeping the back-reference in step with the
            // list that holds the entry.
            internal set { this.cruiseProfile = value; }
        }

        void NotifyPropertyChanged()
        {
            if ((cruiseProfile != null))
                cruiseProfile.NotifyPropertyChanged();
        }

        /// <summary>
        /// Exposes the FL vertical position of the entry.
        /// </summary>
        public VerticalPosition Level
        {
            get { return level; }
            set
            {
                if (value.Type == VerticalPositionType.Invalid)
                    throw new ArgumentException();

                // A level change goes through NotifyEntryLevelChanged instead of the plain
                // notification, because the profile must re-sort by level before notifying.
                if (value != level)
                {
                    level = value;

                    if (cruiseProfile != null)
                        cruiseProfile.NotifyEntryLevelChanged(this);
                }
            }
        }

        /// <summary>
        /// Exposes the airspeed at the specific altitude.
        /// </summary>
        public double Airspeed
        {
            get { return airspeed; }
            set
            {
                value = Math.Max(value, 10);
                value = Math.Min(value, 2000);
                if (value != airspeed)
                {
                    airspeed = value;

                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Exposes the fuel burned at the specific altitude.
        /// </summary>
        public double FuelBurn
        {
            get { return fuelBurn; }
            set
            {
                // Negative fuel burn is raised to zero, and an unchanged value skips the
                // notification.
                value = Math.Max(value, 0);
                if (value != fuelBurn)
                {
                    fuelBurn = value;

                    NotifyPropertyChanged();
                }
            }
        }
    }

    public class CruiseProfile : FlightPerformanceProfile
    {
        AirspeedType airspeedType;
        /// <summary>
        /// Kept in ascending order of Level.Value after every add, replace or level change, so
        /// entries[0] is the lowest level; removal keeps the order without re-sorting.
        /// </summary>
        List<CruiseProfileEntry> entries;

        public CruiseProfile(string text, AirspeedType airspeedType, CruiseProfileEntry[] entries)
            : base(text)
        {
            if (entries.Length < 1)
                throw new ArgumentException();
            foreach (CruiseProfileEntry entry in entries)
                if (entry == null)
                    throw new ArgumentException();

            this.airspeedType = airspeedType;
            // The list must exist before SetEntries runs, since SetEntries walks it to detach the
            // previous entries.
            this.entries = new List<CruiseProfileEntry>();

            SetEntries(entries);
        }

        public void SetEntries(CruiseProfileEntry[] entries)
        {
            if (entries == null)
                throw new ArgumentNullException();
            if (entries.Length < 1)
                throw new ArgumentException();

            // Old entries are detached first so they stop notifying this profile; any of them also
            // present in the new array is reattached below.
            foreach (CruiseProfileEntry oldEntry in this.entries)
                oldEntry.CruiseProfile = null;

            this.entries.Clear();
            this.entries.AddRange(entries);

            foreach (CruiseProfileEntry newEntry in entries)
                newEntry.CruiseProfile = this;

            SortEntries();

            NotifyPropertyChanged();
        }

        public void AddEntry(CruiseProfileEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException();
            // The same instance cannot be added twice, but two distinct entries with equal levels
            // can both be added.
            if (entries.Contains(entry))
                throw new InvalidOperationException();

            entries.Add(entry);
            entry.CruiseProfile = this;

            SortEntries();
            NotifyPropertyChanged();
        }

        public void DeleteEntry(CruiseProfileEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException();
            if (!entries.Contains(entry))
                throw new InvalidOperationException();
            // Refusing to delete the last entry keeps FirstEntry and the lookup fallback valid.
            if (entries.Count == 1)
                throw new InvalidOperationException();

            entry.CruiseProfile = null;
            entries.Remove(entry);

            NotifyPropertyChanged();
        }

        void SortEntries()
        {
            entries.Sort(delegate (CruiseProfileEntry s1, CruiseProfileEntry s2)
            {
                // Compares raw Level.Value whatever the level type.
                return s1.Level.Value.CompareTo(s2.Level.Value);
            });
        }

        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Cruise; }
        }

        /// <summary>
        /// Exposes the AirspeedType, true or indicated, for this profile.
        /// </summary>
        public AirspeedType AirspeedType
        {
            get { return airspeedType; }
            set
            {
                if (value != airspeedType)
                {
                    airspeedType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// An iterator hands out the entries without exposing the list; changing the profile during
        /// enumeration makes the list enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<CruiseProfileEntry> Entries
        {
            get
            {
                foreach (CruiseProfileEntry entry in entries)
                    yield return entry;
            }
        }

        public CruiseProfileEntry FirstEntry
        {
            get { return entries[0]; }
        }

        /// <summary>
        /// Forwards to the lowest-level entry.
        /// </summary>
        [Obsolete]
        public double FuelBurn
        {
            get { return FirstEntry.FuelBurn; }
            set { FirstEntry.FuelBurn = value; }
        }

        /// <summary>
        /// Interpolates the stored speeds, which are in this profile's AirspeedType, and converts
        /// only when they are true airspeeds: entries of 100 at 3000 and 120 at 5000 give 110 at
        /// 4000.
        /// </summary>
        public override double GetIndicatedAirspeed(double altitude)
        {
            CruiseProfileEntry level1, level2; float interpolation;
            FindPerformanceForAltitude(altitude, out level1, out level2, out interpolation);

            double interpolatedAirspeed = level1.Airspeed + (level2.Airspeed - level1.Airspeed) * interpolation;

            return (AirspeedType == AirspeedType.Indicated) ? interpolatedAirspeed : Altimetry.TrueAirspeedToCalibratedAirspeed(interpolatedAirspeed, altitude);
        }

        public override double GetTrueAirspeed(double altitude)
        {
            CruiseProfileEntry level1, level2; float interpolation;
            FindPerformanceForAltitude(altitude, out level1, out level2, out interpolation);

            double interpolatedAirspeed = level1.Airspeed + (level2.Airspeed - level1.Airspeed) * interpolation;

            return (AirspeedType == AirspeedType.True) ? interpolatedAirspeed : Altimetry.CalibratedAirspeedToTrueAirspeed(interpolatedAirspeed, altitude);
        }

        /// <summary>
        /// Only entries of type Altitude take part. An entry within 10 of the altitude is used
        /// alone with interpolation 0. If entries lie only below, the highest is used; if only
        /// above, the lowest. With a single entry, or no altitude entries, entries[0] is returned.
        /// </summary>
        void FindPerformanceForAltitude(double altitude, out CruiseProfileEntry performance1, out CruiseProfileEntry performance2, out float interpolation)
        {
            if (entries.Count > 1)
            {
                CruiseProfileEntry entry1 = null;
                CruiseProfileEntry entry2 = null;

                foreach (CruiseProfileEntry entry in entries)
                {
                    if (entry.Level.Type != VerticalPositionType.Altitude)
                        continue;

                    if (Math.Abs(altitude - entry.Level.Value) < 10)
                    {
                        interpolation = 0;
                        performance1 = entry;
                        performance2 = entry;
                        return;
                    }

                    // entry1 ends as the highest level below the altitude and entry2 as the lowest
                    // level above it.
                    if (entry.Level.Value < altitude)
                    {
                        if (entry1 == null || entry.Level.Value > entry1.Level.Value)
                        {
                            entry1 = entry;
                            continue;
                        }
                    }
                    if (entry.Level.Value > altitude)
                    {
                        if (entry2 != null)
                        {
                            if (entry.Level.Value >= entry2.Level.Value)
                            {
                                continue;
                            }
                        }

                        entry2 = entry;
                    }
                }

                if (entry1 != null && entry2 != null)
                {
                    // Altitude 4500 between entries at 4000 and 6000 gives (4500 - 4000) / 2000 =
                    // 0.25, and the clamp keeps the fraction within 0–1.
                    interpolation = ((float)altitude - entry1.Level.Value) / (entry2.Level.Value - entry1.Level.Value);
                    interpolation = Math.Max(Math.Min(interpolation, 1), 0);
                    performance1 = entry1;
                    performance2 = entry2;
                    return;
                }
                else if (entry1 != null)
                {
                    interpolation = 0;
                    performance1 = entry1;
                    performance2 = entry1;
                    return;
                }
                else if (entry2 != null)
                {
                    interpolation = 0;
                    performance1 = entry2;
                    performance2 = entry2;
                    return;
                }
            }

            interpolation = 0;
            performance1 = entries[0];
            performance2 = entries[0];
        }

        /// <summary>
        /// Uses the same bracketing as the airspeed methods: burns of 8 at 4000 and 12 at 6000 give
        /// 8 + 4 × 0.25 = 9 at 4500.
        /// </summary>
        public double GetFuelBurn(double altitude)
        {
            CruiseProfileEntry level1, level2; float interpolation;
            FindPerformanceForAltitude(altitude, out level1, out level2, out interpolation);

            return level1.FuelBurn + (level2.FuelBurn - level1.FuelBurn) * interpolation;
        }

        public string FriendlyAirspeedType
        {
            // Any type other than Indicated is labelled TAS.
            get { return (AirspeedType == AirspeedType.Indicated) ? "IAS" : "TAS"; }
        }

        public override string ToString()
        {
            return Text;
        }

        internal void NotifyEntryLevelChanged(CruiseProfileEntry cruiseProfileEntry)
        {
            // Re-sorts because a level edit can move the entry out of order.
            SortEntries();
            NotifyPropertyChanged();
        }

        public string Summarise()
        {
            if (entries.Count == 1)
                return entries[0].Level.ToString() + ", " + FormattingOptions.Default.FormatSpeed(entries[0].Airspeed);
            else
                return entries.Count.ToString() + " level, speed and fuel burn entries";
        }

        /// <summary>
        /// Returns the lowest altitude, in steps of 1000, for which no entry exists.
        /// </summary>
        public VerticalPosition GetNextAvailableLevel()
        {
            // Counts up from 1000 in steps of 1000 and returns the first altitude with no equal
            // entry, so entries at 1000 and 2000 give 3000.
            int level = 1000;
            while (true)
            {
                VerticalPosition verticalPosition = VerticalPosition.Altitude(level);
                if (!DoWeHaveEntryForLevel(verticalPosition))
                    return verticalPosition;

                level = level + 1000;
            }
        }

        bool DoWeHaveEntryForLevel(VerticalPosition level)
        {
            foreach (CruiseProfileEntry entry in entries)
                if (entry.Level == level)
                    return true;

            return false;
        }
    }
}
