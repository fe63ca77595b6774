/*
 * Attaches a display text to an airfield spot entity so that it can be read through
 * IAirfieldDetailText; position, entity type and the fixed map layer 110 come from
 * AirfieldSpotEntity.
 */
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes a spot entity that has a name, e.g. helicopter landing area
    /// </summary>
    public class AirfieldNamedSpotEntity : AirfieldSpotEntity, IAirfieldDetailText
    {
        private string text;

        public AirfieldNamedSpotEntity(EarthPosition position, AirfieldSpotEntityType type, string text)
            :
            base(position, type)
        {
            this.text = text;
        }

        public string Text
        {
            get
            {
                return this.text;
            }
        }

        /// <summary>
        /// The text is stored exactly as given, unlike AirfieldBusiness, which splits its text into
        /// tagged fields.
        /// </summary>
        public static AirfieldNamedSpotEntity CreateHelicopterLandingArea(EarthPosition position, string text)
        {
            return new AirfieldNamedSpotEntity(position, AirfieldSpotEntityType.HelicopterLandingArea, text);
        }
    }
}
