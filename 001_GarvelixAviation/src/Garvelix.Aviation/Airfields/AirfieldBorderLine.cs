using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A border line on an airfield. It is drawn in layer 14, which gives MapLayer 64 (14 + 50).
    /// </summary>
    public class AirfieldBorderLine : AirfieldDetail2D, IAirfieldDetailBorder
    {
        private AirfieldSurfaceBorderType border;

        public AirfieldBorderLine(PolylineGeometry line, AirfieldSurfaceBorderType border)
            :
            base(line, AirfieldDetail2DType.BorderLine, 14)
        {
            this.border = border;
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
            // Above a scale of 25000 the line is always culled. At or below that scale, the base
            // class decides.
            if (scale > 25000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }

        public AirfieldSurfaceBorderType Border
        {
            get
            {
                return this.border;
            }
        }
    }
}
