/*
 * Decodes runway visual range groups and general visibility groups into metres.
 * RunwayVisualRange.Parse strips the unit, the tendency letter, an optional upper bound and
 * more-than/less-than markers before reading numbers, and returns null when a number cannot be
 * read. VisibilityInformation.Parse handles kilometre, statute-mile and four-digit metre forms,
 * the last with an optional compass direction. Both classes have private constructors, so
 * instances come only from their Parse methods.
 */
using System;
using Garvelix.Aviation;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
    public class RunwayVisualRange
    {
        private RunwayVisualRange()
        {
        }

        public string RunwayIdentifier { get; private set; }

        public double ValueInMetres { get; private set; }

        /// <summary>
        /// NaN unless the group gives a range with V.
        /// </summary>
        public double UpperValueInMetres { get; private set; }

        public RunwayVisualRangeValueQuantifier UpperValueQuantifier { get; private set; }

        public RunwayVisualRangeValueQuantifier ValueQuantifier { get; private set; }

        public RunwayVisualRangeTendency Tendency { get; private set; }

        internal static RunwayVisualRange Parse(string data)
        {
            // Drops the leading character; the rest must contain '/', which separates the runway
            // from the value. Example: R09/P1500FT gives runway 09, MoreThan, 1500 feet = 457.2
            // metres.
            data = data.Substring(1);

            string rwv = data.Substring(0, data.IndexOf('/'));
            string rvr = data.Substring(data.IndexOf('/') + 1);

            // If we're in feet units
            bool isFeet = rvr.EndsWith("FT");
            if (isFeet)
                rvr = rvr.Substring(0, rvr.Length - 2);

            // Tendency letters N, U and D are stripped from the end after the FT check; N and a
            // missing letter both mean NoChange.
            RunwayVisualRangeTendency tendency = RunwayVisualRangeTendency.NoChange;
            if (rvr.EndsWith("N"))
                rvr = rvr.Substring(0, rvr.Length - 1);
            else if (rvr.EndsWith("U"))
            {
                tendency = RunwayVisualRangeTendency.Up;
                rvr = rvr.Substring(0, rvr.Length - 1);
            }
            else if (rvr.EndsWith("D"))
            {
                tendency = RunwayVisualRangeTendency.Down;
                rvr = rvr.Substring(0, rvr.Length - 1);
            }

            double upperMeters = double.NaN;
            RunwayVisualRangeValueQuantifier upperValueQuantifier = RunwayVisualRangeValueQuantifier.Exactly;
            // A V splits a range, and the text after it is the upper value with its own P or M
            // marker. Example: R24/0600V1000U gives 600 to 1000 metres with tendency Up.
            if (rvr.IndexOf('V') != -1)
            {
                string dr = rvr.Substring(rvr.IndexOf('V') + 1);
                if (dr.StartsWith("P") || dr.StartsWith("M"))
                {
                    upperValueQuantifier = (dr.StartsWith("P") ? RunwayVisualRangeValueQuantifier.MoreThan : RunwayVisualRangeValueQuantifier.LessThan);
                    dr = dr.Substring(1);
                }

                if (!TryParseDouble(dr, out upperMeters))
                    return null;
                if (isFeet)
                    upperMeters *= 0.3048;
                rvr = rvr.Substring(0, rvr.IndexOf('V'));
            }

            RunwayVisualRangeValueQuantifier valueQuantifier = RunwayVisualRangeValueQuantifier.Exactly;
            if (rvr.StartsWith("P") || rvr.StartsWith("M"))
            {
                valueQuantifier = rvr.StartsWith("P") ? RunwayVisualRangeValueQuantifier.MoreThan : RunwayVisualRangeValueQuantifier.LessThan;
                rvr = rvr.Substring(1);
            }

            double meters;
            if (!TryParseDouble(rvr, out meters))
                return null;

            // Feet are converted to metres by 0.3048.
            if (isFeet)
                meters *= 0.3048;

            return new RunwayVisualRange
            {
                RunwayIdentifier = rwv,
                UpperValueQuantifier = upperValueQuantifier,
                UpperValueInMetres = upperMeters,
                ValueQuantifier = valueQuantifier,
                ValueInMetres = meters,
                Tendency = tendency
            };
        }

        private static bool TryParseDouble(string input, out double result)
        {
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale.
            return double.TryParse(input, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }
    }

    public class VisibilityInformation
    {
        private CompassPoint direction;
        private bool directionSpecified;
        private float value;

        private VisibilityInformation()
        {
        }

        public float Value
        {
            get { return this.value; }
        }

        public CompassPoint Direction
        {
            get
            {
                return this.direction;
            }
        }

        public bool DirectionSpecified
        {
            get
            {
                return this.directionSpecified;
            }
        }

        /// <summary>
        /// Throws on null; the kilometre and mile forms are tried before the metre form.
        /// </summary>
        public static VisibilityInformation Parse(string visibilityData)
        {
            if (visibilityData == null)
                throw new ArgumentNullException("visibilityData");

            // Is it in km?
            if (visibilityData.EndsWith("KM", StringComparison.InvariantCultureIgnoreCase))
            {
                visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
                // Example: 5KM gives 5000.
                int km = int.Parse(visibilityData, CultureInfo.InvariantCulture);

                return new VisibilityInformation
                {
                    value = km * 1000,
                };
            }

            // Is it in miles?
            if (visibilityData.EndsWith("SM"))
            {
                VisibilityInformation vi2 = new VisibilityInformation();

                // A leading M is dropped without recording a less-than marker.
                if (visibilityData.StartsWith("M"))
                    visibilityData = visibilityData.Substring(1);

                if (visibilityData.StartsWith("P"))
                {
                    // Any P form, such as P6SM, becomes 9999.
                    vi2.value = 9999.0f;
                }
                else if (visibilityData.IndexOf('/') != -1)
                {
                    // Strips SM, then divides. Example: 1/2SM gives 0.5 × 1609.344 = 804.672
                    // metres.
                    visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
                    int numerator = int.Parse(visibilityData.Substring(0, visibilityData.IndexOf('/')), CultureInfo.InvariantCulture);
                    int denominator = int.Parse(visibilityData.Substring(visibilityData.IndexOf('/') + 1), CultureInfo.InvariantCulture);
                    vi2.value = ((float)numerator / denominator) * 1609.344f;
                }
                else
                {
                    // Whole miles: 3SM gives 4828.032 metres.
                    vi2.value = float.Parse(visibilityData.Substring(0, visibilityData.Length - 2), CultureInfo.InvariantCulture) * 1609.344f;
                }
                return vi2;
            }

            // NDV is removed before the four-digit value is read, so it yields no direction.
            if (visibilityData.EndsWith("NDV"))
                visibilityData = visibilityData.Substring(0, visibilityData.Length - 3);

            if (visibilityData.Length < 4)
                throw new ArgumentException("visibilityData");

            // Example: 4000NE gives 4000 with NorthEast, and 9999 gives 9999 with no direction.
            float value = float.Parse(visibilityData.Substring(0, 4), CultureInfo.InvariantCulture);
            visibilityData = visibilityData.Substring(4);

            VisibilityInformation vi = new VisibilityInformation();
            vi.value = value;
            if (visibilityData.Length != 0)
            {
                vi.directionSpecified = true;
                switch (visibilityData)
                {
                    case "N":
                        vi.direction = CompassPoint.North;
                        break;
                    case "E":
                        vi.direction = CompassPoint.East;
                        break;
                    case "S":
                        vi.direction = CompassPoint.South;
                        break;
                    case "W":
                        vi.direction = CompassPoint.West;
                        break;
                    case "NE":
                        vi.direction = CompassPoint.NorthEast;
                        break;
                    case "SE":
                        vi.direction = CompassPoint.SouthEast;
                        break;
                    case "NW":
                        vi.direction = CompassPoint.NorthWest;
                        break;
                    case "SW":
                        vi.direction = CompassPoint.SouthWest;
                        break;

                    default:
                        // An unknown suffix keeps the value but reports no direction.
                        vi.directionSpecified = false;
                        break;
                }
            }

            return vi;
        }
    }
}
