namespace Garvelix.Aviation;

/// <summary>
/// Provides the reasons for why a route has to be updated or recomputed.
/// </summary>
public enum RouteChangeType
{
	/// <summary>
	/// Indicates that the geography of the database has changed since the route was loaded, and, hence, the route needs to be recomputed.
	/// </summary>
	Geography,

	/// <summary>
	/// Indicates that the conditions (such as weather) have changed since the route was loaded, and that the route needs to be updated to reflect the new conditions.
	/// </summary>
	/// <remarks>
	/// A route can handle being updated such that the actual way-points stay the same. Recomputing a route would update them.
	/// </remarks>
	Conditions,
}
