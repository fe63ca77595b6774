/*
 * Represents a windsock spot whose display name follows the wind most recently shown for it. A
 * caller assigns LastDisplayedWind, and GetNameForDisplay formats that value.
 */
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes a windsock on the airfield
    /// </summary>
    public class AirfieldWindsock : AirfieldSpotEntity
    {
        private WindInformation lastDisplayedWind;

        public AirfieldWindsock(EarthPosition position)
            :
            base(position, AirfieldSpotEntityType.Windsock)
        {
        }

        protected override string GetNameForDisplay()
        {
            // Until a wind has been assigned, the display name is an empty string rather than
            // null.
            return this.LastDisplayedWind == null ? string.Empty : this.LastDisplayedWind.ToString(true);
        }

        public WindInformation LastDisplayedWind
        {
            get
            {
                return this.lastDisplayedWind;
            }
            set
            {
                this.lastDisplayedWind = value;
            }
        }
    }
}
