using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents 2D details as part of an airfield.
    /// </summary>
    public abstract class AirfieldDetail2D : GeometryEntity
    {
        private AirfieldDetail2DType type;
        /// <summary>
        /// Layer within the airfield details, meant to be between 0 and 49. The range is not
        /// checked.
        /// </summary>
        private int mapLayer;

        /// <summary>
        /// Constructs a new AirfieldDetail2D item.
        /// </summary>
        /// <param name="geometry">Geometry for this item</param>
        /// <param name="type">Type of item</param>
        /// <param name="mapLayer">Map layer for this item, within the range 0-49</param>
        protected AirfieldDetail2D(MultiplePointsGeometry geometry, AirfieldDetail2DType type, int mapLayer)
            :
            base(geometry)
        {
            this.type = type;
            this.mapLayer = mapLayer;
        }

        public AirfieldDetail2DType Type
        {
            get
            {
                return this.type;
            }
        }

        public override int MapLayer
        {
            get
            {
                // Airfield details take map layers 50 and up. For example, a hold in layer 36
                // gives 86.
                return this.mapLayer + 50;
            }
        }

        public static AirfieldDetail2D CreateMainPerimeter(MultiplePointsGeometry geometry)
        {
            return new AirfieldMainPerimeter(geometry);
        }

        public static AirfieldDetail2D CreateSignalSquare(MultiplePointsGeometry geometry)
        {
            return new AirfieldSignalSquare(geometry);
        }
    }
}
