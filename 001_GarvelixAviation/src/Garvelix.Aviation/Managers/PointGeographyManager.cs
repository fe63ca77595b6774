/*
 * Binds PositionEntityManager to PointGeography entities, passing the map data manager straight to
 * the base.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	public class PointGeographyManager : PositionEntityManager<PointGeography>
	{
		public PointGeographyManager(MapDataManager mapData)
			: base(mapData)
		{
		}
	}
}
