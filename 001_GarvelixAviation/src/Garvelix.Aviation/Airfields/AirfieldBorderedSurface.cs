/*
 * Extends an airfield surface area with a border type, which it exposes through
 * IAirfieldDetailBorder; surface storage and culling above scale 100000 come from
 * AirfieldSurfaceDetail.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldBorderedSurface : AirfieldSurfaceDetail, IAirfieldDetailBorder
    {
        private AirfieldSurfaceBorderType border;

        /// <summary>
        /// Layer 12 becomes MapLayer 62, because AirfieldDetail2D adds 50.
        /// </summary>
        public AirfieldBorderedSurface(MultiplePointsGeometry geometry, AirfieldSurfaceType surface, AirfieldSurfaceBorderType border)
            :
            base(geometry, surface, AirfieldDetail2DType.BorderedSurface, 12)
        {
            this.border = border;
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
