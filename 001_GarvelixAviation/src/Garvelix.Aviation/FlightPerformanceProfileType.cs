namespace Garvelix.Aviation;

/// <summary>
/// The phases a flight performance profile describes.
/// </summary>
public enum FlightPerformanceProfileType
{
	/// <summary>
	/// Climb.
	/// </summary>
	Climb,

	/// <summary>
	/// Cruise.
	/// </summary>
	Cruise,

	/// <summary>
	/// Descent.
	/// </summary>
	Descent,
}
