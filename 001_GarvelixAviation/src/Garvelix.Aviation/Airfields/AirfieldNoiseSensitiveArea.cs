using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldNoiseSensitiveArea : AirfieldDetail2D
    {
        /// <summary>
        /// Only read by GetNameForDisplay. While null, the display name has no aerodrome suffix.
        /// </summary>
        public Aerodrome LastDrawnAirfield;

        public AirfieldNoiseSensitiveArea(MultiplePointsGeometry geometry)
            :
            base(geometry, AirfieldDetail2DType.NoiseSensitiveArea, 32)
        {
        }

        /// <summary>
        /// Example: with LastDrawnAirfield named "X" the result is "Noise Sensitive Area for X".
        /// </summary>
        protected override string GetNameForDisplay()
        {
            string s = "Noise Sensitive Area";
            if (this.LastDrawnAirfield != null)
            {
                s += " for " + this.LastDrawnAirfield.Name;
            }
            return s;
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
            // Culled above scale 100000 before the base checks run.
            if (scale > 100000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
    }
}
