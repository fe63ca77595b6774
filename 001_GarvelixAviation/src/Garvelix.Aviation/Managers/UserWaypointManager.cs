using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="UserWaypoint"/>.
	/// </summary>
	public class UserWaypointManager : PositionEntityManager<UserWaypoint>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of UserWaypointManager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public UserWaypointManager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor
	}
}
