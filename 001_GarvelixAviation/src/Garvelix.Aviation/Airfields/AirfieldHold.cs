using System;
using Garvelix.Mapping;


namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes an airfield hold/holding area.
    /// </summary>
    public class AirfieldHold : AirfieldDetail2D, IAirfieldDetailText
    {
        private string text;
        private AirfieldHoldType holdType;
        private bool flipLabel;

        /// <summary>
        /// Constructs a new AirfieldHold.
        /// </summary>
        /// <param name="geometry">Geometry for the path of the hold</param>
        /// <param name="holdType">Type of the hold</param>
        /// <param name="flipLabel">Whether to flip the label of this hold upside down</param>
        /// <param name="text">Text to display for the hold</param>
        public AirfieldHold(PolylineGeometry geometry, AirfieldHoldType holdType, bool flipLabel, string text)
            :
            base(geometry, AirfieldDetail2DType.Hold, 36)
        {
            // Holds are drawn in layer 36, which gives MapLayer 86.
            this.holdType = holdType;
            this.flipLabel = flipLabel;
            this.text = text;
        }

        /// <summary>
        /// Builds a hold from the packed byte stored in the aerodrome files. See ParseTypeFlip for
        /// how the byte is read.
        /// </summary>
        public AirfieldHold(PolylineGeometry geometry, byte typeFlip, string text)
            :
            base(geometry, AirfieldDetail2DType.Hold, 36)
        {
            AirfieldHold.ParseTypeFlip(typeFlip, out this.holdType, out this.flipLabel);
            this.text = text;
        }

        /// <summary>
        /// The top bit holds the flip flag and the low seven bits hold the type. For example, type
        /// 5 flipped gives 133. A type of 128 or more would wrap around when 128 is added to the
        /// byte, and would not read back as the same type and flag.
        /// </summary>
        public static byte FormatTypeFlip(AirfieldHoldType holdType, bool flipLabel)
        {
            byte value = (byte)holdType;
            if (flipLabel)
                value += 128;
            return value;
        }

        /// <summary>
        /// This reverses FormatTypeFlip. For example, 133 gives type 5 with a flipped label, and 5
        /// gives type 5 without. The type is cast without checking that it is a defined member.
        /// </summary>
        public static void ParseTypeFlip(byte typeFlip, out AirfieldHoldType holdType, out bool flipLabel)
        {
            flipLabel = false;
            if (typeFlip >= 128)
            {
                flipLabel = true;
                typeFlip -= 128;
            }
            holdType = (AirfieldHoldType)typeFlip;
        }

        public AirfieldHoldType HoldType
        {
            get
            {
                return this.holdType;
            }
        }

        public bool FlipLabel
        {
            get
            {
                return this.flipLabel;
            }
        }

        public string Text
        {
            get
            {
                return this.text;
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
            // Holds are always culled above a scale of 25000, the same limit as border lines.
            if (scale > 25000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
    }
}
