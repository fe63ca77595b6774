/*
 * Holds one radio service as values fixed by the constructor, since every setter is private.
 * Aerodrome.HasDuplicateFrequencies treats two stations as equal by callsign ignoring case,
 * frequency, designation and qualifier.
 */
namespace Garvelix.Aviation
{
    public class RadioStation
    {
        public RadioStation(string designation, string callsign, decimal frequency, double radius, string qualifier)
        {
            Designation = designation;
            Callsign = callsign;
            Frequency = frequency;
            Radius = radius;
            Qualifier = qualifier;
        }

        /// <summary>
        /// TOWER, TER, FIELD CONDITION etc
        /// </summary>
        public string Designation { get; private set; }

        /// <summary>
        /// The station's radio callsign.
        /// </summary>
        public string Callsign { get; private set; }

        public decimal Frequency { get; private set; }

        /// <summary>
        /// Radius of the usual reception area.
        /// </summary>
        public double Radius { get; private set; }

        /// <summary>
        /// 24H, 0845 - SS+30
        /// </summary>
        public string Qualifier { get; private set; }

        /// <summary>
        /// The frequency gets at least three integer digits and exactly three decimals under the
        /// current culture, so callsign "Tower" and 118.5 give "Tower on 118.500"; a non-empty
        /// qualifier is appended in brackets.
        /// </summary>
        public string ToFriendlyString()
        {
            string value = this.Callsign + " on " + this.Frequency.ToString("000.000");
            if (this.Qualifier.Length > 0)
            {
                value += " (" + this.Qualifier + ")";
            }
            return value;
        }

        public override string ToString()
        {
            return ToFriendlyString();
        }
    }
}
