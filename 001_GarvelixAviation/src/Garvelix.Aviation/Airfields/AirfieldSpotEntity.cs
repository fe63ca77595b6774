using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes a spot entity in the context of airfield documentation.
    /// </summary>
    public class AirfieldSpotEntity : SpotEntity
    {
        private AirfieldSpotEntityType type;

        /// <summary>
        /// Constructs a new airfield spot entity.
        /// </summary>
        /// <param name="position">Position of the entity</param>
        /// <param name="type">Type of the entity</param>
        public AirfieldSpotEntity(EarthPosition position, AirfieldSpotEntityType type)
            :
            base(position)
        {
            this.type = type;
        }

        public AirfieldSpotEntityType Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Every airfield spot entity, including windsocks and named spots, uses layer 110 unless a
        /// subclass overrides MapLayer.
        /// </summary>
        public override int MapLayer
        {
            get { return 110; }
        }
    }
}
