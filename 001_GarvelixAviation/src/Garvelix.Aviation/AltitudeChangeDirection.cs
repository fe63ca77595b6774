namespace Garvelix.Aviation;

/// <summary>
/// Where the change to a leg's level is flown. 0 (Calculated) is what a flight model entry without a level change holds.
/// </summary>
public enum AltitudeChangeDirection
{
	/// <summary>
	/// No level change of its own; not allowed on a leg.
	/// </summary>
	Calculated = 0,

	/// <summary>
	/// The level change starts at the beginning of the leg.
	/// </summary>
	Forward,

	/// <summary>
	/// The level change is reached at the beginning of the leg, so it is flown on the legs before.
	/// </summary>
	Backward,
}
