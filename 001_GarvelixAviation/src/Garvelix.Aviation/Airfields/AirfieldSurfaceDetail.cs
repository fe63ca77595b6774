using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldSurfaceDetail : AirfieldDetail2D, IAirfieldDetailSurface
    {
        private AirfieldSurfaceType surface;

        /// <summary>
        /// Public form: detail type Surface on map layer 11. Subclasses pass their own type and
        /// layer through the protected constructor.
        /// </summary>
        public AirfieldSurfaceDetail(MultiplePointsGeometry geometry, AirfieldSurfaceType surface)
            :
            this(geometry, surface, AirfieldDetail2DType.Surface, 11)
        {
            this.surface = surface;
        }

        protected AirfieldSurfaceDetail(MultiplePointsGeometry geometry, AirfieldSurfaceType surface, AirfieldDetail2DType type, int mapLayer)
            :
            base(geometry, type, mapLayer)
        {
            this.surface = surface;
        }

        /// <summary>
        /// Gets whether the item should be culled
        /// </summary>
        /// <param name="clippingRegion">The currently visible clipping region</param>
        /// <param name="scale">The current scale</param>
        /// <param name="smallestDetailSize">The smallest size of detail, in pixels, to be shown e.g. smallest labelled 
        /// city size</param>
        /// <param name="smallestDetailSizeNm">The size to show at the smallest detail size in nautical miles</param>
        /// <returns>Whether the item should be culled</returns>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Culled above scale 100000, the same threshold as noise sensitive areas. Otherwise
            // the base checks decide.
            if (scale > 100000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }

        public AirfieldSurfaceType Surface
        {
            get
            {
                return this.surface;
            }
        }
    }
}
