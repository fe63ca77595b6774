using System;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// A terminal aerodrome forecast (TAF) as issued, along with its decoded parts.
    /// </summary>
    public class Taf
    {
        private DateTime forecast;
        private TafDecode decode;

        /// <summary>
        /// Creates a TAF from its bulletin text and decodes it.
        /// </summary>
        /// <param name="rawBulletin">The TAF as issued, e.g. "TAF EGLL 120500Z 1206/1312 24010KT 9999 SCT030".</param>
        /// <param name="forecast">The date/time at which the TAF was issued. Unspecified times are taken as UTC.</param>
        public Taf(string rawBulletin, DateTime forecast)
        {
            this.forecast = forecast.Kind == DateTimeKind.Local ? forecast.ToUniversalTime() : DateTime.SpecifyKind(forecast, DateTimeKind.Utc);
            this.decode = new TafDecode();
            this.decode.HydrateFrom(this, rawBulletin);
        }

        /// <summary>
        /// Gets the UTC date/time at which the TAF was issued; the validity periods of the TAF are counted forward from it.
        /// </summary>
        public DateTime Forecast
        {
            get { return this.forecast; }
        }

        /// <summary>
        /// Gets the decoded TAF: its main part, the TEMPO and BECMG parts, and the remarks.
        /// </summary>
        public TafDecode Decode
        {
            get { return this.decode; }
        }
    }
}
