namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a file of user waypoints, whose mapping <see cref="IUserWaypointVisibilityOptions"/> decides.
	/// </summary>
	public class UserWaypointFile
	{
	}
}
