/*
 * Holds one level entry of a circuit: which traffic it applies to, the vertical position and an
 * optional qualifier, all fixed at construction. AirfieldTrafficGuidanceTrafficType is combined
 * with bitwise tests here, so one level can cover several kinds of aircraft. IsSuitableForAircraft
 * maps an aircraft symbol type to one of those values and tests it, and
 * GetFriendlyApplicableTraffic turns the combined value into readable names.
 * AirfieldTrafficGuidance reads Traffic when it decides whether a circuit is only for secondary
 * aircraft.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Contains information about a traffic level for a circuit.
    /// </summary>
    public class AirfieldTrafficGuidanceLevel
    {
        private AirfieldTrafficGuidanceTrafficType traffic;
        private VerticalPosition level;
        private string qualifier;

        /// <summary>
        /// Constructs a new AirfieldTrafficGuidanceLevel
        /// </summary>
        /// <param name="traffic">The traffic type</param>
        /// <param name="level">The level</param>
        /// <param name="qualifier">A qualifier for the level e.g. VFR Only</param>
        public AirfieldTrafficGuidanceLevel(AirfieldTrafficGuidanceTrafficType traffic, VerticalPosition level, string qualifier)
        {
            this.traffic = traffic;
            this.level = level;
            this.qualifier = qualifier;
        }

        /// <summary>
        /// Formats a circuit level for display.
        /// </summary>
        /// <param name="level">Level to format</param>
        /// <returns>Formatted string</returns>
        public static string FormatCircuitLevel(VerticalPosition level)
        {
            // Invalid is checked first so that it never reaches the numeric formatting below.
            if (level == VerticalPosition.Invalid)
                return "Level Unknown";
            // Altitude and height print the value rounded to a whole number in invariant culture
            // with only a reference suffix. For example, a height of 1000 gives "1000 AAL", and
            // the same altitude gives "1000 MSL".
            if (level.Type == VerticalPositionType.Altitude)
            {
                return level.Value.ToString("f0", System.Globalization.CultureInfo.InvariantCulture) + " MSL";
            }
            if (level.Type == VerticalPositionType.Height)
            {
                return level.Value.ToString("f0", System.Globalization.CultureInfo.InvariantCulture) + " AAL";
            }
            // Any other vertical position type falls back to its own plain-string form.
            return level.ToPlainString();
        }

        public static AirfieldTrafficGuidanceTrafficType GetGuidanceTypeFromAirframeType(AircraftSymbolType airframeType)
        {
            // Aircraft kinds that are not listed in the switch stay Unspecified.
            AirfieldTrafficGuidanceTrafficType type = AirfieldTrafficGuidanceTrafficType.Unspecified;
            switch (airframeType)
            {
                case AircraftSymbolType.Aeroplane:
                    type = AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft;
                    break;
                case AircraftSymbolType.Glider:
                    type = AirfieldTrafficGuidanceTrafficType.Gliders;
                    break;
                case AircraftSymbolType.Helicopter:
                    type = AirfieldTrafficGuidanceTrafficType.Helicopters;
                    break;
                case AircraftSymbolType.Microlight:
                    type = AirfieldTrafficGuidanceTrafficType.Microlights;
                    break;
                case AircraftSymbolType.AutoGyro:
                    type = AirfieldTrafficGuidanceTrafficType.AutoGyros;
                    break;
            }
            return type;
        }

        public bool IsSuitableForAircraft(AircraftSymbolType aircraftType)
        {
            AirfieldTrafficGuidanceTrafficType type = GetGuidanceTypeFromAirframeType(aircraftType);
            // A level with Unspecified traffic accepts any aircraft. Otherwise the aircraft's
            // value must be contained in the level's combined traffic. For example, a level for
            // Gliders and Microlights accepts a Glider but not an Aeroplane.
            return this.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified
                || (this.Traffic & type) == type;
        }

        public string GetFriendlyApplicableTraffic(string separator)
        {
            // Unspecified returns its own label before any of the individual tests run.
            if (this.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
                return "Unspecified";

            // Names are added in this fixed order whatever the enum values are. For example,
            // Gliders combined with NormalPoweredAircraft and the separator ", " yields "Gliders,
            // Fixed-Wing".
            List<string> descriptions = new List<string>();
            if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.AutoGyros) == AirfieldTrafficGuidanceTrafficType.AutoGyros)
            {
                descriptions.Add("Auto Gyros");
            }
            if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Helicopters) == AirfieldTrafficGuidanceTrafficType.Helicopters)
            {
                descriptions.Add("Helicopters");
            }
            if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Gliders) == AirfieldTrafficGuidanceTrafficType.Gliders)
            {
                descriptions.Add("Gliders");
            }
            if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Microlights) == AirfieldTrafficGuidanceTrafficType.Microlights)
            {
                descriptions.Add("Microlights");
            }
            if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft)
            {
                descriptions.Add("Fixed-Wing");
            }
            // If none of the listed kinds is set, the result is an empty string.
            return string.Join(separator, descriptions.ToArray());
        }

        /// <summary>
        /// Gets the traffic to which this level applies.
        /// </summary>
        public AirfieldTrafficGuidanceTrafficType Traffic
        {
            get
            {
                return this.traffic;
            }
        }

        /// <summary>
        /// Gets the level.
        /// </summary>
        public VerticalPosition Level
        {
            get
            {
                return this.level;
            }
        }

        /// <summary>
        /// Gets the qualifier for the level e.g. VFR Only
        /// </summary>
        public string Qualifier
        {
            get
            {
                return this.qualifier;
            }
        }
    }
}
