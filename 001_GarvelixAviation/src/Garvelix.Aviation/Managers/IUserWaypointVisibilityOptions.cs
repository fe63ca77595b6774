using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// An interface to allow options for mapping user-waypoint files.
	/// </summary>
	public interface IUserWaypointVisibilityOptions
	{
		/// <summary>
		/// The event fired when the options are changed.
		/// </summary>
		event EventHandler OptionsChanged;

		/// <summary>
		/// Returns a Boolean value indicatng whether a given user-waypoint file should be mapped.
		/// </summary>
		/// <param name="file">The user-waypoint file.</param>
		/// <returns>A Boolean value indicatng whether a given user-waypoint file should be mapped.</returns>
		bool ShouldMapUserWaypointFile(UserWaypointFile file);
	}
}
