using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="SpotElevation"/>.
	/// </summary>
	public class SpotElevation2Manager : PositionEntityManager<SpotElevation>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of SpotElevation2Manager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public SpotElevation2Manager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor

		/// <summary>
		/// Returns the highest spot elevation within the given region, or null if the region holds none.
		/// </summary>
		public SpotElevation GetHighestSpotElevation(SphereRegion region)
		{
			SpotElevation result = null;
			foreach (SpotElevation entity in this)
			{
				// The first spot in the region is taken whatever its elevation, so zero or
				// negative elevations can be returned. On a tie the earlier spot is kept.
				if ((result == null || entity.ElevationFeet > result.ElevationFeet) && region.Contains(entity.Position))
					result = entity;
			}
			return result;
		}
	}
}
