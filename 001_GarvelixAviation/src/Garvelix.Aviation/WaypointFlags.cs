using System;

namespace Garvelix.Aviation;

/// <summary>
/// Flags for a waypoint.
/// </summary>
[Flags]
public enum WaypointFlags : byte
{
	/// <summary>
	/// None is zero, so HasFlag(None) is always true for any value.
	/// </summary>
	None = 0,

	/// <summary>
	/// Waypoint is mandatory to have a route
	/// </summary>
	Mandatory = 1,
}
