/*
 * Parses a temperature/dewpoint group such as M05/M10 into whole degrees and derives relative
 * humidity from the pair. A missing dewpoint is stored as int.MinValue, which HasDewpoint and
 * RelativeHumidity test for.
 */
using System;

namespace Garvelix.Aviation.Weather
{
    public class TemperatureInformation
    {
        private int temperature, dewpoint;

        public TemperatureInformation(int temperature, int dewpoint)
        {
            this.temperature = temperature;
            this.dewpoint = dewpoint;
        }

        /// <summary>
        /// Pattern text without anchors, for callers to embed in larger expressions; the dewpoint
        /// may read // when it is not reported.
        /// </summary>
        public static readonly string Regex = @"(M?[0-9]{2})/((M?[0-9]{2})|//)";

        public static TemperatureInformation Parse(string temperatureData)
        {
            if (temperatureData == null)
                throw new ArgumentNullException("temperatureData");

            // The input must contain '/', otherwise Substring receives -1 and throws. Example:
            // M05/M10 gives -5 and -10, and 12/// gives 12 with no dewpoint.
            int temp = ParseValueCore(temperatureData.Substring(0, temperatureData.IndexOf('/')));
            string dewpointData = temperatureData.Substring(temperatureData.IndexOf('/') + 1);
            int dew = int.MinValue;
            if (dewpointData.Length != 0 && dewpointData != "//")
                dew = ParseValueCore(dewpointData);

            return new TemperatureInformation(temp, dew);
        }

        private static int ParseValueCore(string value)
        {
            bool negative = false;
            // An M prefix marks a negative value, so M03 gives -3.
            if (value.StartsWith("M"))
            {
                negative = true;
                value = value.Substring(1);
            }

            int temp = int.Parse(value);
            if (negative) temp = -temp;

            return temp;
        }

        public static double CalculateHumidity(double temperature, double dewpoint)
        {
            // Saturation vapour pressures in hectopascals at the temperature and at the dewpoint;
            // their ratio is relative humidity as a fraction. Example: 20 and 10 give about 0.53.
            double vp = 6.11 * Math.Pow(10.0, (7.5 * temperature) / (237.7 + temperature));
            double vd = 6.11 * Math.Pow(10.0, (7.5 * dewpoint) / (237.7 + dewpoint));
            return vd / vp;
        }

        public bool HasDewpoint
        {
            get
            {
                return this.dewpoint != int.MinValue;
            }
        }

        public double RelativeHumidity
        {
            get
            {
                if (this.HasDewpoint)
                    return TemperatureInformation.CalculateHumidity(this.Temperature, this.Dewpoint);

                // NaN signals that no dewpoint was reported.
                return Double.NaN;
            }
        }

        public int Temperature
        {
            get { return this.temperature; }
        }
        
        public int Dewpoint
        {
            get { return this.dewpoint; }
        }
    }
}
