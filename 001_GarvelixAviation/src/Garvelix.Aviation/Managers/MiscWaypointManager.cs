using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="Waypoint"/>.
	/// </summary>
	public class MiscWaypointManager : PositionEntityManager<Waypoint>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of MiscWaypointManager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public MiscWaypointManager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor
	}
}
