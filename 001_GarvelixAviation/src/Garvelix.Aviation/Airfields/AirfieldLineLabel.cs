using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Text label drawn along a polyline on map layer 35. LabelType and Text are fixed at
    /// construction.
    /// </summary>
    public class AirfieldLineLabel : AirfieldDetail2D, IAirfieldDetailText
    {
        private string text;
        private LineLabelType labelType;

        public AirfieldLineLabel(PolylineGeometry line, LineLabelType labelType, string text)
            :
            base(line, AirfieldDetail2DType.LineLabel, 35)
        {
            this.labelType = labelType;
            this.text = text;
        }

        public string Text
        {
            get
            {
                return this.text;
            }
        }

        public LineLabelType LabelType
        {
            get
            {
                return this.labelType;
            }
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
            // Culled at any scale above 25000 before the base visibility checks run, so the base
            // checks only see label scales up to 25000.
            if (scale > 25000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
    }
}
