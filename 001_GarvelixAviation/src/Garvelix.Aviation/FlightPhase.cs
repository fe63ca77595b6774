namespace Garvelix.Aviation;

/// <summary>
/// The phase of flight while labelling the vertical profile.
/// </summary>
public enum FlightPhase
{
	/// <summary>
	/// Climbing.
	/// </summary>
	Climb,

	/// <summary>
	/// Level flight.
	/// </summary>
	Cruise,

	/// <summary>
	/// Descending.
	/// </summary>
	Descent,
}
