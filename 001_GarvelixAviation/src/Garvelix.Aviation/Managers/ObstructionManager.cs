/*
 * Provides obstruction storage with a lookup for the tallest obstruction inside a region, which
 * the elevation-figure service uses. It also defines a map entity for maximum elevation figures
 * that is always inside any clipping region and is culled only by map scale.
 */
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class ObstructionManager : PositionEntityManager<Obstruction>
    {
        public ObstructionManager(MapDataManager entityLoader) : base(entityLoader) { }

        /// <summary>
        /// Linear scan over all obstructions. The threshold starts at 0, so obstructions at
        /// altitude 0 or below are never returned. Ties keep the first one found, and the result is
        /// null if nothing qualifies.
        /// </summary>
        public Obstruction GetHighestObstruction(Garvelix.Mapping.SphereRegion region)
        {
            Obstruction result = null;
            int highestAltitude = 0;
            foreach (Obstruction entity in this)
            {
                if (entity.Altitude > highestAltitude && region.Contains(entity.Position))
                {
                    highestAltitude = entity.Altitude;
                    result = entity;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// This class will only be created and layouted for the UI thread, hence don't engineer it in any overly complicated way.
    /// </summary>
    public class MaximumElevationFigureEntity : Garvelix.Mapping.SpotEntity
    {
        /// <summary>
        /// Placed at the fixed position EarthPosition.PelroZo.
        /// </summary>
        public MaximumElevationFigureEntity() : base(Garvelix.Mapping.EarthPosition.PelroZo)
        {
        }

        public override int MapLayer { get { return 90; } }
        public override bool ShouldCull(Garvelix.Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Drawn only when the scale lies between 250000 and 2000000 inclusive.
            return scale < 250000 || scale > 2000000;
        }
        public override bool IsInside(Garvelix.Mapping.SphereRegion clippingRegion)
        {
            // Never clipped away by region.
            return true;
        }
    }
}
