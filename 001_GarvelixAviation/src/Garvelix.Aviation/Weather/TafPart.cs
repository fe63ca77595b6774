/*
 * Holds one forecast period of a TAF: its kind, validity window, probability, and the wind,
 * visibility, cloud, weather, icing and pressure groups decoded into it. Setters are internal, so
 * the decoder in the same assembly fills values in, while the collection properties return the
 * same lists the decoder appends to.
 */
using System;
using System.Collections.Generic;


namespace Garvelix.Aviation.Weather
{
    public class TafPart
    {
        private TafPartType type;

        private List<CloudInformation> cloudLayers;
        private List<WeatherInformation> weatherInformation;
        private VisibilityInformation prevailingVisibility;
        private List<VisibilityInformation> visibilityInformation;
        private List<IcingLayer> icingLayers;
        private VerticalVisibility verticalVisibility;
        private WindInformation wind;
        /// <summary>
        /// DateTime.MinValue means the validity is not set; it has Unspecified kind, which the
        /// setters would reject if it were assigned.
        /// </summary>
        private DateTime fromDate = DateTime.MinValue;
        private DateTime toDate = DateTime.MinValue;
        /// <summary>
        /// 100 means certain; only a PROBnn group lowers it.
        /// </summary>
        private int probability = 100;
        /// <summary>
        /// Combined with bitwise or, so several coverage descriptions can be set at once.
        /// </summary>
        private CloudCoverageDescription cloudCoverage;
        private bool noSignificantWeather;
        /// <summary>
        /// NaN means no pressure group was decoded; test it with float.IsNaN, because NaN never
        /// equals itself.
        /// </summary>
        private float pressure = Single.NaN;

        public bool NoSignificantWeather
        {
            get { return this.noSignificantWeather; }
            internal set { this.noSignificantWeather = value; }
        }

        internal TafPart(TafPartType type)
        {
            this.type = type;
            this.cloudLayers = new List<CloudInformation>();
            this.icingLayers = new List<IcingLayer>();
            this.weatherInformation = new List<WeatherInformation>();
            this.visibilityInformation = new List<VisibilityInformation>();
        }

        public VerticalVisibility VerticalVisibility
        {
            get { return this.verticalVisibility; }
            internal set { this.verticalVisibility = value; }
        }

        public TemperatureInformation TemperatureInformation
        {
            // Always returns null; temperature groups are not stored on a part.
            get { return null; }
        }

        public CloudCoverageDescription CloudCoverage
        {
            get { return this.cloudCoverage; }
            internal set { this.cloudCoverage = value; }
        }

        public float Pressure
        {
            get { return this.pressure; }
            internal set { this.pressure = value; }
        }

        public WindInformation Wind
        {
            get { return this.wind; }
            internal set { this.wind = value; }
        }

        public ICollection<IcingLayer> IcingLayers
        {
            get { return this.icingLayers; }
        }

        public ICollection<CloudInformation> CloudLayers
        {
            get { return this.cloudLayers; }
        }

        public ICollection<WeatherInformation> Weather
        {
            get { return this.weatherInformation; }
        }

        public VisibilityInformation PrevailingVisibility
        {
            get { return this.prevailingVisibility; }
            internal set { this.prevailingVisibility = value; }
        }

        public List<VisibilityInformation> Visibility
        {
            get { return this.visibilityInformation; }
        }

        public DateTime FromDate
        {
            get { return this.fromDate; }
            internal set
            {
                // Values must have Utc or Local kind, and an Unspecified one throws. Dates built
                // with DateTime.SpecifyKind, or derived from such a date with AddHours or
                // AddMinutes, pass this check.
                if (value.Kind == DateTimeKind.Unspecified) throw new InvalidOperationException();
                this.fromDate = value;
            }
        }

        public DateTime ToDate
        {
            get { return this.toDate; }
            internal set
            {
                if (value.Kind == DateTimeKind.Unspecified) throw new InvalidOperationException();
                this.toDate = value;
            }
        }

        public int Probability
        {
            get { return this.probability; }
            internal set { this.probability = value; }
        }

        public TafPartType Type
        {
            get { return this.type; }
        }
    }
}
